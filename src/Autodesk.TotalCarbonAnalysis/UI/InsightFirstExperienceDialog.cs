using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.UI.Windows;
using Autodesk.TotalCarbonAnalysis.Properties;

namespace Autodesk.TotalCarbonAnalysis.UI
{
    /// <summary>
    ///     Interaction logic for InsightFirstExperienceDialog.xaml
    /// </summary>
    public partial class InsightFirstExperienceDialog
    {
        private readonly nint _rvtHWnd;

        /// <summary>
        /// The Revit main window handle is kept so the dialog can be centred on it once its source
        /// exists. Before that, the window has no handle to position.
        /// </summary>
        public InsightFirstExperienceDialog(Document doc)
        {
            UIApplication uiApplication = new UIApplication(doc.Application);
            _rvtHWnd = uiApplication.MainWindowHandle;
            SetParent(uiApplication.MainWindowHandle);
            // Window placement is not stored, so the dialog always opens centred on Revit.
            SaveWindowSettings = false;
            InitializeComponent();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // This runs after the base call, when the window handle is ready for positioning.
            CenterOnWindow(_rvtHWnd);
        }

        /// <summary>
        ///     Open Context Help
        /// </summary>
        protected override bool OnContextHelp()
        {
            ContextualHelp help = new ContextualHelp(ContextualHelpType.ContextId, "TaskDialog_CarbonAnalysis_UploadPackage");
            help.Launch();
            return true;
        }

        #region CheckBox

        /// <summary>
        /// Ticking the box turns FirstExperience off and unticking turns it back on. Nothing is
        /// written to disk until the dialog closes.
        /// </summary>
        private void CheckBox_DontShowThis_Checked(object sender, RoutedEventArgs e)
        {
            Settings.Default.FirstExperience = false;
        }

        private void CheckBox_DontShowThis_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.Default.FirstExperience = true;
        }

        #endregion

        #region Button

        private void UploadModel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true before closing is how callers tell an upload choice
            // apart from dismissing the dialog.
            DialogResult = true;
            Close();
        }

        #endregion

        /// <summary>
        ///     Only save the setting when dialog closed by user instead of when setting the property.
        ///     Prevents repeated disk access.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Dialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Settings.Default.Save();
        }

        /// <summary>
        /// Handles clicks on the help hyperlink in the dialog and opens the contextual help.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HelpHyperLink_Click(object sender, RoutedEventArgs e)
        {
            // The click is marked handled so the hyperlink does not also follow its own
            // navigation.
            e.Handled = true;
            this.OnContextHelp();
        }
    }
}
