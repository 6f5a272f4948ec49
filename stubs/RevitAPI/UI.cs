// Stand-in for the host API's user interface: the applications handed to the add-in, its command
// interfaces, the ribbon wrappers, and task dialogs that print themselves and read the chosen
// button's name (Ok, Cancel, CommandLink1, ...) from a line of standard input; an empty line or the
// end of input picks the default button.
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1
    }

    public class UIApplication(ApplicationServices.Application application)
    {
        public ApplicationServices.Application Application { get; } = application;

        public UIDocument? ActiveUIDocument { get; set; }

        public nint MainWindowHandle { get; init; }
    }

    public class UIDocument(Document document)
    {
        public Document Document { get; } = document;
    }

    public class UIControlledApplication(UIApplication application)
    {
        public UIApplication getUIApplication() => application;

        /// <summary>
        /// Never raised in this stub, while Revit raises it when the user switches the UI theme.
        /// </summary>
        public event EventHandler<ThemeChangedEventArgs>? ThemeChanged;
    }

    public class ExternalCommandData(UIApplication application)
    {
        public UIApplication Application { get; } = application;
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);

        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    public enum UITheme
    {
        Light,
        Dark
    }

    public static class UIThemeManager
    {
        public static UITheme CurrentTheme { get; set; } = UITheme.Light;
    }

    [Flags]
    public enum TaskDialogCommonButtons
    {
        None = 0,
        Ok = 1,
        Cancel = 8,
        Close = 32
    }

    public enum TaskDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
        Close = 8,
        CommandLink1 = 1001,
        CommandLink2 = 1002
    }

    public enum TaskDialogCommandLinkId
    {
        CommandLink1 = 1001,
        CommandLink2 = 1002
    }

    public class TaskDialog(string title)
    {
        private readonly List<(TaskDialogCommandLinkId Id, string Text)> _commandLinks = new();

        public string Title { get; set; } = title;
        public string Id { get; set; } = string.Empty;
        public bool TitleAutoPrefix { get; set; } = true;
        public string MainInstruction { get; set; } = string.Empty;
        public string MainContent { get; set; } = string.Empty;
        public string FooterText { get; set; } = string.Empty;
        public TaskDialogCommonButtons CommonButtons { get; set; }
        public TaskDialogResult DefaultButton { get; set; }

        /// <summary>
        /// Empty here, while Revit adds a checkbox that lets the user stop the dialog from showing
        /// again, keyed by the id.
        /// </summary>
        public void EnableDoNotShowAgain(string id, bool enable, string text)
        {
        }

        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent, string supportingText = "")
        {
            _commandLinks.Add((id, string.IsNullOrEmpty(supportingText) ? mainContent : $"{mainContent} - {supportingText}"));
        }

        public static TaskDialogResult Show(string title, string mainInstruction) =>
            new TaskDialog(title) { MainInstruction = mainInstruction, CommonButtons = TaskDialogCommonButtons.Close }.Show();

        public TaskDialogResult Show()
        {
            Console.WriteLine($"[TaskDialog] {Title}: {MainInstruction}");
            if (!string.IsNullOrEmpty(MainContent))
            {
                Console.WriteLine(MainContent);
            }

            _commandLinks.ForEach(link => Console.WriteLine($"  {link.Id}: {link.Text}"));
            TaskDialogResult defaultButton = DefaultButton != TaskDialogResult.None ? DefaultButton
                : _commandLinks.Count > 0 ? (TaskDialogResult)_commandLinks[0].Id
                : CommonButtons.HasFlag(TaskDialogCommonButtons.Ok) ? TaskDialogResult.Ok
                : CommonButtons.HasFlag(TaskDialogCommonButtons.Cancel) ? TaskDialogResult.Cancel
                : TaskDialogResult.Close;
            Console.WriteLine($"  buttons: {CommonButtons}; default: {defaultButton}");

            string? answer = Console.In.ReadLine();
            return Enum.TryParse(answer?.Trim(), true, out TaskDialogResult chosen) ? chosen : defaultButton;
        }
    }

    public enum ContextualHelpType
    {
        Url,
        ContextId
    }

    public class ContextualHelp(ContextualHelpType helpType, string helpPath)
    {
        public ContextualHelpType HelpType { get; } = helpType;
        public string HelpPath { get; } = helpPath;

        /// <summary>
        /// Only prints the path, while Revit opens the help page or topic.
        /// </summary>
        public void Launch() => Console.WriteLine($"[Help] {HelpPath}");
    }

    public class PushButtonData(string name, string text, string assemblyName, string className)
    {
        public string Name { get; } = name;
        public string Text { get; } = text;
        public string AssemblyName { get; } = assemblyName;
        public string ClassName { get; } = className;
        public string AvailabilityClassName { get; set; } = string.Empty;
        public string ToolTip { get; set; } = string.Empty;
        public object? Image { get; set; }
        public object? LargeImage { get; set; }
        public ContextualHelp? ContextualHelp { get; private set; }

        public void SetContextualHelp(ContextualHelp contextualHelp) => ContextualHelp = contextualHelp;
    }

    public class RibbonItem(Autodesk.Windows.RibbonItem item)
    {
        public Autodesk.Windows.RibbonItem getRibbonItem() => item;
    }

    /// <summary>Wraps a ribbon panel so that push buttons can be added to it.</summary>
    public class RibbonPanel(Autodesk.Windows.RibbonPanel panel, string tabId)
    {
        public string TabId { get; } = tabId;

        /// <summary>
        /// Builds a bare ribbon button from the name, text and images only; class name, tooltip,
        /// availability class and help are not bound, while Revit's AddItem makes a push button
        /// that runs the named command.
        /// </summary>
        public RibbonItem AddItem(PushButtonData data)
        {
            var button = new Autodesk.Windows.RibbonButton
            {
                Id = $"CustomCtrl_%{panel.Source.Id}%{data.Name}",
                Text = data.Text,
                Image = data.Image,
                LargeImage = data.LargeImage
            };
            panel.Source.Items.Add(button);
            return new RibbonItem(button);
        }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class ThemeChangedEventArgs : EventArgs;
}
