/*
 * Exercises InsightsHttpClient against the shared Server fixture, whose URL reaches each client
 * through TestConfig, with a Revit host from Host.Open. The round-trip test has to call upload, EC
 * simulation, energy simulation and model info in that order, because each call takes ids returned
 * by an earlier one. The other tests pin how failures surface: a null result, an
 * InvalidDataException, or false.
 */
using Autodesk.TotalCarbonAnalysis.Helpers;
using Autodesk.TotalCarbonAnalysis.Domain.Responses;
using Xunit;

namespace Autodesk.TotalCarbonAnalysis.Tests;

public class ServiceTests(Server server) : IClassFixture<Server>
{
    private static string Gbxml(string content)
    {
        // A fresh temp subdirectory per call lets the fixed name Office.xml be reused without
        // clashing.
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Office.xml");
        File.WriteAllText(path, content);
        return path;
    }

    private InsightsHttpClient Client(Autodesk.Revit.UI.UIApplication app) =>
        new(new TestConfig(server.Url), new RevitWebServices(app), app);

    /// <summary>
    /// Local mode expects no suffix; cloud mode appends /model, so project p and model m give
    /// projects/p/models/m/model.
    /// </summary>
    [Theory]
    [InlineData(false, "")]
    [InlineData(true, "/model")]
    public void RunRoundTripGivesTheViewerPathOfItsMode(bool cloud, string ending)
    {
        var app = Host.Open(cloud: cloud);
        var client = Client(app);

        ModelFileResponse upload = client.UploadModel(Gbxml("<gbXML xmlns=\"http://www.gbxml.org/schema\"/>"))!;
        // The first run passes an empty project id, and the project id is taken from the response.
        ECSimulationResponse ec = client.SimulateEc(upload.Id!, string.Empty, cloud, null)!;
        SubmitSimulationResponse energy = client.SimulateEnergy(upload.Id!, ec.ProjectId!, "Office", cloud, ec.Id!)!;
        ModelResponse model = client.GetModelInfo(ec.Id!)!;

        Assert.Equal(ec.Id, energy.Model!.Id);
        Assert.Equal($"projects/{ec.ProjectId}/models/{ec.Id}{ending}", Utils.GetAnalysisUri(model));
        Assert.False(Utils.isPreviousAnalysisInvalid(app.Doc(), model, cloud));
        // A second run reuses the project of the first.
        Assert.Equal(ec.ProjectId, client.SimulateEc(upload.Id!, ec.ProjectId!, cloud, null)!.ProjectId);
    }

    [Fact]
    public void UploadThatIsNotGbxmlThrowsInvalidData()
    {
        var client = Client(Host.Open());
        Assert.Throws<InvalidDataException>(() => client.UploadModel(Gbxml("<html/>")));
        Assert.Throws<InvalidDataException>(() => client.UploadModel(Gbxml("not xml")));
    }

    [Fact]
    public void UnknownIdsAndDeletedFilesGiveNull()
    {
        var client = Client(Host.Open());
        // A gbXML root without the namespace is accepted here, unlike the html root rejected
        // above.
        string fileId = client.UploadModel(Gbxml("<gbXML/>"))!.Id!;
        ECSimulationResponse ec = client.SimulateEc(fileId, string.Empty, false, null)!;

        Assert.Null(client.GetModelInfo("unknown"));
        Assert.Null(client.GetModelInfo(string.Empty));
        Assert.Null(client.SimulateEc(fileId, "unknown-project", false, null));
        Assert.Null(client.SimulateEnergy(fileId, "unknown-project", "Office", false, ec.Id!));
        // After deletion, the same file id makes SimulateEc return null.
        client.DeleteModel(fileId);
        Assert.Null(client.SimulateEc(fileId, string.Empty, false, null));
    }

    [Fact]
    public void SettingsFlagIsReadAndAnUnreachableServiceCountsAsOff()
    {
        var app = Host.Open();
        // This second server reports the flag as off and is disposed when the test ends.
        using var offServer = new Server(false);

        Assert.True(Client(app).QueryFccStatus());
        Assert.False(new InsightsHttpClient(new TestConfig(offServer.Url), new RevitWebServices(app), app).QueryFccStatus());
        // Nothing answers on loopback port 1, and that gives false instead of an exception.
        Assert.False(new InsightsHttpClient(new TestConfig("http://127.0.0.1:1"), new RevitWebServices(app), app).QueryFccStatus());
    }

    [Fact]
    public void LatestVersionIsTheSignedInUsersHighest()
    {
        Assert.True(Client(Host.Open(user: "alice", cloud: true)).GetLatestUserVersionOfCloudDocument(out int? version));
        Assert.Equal(7, version);
        // With this user the lookup fails, returning false and leaving version null.
        Assert.False(Client(Host.Open(user: "carol", cloud: true)).GetLatestUserVersionOfCloudDocument(out version));
        Assert.Null(version);
    }
}
