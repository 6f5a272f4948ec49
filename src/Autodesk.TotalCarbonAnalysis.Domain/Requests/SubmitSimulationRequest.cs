/*
 * Submission payload for a named simulation on a model instance; it matches EnergySimulation but
 * lacks the Acc folder and file.
 */
namespace Autodesk.TotalCarbonAnalysis.Domain.Requests;

public sealed class SubmitSimulationRequest
{
    public string ModelId { get; set; } = null!;
    public string ProjectId { get; set; } = null!;
    public string ModelInstanceModelId { get; set; } = null!;
    public string Name { get; set; } = null!;
    public object? Parameters { get; set; }
    public string? AccProjectId { get; set; }
}
