/*
 * Resolves the analysis and the transaction manager from the add-in's container, runs the
 * analysis, then passes its result to the manager. The base class maps the returned CommandResult
 * to the host's Result.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.TotalCarbonAnalysis.DI;
using Autodesk.TotalCarbonAnalysis.Logic;
using Autodesk.TotalCarbonAnalysis.Properties;
using Autodesk.TotalCarbonAnalysis.Domain.RevitWrappers;
using Autodesk.TotalCarbonAnalysis.SDK;

namespace Autodesk.TotalCarbonAnalysis.Commands
{
    /// <summary>
    /// Runs the carbon analysis through <see cref="GenerateInsightX"/>, then ends the transaction group that it
    /// leaves open: committed on success, rolled back otherwise. Available for an open, non-family document.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Journaling(JournalingMode.NoCommandData)]
    internal sealed class RunCarbonAnalysisCmd : RvtCommandHandler
    {
        public override CommandResult ExecuteRvtCommand(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // If either service cannot be resolved, the command fails before the analysis starts,
            // so no transaction group has been opened and none needs ending.
            if (!DiServicesManager.Instance.TryGetService(out GenerateInsightX generateInsightX) ||
                !DiServicesManager.Instance.TryGetService(out RevitTransactionManager transactionManager))
            {
                return CommandResult.Failed;
            }

            CommandResult result = generateInsightX.Execute();
            // The manager is registered as a singleton, so this is the same instance
            // GenerateInsightX used to open the group. The group is ended on every result, cancel
            // and failure included.
            transactionManager.End(result);
            return result;
        }

        public override string GetRvtCommandName() => Resources.StringTransactionRunAnalysis;

        public override bool IsRvtCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // With no active UI document, the null-conditional gives null and the pattern fails,
            // so the command reports itself unavailable rather than throwing.
            return applicationData.ActiveUIDocument?.Document is Document doc && !doc.IsFamilyDocument;
        }
    }
}
