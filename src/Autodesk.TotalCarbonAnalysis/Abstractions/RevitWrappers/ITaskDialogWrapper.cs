/*
 * Shows a message made of a title and a main instruction.
 */
namespace Autodesk.TotalCarbonAnalysis.Abstractions.RevitWrappers
{
    public interface ITaskDialogWrapper
    {
        void Show(string title, string mainInstruction);
    }
}
