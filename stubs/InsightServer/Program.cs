// Starts the stand-in analysis service:
//   InsightServer <prefix> [--fcc-enabled] [--versions <file.json>]
using InsightServer;

if (args.Length == 0)
{
    Console.Error.WriteLine("usage: InsightServer <prefix, e.g. http://127.0.0.1:5080/insight/> [--fcc-enabled] [--versions <file.json>]");
    return 2;
}

int versionsAt = Array.IndexOf(args, "--versions");
using var server = new InsightServer.InsightServer(args[0], args.Contains("--fcc-enabled"), versionsAt > 0 ? args[versionsAt + 1] : null);
server.Start();
Console.WriteLine($"Listening on {args[0]}");
Thread.Sleep(Timeout.Infinite);
return 0;
