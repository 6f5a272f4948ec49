// Stand-in for the analysis service: an HttpListener server that keeps model files, projects,
// models and simulations in memory. Uploads must be gbXML documents; the settings flag and the
// cloud documents' versions are what it was started with. It runs no real analysis.
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Autodesk.TotalCarbonAnalysis.Domain.Requests;
using Autodesk.TotalCarbonAnalysis.Domain.Responses;

namespace InsightServer;

public sealed class InsightServer : IDisposable
{
    private static readonly JsonSerializerOptions _json = new(JsonSerializerDefaults.Web);
    private readonly HttpListener _listener = new();
    private readonly string _basePath;
    private readonly bool _fccEnabled;
    private readonly JsonObject _versions;
    private readonly object _lock = new();
    private readonly Dictionary<string, string> _modelFileNames = new();
    private readonly HashSet<string> _projects = new();
    private readonly Dictionary<string, ModelResponse> _models = new();
    private readonly Dictionary<string, SubmitSimulationResponse> _energySimulations = new();

    /// <param name="prefix">Where it listens, such as http://127.0.0.1:5080/insight/.</param>
    /// <param name="fccEnabled">The flag that GET settings answers.</param>
    /// <param name="versionsFile">JSON object mapping each cloud document URN to its versions ({versionNumber, userId}).</param>
    public InsightServer(string prefix, bool fccEnabled, string? versionsFile)
    {
        prefix = prefix.EndsWith('/') ? prefix : prefix + "/";
        _listener.Prefixes.Add(prefix);
        _basePath = new Uri(prefix).AbsolutePath;
        _fccEnabled = fccEnabled;
        _versions = versionsFile is null ? new JsonObject() : JsonNode.Parse(File.ReadAllText(versionsFile))!.AsObject();
    }

    public void Start()
    {
        _listener.Start();
        Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }

                _ = Task.Run(() => Handle(context));
            }
        });
    }

    public void Dispose() => _listener.Close();

    private void Handle(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        string path = request.RawUrl!.Split('?')[0];
        string[] parts = path[Math.Min(_basePath.Length, path.Length)..].Split('/', StringSplitOptions.RemoveEmptyEntries)
            .Select(Uri.UnescapeDataString).ToArray();
        (int status, object? body) = (request.HttpMethod, parts) switch
        {
            ("POST", ["modelfiles"]) => Upload(request.QueryString["name"] ?? "model.xml", request.InputStream),
            ("DELETE", ["modelfiles", var id]) => Delete(id),
            ("POST", ["simulations", "ec"]) => SimulateEc(Read<EmbodiedCarbonSimulation>(request)),
            ("POST", ["simulations", "energy"]) => SimulateEnergy(Read<EnergySimulation>(request)),
            ("GET", ["models", var id]) => GetModel(id),
            ("GET", ["settings"]) => (200, new FccSettingsResponse { FormaConnectSettings = new FormaConnectSettings { IsFccEnabled = _fccEnabled } }),
            ("GET", ["documents", var urn, "versions"]) => _versions[urn] is JsonNode versions ? (200, versions) : (404, null),
            _ => (404, null)
        };

        context.Response.StatusCode = status;
        if (body is not null)
        {
            context.Response.ContentType = "application/json";
            JsonSerializer.Serialize(context.Response.OutputStream, body, body.GetType(), _json);
        }

        context.Response.Close();
    }

    private (int, object?) Upload(string name, Stream content)
    {
        try
        {
            if (XDocument.Load(content).Root?.Name.LocalName != "gbXML")
            {
                return (400, null);
            }
        }
        catch (System.Xml.XmlException)
        {
            return (400, null);
        }

        string id = NewId();
        lock (_lock)
        {
            _modelFileNames[id] = name;
        }

        return (200, new ModelFileResponse { Id = id, Name = name });
    }

    private (int, object?) Delete(string id)
    {
        lock (_lock)
        {
            return (_modelFileNames.Remove(id) ? 204 : 404, null);
        }
    }

    private (int, object?) SimulateEc(EmbodiedCarbonSimulation simulation)
    {
        lock (_lock)
        {
            if (!_modelFileNames.TryGetValue(simulation.ModelFileId, out string? name) || !KnownOrNewProject(simulation.ProjectId, out string projectId))
            {
                return (404, null);
            }

            string id = NewId();
            // Viewer paths are relative to the web app; collaborative analyses end in /model.
            var model = new ModelResponse
            {
                Id = id,
                Name = name,
                ProjectId = projectId,
                Type = "ec",
                CreatedAt = DateTime.UtcNow,
                UseSiUnits = true,
                LmvStatus = "pending",
                ModelEcAnalysisUri = $"projects/{projectId}/models/{id}" + (string.IsNullOrEmpty(simulation.AccFileUrn) ? string.Empty : "/model"),
                ModelAnalysisUri = string.Empty,
                AccFileUrn = simulation.AccFileUrn
            };
            _models[id] = model;
            return (200, new ECSimulationResponse
            {
                Id = id,
                ProjectId = projectId,
                ModelEcAnalysisUri = model.ModelEcAnalysisUri,
                Type = model.Type,
                Name = name,
                CreatedAt = model.CreatedAt.Value,
                UseSiUnits = model.UseSiUnits,
                LmvStatus = model.LmvStatus
            });
        }
    }

    private (int, object?) SimulateEnergy(EnergySimulation simulation)
    {
        lock (_lock)
        {
            if (!_modelFileNames.ContainsKey(simulation.ModelId) || !_projects.Contains(simulation.ProjectId) || !_models.ContainsKey(simulation.ModelInstanceModelId))
            {
                return (404, null);
            }

            var response = new SubmitSimulationResponse
            {
                Id = NewId(),
                Name = simulation.Name,
                CreatedAt = DateTime.UtcNow,
                Model = new ModelSimulationInfo { Id = simulation.ModelInstanceModelId }
            };
            _energySimulations[response.Id] = response;
            return (200, response);
        }
    }

    private bool KnownOrNewProject(string requested, out string projectId)
    {
        if (string.IsNullOrEmpty(requested))
        {
            projectId = NewId();
            _projects.Add(projectId);
            return true;
        }

        projectId = requested;
        return _projects.Contains(requested);
    }

    private (int, object?) GetModel(string id)
    {
        lock (_lock)
        {
            return _models.TryGetValue(id, out ModelResponse? model) ? (200, model) : (404, null);
        }
    }

    private static T Read<T>(HttpListenerRequest request) => JsonSerializer.Deserialize<T>(request.InputStream, _json)!;

    private static string NewId() => Guid.NewGuid().ToString("N");
}
