/*
 * Prepares the active Revit document for a carbon analysis and submits it to the insights service.
 * Execute runs one path: it chooses a cloud or local preparation from doc.IsModelInCloud, exports
 * gbXML, optionally shows a first-use dialog, and then uploads the file and starts the carbon and
 * energy simulations. Any step that does not return Succeeded ends the run with that result. The
 * shared RevitTransactionManager is started inside the preparation step before the energy analysis
 * model is created. After a successful submission, the injected ShowTotalCarbonAnalysis command
 * can open the results.
 */
namespace Autodesk.TotalCarbonAnalysis.Logic
{
    using System;
    using System.IO;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Analysis;
    using Autodesk.Revit.UI;
    using Autodesk.TotalCarbonAnalysis.Abstractions;
    using Autodesk.TotalCarbonAnalysis.Abstractions.RevitWrappers;
    using Autodesk.TotalCarbonAnalysis.Domain.Responses;
    using Autodesk.TotalCarbonAnalysis.Domain.RevitWrappers;
    using Autodesk.TotalCarbonAnalysis.DI;
    using Autodesk.TotalCarbonAnalysis.Helpers;
    using Autodesk.TotalCarbonAnalysis.Properties;
    using Autodesk.TotalCarbonAnalysis.UI;

    public class GenerateInsightX : IInternalCommand
    {
        /// <summary>
        /// The CreateEam and CreateGbxml failure dialogs both use this help id.
        /// </summary>
        private const string _helpIdFailCreatingEAM = "TaskDialog_CarbonAnalysis_FailCreatingEAM";
        private const string _helpIdCreateEAM = "TaskDialog_SystemsAnalysis_RequireEAM";
        private const string _helpIdUpdateEAM = "TaskDialog_SystemsAnalysis_ExistingEAM";

        private readonly UIApplication _uiApp;
        private readonly ILogger _logger;
        private readonly IInsightsHttpClient _httpClient;
        private readonly ShowTotalCarbonAnalysis _showAnalysis;
        private readonly IRevitWebServices _revitWebSrv;
        private readonly IRevitApiHelper _revitApiHelper;
        /// <summary>
        /// Both preparation paths start this manager before creating the energy analysis model. The
        /// cloud path ends it to save the model and then starts it again.
        /// </summary>
        private readonly RevitTransactionManager _revitTransactionManager;

        public CommandResult Execute()
        {
            return SendToInsightX();
        }

        public GenerateInsightX(UIApplication uiApp, ILogger logger, IInsightsHttpClient httpClient, ShowTotalCarbonAnalysis showAnalysisCmd, IRevitWebServices revitWebServices, IRevitApiHelper revitApiHelper, RevitTransactionManager revitTransactionManager)
        {
            _uiApp = uiApp;
            _logger = logger;
            _httpClient = httpClient;
            _showAnalysis = showAnalysisCmd;
            _revitWebSrv = revitWebServices;
            _revitApiHelper = revitApiHelper;
            _revitTransactionManager = revitTransactionManager;
        }

        private CommandResult SendToInsightX()
        {
            var doc = _uiApp.ActiveUIDocument.Document;
            // A missing document is treated as a cancel, so no error dialog is shown.
            if (doc == null)
            {
                return CommandResult.Cancelled;
            }

            // The same flag chooses the preparation path here and is passed on to StartSimulation.
            var isAccWorkflowEnabled = doc.IsModelInCloud;

            CommandResult result;
            if (isAccWorkflowEnabled)
            {
                result = PrepareCloudModel(doc);
            }
            else
            {
                result = PrepareLocalModel(doc);
            }

            if (result != CommandResult.Succeeded)
            {
                return result;
            }

            var modelName = doc.Title;
            // CreateGbxml returns null after it has already shown its own failure dialog, so only
            // Failed is returned here.
            string gbxmlPath = CreateGbxml(modelName);
            if (string.IsNullOrEmpty(gbxmlPath))
            {
                return CommandResult.Failed;
            }

            // ShowDialog returns a bool?, so only an explicit false cancels. A null result
            // continues to the upload.
            if (Properties.Settings.Default.FirstExperience)
            {
                var insightFirstExperienceDialog = new InsightFirstExperienceDialog(doc);
                if (insightFirstExperienceDialog.ShowDialog() == false)
                {
                    return CommandResult.Cancelled;
                }
            }

            return StartSimulation(modelName, gbxmlPath, isAccWorkflowEnabled);
        }

