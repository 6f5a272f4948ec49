/*
 * Shows the progress of a three-step run (EAM generation, gbXML generation and model upload) as
 * rows that start hidden and appear as UpdateStep reports on them. Success and failure put an icon
 * into the step's image, made from a resource image through a native icon handle that is freed
 * straight after. A failure also shows the error text and keeps a link that the Details button
 * opens. Cancel and Continue raise events for the owner; Continue leaves the dialog open.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using UserInterfaceUtility.Framework.Processes;

namespace Autodesk.TotalCarbonAnalysis.UI
{
    /// <summary>
    /// Interaction logic for RunAnalysisWizardDialog.xaml
    /// </summary>
    public partial class RunAnalysisWizardDialog
    {
        /// <summary>
        /// Running shows the step's row but leaves its icon unchanged.
        /// </summary>
        public enum OperationStatus
        {
            Success,
            Running,
            Fail
        }

        public enum OperationStep
        {
            GenerateEAM,
            GenerateGBXML,
            UploadModel
        }

        /// <summary>
        /// Holds the link from the latest failure and stays null until a Fail is reported, so
        /// Details does nothing before then.
        /// </summary>
        private string _lastErrorLink;

        /// <summary>
        /// Frees the native icon handle that GetHicon creates.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr handle);

        public RunAnalysisWizardDialog()
        {
            InitializeComponent();

            // Every row starts collapsed, so the dialog shows only the steps that UpdateStep has
            // reported on.
            gridGenerateEAM.Visibility = Visibility.Collapsed;
            gridGenerateGBXML.Visibility = Visibility.Collapsed;
            gridUpload.Visibility = Visibility.Collapsed;
            gridError.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Each call reveals that step's row, and rows stay visible once shown. A Fail shows the
        /// error area and keeps the link for Details; a later failure overwrites both.
        /// </summary>
        public void UpdateStep(OperationStep step, OperationStatus status, string error = "generic error", string detailedErrorLink = "generic error link")
        {
            System.Windows.Controls.Grid targetGrid;
            System.Windows.Controls.Image targetImage;
            switch (step)
            {
                case OperationStep.GenerateEAM:
                    targetGrid = gridGenerateEAM;
                    targetImage = imageGenerateEAM;
                    break;
                case OperationStep.GenerateGBXML:
                    targetGrid = gridGenerateGBXML;
                    targetImage = imageGenerateGBXML;
                    break;
                case OperationStep.UploadModel:
                    targetGrid = gridUpload;
                    targetImage = imageUpload;
                    break;
                // A step value outside the enum leaves the dialog unchanged.
                default:
                    return;
            }

            // The row is shown before the status is looked at, so Running and even an unknown
            // status still reveal it.
            targetGrid.Visibility = Visibility.Visible;

            switch (status)
            {
                case OperationStatus.Success:
                    IntPtr finishIcon = Res.ImagesRes.icon_finish.GetHicon();
                    targetImage.Source = Imaging.CreateBitmapSourceFromHIcon(
                        finishIcon,
                        Int32Rect.Empty,
                        BitmapSizeOptions.FromEmptyOptions());
                    // The handle is freed once the bitmap source has been made from it, so
                    // repeated updates do not pile up icon handles.
                    DestroyIcon(finishIcon);
                    break;
                case OperationStatus.Running:
                    break;
                case OperationStatus.Fail:
                    IntPtr cancelIcon = Res.ImagesRes.icon_cancel.GetHicon();
                    targetImage.Source = Imaging.CreateBitmapSourceFromHIcon(
                        cancelIcon,
                        Int32Rect.Empty,
                        BitmapSizeOptions.FromEmptyOptions());
                    DestroyIcon(cancelIcon);
                    gridError.Visibility = Visibility.Visible;
                    textError.Text = error;
                    _lastErrorLink = detailedErrorLink;
                    break;
                // An unknown status value leaves the row visible but its icon unchanged.
                default:
                    return;
            }
        }

        private void ErrorDetails_Click(object sender, RoutedEventArgs e)
        {
            // Only an absolute URI is opened; the default placeholder text is not one.
            if (Uri.TryCreate(_lastErrorLink, UriKind.Absolute, out Uri? link))
            {
                ProcessUtils.ProcessStart(link.AbsoluteUri, null, true, true);
            }
        }

        private void bnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The window closes first, then OnCancel is raised.
            Close();
            OnCancel?.Invoke(this, new EventArgs());
        }

        private void bnContinue_Click(object sender, RoutedEventArgs e)
        {
            // Continue does not close the window; whoever handles OnContinue decides what happens
            // next.
            OnContinue?.Invoke(this, new EventArgs());
        }

        public event EventHandler OnCancel;
        public event EventHandler OnContinue;
    }
}
