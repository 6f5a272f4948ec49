/*
 * Forwards title and instruction unchanged to Revit's static TaskDialog.Show behind an interface.
 */
using Autodesk.TotalCarbonAnalysis.Abstractions.RevitWrappers;
using RevitTaskDialog = Autodesk.Revit.UI.TaskDialog;

namespace Autodesk.TotalCarbonAnalysis.UI
{
    internal class TaskDialogWrapper : ITaskDialogWrapper
    {
        public void Show(string title, string mainInstruction)
        {
            RevitTaskDialog.Show(
                title,
                mainInstruction);
        }
    }
}
