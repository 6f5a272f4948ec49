// Stand-in for the host's ribbon libraries (Autodesk.Windows and UIFramework): plain classes holding
// the tabs, panels and buttons that the add-in looks up; nothing is drawn.
namespace Autodesk.Windows
{
    public class RibbonControl
    {
        public List<RibbonTab> Tabs { get; } = new();

        public RibbonTab? FindTab(string id) => Tabs.FirstOrDefault(tab => tab.Id == id);

        /// <summary>
        /// This stub ignores searchActiveTabOnly and searches every tab, whereas in
        /// Autodesk.Windows true limits the search to the active tab.
        /// </summary>
        public RibbonPanel? FindPanel(string id, bool searchActiveTabOnly) =>
            Tabs.SelectMany(tab => tab.Panels).FirstOrDefault(panel => panel.Source.Id == id);

        /// <summary>
        /// searchActiveTabOnly is ignored here as well.
        /// </summary>
        public RibbonItem? FindItem(string id, bool searchActiveTabOnly) =>
            Tabs.SelectMany(tab => tab.Panels).SelectMany(panel => panel.Source.Items).FirstOrDefault(item => item.Id == id);
    }

    public class RibbonTab
    {
        public string Id { get; set; } = string.Empty;
        public List<RibbonPanel> Panels { get; } = new();
    }

    public class RibbonPanel
    {
        private bool _isVisible = true;

        public RibbonPanelSource Source { get; set; } = new();

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    IsVisibleChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler? IsVisibleChanged;
    }

    public class RibbonPanelSource
    {
        public string Name { get; set; } = string.Empty;
        public string Id { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public List<RibbonItem> Items { get; } = new();
    }

    public class RibbonItem
    {
        public string Id { get; set; } = string.Empty;
        public string Text { get; set; } = string.Empty;
        public string KeyTip { get; set; } = string.Empty;
    }

    public class RibbonButton : RibbonItem
    {
        public object? Image { get; set; }
        public object? LargeImage { get; set; }
    }
}

namespace UIFramework
{
    public static class RevitRibbonControl
    {
        // The host's Analyze tab with its energy-analysis panel, which the add-in places its panel after.
        public static Autodesk.Windows.RibbonControl RibbonControl { get; } = new()
        {
            Tabs = { new Autodesk.Windows.RibbonTab { Id = "Analyze", Panels = { new Autodesk.Windows.RibbonPanel { Source = { Id = "cea_shr" } } } } }
        };
    }
}
