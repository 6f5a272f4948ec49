// The host's part, to try the add-in here: reads the .addin manifest that ships with the add-in, creates
// the class it names and starts it with one open document, then for each command class name read from
// standard input checks the command's availability, runs it and prints its result. The add-in's dialogs
// read their answers from the same input.
//   HostExample [--title Office] [--user alice] [--cloud] [--workshared] [--family]
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

string Option(string name, string fallback) => Array.IndexOf(args, name) is var i and >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;

static string Run(Func<Result> action)
{
    try
    {
        return action().ToString();
    }
    catch (Exception e)
    {
        return $"{e.GetType().Name}: {e.Message}";
    }
}

XElement addIn = XDocument.Load(Directory.GetFiles(AppContext.BaseDirectory, "*.addin").Single()).Root!.Element("AddIn")!;
Assembly assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, addIn.Element("Assembly")!.Value));
var application = (IExternalApplication)Activator.CreateInstance(assembly.GetType(addIn.Element("FullClassName")!.Value, true)!)!;

string title = Option("--title", "Office");
bool cloud = args.Contains("--cloud");
var document = new Document(new Autodesk.Revit.ApplicationServices.Application { LoginUserId = Option("--user", "alice") }, title)
{
    IsModelInCloud = cloud,
    IsWorkshared = args.Contains("--workshared"),
    IsFamilyDocument = args.Contains("--family"),
    CloudModelUrn = cloud ? $"urn:example:{title}" : string.Empty
};
var uiApp = new UIApplication(document.Application) { ActiveUIDocument = new UIDocument(document) };
var controlled = new UIControlledApplication(uiApp);

Console.WriteLine($"OnStartup: {Run(() => application.OnStartup(controlled))}");
while (Console.In.ReadLine() is { } line)
{
    if (string.IsNullOrWhiteSpace(line))
    {
        continue;
    }

    var command = (IExternalCommand)Activator.CreateInstance(assembly.GetType(line.Trim(), true)!)!;
    if (command is IExternalCommandAvailability availability && !availability.IsCommandAvailable(uiApp, new CategorySet()))
    {
        Console.WriteLine($"{line.Trim()}: unavailable");
        continue;
    }

    string message = string.Empty;
    Console.WriteLine($"{line.Trim()}: {Run(() => command.Execute(new ExternalCommandData(uiApp), ref message, new ElementSet()))}");
}

Console.WriteLine($"OnShutdown: {Run(() => application.OnShutdown(controlled))}");