        private CommandResult PrepareLocalModel(Document doc)
        {
            // Only the out result is checked; the bool returned by IsAccModeEnabled is ignored on
            // this path.
            Utils.IsAccModeEnabled(doc, true, out CommandResult isAccEnabledCommandResult);
            if (isAccEnabledCommandResult != CommandResult.Succeeded)
            {
                return isAccEnabledCommandResult;
            }

            EnergyAnalysisDetailModel energyModel = EnergyAnalysisDetailModel.GetMainEnergyAnalysisDetailModel(doc);

            // If no main energy model exists, the user can create one (true) or cancel (null). If
            // one exists, the user can keep it (false), rebuild it (true) or cancel (null). Only
            // true leads to CreateEam.
            bool? shouldCreateEnergyOrSystemModelOrCancel = CreateEamUserInput(energyModel != null);
            if (shouldCreateEnergyOrSystemModelOrCancel == null)
            {
                return CommandResult.Cancelled;
            }

            // Start the second transaction: Run EAM.
            if (!_revitTransactionManager.Start(doc, Resources.StringTransactionRunAnalysis))
            {
                return CommandResult.Failed;
            }

            // A failed creation reports Cancelled rather than Failed, since CreateEam has already
            // shown its own error dialog.
            if (shouldCreateEnergyOrSystemModelOrCancel.Value && CreateEam(doc, true) != CommandResult.Succeeded)
            {
                return CommandResult.Cancelled;
            }

            return CommandResult.Succeeded;
        }

        /// <summary>
        /// Workshared cloud models must pass the reload-latest dialog and reload. Non-workshared
        /// ones must have ACC mode enabled. After that, the model is always treated as having no
        /// energy model, so the user is only offered a fresh creation.
        /// </summary>
        private CommandResult PrepareCloudModel(Document doc)
        {
            CommandResult result;
            // For worksharing environment, asks the user to reload latest if existing.
            if (doc.IsWorkshared)
            {
                result = Utils.ShowReloadLatestDialog();
                if (result != CommandResult.Succeeded)
                {
                    return result;
                }

                if (!Utils.ReloadLatestIfNeeded(doc))
                {
                    return CommandResult.Cancelled;
                }
            }
            else
            {
                // ACC Mode must be enabled for Cloud non-worksharing models
                Utils.IsAccModeEnabled(doc, true, out result);
                if (result != CommandResult.Succeeded)
                {
                    return result;
                }
            }

            // Reachability is recorded before any dialog or model creation, so the later notice
            // reflects the state when the user started the command.
            bool prevIsAccessible = _httpClient.QueryFccStatus();

            bool? shouldCreateEnergyOrSystemModelOrCancel = CreateEamUserInput(false);
            // GetValueOrDefault maps both null (Cancel) and false (the dialog closed another way)
            // to Cancelled.
            if (!shouldCreateEnergyOrSystemModelOrCancel.GetValueOrDefault())
            {
                return CommandResult.Cancelled;
            }

            // Start the second transaction: Run EAM.
            if (!_revitTransactionManager.Start(doc, Resources.StringTransactionRunAnalysis))
            {
                return CommandResult.Failed;
            }

            // The completion dialog is suppressed here; the save-to-cloud dialog follows instead.
            if (CreateEam(doc, false) != CommandResult.Succeeded)
            {
                return CommandResult.Cancelled;
            }

            // Notify the user that Forma Carbon Insights was unreachable when they attempted to start this analysis.
            // Lets them know that the analysis will begin once Forma Carbon Insights is available again.
            if (!prevIsAccessible)
            {
                result = Utils.ShowFccIsAvailableDialog();
                if (result != CommandResult.Succeeded)
                {
                    return result;
                }
            }

            result = Utils.ShowSaveToCloudDialog(doc);
            if (result != CommandResult.Succeeded)
            {
                return result;
            }

            // The manager's transaction is ended before SaveToCloud, so the save runs between End
            // and a new Start.
            if (!_revitTransactionManager.End(CommandResult.Succeeded))
            {
                return CommandResult.Failed;
            }

            Utils.SaveToCloud(doc);

            // Restarting leaves a manager transaction open on success, as the local path does.
            if (!_revitTransactionManager.Start(doc, Resources.StringTransactionRunAnalysis))
            {
                return CommandResult.Failed;
            }

            return CommandResult.Succeeded;
        }

