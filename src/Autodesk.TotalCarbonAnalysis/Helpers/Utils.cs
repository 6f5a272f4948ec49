using System.Diagnostics;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.TotalCarbonAnalysis.Abstractions;
using Autodesk.TotalCarbonAnalysis.Domain.Responses;
using Autodesk.TotalCarbonAnalysis.Domain.RevitWrappers;
using Autodesk.TotalCarbonAnalysis.Properties;

namespace Autodesk.TotalCarbonAnalysis.Helpers
{
	/// <summary>
	/// Static helpers for choosing standalone or cloud mode, checking a previous analysis against
	/// the open document, and showing the dialogs that confirm reload, save or sync.
	/// </summary>
	internal static class Utils
	{
		public const string DlgFooterTextLink = "<a href=\"#\">{0}</a>";
		private static readonly string _worksharedUrlSuffix = "/model";
		private const string _helpIdInsightMoreElementsInFcc = "ID_ENABLE_ADDITIONAL_ELEMENTS";
		private const string _helpIdInsightAnalysisModeStd = "ID_STANDALONE_COLLABORATIVE_INSIGHTS";
		private const string _helpIdInsightAnalysisModeAcc = "ID_STANDALONE_COLLABORATIVE_INSIGHTS_2";

		#region FCC model and mode control
		/// <summary>
		/// Returns a <see cref="string"/> value that represent the uri/urn for the <see cref="ModelResponse"/> passed as parameter 
		/// </summary>
		/// <param name="fccModel"> Instance of <see cref="ModelResponse"/> to access its <see cref="ModelResponse.ModelAnalysisUri"/> and <see cref="ModelResponse.ModelEcAnalysisUri"/> properties</param>
		/// <returns> <see cref="ModelResponse.ModelAnalysisUri"/> if not null. Otherwise <see cref="ModelResponse.ModelEcAnalysisUri"/></returns>
		public static string GetAnalysisUri(ModelResponse fccModel)
		{
			// ModelAnalysisUri wins when it is non-empty; an empty string falls through to
			// ModelEcAnalysisUri, and a null model yields null.
			if (!string.IsNullOrEmpty(fccModel?.ModelAnalysisUri))
			{
				return fccModel.ModelAnalysisUri;
			}
			return fccModel?.ModelEcAnalysisUri;
		}

		/// <summary>
		/// Validates if the active FCC model matches with the Revit document opened 
		/// </summary>
		/// <param name="activeDoc"> Current opened rvt doc instance</param>
		/// <param name="fccModel"> instance of <see cref="ModelResponse"/> from user session to access GetAnalysisUri() method and String.PadRight() extension </param>
		/// <param name="isAccWorkflow"> boolean value that represent if the document is in collaborative mode or not </param>
		/// <returns> Returns a boolean value indicating if the user is running the insight command with the wrong session or not </returns>
		public static bool isPreviousAnalysisInvalid(Document activeDoc, ModelResponse fccModel, bool isAccWorkflow)
		{
			string modelUrlOrUrn = GetAnalysisUri(fccModel);
			// With no URI at all there is nothing to reuse, so a null model or an empty URI always
			// counts as invalid.
			if (string.IsNullOrEmpty(modelUrlOrUrn))
			{
				return true;
			}

			// A URI ending in "/model" is taken to mean the analysis was made in collaborative
			// mode; any other ending counts as standalone.
			bool isAccUrn = modelUrlOrUrn.EndsWith(_worksharedUrlSuffix);

			//the currrent mode does no match with previous analysis 
			if (isAccUrn != isAccWorkflow)
			{
				return true;
			}
			
			if (isAccWorkflow)
			{
				/*when reusing previous analysis on the collaboration mode,
				we also have to check if the cloud doc URN matches with the URN on the analysis previous session.
				this will occur when a user open a new doc then try to reuse previous analysis that was done on other model and open other doc*/
				string activeAccUrn = activeDoc.GetCloudModelUrn();
				// In collaborative mode the mode match alone is not enough: the analysis must also
				// belong to this cloud model, compared by exact, case-sensitive URN.
				return activeAccUrn != fccModel?.AccFileUrn;
			}

			// Standalone analyses are reused without any further check on which local document is
			// open.
			return false;
		}

