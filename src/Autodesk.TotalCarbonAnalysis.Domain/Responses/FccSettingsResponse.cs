/*
 * Maps a settings JSON object whose nested formaConnectSettings.enabled flag surfaces as
 * IsFccEnabled.
 */
using System.Text.Json.Serialization;

namespace Autodesk.TotalCarbonAnalysis.Domain.Responses;

public class FccSettingsResponse
{
    /// <summary>
    /// Stays null when the JSON omits this object.
    /// </summary>
    [JsonPropertyName("formaConnectSettings")]
    public FormaConnectSettings? FormaConnectSettings { get; set; }
}

public class FormaConnectSettings
{
    [JsonPropertyName("enabled")]
    public bool IsFccEnabled { get; set; }
}
