using System.Net;
using System.Net.Sockets;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.TotalCarbonAnalysis.Abstractions;
using Xunit;
using RevitApplication = Autodesk.Revit.ApplicationServices.Application;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Autodesk.TotalCarbonAnalysis.Tests;

/// <summary>The host's part in the tests: an application with one open document, dialogs answered from a script.</summary>
internal static class Host
{
    /// <summary>
    /// Given to cloud documents by Open and used as the key of the Server's version list, so the
    /// two match.
    /// </summary>
    public const string CloudUrn = "urn:adsk.wipprod:dm.lineage:doc-1";

    public static UIApplication Open(string user = "alice", bool cloud = false, bool family = false, bool workshared = false)
    {
        var document = new Document(new RevitApplication { LoginUserId = user }, "Office")
        {
            IsFamilyDocument = family,
            IsModelInCloud = cloud,
            IsWorkshared = workshared,
            CloudModelUrn = cloud ? CloudUrn : string.Empty,
            CloudProjectId = cloud ? "b.project-1" : string.Empty,
            CloudFolderId = cloud ? "urn:folder-1" : string.Empty
        };
        return new UIApplication(document.Application) { ActiveUIDocument = new UIDocument(document) };
    }

    public static Document Doc(this UIApplication app) => app.ActiveUIDocument!.Document;

    /// <summary>Points the add-in at these addresses through its dll.config until disposed.</summary>
    public static IDisposable AddInConfig(string forgeApiUrl, string insightXUrl)
    {
        // The assembly path plus ".config", so an add-in at X.dll is pointed at X.dll.config.
        string path = typeof(Helpers.AppConfig).Assembly.Location + ".config";
        File.WriteAllText(path, $"""
            <?xml version="1.0" encoding="utf-8"?>
            <configuration>
              <appSettings>
                <add key="ForgeApiUrl" value="{forgeApiUrl}" />
                <add key="InsightForgeApiBasePath" value="insight" />
                <add key="InsightXUrl" value="{insightXUrl}" />
              </appSettings>
            </configuration>
            """);
        return new Deletion(path);
    }

    /// <summary>Puts the browser stand-in first on PATH; returns the file that it writes the opened addresses to.</summary>
    public static string Browser()
    {
        string root = AppContext.BaseDirectory;
        // Climbs from the test output folder until an ancestor has stubs/browser; with none, the
        // root's parent is null and Path.Combine throws.
        while (!Directory.Exists(Path.Combine(root, "stubs", "browser")))
        {
            root = Path.GetDirectoryName(root)!;
        }

        Environment.SetEnvironmentVariable("PATH", Path.Combine(root, "stubs", "browser") + ":" + Environment.GetEnvironmentVariable("PATH"));
        string log = Path.GetTempFileName();
        Environment.SetEnvironmentVariable("BROWSER_LOG", log);
        return log;
    }

    public static string Opened(string browserLog)
    {
        // Waits at most 100 × 100 ms, about 10 s, for the log to get content, then reads whatever
        // is there, possibly nothing.
        for (int i = 0; i < 100 && new FileInfo(browserLog).Length == 0; i++)
        {
            Thread.Sleep(100);
        }

        return File.ReadAllText(browserLog).Trim();
    }

    /// <summary>Answers the next dialogs with these button names and returns what they print.</summary>
    public static StringWriter Dialogs(params string[] answers)
    {
        var output = new StringWriter();
        Console.SetOut(output);
        // Each dialog reads one line, so answers are used in order; once they run out ReadLine
        // gives null and the default button is taken.
        Console.SetIn(new StringReader(string.Join('\n', answers)));
        return output;
    }
}

internal sealed class Deletion(string path) : IDisposable
{
    public void Dispose() => File.Delete(path);
}

/// <summary>
/// The fixed base path matches the "/insight/" prefix that Server mounts the service under.
/// </summary>
internal sealed record TestConfig(string ForgeApiUrl, string InsightXUrl = "https://carbon.autodesk.com/") : IConfig
{
    public string InsightForgeApiBasePath => "insight";
}

/// <summary>The stand-in service on a free loopback port.</summary>
public sealed class Server : IDisposable
{
    private readonly InsightServer.InsightServer _server;

    public Server() : this(true)
    {
    }

    internal Server(bool fccEnabled)
    {
        // Port 0 lets the system pick a free port; the probe is stopped so the service can bind
        // that port next.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
        probe.Stop();
        string versions = Path.GetTempFileName();
        // The doubled dollar signs keep single braces literal JSON: alice has versions 3 and 7 of
        // the cloud document, bob has 9.
        File.WriteAllText(versions, $$"""{"{{Host.CloudUrn}}": [{"versionNumber": 3, "userId": "alice"}, {"versionNumber": 7, "userId": "alice"}, {"versionNumber": 9, "userId": "bob"}]}""");
        _server = new InsightServer.InsightServer(Url + "/insight/", fccEnabled, versions);
        _server.Start();
    }

    public string Url { get; }

    public void Dispose() => _server.Dispose();
}