		/// <summary>
		/// Determines if the analysis should be executed in standalone or ACC mode.
		/// Optionally shows a dialog to the user to confirm the mode.
		/// </summary>
		/// <param name="activeDocument"> Current rvt doc instance to validate the type of the model.</param>
		/// <param name="showDialog"> Value that represent if a dialog wants to be shown or not</param>
		/// <param name="dialogResult"> <see cref="CommandResult"/> to use to cancel of retry the execution</param>
		/// <returns> a boolean value indicating if it's acc workflow or not </returns>
		public static bool IsAccModeEnabled(Document activeDocument, bool showDialog, out CommandResult dialogResult)
		{
			dialogResult = CommandResult.Succeeded;

			//if there's a cloud model document open -> Collaborative
			//if there's not a cloud model document open -> Standalone
			bool isAccWorkflow = activeDocument.IsModelInCloud;

			//Show dialog with the mode the document is currently on
			if (showDialog)
			{
				TaskDialog showInsightsDialog = new TaskDialog(isAccWorkflow ? Resources.StringInsightAnalysisCollaborativeTitle : Resources.StringInsightAnalysisStandaloneTitle)
				{
					Id = _helpIdInsightAnalysisModeStd,
					TitleAutoPrefix = false,
					MainInstruction = isAccWorkflow ? Resources.StringInsightAnalysisCollaborativeInstruction : Resources.StringInsightAnalysisStandaloneInstruction,
					MainContent = isAccWorkflow ? Resources.StringInsightAnalysisCollaborativeMessage : Resources.StringInsightAnalysisStandaloneMessage,
					CommonButtons = TaskDialogCommonButtons.Ok | TaskDialogCommonButtons.Cancel,
					DefaultButton = TaskDialogResult.Ok,
					FooterText = string.Format(DlgFooterTextLink, Resources.StringWhatAreTheTypesOfInsights)
				};

				// The do-not-show-again key differs by mode, so dismissing the standalone dialog
				// does not hide the collaborative one, and the reverse.
				showInsightsDialog.EnableDoNotShowAgain(isAccWorkflow ? _helpIdInsightAnalysisModeAcc : _helpIdInsightAnalysisModeStd, true, Resources.StringDoNotShowThisMessageAgain);

				TaskDialogResult result = showInsightsDialog.Show();
				// Only an explicit Cancel stops the command; Ok, closing the dialog, or a dialog
				// suppressed by do-not-show-again all leave the result as Succeeded.
				if (result == TaskDialogResult.Cancel)
				{
					dialogResult = CommandResult.Cancelled;
					// The mode is still returned on cancel, so callers must check dialogResult
					// before acting on it.
					return isAccWorkflow;
				}
			}
			return isAccWorkflow;
		}
		#endregion

		#region Update latest

