namespace Autodesk.TotalCarbonAnalysis.Abstractions.RevitWrappers
{
    /// <summary>
    /// The values of the last analysis stored in the active document, and its gbXML export.
    /// </summary>
    public interface IRevitApiHelper
    {
        void StoreSchemaData(string userId, string jobId, string modelName);

        string GetResultAdskGuid();

        string GetResultModelId();

        string GetResultModelName();

        /// <returns>The path of the exported gbXML file.</returns>
        string ExportGbxml(string transactionName, string modelName);
    }
}
