/*
 * Command outcome codes, with Succeeded as zero and thus the enum default.
 */
namespace Autodesk.TotalCarbonAnalysis.Domain.RevitWrappers;

public enum CommandResult
{
    Failed = -1,
    Succeeded = 0,
    Cancelled = 1
}
