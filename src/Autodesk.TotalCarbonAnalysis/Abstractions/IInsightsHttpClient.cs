using Autodesk.TotalCarbonAnalysis.Domain.Responses;

namespace Autodesk.TotalCarbonAnalysis.Abstractions
{
    /// <summary>
    /// Calls of the analysis service. A reply the service does not give (unknown ids) comes back as null.
    /// </summary>
    public interface IInsightsHttpClient
    {
        /// <exception cref="System.IO.InvalidDataException">The service refuses the file as not gbXML.</exception>
        ModelFileResponse? UploadModel(string gbxmlPath);

        void DeleteModel(string modelFileId);

        ECSimulationResponse? SimulateEc(string modelFileId, string projectId, bool isAccWorkflow, int? cloudModelVersion);

        SubmitSimulationResponse? SimulateEnergy(string modelFileId, string projectId, string name, bool isAccWorkflow, string ecJobId);

        ModelResponse? GetModelInfo(string modelId);

        bool QueryFccStatus();

        bool GetLatestUserVersionOfCloudDocument(out int? version);
    }
}
