using System.IO;
using Autodesk.TotalCarbonAnalysis.Abstractions;

namespace Autodesk.TotalCarbonAnalysis.Helpers
{
    /// <summary>
    /// Appends each entry, with its time and level, to the add-in's log file in the temp folder.
    /// </summary>
    public sealed class Logger : ILogger
    {
        private static readonly object _lock = new();

        private static readonly string _logFilePath = Path.Combine(Path.GetTempPath(), "Autodesk.TotalCarbonAnalysis.log");

        public void LogInfo(string message) => Append("INFO", message);

        public void LogException(string message) => Append("ERROR", message);

        private static void Append(string level, string message)
        {
            lock (_lock)
            {
                File.AppendAllText(_logFilePath, $"{DateTime.Now:O} {level} {message}{Environment.NewLine}");
            }
        }
    }
}
