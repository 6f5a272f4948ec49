/*
 * Contract for a parameterless command that reports its outcome as a CommandResult.
 */
using Autodesk.TotalCarbonAnalysis.Domain.RevitWrappers;

namespace Autodesk.TotalCarbonAnalysis.Abstractions
{
    public interface IInternalCommand
    {
        CommandResult Execute();
    }
}
