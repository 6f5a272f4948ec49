/*
 * Response shape for a model record: identifiers, analysis URIs, units, location as strings, and
 * an optional list of factor definitions.
 */
namespace Autodesk.TotalCarbonAnalysis.Domain.Responses;

public sealed class ModelResponse
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public string? ModelEcAnalysisUri { get; set; }
    public string? ModelAnalysisUri { get; set; }
    public string? Type { get; set; }
    /// <summary>
    /// Nullable here, unlike CreatedAt in ECSimulationResponse.
    /// </summary>
    public DateTime? CreatedAt { get; set; }
    public string? ProjectId { get; set; }
    public bool UseSiUnits { get; set; }
    public string? LmvStatus { get; set; }
    public string? Urn { get; set; }
    /// <summary>
    /// Coordinates are kept as strings, so callers must parse them.
    /// </summary>
    public string? Longitude { get; set; }
    public string? Latitude { get; set; }
    public string? Locality { get; set; }
    public IEnumerable<ModelFactorDefinitions>? Factors { get; set; }
    public string? AccFileUrn { get; set; }
}

public sealed class ModelFactorDefinitions
{
    public string? Name { get; set; }
    public string? CombinationGroup { get; set; }
    public int Order { get; set; }
}
