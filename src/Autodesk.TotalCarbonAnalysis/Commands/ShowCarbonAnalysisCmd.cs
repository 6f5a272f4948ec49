using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.TotalCarbonAnalysis.DI;
using Autodesk.TotalCarbonAnalysis.Helpers;
using Autodesk.TotalCarbonAnalysis.Logic;
using Autodesk.TotalCarbonAnalysis.Properties;
using Autodesk.TotalCarbonAnalysis.Domain.RevitWrappers;
using Autodesk.TotalCarbonAnalysis.SDK;
using Autodesk.TotalCarbonAnalysis.Abstractions;

namespace Autodesk.TotalCarbonAnalysis.Commands
{
    /// <summary>
	/// Implements <see cref="RvtCommandHandler"/> overrides for <see cref="ShowCarbonAnalysisCmd"/> command.
	///<br><see cref="RvtCommandHandler.IsRvtCommandAvailable(UIApplication, CategorySet)"/> makes this command available only when the ActiveDocument is Not null, and it Not a Family Doc
	///and document has Valid Result Model. Opening Analysis from Family Doc results in the title bar showing as Analysis :Family Doc</br>
	///</summary>
    [Transaction(TransactionMode.Manual)]
	[Journaling(JournalingMode.NoCommandData)]
	internal sealed class ShowCarbonAnalysisCmd : RvtCommandHandler
    {
        /// <summary>
        /// This method launches the TCA Analysis
        /// Operations:
        /// 1. Get the required service from DI manager.
        /// 2. Execute it and return its result.
        /// </summary>
        /// <param name="commandData"></param>
        /// <param name="message"></param>
        /// <param name="elements"></param>
        /// <returns></returns>
        public override CommandResult ExecuteRvtCommand(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Get All Required services from DI manager
            if (!DiServicesManager.Instance.TryGetService(out ShowTotalCarbonAnalysis showTca))
            {
                // If the service cannot be resolved, the command reports failure without running
                // anything or setting a message.
                return CommandResult.Failed;
            }

            // The command's result comes entirely from the resolved service, including Cancelled
            // when the user backs out.
            return showTca.Execute();
        }

        /// <summary>
		/// Name used for the transaction of this command.
		/// </summary>
		public override string GetRvtCommandName() => Resources.StringTransactionViewAnalysis;

        /// <summary>
        /// Overriding base Method to control the Visibility and Availability of the Button that serves as Command Trigger
        /// </summary>
        /// <param name="applicationData"></param>
        /// <param name="selectedCategories"></param>
        /// <returns></returns>
        public override bool IsRvtCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // The button is enabled only for a non-family document with a non-empty result model
            // name; a missing active document disables it.
            return applicationData.ActiveUIDocument?.Document is Document doc && !doc.IsFamilyDocument &&
                    !string.IsNullOrEmpty(new RevitApiHelper(applicationData).GetResultModelName());
        }
    }
}
