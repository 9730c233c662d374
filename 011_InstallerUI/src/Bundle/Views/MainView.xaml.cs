/*
 * Main installer window: it initializes the MainViewModel with the bootstrapper application and
 * binds it, closes the splash screen once the window has loaded, and shuts down the dispatcher
 * when the window closes.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using InstallerUI.ViewModels;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUI.Views
{
    [Export("MainView", typeof (Window))]
    public partial class MainView
    {
        #region Constructors
        [ImportingConstructor]
        public MainView(MainViewModel mainViewModel, Engine engine, BootstrapperApplication bootstrapperApplication)
        {
            DataContext = mainViewModel.Initialize(bootstrapperApplication);
            Loaded += (sender, e) => engine.CloseSplashScreen();
            // Ending the dispatcher loop here lets the UI thread's message pump exit after the
            // main window is gone.
            Closed += (sender, e) => Dispatcher.InvokeShutdown();
            InitializeComponent();
        }
        #endregion

        #region Overrides of Window
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            e.Cancel = (DataContext as MainViewModel)?.CanClose ?? false;
        }
        #endregion
    }
}
