using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.TotalCarbonAnalysis.Abstractions;
using Autodesk.TotalCarbonAnalysis.Commands;
using Autodesk.TotalCarbonAnalysis.DI;
using Autodesk.TotalCarbonAnalysis.Domain.Responses;
using Autodesk.TotalCarbonAnalysis.Domain.RevitWrappers;
using Autodesk.TotalCarbonAnalysis.Helpers;
using Autodesk.TotalCarbonAnalysis.Logic;
using Autodesk.TotalCarbonAnalysis.Properties;
using Autodesk.TotalCarbonAnalysis.UI;
using Xunit;
using RevitApplication = Autodesk.Revit.ApplicationServices.Application;

namespace Autodesk.TotalCarbonAnalysis.Tests;

/// <summary>The load, availability and view jobs, through the add-in's own container and the stand-in service.</summary>
public class JobTests(Server server) : IClassFixture<Server>
{
    [Fact]
    public void StartupRefusesAMissingHostAndVasari()
    {
        // An application whose product is Vasari, which startup must refuse.
        var vasari = new UIControlledApplication(new UIApplication(new RevitApplication { Product = Autodesk.Revit.ApplicationServices.ProductType.Vasari }));

        Assert.Equal(Result.Failed, new Application().OnStartup(null!));
        Assert.Equal(Result.Failed, new Application().OnStartup(vasari));
        // The refused application is not kept as the container's UI application.
        Assert.NotSame(vasari, DiServicesManager.RevitUIApp);
    }

    [Fact]
    public void ButtonsNeedAnOpenProjectAndViewNeedsStoredResults()
    {
        var none = new UIApplication(new RevitApplication());
        var family = Host.Open(family: true);
        var project = Host.Open();
        bool Run(UIApplication app) => new RunCarbonAnalysisCmd().IsCommandAvailable(app, new CategorySet());
        bool View(UIApplication app) => new ShowCarbonAnalysisCmd().IsCommandAvailable(app, new CategorySet());

        // With no active document, or a family document, neither command is available; a project
        // allows Run, and View only once a result is stored.
        Assert.False(Run(none) || View(none));
        Assert.False(Run(family) || View(family));
        Assert.True(Run(project));
        Assert.False(View(project));
        new RevitApiHelper(project).StoreSchemaData("alice", "job-1", "Office");
        Assert.True(View(project));
    }

    [Fact]
    public void RunCommandsServicesShareOneTransactionManager()
    {
        // Set first, since the container resolves services against this application.
        DiServicesManager.RevitUIApp = new UIControlledApplication(Host.Open());

        Assert.True(DiServicesManager.Instance.TryGetService(out GenerateInsightX _));
        Assert.True(DiServicesManager.Instance.TryGetService(out RevitTransactionManager first));
        Assert.True(DiServicesManager.Instance.TryGetService(out RevitTransactionManager second));
        // Two resolves give the same instance, so the commands and the run share one transaction
        // manager.
        Assert.Same(first, second);
    }

    /// <summary>A run's stored values, made as GenerateInsightX.StartSimulation makes them.</summary>
    private UIApplication StoredRun(bool cloud, string storedUser = "alice", string? jobId = null)
    {
        var app = Host.Open(cloud: cloud);
        DiServicesManager.RevitUIApp = new UIControlledApplication(app);
        Assert.True(DiServicesManager.Instance.TryGetService(out IInsightsHttpClient client));
        // A fresh temporary folder for each call keeps the Office.xml files apart.
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Office.xml");
        File.WriteAllText(path, "<gbXML/>");
        // The upload gives a model file id; SimulateEc is called with an empty project id and no
        // cloud version, and its job id is stored unless jobId overrides it.
        ECSimulationResponse ec = client.SimulateEc(client.UploadModel(path)!.Id!, string.Empty, cloud, null)!;
        new RevitApiHelper(app).StoreSchemaData(storedUser, jobId ?? ec.Id!, "Office");
        return app;
    }

    private static Result View(UIApplication app)
    {
        string message = string.Empty;
        return new ShowCarbonAnalysisCmd().Execute(new ExternalCommandData(app), ref message, new ElementSet());
    }

