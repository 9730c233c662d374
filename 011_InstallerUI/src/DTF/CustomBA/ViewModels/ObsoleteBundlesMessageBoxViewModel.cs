/*
 * Backs a message box that lists bundles which must be uninstalled first. One command opens the
 * Windows Programs and Features console and closes the dialog, and the other only closes it.
 * Message stays empty until Init is called.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Windows;
using InstallerUI.Infrastructure;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUI.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ObsoleteBundlesMessageBoxViewModel : NotifyPropertyChangedBase
    {
        #region Properties
        public DelegateCommand OpenProgramsAndFeaturesConsoleCommand { get; private set; }
        public DelegateCommand OkCommand { get; private set; }
        private string _message;
        public string Message
        {
            get { return _message; }
            set
            {
                if (_message == value) return;
                _message = value;
                OnPropertyChanged("Message");
            }
        }
        #endregion

        #region Constructors
        [ImportingConstructor]
        public ObsoleteBundlesMessageBoxViewModel(Engine engine)
        {
            OpenProgramsAndFeaturesConsoleCommand = new DelegateCommand(window =>
            {
                // control.exe is taken from the system32 folder under the Windows directory rather
                // than found through the search path.
                Process.Start(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "system32", "control.exe"), "/name Microsoft.ProgramsAndFeatures");
                (window as Window)?.Close();
            }, _ => true);
            OkCommand = new DelegateCommand(window => (window as Window)?.Close(), _ => true);
        }

        public void Init(string[] bundles)
        {
            // Example: ["A"] gives "Following program should be uninstalled first: A."; ["A", "B"]
            // gives "programs" and the list "A, B". An empty array gets no "s" and no names.
            var plural = (bundles.Length > 1) ? "s" : string.Empty;
            Message = $"Following program{plural} should be uninstalled first: {string.Join(", ", bundles)}.";
        }
        #endregion
    }
}
