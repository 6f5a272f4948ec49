namespace Autodesk.TotalCarbonAnalysis.Abstractions
{
    /// <summary>
    /// Addresses of the analysis service and of its web viewer.
    /// </summary>
    public interface IConfig
    {
        string InsightXUrl { get; }

        string ForgeApiUrl { get; }

        string InsightForgeApiBasePath { get; }
    }
}