    [Fact]
    public void ViewResultsOpensTheAnalysisInTheBrowser()
    {
        using var config = Host.AddInConfig(server.Url, server.Url + "/viewer/");
        string browser = Host.Browser();
        var app = StoredRun(cloud: false);
        // No answers: any dialog meets end of input and takes its default button.
        Host.Dialogs();

        Assert.Equal(Result.Succeeded, View(app));
        string modelId = new RevitApiHelper(app).GetResultModelId();
        // For example, with a stored job id J the browser should get <server>/viewer/projects/<hex
        // id>/models/J.
        Assert.Matches($"^{server.Url}/viewer/projects/[0-9a-f]+/models/{modelId}$", Host.Opened(browser));
    }

    [Theory]
    [InlineData("bob", null, false, nameof(Resources.StringViewWrongUser))]
    [InlineData("alice", "unknown-job", false, nameof(Resources.StringViewNoModelFound))]
    [InlineData("alice", null, true, nameof(Resources.StringStoredStandaloneAnalysisIsInvalid))]
    public void ViewResultsRefusesAnotherUserAnUnknownModelAndTheOtherMode(string storedUser, string? jobId, bool openInCloud, string dialog)
    {
        using var config = Host.AddInConfig(server.Url, server.Url + "/viewer/");
        string browser = Host.Browser();
        var app = StoredRun(cloud: false, storedUser, jobId);
        if (openInCloud)
        {
            // The same stored run, read from a cloud copy of the document.
            var cloud = Host.Open(cloud: true);
            // The same job id is stored on the cloud document, and the container is switched so
            // services read from it.
            new RevitApiHelper(cloud).StoreSchemaData(storedUser, new RevitApiHelper(app).GetResultModelId(), "Office");
            DiServicesManager.RevitUIApp = new UIControlledApplication(cloud);
            app = cloud;
        }

        var output = Host.Dialogs();
        Assert.Equal(Result.Failed, View(app));
        Assert.Contains(Resources.ResourceManager.GetString(dialog)!, output.ToString());
        // Host.Browser made a new empty log, which stays empty when nothing is opened.
        Assert.Equal(string.Empty, File.ReadAllText(browser));
    }

    /// <summary>
    /// Only GetModelInfo answers; every other call throws NotSupportedException, so the test fails
    /// if the view path reaches one.
    /// </summary>
    private sealed class FixedModelClient(string analysisUri) : IInsightsHttpClient
    {
        public ModelResponse? GetModelInfo(string modelId) => new() { Id = modelId, ModelAnalysisUri = analysisUri, ModelEcAnalysisUri = "projects/p/models/m" };
        public ModelFileResponse? UploadModel(string gbxmlPath) => throw new NotSupportedException();
        public void DeleteModel(string modelFileId) => throw new NotSupportedException();
        public ECSimulationResponse? SimulateEc(string modelFileId, string projectId, bool isAccWorkflow, int? cloudModelVersion) => throw new NotSupportedException();
        public SubmitSimulationResponse? SimulateEnergy(string modelFileId, string projectId, string name, bool isAccWorkflow, string ecJobId) => throw new NotSupportedException();
        public bool QueryFccStatus() => throw new NotSupportedException();
        public bool GetLatestUserVersionOfCloudDocument(out int? version) => throw new NotSupportedException();
    }

    [Theory]
    [InlineData("https://carbon.autodesk.com/projects/p/models/m", CommandResult.Succeeded)]
    [InlineData("http://127.0.0.1:1/projects/p/models/m", CommandResult.Succeeded)]
    [InlineData("http://carbon.autodesk.com/projects/p/models/m", CommandResult.Failed)]
    [InlineData("https://carbon.example.com/projects/p/models/m", CommandResult.Failed)]
    [InlineData("https://evilautodesk.com/projects/p/models/m", CommandResult.Failed)]
    [InlineData("file:///etc/passwd", CommandResult.Failed)]
    public void OnlyLoopbackOrHttpsInTheTrustedDomainIsOpened(string analysisUri, CommandResult expected)
    {
        string browser = Host.Browser();
        var app = Host.Open();
        var helper = new RevitApiHelper(app);
        helper.StoreSchemaData("alice", "job-1", "Office");
        Host.Dialogs();
        var show = new ShowTotalCarbonAnalysis(new Logger(), new FixedModelClient(analysisUri), new TestConfig(server.Url),
            new RevitWebServices(app), helper, new TaskDialogWrapper(), app);

        Assert.Equal(expected, show.Execute());
        if (expected == CommandResult.Succeeded)
        {
            // The address must reach the browser exactly as the service gave it.
            Assert.Equal(analysisUri, Host.Opened(browser));
        }
        else
        {
            Assert.Equal(string.Empty, File.ReadAllText(browser));
        }
    }
}
