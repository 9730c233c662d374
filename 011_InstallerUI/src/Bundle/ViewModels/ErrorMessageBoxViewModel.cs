/*
 * Backs the error dialog with two commands: one opens the bundle's log file in Notepad, and the
 * other closes whichever Window is passed as the command parameter.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Windows;
using InstallerUI.Infrastructure;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUI.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ErrorMessageBoxViewModel
    {
        #region Properties
        public DelegateCommand ShowLogFileCommand { get; private set; }
        public DelegateCommand OkCommand { get; private set; }
        #endregion

        #region Constructors
        [ImportingConstructor]
        public ErrorMessageBoxViewModel(Engine engine)
        {
            ShowLogFileCommand = new DelegateCommand(_ =>
            {
                // The log path is read from the engine each time the command runs, not once at
                // construction, and the quotes keep a path with spaces as one argument.
                var logFile = engine.StringVariables["WixBundleLog"];
                Process.Start("notepad.exe", $"\"{logFile}\"");
            }, _ => true);
            OkCommand = new DelegateCommand(window => (window as Window)?.Close(), _ => true);
        }
        #endregion
    }
}
