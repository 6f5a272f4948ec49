/*
 * Builds a Carbon Analysis ribbon panel on Revit's Analyze tab, placed right after the energy
 * analysis panel, with two command buttons. The buttons get icons matching the current UI theme.
 * After a successful build, two event handlers keep the panel in step. One mirrors the energy
 * panel's visibility changes, and the other swaps button icons when Revit's theme changes by
 * locating the buttons through their generated control ids. GenerateRibbon returns false at the
 * first missing tab, panel or icon set.
 */
using System.Windows.Media.Imaging;
using Autodesk.Revit.UI;
using Autodesk.TotalCarbonAnalysis.Abstractions;
using Autodesk.TotalCarbonAnalysis.Commands;
using Autodesk.TotalCarbonAnalysis.Properties;
using Autodesk.Windows;
using RibbonPanel = Autodesk.Windows.RibbonPanel;
using UIFramework;

namespace Autodesk.TotalCarbonAnalysis.UI
{
    /// <summary>
    /// The primary-constructor parameters are captured into the readonly fields below.
    /// </summary>
    public class RibbonManager(UIControlledApplication application, IConfig config) : IRibbonManager
    {
        /// <summary>
        /// Holds the small (16 px) and large (32 px) images for both buttons in one theme.
        /// </summary>
        private class IconThemePackage
        {
            public BitmapSource UploadSmall { get; set; }
            public BitmapSource UploadLarge { get; set; }
            public BitmapSource ViewSmall { get; set; }
            public BitmapSource ViewLarge { get; set; }
        }

        private const string idHelpAnalyze = "ID_CARBON_START_ANALYSIS";

        private const string idHelpView = "ID_CARBON_VIEW_ANALYSIS";
        private const string idTabAnalyze = "Analyze";
        private const string idPanelCarbonAnalysis = "idCarbonAnalysis";
        private const string idEnergyAnalysisPanel = "cea_shr";
        private const string idRunButtonCmd = "idRunCarbonAnalysis";
        private const string idViewButtonCmd = "idShowCarbonAnalysis";

        /// <summary>
        /// These are pack URIs into the add-in assembly's resources. The light and dark folders use
        /// identical file names, so only the base path differs per theme.
        /// </summary>
        private const string packIconLight = "pack://application:,,,/Autodesk.TotalCarbonAnalysis.Application;component/Res/icons/light";
        private const string packIconDark = "pack://application:,,,/Autodesk.TotalCarbonAnalysis.Application;component/Res/icons/dark";

        private readonly string StringAnalyze = Resources.StringAnalyze;
        private readonly string StringCarbonAnalysis = Resources.StringCarbonAnalysis;
        private readonly string StringPanelDescription = Resources.StringPanelDescription;
        private readonly string StringRunButtonCmdDescription = Resources.StringRunButtonCmdDescription;
        private readonly string StringViewButtonCmdText = Resources.StringViewButtonCmdText;
        private readonly string StringViewButtonCmdDescription = Resources.StringViewButtonCmdDescription;

        /// <summary>
        /// Field initializers run at construction, so both theme sets are loaded before
        /// GenerateRibbon runs. Only Dark and Light have entries.
        /// </summary>
        private readonly Dictionary<UITheme, IconThemePackage> IconPackage = new()
        {
            {
                UITheme.Dark, new IconThemePackage
                {
                    UploadSmall = GetBitmapSource($"{packIconDark}/Upload_model_to_cloud_16.png"),
                    UploadLarge = GetBitmapSource($"{packIconDark}/Upload_model_to_cloud_32.png"),
                    ViewSmall = GetBitmapSource($"{packIconDark}/View_Cloud_analysis_16.png"),
                    ViewLarge = GetBitmapSource($"{packIconDark}/View_Cloud_analysis_32.png")
                }
            },
            {
                UITheme.Light, new IconThemePackage
                {
                    UploadSmall = GetBitmapSource($"{packIconLight}/Upload_model_to_cloud_16.png"),
                    UploadLarge = GetBitmapSource($"{packIconLight}/Upload_model_to_cloud_32.png"),
                    ViewSmall = GetBitmapSource($"{packIconLight}/View_Cloud_analysis_16.png"),
                    ViewLarge = GetBitmapSource($"{packIconLight}/View_Cloud_analysis_32.png")
                }
            }
        };

        private readonly UIControlledApplication _uiApp = application;
        private readonly IConfig _config = config;

        private static BitmapSource GetBitmapSource(string packUri)
        {
            return new BitmapImage(new Uri(packUri));
        }

