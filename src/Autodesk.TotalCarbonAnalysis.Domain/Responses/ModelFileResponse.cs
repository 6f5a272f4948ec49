/*
 * Minimal response giving a model file's id and name.
 */
namespace Autodesk.TotalCarbonAnalysis.Domain.Responses;

public sealed class ModelFileResponse
{
    public string? Id { get; set; }
    public string? Name { get; set; }
}
