/*
 * Admin confirmation window; the injected view model becomes DataContext before
 * InitializeComponent, so bindings resolve against it when the XAML loads.
 */
using System.ComponentModel.Composition;
using System.Windows;
using InstallerUI.ViewModels;

namespace InstallerUI.Views
{
    [Export("AdminConfirmationView", typeof(Window))]
    public partial class AdminConfirmationView
    {
        [ImportingConstructor]
        public AdminConfirmationView(AdminConfirmationViewModel viewModel)
        {
            DataContext = viewModel;
            
            InitializeComponent();
        }
    }
}
