/*
 * Log sink with separate entries for information and for exception messages.
 */
namespace Autodesk.TotalCarbonAnalysis.Abstractions
{
    public interface ILogger
    {
        void LogInfo(string message);

        void LogException(string message);
    }
}