		/// <summary>
		/// shows reload latest dialog when other model elements need to be issued 
		/// </summary>
		/// <returns>Success if the user confirmed to update or cancel if the user cancel the dialog</returns>
		public static CommandResult ShowReloadLatestDialog()
		{
			var additionalElementsDialog = new TaskDialog(Resources.StringInsightAnalysisCollaborativeTitle)
			{
				Id = _helpIdInsightMoreElementsInFcc,
				TitleAutoPrefix = false,
				MainInstruction = Resources.StringInsightAnalysisCollaborativeInstruction,
				// add some extra padding to make space for additional elements message
				MainContent = Resources.StringInsightAnalysisCollaborativeMessage + Environment.NewLine + Environment.NewLine + Resources.StringInsightAnalysisReloadLatestMessage,
				CommonButtons = TaskDialogCommonButtons.None,
				FooterText = string.Format(DlgFooterTextLink, Resources.StringUpdateModelOrSyncFooter)
			};

			additionalElementsDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, Resources.StringReloadLatestCmd1Main, Resources.StringReloadLatestCmd1Description);
			additionalElementsDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, Resources.StringUpdateModelOrSyncCmd3Main, Resources.StringUpdateModelOrSyncCmd3Description);
			additionalElementsDialog.DefaultButton = TaskDialogResult.CommandLink1;
			// Only the first command link counts as consent; the second link or closing the dialog
			// both cancel.
			return TaskDialogResult.CommandLink1 == additionalElementsDialog.Show() ?
					CommandResult.Succeeded :
					CommandResult.Cancelled;
		}

		/// <summary>
		/// Checks if the active document has all the changes from central and if not, it will reload the latest version of the document.
		/// </summary>
		/// <returns> Returns true if the document is up to date, false otherwise.</returns>
		public static bool ReloadLatestIfNeeded(Document activeDocument)
		{
			// A document that already has every change from central skips the reload entirely.
			if (activeDocument.HasAllChangesFromCentral())
			{
				return true;
			}

			try
			{
				// The reload can be cancelled by the user, which surfaces as
				// OperationCanceledException and is reported as false rather than thrown; other
				// exceptions still propagate.
				activeDocument.ReloadLatest(new ReloadLatestOptions());
				return true;
			}
			catch (OperationCanceledException)
			{
				return false;
			}
		}
		#endregion

		#region More objects dialog
		/// <summary>
		/// Shows the FCC is available dialog
		/// </summary>
		/// <returns> returns a <see cref="CommandResult.Succeeded"/> if the dialog is confirmed or a <see cref="CommandResult.Cancelled"/> otherwise.</returns>
		public static CommandResult ShowFccIsAvailableDialog()
		{
			TaskDialog fccIsAvailableDlg = new TaskDialog(Resources.StringFccIsAvailableTitle)
			{
				Id = _helpIdInsightMoreElementsInFcc,
				TitleAutoPrefix = false,
				MainInstruction = Resources.StringFccIsAvailableMainInstruction,
				MainContent = Resources.StringFccIsAvailableMainContent,
				FooterText = string.Format(DlgFooterTextLink, Resources.StringFccIsAvailableFooter),
				CommonButtons = TaskDialogCommonButtons.Ok,
				DefaultButton = TaskDialogResult.Ok
			};

			return fccIsAvailableDlg.Show() == TaskDialogResult.Ok ?
				CommandResult.Succeeded :
				CommandResult.Cancelled;
		}

		/// <summary>
		/// Shows Save To Cloud dialog confirming if the user want to save the document or not.
		/// </summary>
		/// <returns> returns a <see cref="CommandResult.Succeeded"/> if the dialog is confirmed or a <see cref="CommandResult.Cancelled"/> otherwise.</returns>
		public static CommandResult ShowSaveToCloudDialog(Document activeDocument)
		{
			// Workshared state is read once so that the link wording here matches the action
			// SaveToCloud later takes for the same document.
			bool isWorkshared = activeDocument.IsWorkshared;
			var saveToCloudDialog = new TaskDialog(Resources.StringUpdateModelOrSyncTitle)
			{
				Id = _helpIdInsightMoreElementsInFcc,
				TitleAutoPrefix = false,
				MainInstruction = Resources.StringUpdateModelOrSyncMainInstruction,
				MainContent = Resources.StringUpdateModelOrSyncMainContent,
				CommonButtons = TaskDialogCommonButtons.None,
				FooterText = string.Format(DlgFooterTextLink, Resources.StringUpdateModelOrSyncFooter)
			};

			saveToCloudDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1,
				isWorkshared ? Resources.UpdateModelOrSyncCmd1WorksharedMain : Resources.UpdateModelOrSyncCmd1CloudModelMain,
				isWorkshared ? Resources.UpdateModelOrSyncCmd1WorksharedDescription : Resources.UpdateModelOrSyncCmd1CloudModelDescription);
			saveToCloudDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, Resources.StringUpdateModelOrSyncCmd3Main, Resources.StringUpdateModelOrSyncCmd3Description);
			saveToCloudDialog.DefaultButton = TaskDialogResult.CommandLink1;
			// As with the reload dialog, only the first command link confirms the save or sync.
			return TaskDialogResult.CommandLink1 == saveToCloudDialog.Show() ?
					CommandResult.Succeeded :
					CommandResult.Cancelled;
		}

		/// <summary>
		/// Synchronizes or saves the current Revit document to the cloud.
		/// If the document is an ACC document, it will be synchronized to the ACC server otherwise it will be saved as a cloud model.
		/// </summary>
		/// <param name="activeDocument">The Revit document opened</param>
		public static void SaveToCloud(Document activeDocument)
		{
			// Workshared documents are synchronised with central; all other documents are saved as
			// cloud models, so the call must only be made where that suits the document.
			if (activeDocument.IsWorkshared)
			{
				TransactWithCentralOptions twco = new TransactWithCentralOptions();
				SynchronizeWithCentralOptions options = new SynchronizeWithCentralOptions
				{
					Comment = Resources.StringWorksharingSyncComment
				};
				activeDocument.SynchronizeWithCentral(twco, options);
			}
			else
			{
				activeDocument.SaveCloudModel();
			}
		}
		#endregion

		#region Platform not supported exception region
		/// <summary>
		/// Shows the unsupported region dialog and logs the excepction info into the log file.
		/// </summary>
		public static void ShowRegionNotSupportedDialog(PlatformNotSupportedException ex, ILogger logger)
		{
			// The exception is logged before the assert, so it is recorded even when the assert
			// interrupts a debug build.
			logger.LogException(ex.ToString());
			Debug.Assert(false, ex.ToString());

			TaskDialog regionDialog = new TaskDialog(Resources.StringInsightAnalysisStandaloneTitle)
			{
				Id = _helpIdInsightAnalysisModeStd,
				TitleAutoPrefix = false,
				Title = Resources.StringUnsupportedHubRegionTitle,
				MainInstruction = Resources.StringUnsupportedHubRegionMainInstruction,
				MainContent = Resources.StringUnsupportedHubRegionMainContent,
				CommonButtons = TaskDialogCommonButtons.Ok,
				FooterText = string.Format(DlgFooterTextLink, Resources.StringSupportedRegionsForCollaborativeInsight)
			};

			regionDialog.Show();
		}
		#endregion
	}
}
