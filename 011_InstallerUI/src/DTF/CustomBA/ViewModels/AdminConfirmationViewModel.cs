/*
 * Backs the admin confirmation dialog: OK and Cancel set the passed Window's DialogResult to true
 * or false and close it, so the caller's ShowDialog returns the user's choice.
 */
using System.ComponentModel.Composition;
using System.Windows;
using InstallerUI.Infrastructure;

namespace InstallerUI.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AdminConfirmationViewModel
    {
        #region Properties
        public DelegateCommand OkCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }
        #endregion

        #region Constructors
        public AdminConfirmationViewModel()
        {
            OkCommand = new DelegateCommand(window =>
            {
                var realWindow = window as Window;
                // A parameter that is not a Window, including null, makes the command do nothing.
                // Setting DialogResult throws unless the window was shown with ShowDialog.
                if (realWindow == null) return;
                realWindow.DialogResult = true;
                realWindow.Close();
            }, _ => true);
            CancelCommand = new DelegateCommand(window =>
            {
                var realWindow = window as Window;
                if (realWindow == null) return;
                realWindow.DialogResult = false;
                realWindow.Close();
            }, _ => true);
        }
        #endregion
    }
}