        /// <summary>
        /// Returns true to create or rebuild the model, false to keep the existing one or when the
        /// create dialog returns an unexpected result, and null to cancel. For example, with no
        /// model and Cancel pressed the result is null; with a model and the second link chosen it
        /// is true.
        /// </summary>
        private bool? CreateEamUserInput(bool energyModelExists)
        {
            if (!energyModelExists)
            {
                var task = new TaskDialog(Resources.StringMissingEAMTitle)
                {
                    Id = _helpIdCreateEAM,
                    TitleAutoPrefix = false,
                    MainInstruction = Resources.StringMissingEAMMainInstruction,
                    CommonButtons = TaskDialogCommonButtons.Cancel,
                    FooterText = string.Format(Utils.DlgFooterTextLink, Resources.StringHelpLinkCreateEAM),
                };

                task.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, Resources.StringMissingEAMOptionTxt);

                TaskDialogResult taskResult = task.Show();
                if (taskResult == TaskDialogResult.Cancel)
                {
                    return null;
                }
                else if (taskResult == TaskDialogResult.CommandLink1)
                {
                    return true;
                }
            }
            else
            {
                var task = new TaskDialog(Resources.StringExistingEAMTitle)
                {
                    Id = _helpIdUpdateEAM,
                    MainInstruction = Resources.StringExistingEAMMainInstruction,
                    CommonButtons = TaskDialogCommonButtons.Cancel,
                    TitleAutoPrefix = false,
                    FooterText = string.Format(Utils.DlgFooterTextLink, Resources.StringHelpLinkCreateEAM),
                };

                task.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, Resources.StringInsightUseExistingEAM, Resources.StringInsightUseExistingEAMSupportingText);
                task.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, Resources.StringInsightUpdateExistingEAM, Resources.StringInsightUpdateExistingEAMSupportingText);

                // Any result other than the three handled cases falls through to null, which
                // callers treat as a cancel.
                switch (task.Show())
                {
                    case TaskDialogResult.Cancel:
                        return null;
                    case TaskDialogResult.CommandLink1:
                        return false;
                    case TaskDialogResult.CommandLink2:
                        return true;
                }

