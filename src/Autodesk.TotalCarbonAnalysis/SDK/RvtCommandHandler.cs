using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.TotalCarbonAnalysis.Domain.RevitWrappers;

namespace Autodesk.TotalCarbonAnalysis.SDK
{
    /// <summary>
    /// Base of the add-in's commands: the host calls <see cref="Execute"/> and <see cref="IsCommandAvailable"/>,
    /// which hand on to the command's own methods and map its <see cref="CommandResult"/> to the host's <see cref="Result"/>.
    /// </summary>
    public abstract class RvtCommandHandler : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            return ExecuteRvtCommand(commandData, ref message, elements) switch
            {
                CommandResult.Succeeded => Result.Succeeded,
                CommandResult.Cancelled => Result.Cancelled,
                _ => Result.Failed
            };
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return IsRvtCommandAvailable(applicationData, selectedCategories);
        }

        public abstract CommandResult ExecuteRvtCommand(ExternalCommandData commandData, ref string message, ElementSet elements);

        public abstract string GetRvtCommandName();

        public abstract bool IsRvtCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }
}