        /// <summary>
        /// Returns true only when the panel is inserted and the theme handler is attached. Earlier
        /// false returns skip the ThemeChanged subscription.
        /// </summary>
        public bool GenerateRibbon()
        {
            var targetTab = RevitRibbonControl.RibbonControl.FindTab(idTabAnalyze);
            if (targetTab is null)
            {
                return false;
            }

            var actionPanel = new RibbonPanel
            {
                Source = new RibbonPanelSource
                {
                    Name = StringCarbonAnalysis,
                    Id = idPanelCarbonAnalysis,
                    Title = StringCarbonAnalysis,
                    Description = StringPanelDescription
                }
            };

            // The panel is searched across the whole ribbon by id rather than only within the
            // target tab.
            var panelAnalysis = RevitRibbonControl.RibbonControl.FindPanel(idEnergyAnalysisPanel, false);
            if (panelAnalysis is null)
            {
                return false;
            }

            // IndexOf returns -1 when the panel is not in this tab, so the index becomes 0. For
            // example, if the energy panel sits at position 2, the new panel goes to 3.
            var index = targetTab.Panels.IndexOf(panelAnalysis) + 1;
            // An index of 0 can only come from a missing panel, so the new panel is appended at
            // the end instead.
            targetTab.Panels.Insert(index == 0 ? targetTab.Panels.Count : index, actionPanel);

            // The initial visibility is copied here because the change handler below only toggles
            // it.
            actionPanel.IsVisible = panelAnalysis.IsVisible;
            panelAnalysis.IsVisibleChanged += EnergyPanel_IsVisibleChanged;

            var panel = new Autodesk.Revit.UI.RibbonPanel(actionPanel, targetTab.Id);
            // For any theme other than Dark or Light, this returns false after the panel has
            // already been inserted and the handler attached.
            if (!IconPackage.TryGetValue(UIThemeManager.CurrentTheme, out IconThemePackage themeIcons))
            {
                return false;
            }

            // The command type also serves as the availability class, so one class both decides
            // when the button is enabled and runs it.
            PushButtonData buttonCmd = new PushButtonData(idRunButtonCmd,
                StringAnalyze,
                typeof(RunCarbonAnalysisCmd).Assembly.Location, typeof(RunCarbonAnalysisCmd).FullName)
            {
                AvailabilityClassName = typeof(RunCarbonAnalysisCmd).FullName,
                LargeImage = themeIcons.UploadLarge,
                Image = themeIcons.UploadSmall,
                ToolTip = StringRunButtonCmdDescription
            };
            buttonCmd.SetContextualHelp(new ContextualHelp(ContextualHelpType.ContextId, idHelpAnalyze));
            // AddItem may yield null, so the key tip is set only when the underlying
            // Autodesk.Windows item exists.
            var analyzeButton = panel.AddItem(buttonCmd)?.getRibbonItem();
            if (analyzeButton is not null)
            {
                analyzeButton.KeyTip = "AZ";
            }

            buttonCmd = new PushButtonData(idViewButtonCmd,
                StringViewButtonCmdText,
                typeof(ShowCarbonAnalysisCmd).Assembly.Location,
                typeof(ShowCarbonAnalysisCmd).FullName)
            {
                AvailabilityClassName = typeof(ShowCarbonAnalysisCmd).FullName,
                ToolTip = StringViewButtonCmdDescription,
                LargeImage = themeIcons.ViewLarge,
                Image = themeIcons.ViewSmall
            };
            buttonCmd.SetContextualHelp(new ContextualHelp(ContextualHelpType.ContextId, idHelpView));
            var viewButton = panel.AddItem(buttonCmd)?.getRibbonItem();
            if (viewButton is not null)
            {
                viewButton.KeyTip = "VC";
            }

            // Subscribed once per successful generation, so theme switches after startup refresh
            // the button icons.
            _uiApp.ThemeChanged += ApplicationThemeChanged;

            return true;
        }

        /// <summary>
        /// Looks the panel up by its id on each call instead of holding a reference to actionPanel.
        /// </summary>
        private void EnergyPanel_IsVisibleChanged(object sender, EventArgs e)
        {
            var carbonAnalysisRevitPanel = RevitRibbonControl.RibbonControl.FindPanel(idPanelCarbonAnalysis, false);
            if (carbonAnalysisRevitPanel is null)
            {
                return;
            }

            // Flips visibility on each energy panel change. It stays in step only because the
            // starting state was copied at generation time.
            carbonAnalysisRevitPanel.IsVisible = !carbonAnalysisRevitPanel.IsVisible;
        }

        /// <summary>
        /// Themes without an icon set leave the current images in place.
        /// </summary>
        private void ApplicationThemeChanged(object? sender, EventArgs e)
        {
            if (!IconPackage.TryGetValue(UIThemeManager.CurrentTheme, out IconThemePackage themeIcons))
            {
                return;
            }

            // Builds the id for the add-in button from the panel id and the command id, giving
            // CustomCtrl_%idCarbonAnalysis%idRunCarbonAnalysis for the analyze button.
            string analysisControlId = $"CustomCtrl_%{idPanelCarbonAnalysis}%{idRunButtonCmd}";
            var analysisButton = RevitRibbonControl.RibbonControl.FindItem(analysisControlId, false) as RibbonButton;
            analysisButton.Image = themeIcons.UploadSmall;
            analysisButton.LargeImage = themeIcons.UploadLarge;

            string viewControlId = $"CustomCtrl_%{idPanelCarbonAnalysis}%{idViewButtonCmd}";
            var viewButton = RevitRibbonControl.RibbonControl.FindItem(viewControlId, false) as RibbonButton;
            viewButton.Image = themeIcons.ViewSmall;
            viewButton.LargeImage = themeIcons.ViewLarge;
        }
    }
}
