/*
 * Request body naming the model file, project and Acc folder and file for an embodied carbon
 * simulation.
 */
namespace Autodesk.TotalCarbonAnalysis.Domain.Requests;

public sealed class EmbodiedCarbonSimulationRequest
{
    public string ModelFileId { get; set; } = null!;
    public string ProjectId { get; set; } = null!;
    public string? AccProjectId { get; set; }
    public string AccFolderUrn { get; set; } = null!;
    public string AccFileUrn { get; set; } = null!;
}