                return null;
            }

            return false;
        }

        /// <summary>
        /// Creation runs in its own Revit Transaction. A thrown exception or a null model both land
        /// in the catch, where the exception is logged, the transaction is rolled back, an error
        /// dialog is shown and Failed is returned. A commit that does not reach Committed returns
        /// Cancelled. Only the local path passes showCompleteDialog as true.
        /// </summary>
        private CommandResult CreateEam(Document doc, bool showCompleteDialog)
        {
            using (Transaction createTransaction = new Transaction(doc, "Create Energy Analysis Model"))
            {
                createTransaction.Start();
                try
                {
                    EnergyAnalysisDetailModel result = EnergyAnalysisDetailModel.Create(doc);
                    if (result is null)
                    {
                        throw new InvalidOperationException("EAM Generation Failed, result is null");
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogException(ex.ToString());
                    // The rollback happens before the dialog opens, so the document holds no
                    // partial energy model while the message is on screen.
                    createTransaction.RollBack();
                    new TaskDialog(Resources.StringEAMCreationFailTitle)
                    {
                        Id = _helpIdFailCreatingEAM,
                        MainInstruction = Resources.StringEAMCreationFailMainInstruction,
                        MainContent = Resources.StringEAMFailMainContent,
                        FooterText = string.Format(Utils.DlgFooterTextLink, Resources.StringEAMFailFooterText),
                        CommonButtons = TaskDialogCommonButtons.Ok,
                        TitleAutoPrefix = false,
                    }.Show();

                    return CommandResult.Failed;
                }

                // A commit that does not reach Committed is reported as Cancelled, and no
                // completion dialog is shown.
                if (createTransaction.Commit() != TransactionStatus.Committed)
                {
                    return CommandResult.Cancelled;
                }
            }

            if (!showCompleteDialog)
            {
                return CommandResult.Succeeded;
            }

            // Show completion message.
            var dialogId = "TaskDialog_CompleteEAM";
            var dialog = new TaskDialog(Resources.StringCompleteEAMTitle)
            {
                TitleAutoPrefix = false,
                MainInstruction = Resources.StringCompleteEAMText,
                CommonButtons = TaskDialogCommonButtons.Ok | TaskDialogCommonButtons.Cancel,
                DefaultButton = TaskDialogResult.Ok,
            };
            // The completion dialog carries a do-not-show-again checkbox registered under
            // dialogId.
            dialog.EnableDoNotShowAgain(dialogId, true, Resources.StringCompleteEAMChkBoxTxt);

            var taskResult = dialog.Show();
            // Pressing Cancel here turns a created model into a Cancelled result, and
            // PrepareLocalModel then stops.
            if (taskResult == TaskDialogResult.Cancel)
            {
                return CommandResult.Cancelled;
            }

            return CommandResult.Succeeded;
        }

        /// <summary>
        /// Returns the exported file path from the helper. On any exception it logs the error,
        /// shows the validation-failure dialog and returns null, which SendToInsightX treats as
        /// Failed.
        /// </summary>
        private string CreateGbxml(string modelName)
        {
            try
            {
                var tempPath = _revitApiHelper.ExportGbxml("Exporting GBXML", modelName);
                _logger.LogInfo($"gbXML exported succesfully to {tempPath}");
                return tempPath;
            }
            catch (Exception ex)
            {
                _logger.LogException(ex.ToString());

                new TaskDialog(Resources.StringEAMValidationFailTitle)
                {
                    Id = _helpIdFailCreatingEAM,
                    MainInstruction = Resources.StringEAMValidationFailMainInstruction,
                    MainContent = Resources.StringEAMFailMainContent,
                    FooterText = string.Format(Utils.DlgFooterTextLink, Resources.StringEAMFailFooterText),
                    CommonButtons = TaskDialogCommonButtons.Ok,
                    TitleAutoPrefix = false,
                }.Show();
            }

            return null;
        }

        /// <summary>
        /// Submission order: upload gbXML, look up any earlier analysis to reuse its project id,
        /// read the cloud version, start the carbon simulation, then start the energy simulation
        /// using the carbon job's project and job ids, and finally store the user id, job id and
        /// model name in the document. Exceptions are routed by type: InvalidDataException shows
        /// the validation dialog, PlatformNotSupportedException shows the region dialog, and
        /// anything else shows the retry dialog. Every catch returns Failed.
        /// </summary>
        private CommandResult StartSimulation(string modelName, string gbxmlPath, bool isAccWorkflowEnabled)
        {
            try
            {
                _logger.LogInfo("Uploading model to OSS");
                var doc = _uiApp.ActiveUIDocument.Document;

                ModelFileResponse upload = _httpClient.UploadModel(gbxmlPath);
                // A null response and a null Id both throw ApplicationException, which only the
                // general catch handles, so the user gets the retry dialog.
                if (upload == null)
                {
                    throw new ApplicationException("OSS Upload Model Failure");
                }

                var id = upload.Id;
                if (id == null)
                {
                    throw new ApplicationException("OSS Upload Invalid response");
                }

                _logger.LogInfo("Model uploaded succesfully with returned id " + upload.Id);

                var existingModelId = _revitApiHelper.GetResultModelId();
                var existingModelName = _revitApiHelper.GetResultModelName();
                string existingModelProjectId = string.Empty;

                int? existingCloudModelVersion = null;

                // An empty stored id skips the lookup, so an empty project id is sent.
                if (!string.IsNullOrEmpty(existingModelId))
                {
                    var model = _httpClient.GetModelInfo(existingModelId);
                    // If the earlier analysis is judged invalid, an empty project id is sent.
                    // Otherwise the model's ProjectId is used; it becomes null when GetModelInfo
                    // returned null and the check did not flag it.
                    existingModelProjectId = Utils.isPreviousAnalysisInvalid(doc, model, isAccWorkflowEnabled) ? string.Empty : model?.ProjectId;
                }

                if (isAccWorkflowEnabled)
                {
                    // Failing to read the version is only logged. existingCloudModelVersion then
                    // stays null and the submission goes ahead.
                    if (!_httpClient.GetLatestUserVersionOfCloudDocument(out existingCloudModelVersion))
                    {
                        _logger.LogInfo($"Failed to get latest user version of cloud document for {upload.Id}");
                    }
                }

                _logger.LogInfo($"Starting EC simulation for {upload.Id}");

                var ecSimulationInfo = _httpClient.SimulateEc(upload.Id, existingModelProjectId, isAccWorkflowEnabled, existingCloudModelVersion);
                // Both Id and ProjectId are required because the energy submission below needs
                // them. For example, a response with an Id but an empty ProjectId still deletes
                // the upload and throws.
                if (ecSimulationInfo == null || string.IsNullOrEmpty(ecSimulationInfo.Id) || string.IsNullOrEmpty(ecSimulationInfo.ProjectId))
                {
                    // remove this model from OSS since the simulation failed (it will be deleted based on TTL but we can remove it sooner)
                    _httpClient.DeleteModel(upload.Id);

                    throw new ApplicationException("Simulate EC Failed");
                }

                var ecJobId = ecSimulationInfo.Id;
                var ecProjectId = ecSimulationInfo.ProjectId;

                _logger.LogInfo($"Starting Energy simulation for {upload.Id}");

                SubmitSimulationResponse energySimulationResponse = _httpClient.SimulateEnergy(upload.Id, ecProjectId, modelName, isAccWorkflowEnabled, ecJobId);
                if (energySimulationResponse == null)
                {
                    // remove this model from OSS since the simulation failed (it will be deleted based on TTL but we can remove it sooner)
                    _httpClient.DeleteModel(upload.Id);

                    throw new ApplicationException("Simulate Energy Failed");
                }

                var userId = _revitWebSrv.GetUserId();
                // The document is written only after both simulations were accepted, so a failed
                // submission leaves any earlier stored data unchanged.
                _revitApiHelper.StoreSchemaData(userId, ecJobId, modelName);

                var dialog = new TaskDialog(Resources.StringGenerateInsights)
                {
                    MainContent = Resources.StringInsightSuccessfulSubmission,
                    CommonButtons = TaskDialogCommonButtons.Close,
                    DefaultButton = TaskDialogResult.Close,
                    TitleAutoPrefix = false,
                };

                dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, Resources.StringInsightViewStatusButtonText);

                TaskDialogResult result = dialog.Show();
                // The result of the results command is not checked; this method returns Succeeded
                // whether or not it opens anything.
                if (result == TaskDialogResult.CommandLink1)
                {
                    _showAnalysis.Execute();
                }
            }
            catch (InvalidDataException ex)
            {
                _logger.LogException(ex.ToString());

                // display validation failure taskdialog
                var dialog = new TaskDialog(Resources.StringInsightFailedRetryTitle)
                {
                    MainInstruction = Resources.StringEAMValidationFailMainInstruction,
                    MainContent = Resources.StringEAMFailMainContent,
                    CommonButtons = TaskDialogCommonButtons.Close,
                    TitleAutoPrefix = false,
                };
                dialog.Show();
                return CommandResult.Failed;
            }
            catch (PlatformNotSupportedException ex)
            {
                Utils.ShowRegionNotSupportedDialog(ex, _logger);
                return CommandResult.Failed;
            }
            catch (Exception ex)
            {
                _logger.LogException(ex.ToString());

                // Normal failure, have the user try again because the extension may just be down
                var dialog = new TaskDialog(Resources.StringInsightFailedRetryTitle)
                {
                    MainInstruction = Resources.StringInsightFailedSubmission,
                    MainContent = Resources.StringInsightFailedRetryText,
                    CommonButtons = TaskDialogCommonButtons.Close,
                    TitleAutoPrefix = false,
                };
                dialog.Show();

                return CommandResult.Failed;
            }

            return CommandResult.Succeeded;
        }
    }
}
