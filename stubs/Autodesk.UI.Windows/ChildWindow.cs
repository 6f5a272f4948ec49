// Stand-in for the host's Autodesk.UI.Windows library: a WPF window owned by the host's main window.
using System.Windows;
using System.Windows.Interop;

namespace Autodesk.UI.Windows
{
    public class ChildWindow : Window
    {
        public bool SaveWindowSettings { get; set; } = true;

        public void SetParent(nint ownerHandle)
        {
            new WindowInteropHelper(this).Owner = ownerHandle;
        }

        public void CenterOnWindow(nint ownerHandle)
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        protected virtual bool OnContextHelp() => false;
    }
}

namespace UserInterfaceUtility.Framework.Processes
{
    using System.Diagnostics;

    public static class ProcessUtils
    {
        public static Process? ProcessStart(string fileName, string? arguments, bool useShellExecute, bool createNoWindow)
        {
            return Process.Start(new ProcessStartInfo(fileName, arguments ?? string.Empty)
            {
                UseShellExecute = useShellExecute,
                CreateNoWindow = createNoWindow
            });
        }
    }
}
