/*
 * Error dialog window exported as ErrorMessageBoxView; NonShared creation gives each import a new
 * window, with a new view model set as its DataContext.
 */
using System.ComponentModel.Composition;
using System.Windows;
using InstallerUI.ViewModels;

namespace InstallerUI.Views
{
    [Export("ErrorMessageBoxView", typeof (Window))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ErrorMessageBoxView
    {
        [ImportingConstructor]
        public ErrorMessageBoxView(ErrorMessageBoxViewModel viewModel)
        {
            DataContext = viewModel;

            InitializeComponent();
        }
    }
}
