/*
 * Describes an energy simulation to run on a model instance, with free-form parameters and
 * optional Acc location fields.
 */
namespace Autodesk.TotalCarbonAnalysis.Domain.Requests;

public sealed class EnergySimulation
{
    public string ModelId { get; set; } = null!;
    public string ProjectId { get; set; } = null!;
    public string ModelInstanceModelId { get; set; } = null!;
    public string Name { get; set; } = null!;
    /// <summary>
    /// Typed as object, so any shape of parameters is accepted.
    /// </summary>
    public object? Parameters { get; set; }
    public string? AccProjectId { get; set; }
    public string? AccFolderUrn { get; set; }
    public string? AccFileUrn { get; set; }
}
