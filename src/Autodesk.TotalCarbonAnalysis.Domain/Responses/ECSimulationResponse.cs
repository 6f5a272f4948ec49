/*
 * Response describing an embodied carbon simulation's model record, with its analysis URI, unit
 * choice and LmvStatus.
 */
namespace Autodesk.TotalCarbonAnalysis.Domain.Responses;

public sealed class ECSimulationResponse
{
    public string? Id { get; set; }
    public string? ProjectId { get; set; }
    public string? ModelEcAnalysisUri { get; set; }
    public string? Type { get; set; }
    public string? Name { get; set; }
    /// <summary>
    /// Not nullable, so it reads DateTime.MinValue when never set.
    /// </summary>
    public DateTime CreatedAt { get; set; }
    public bool UseSiUnits { get; set; }
    public string? LmvStatus { get; set; }
    public string? Urn { get; set; }
}
