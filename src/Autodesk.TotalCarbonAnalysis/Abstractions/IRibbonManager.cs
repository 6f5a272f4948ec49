namespace Autodesk.TotalCarbonAnalysis.Abstractions
{
    /// <summary>
    /// Builds the add-in's ribbon panel; false when the panel cannot be placed.
    /// </summary>
    public interface IRibbonManager
    {
        bool GenerateRibbon();
    }
}
