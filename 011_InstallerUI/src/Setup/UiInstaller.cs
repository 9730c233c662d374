/*
 * Hosts the interactive WPF installer. Run allows a single instance, shows the main window taken
 * from the composition container, starts engine detection, pumps UI messages until the dispatcher
 * stops, and then quits the engine. The remaining methods let code running off the UI thread show
 * dialogs and change the window by marshalling onto the main window's dispatcher; the Sync ones
 * block until the dialog returns its answer. Initialize must supply the container before Run, and
 * every dialog method needs Run to have created the main window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using InstallerUI.Infrastructure.Abstract;
using InstallerUI.ViewModels;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using MessageBox = System.Windows.MessageBox;

namespace InstallerUI.Installers
{
    [Export(typeof (IUiInteractionService))]
    public class UiInstaller : IUiInteractionService
    {
        private readonly ILogger _logger;
        private readonly Engine _engine;
        private CompositionContainer _container;
        /// <summary>
        /// Kept as a field so the mutex owned by Run stays referenced while the UI is open.
        /// </summary>
        private Mutex _singleInstanceGuardMutex;
        
        //View manipulation
        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);
        private const uint MF_BYCOMMAND = 0x00000000;
        private const uint MF_GRAYED = 0x00000001;

        private const uint SC_CLOSE = 0xF060;

        private Window _installerMainWindow;
        private IntPtr _installerMainWindowHandle;

        [ImportingConstructor]
        public UiInstaller(ILogger logger, Engine engine)
        {
            _logger = logger;
            _engine = engine;
        }

        public IUiInteractionService Initialize(CompositionContainer container)
        {
            _container = container;
            return this;
        }

        public void Run()
        {
            bool createdNew;
            // A second process opening the same name gets createdNew false and quits with code 0
            // before any window is created.
            _singleInstanceGuardMutex = new Mutex(true, "BrasaTor.Installation.Mutex", out createdNew);

            if (!createdNew)
            {
                _logger.Log("Another version of this installation bundle is running!");
                _engine.Quit(0);
                return;
            }

            _logger.Log("Creating UI.");

            _installerMainWindow = _container.GetExportedValue<Window>("MainView");
            // EnsureHandle creates the native window before Show, so GetMainWindowHandle and
            // DisableWindowCloseButton have a valid handle.
            _installerMainWindowHandle = new WindowInteropHelper(_installerMainWindow).EnsureHandle();

            _installerMainWindow.Show();
            _engine.Detect();

            // Blocks this thread running the message loop. The engine is told to quit only after
            // the dispatcher shuts down, and always with code 0 whatever the outcome.
            System.Windows.Threading.Dispatcher.Run();
            _engine.Quit(0);
            _logger.Log("Exiting custom WPF UI.");
        }

        public void ShowMessageBoxSync(string message, string caption = default(string))
        {
            // Invoke waits for the box to close, so the caller resumes only after the user
            // dismisses it.
            _installerMainWindow.Dispatcher.Invoke((Action) delegate { MessageBox.Show(_installerMainWindow, message, caption); });
        }

        public void ShowErrorMessageBoxSync(string message, string caption = default(string))
        {
            _installerMainWindow.Dispatcher.Invoke(
                (Action)
                (() => MessageBox.Show(_installerMainWindow, message, caption, MessageBoxButton.OK, MessageBoxImage.Hand)));
        }

        public string ShowOpenFileDialogSync(string originalPath)
        {
            // Stays null when the user cancels, since only a true dialog result assigns the chosen
            // file.
            string answer = null;
            _installerMainWindow.Dispatcher.Invoke((Action) (() =>
                {
                    var dlg = new OpenFileDialog
                        {
                            Title = "Please select the original installation source",
                            Filter = "Setup files (*.exe)|*.exe",
                            InitialDirectory = originalPath
                        };

                    if (dlg.ShowDialog() == true)
                    {
                        answer = dlg.FileName;
                    }
                }));
            return answer;
        }


        public Result ShowFilesInUseSync(List<string> files, string caption)
        {
            // Overwritten with the view model's Result once the dialog closes. The view's
            // DataContext must be a FilesInUseViewModel, or the cast throws.
            var answer = Result.Ok;

            _installerMainWindow.Dispatcher.Invoke((Action) (() =>
                {
                    // The view is fetched from the container by contract name and owned by the
                    // main window so it is modal over it.
                    Window filesInUseView = _container.GetExportedValue<Window>("FilesInUseView");
                    filesInUseView.Owner = _installerMainWindow;

                    var viewModel = (FilesInUseViewModel) filesInUseView.DataContext;
                    viewModel.Caption = caption;
                    viewModel.Files = files;
                    filesInUseView.ShowDialog();
                    answer = viewModel.Result;
                }));

            return answer;
        }

        public void ShowErrorMessageBoxSync()
        {
            _installerMainWindow.Dispatcher.Invoke((Action) delegate
                {
                    Window errorView = _container.GetExportedValue<Window>("ErrorMessageBoxView");
                    errorView.Owner = _installerMainWindow;
                    errorView.ShowDialog();
                });
        }

        public void ShowObsoleteBundlesInstalledSync(string[] bundles)
        {
            _installerMainWindow.Dispatcher.Invoke((Action) delegate
                {
                    Window view = _container.GetExportedValue<Window>("ObsoleteBundlesMessageBoxView");
                    view.Owner = _installerMainWindow;

                    var viewModel = (ObsoleteBundlesMessageBoxViewModel) view.DataContext;
                    viewModel.Init(bundles);

                    view.ShowDialog();
                });
        }

        public bool ShowAdminConfirmationSync()
        {
            bool continueInstallation = false;
            _installerMainWindow.Dispatcher.Invoke((Action) delegate
                {
                    Window errorView = _container.GetExportedValue<Window>("AdminConfirmationView");
                    errorView.Owner = _installerMainWindow;

                    // A dialog closed with no result (null) counts as declining.
                    continueInstallation = errorView.ShowDialog() ?? false;
                });

            return continueInstallation;
        }

        public void CloseUiAndExit()
        {
            // BeginInvoke queues the close without waiting, so the caller continues before the
            // window has actually closed.
            _installerMainWindow.Dispatcher.BeginInvoke((Action) (() => _installerMainWindow.Close()));
        }

        public void DisableWindowCloseButton()
        {
            _installerMainWindow.Dispatcher.BeginInvoke((Action) (() =>
                {
                    IntPtr hSysMenu = GetSystemMenu(_installerMainWindowHandle, false);
                    if (hSysMenu != IntPtr.Zero)
                    {
                        // Grays the Close entry of the system menu, which also disables the
                        // title-bar close button. MF_BYCOMMAND is zero, so the item is identified
                        // by its command id.
                        EnableMenuItem(hSysMenu, SC_CLOSE, MF_GRAYED);
                    }
                }));
        }

        public void RunOnUiThread(Action body)
        {
            // Queued asynchronously: body runs later on the UI thread, and its exceptions do not
            // reach the caller.
            _installerMainWindow.Dispatcher.BeginInvoke(body);
        }

        public IntPtr GetMainWindowHandle()
        {
            // Zero until Run has created the window handle.
            return _installerMainWindowHandle;
        }
    }
}
