/*
 * Holds the model, project and Acc identifiers for an embodied carbon simulation.
 */
namespace Autodesk.TotalCarbonAnalysis.Domain.Requests;

public sealed class EmbodiedCarbonSimulation
{
    public string ModelFileId { get; set; } = null!;
    public string ProjectId { get; set; } = null!;
    public bool IsWorkshared { get; set; }
    public int? TimelineVersion { get; set; }
    /// <summary>
    /// Acc values start empty rather than null, yet still accept null.
    /// </summary>
    public string? AccProjectId { get; set; } = string.Empty;
    public string? AccFolderUrn { get; set; } = string.Empty;
    public string? AccFileUrn { get; set; } = string.Empty;
}
