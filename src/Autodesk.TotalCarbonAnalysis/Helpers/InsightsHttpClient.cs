/*
 * Talks to the analysis service over synchronous HTTP. It uploads a gbXML file and deletes it by
 * id, starts embodied-carbon and energy simulations, and reads a model, the settings flag and the
 * signed-in user's cloud-document versions. Every reply except those of DeleteModel and a 400 on
 * upload passes through Read, which maps 404 to null and throws on any other failure status.
 * Model-dependent values are read from the host's active document at call time: the workshared
 * flag and, in the cloud workflow, the project, folder and model URN. SimulateEnergy takes the id
 * of an earlier embodied-carbon job as ecJobId.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.TotalCarbonAnalysis.Abstractions;
using Autodesk.TotalCarbonAnalysis.Domain.Requests;
using Autodesk.TotalCarbonAnalysis.Domain.Responses;

namespace Autodesk.TotalCarbonAnalysis.Helpers
{
    /// <summary>
    /// Client of the analysis service at <c>{ForgeApiUrl}/{InsightForgeApiBasePath}/</c>; JSON in camelCase.
    /// In the cloud workflow the requests carry the active cloud document's ids.
    /// </summary>
    public sealed class InsightsHttpClient : IInsightsHttpClient
    {
        /// <summary>
        /// Web defaults write camelCase names and read names case-insensitively; this one instance
        /// serves every request body and reply.
        /// </summary>
        private static readonly JsonSerializerOptions _json = new(JsonSerializerDefaults.Web);
        private readonly HttpClient _client;
        private readonly UIApplication _uiApp;
        private readonly IRevitWebServices _revitWebSrv;

        public InsightsHttpClient(IConfig config, IRevitWebServices revitWebServices, UIApplication uiApp)
        {
            _client = new HttpClient { BaseAddress = new Uri($"{config.ForgeApiUrl.TrimEnd('/')}/{config.InsightForgeApiBasePath.Trim('/')}/") };
            _revitWebSrv = revitWebServices;
            _uiApp = uiApp;
        }

        /// <summary>
        /// Looked up on each use, so every request follows whichever document is active at that
        /// moment; with no active UI document this access throws NullReferenceException.
        /// </summary>
        private Document Doc => _uiApp.ActiveUIDocument!.Document;

        public ModelFileResponse? UploadModel(string gbxmlPath)
        {
            using var content = new ByteArrayContent(File.ReadAllBytes(gbxmlPath));
            // Only the file name, escaped, travels in the query: a path ending in My Model.xml
            // sends name=My%20Model.xml.
            using var request = new HttpRequestMessage(HttpMethod.Post, $"modelfiles?name={Uri.EscapeDataString(Path.GetFileName(gbxmlPath))}") { Content = content };
            using HttpResponseMessage response = _client.Send(request);
            // Checked before Read, which would otherwise throw HttpRequestException for a 400; a
            // 404 on upload still yields null.
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                throw new InvalidDataException($"The service refused {gbxmlPath} as gbXML.");
            }

            return Read<ModelFileResponse>(response);
        }

        public void DeleteModel(string modelFileId)
        {
            using var request = new HttpRequestMessage(HttpMethod.Delete, $"modelfiles/{Uri.EscapeDataString(modelFileId)}");
            // The response is disposed unread, so no status, 404 included, reaches the caller.
            _client.Send(request).Dispose();
        }

        public ECSimulationResponse? SimulateEc(string modelFileId, string projectId, bool isAccWorkflow, int? cloudModelVersion)
        {
            // IsWorkshared comes from the active document; TimelineVersion is whatever the caller
            // passed, null included.
            var simulation = new EmbodiedCarbonSimulation
            {
                ModelFileId = modelFileId,
                ProjectId = projectId,
                IsWorkshared = Doc.IsWorkshared,
                TimelineVersion = cloudModelVersion
            };
            // The three cloud ids are read from the document only in the cloud workflow; otherwise
            // they are not assigned here.
            if (isAccWorkflow)
            {
                simulation.AccProjectId = Doc.GetProjectId();
                simulation.AccFolderUrn = Doc.GetCloudFolderId(false);
                simulation.AccFileUrn = Doc.GetCloudModelUrn();
            }

            return Post<ECSimulationResponse>("simulations/ec", simulation);
        }

        public SubmitSimulationResponse? SimulateEnergy(string modelFileId, string projectId, string name, bool isAccWorkflow, string ecJobId)
        {
            // The uploaded file's id goes in ModelId and the embodied-carbon job id goes in
            // ModelInstanceModelId.
            var simulation = new EnergySimulation
            {
                ModelId = modelFileId,
                ProjectId = projectId,
                ModelInstanceModelId = ecJobId,
                Name = name
            };
            if (isAccWorkflow)
            {
                simulation.AccProjectId = Doc.GetProjectId();
                simulation.AccFolderUrn = Doc.GetCloudFolderId(false);
                simulation.AccFileUrn = Doc.GetCloudModelUrn();
            }

            return Post<SubmitSimulationResponse>("simulations/energy", simulation);
        }

        public ModelResponse? GetModelInfo(string modelId) => Get<ModelResponse>($"models/{Uri.EscapeDataString(modelId)}");

        public bool QueryFccStatus()
        {
            try
            {
                // Any exception counts as disabled, whether it comes from the network, a failure
                // status or unreadable JSON. A 404 or a reply without FormaConnectSettings also
                // gives false.
                return Get<FccSettingsResponse>("settings")?.FormaConnectSettings?.IsFccEnabled ?? false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool GetLatestUserVersionOfCloudDocument(out int? version)
        {
            string userId = _revitWebSrv.GetUserId();
            // Takes the highest version number among this user's versions of the active cloud
            // model. For example, versions 1 by u1, 3 by u2 and 2 by u1 give 2 for u1. Max over
            // nullable ints yields null for an empty sequence instead of throwing, so having no
            // own version, or getting a 404, returns false.
            version = Get<List<CloudDocumentVersion>>($"documents/{Uri.EscapeDataString(Doc.GetCloudModelUrn())}/versions")?
                .Where(v => v.UserId == userId)
                .Max(v => (int?)v.VersionNumber);
            return version is not null;
        }

        private T? Get<T>(string path) where T : class
        {
            using HttpResponseMessage response = _client.Send(new HttpRequestMessage(HttpMethod.Get, path));
            // Send blocks the calling thread until the reply arrives.
            return Read<T>(response);
        }

        private T? Post<T>(string path, object body) where T : class
        {
            // JsonContent.Create serializes the body with the same Web options, so request
            // property names are camelCase.
            using var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = JsonContent.Create(body, options: _json) };
            using HttpResponseMessage response = _client.Send(request);
            return Read<T>(response);
        }

        /// <returns>Null when the service does not know what was asked for.</returns>
        private static T? Read<T>(HttpResponseMessage response) where T : class
        {
            // Tested before EnsureSuccessStatusCode so that unknown ids surface as null rather
            // than as an exception.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }

            response.EnsureSuccessStatusCode();
            // Any other non-success status has already thrown HttpRequestException; a body that is
            // JSON null also deserializes to null.
            return JsonSerializer.Deserialize<T>(response.Content.ReadAsStream(), _json);
        }

        /// <summary>
        /// One entry of the versions reply; the Web options match versionNumber and userId despite
        /// the difference in casing.
        /// </summary>
        private sealed class CloudDocumentVersion
        {
            public int VersionNumber { get; set; }
            public string? UserId { get; set; }
        }
    }
}
