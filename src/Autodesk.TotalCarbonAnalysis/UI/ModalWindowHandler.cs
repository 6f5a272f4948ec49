/*
 * Shows a window on its own STA thread with a private WPF dispatcher loop, parented to the Revit
 * main window, so the window stays responsive apart from the caller's thread. ShowModalChildWindow
 * creates and shows the window and records it in a shared field. ThreadSafeExecute later runs
 * actions against that recorded window by marshalling them onto its dispatcher. Only the most
 * recently created window is tracked, and both methods log exceptions instead of throwing them.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Threading;
using Autodesk.Revit.UI;
using Autodesk.TotalCarbonAnalysis.Abstractions;
using Autodesk.UI.Windows;

namespace Autodesk.TotalCarbonAnalysis.UI
{
    public class ModalWindowHandler
    {
        private readonly ILogger _logger;
        private readonly UIApplication _uiApplication;

        /// <summary>
        /// The window thread writes this field and ThreadSafeExecute callers read it. It is null
        /// until a window is first created and is never reset when a window closes.
        /// </summary>
        private ChildWindow? _windowInstance;

        public ModalWindowHandler(UIApplication uiApplication, ILogger logger)
        {
            _logger = logger;
            _uiApplication = uiApplication;
        }

        public ChildWindow? ShowModalChildWindow<T>() where T : ChildWindow, new()
        {
            try
            {
                // The window is created and assigned on the new thread; this method waits until it
                // is shown, so the returned instance is the new window.
                using var windowShown = new ManualResetEventSlim();
                var newWindowThread = new Thread(() =>
                {
                    _windowInstance = new T();
                    _windowInstance.SetParent(_uiApplication.MainWindowHandle);
                    // Closing the window stops its dispatcher, so the thread ends with it.
                    _windowInstance.Closed += (_, _) => Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
                    _windowInstance.Show();
                    windowShown.Set();
                    // Pumps messages for this window until the Closed handler shuts the dispatcher
                    // down.
                    Dispatcher.Run();
                });

                newWindowThread.SetApartmentState(ApartmentState.STA);
                // A background thread does not keep the process alive if the window is still open
                // at exit.
                newWindowThread.IsBackground = true;
                newWindowThread.Start();
                windowShown.Wait();
            }
            catch (Exception e)
            {
                _logger.LogException(e.ToString());
            }

            // If the thread could not be started, this returns the previously tracked window, or
            // null.
            return _windowInstance;
        }

        [SuppressMessage("ReSharper", "ConvertToLocalFunction")]
        public void ThreadSafeExecute(Action action)
        {
            try
            {
                // Actions are silently dropped until a window has been shown.
                if (_windowInstance == null)
                {
                    return;
                }

                if (_windowInstance.Dispatcher.CheckAccess())
                {
                    action();
                }
                else
                {
                    // Blocks the caller until the action has run on the window's thread at
                    // ApplicationIdle priority.
                    _windowInstance.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new ThreadStart(action));
                }
            }
            catch (Exception e)
            {
                _logger.LogException(e.ToString());
            }
        }
    }
}
