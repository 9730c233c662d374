/*
 * Files-in-use window; each MEF request creates a new window and a new FilesInUseViewModel, which
 * is bound as DataContext before the XAML loads.
 */
using System.ComponentModel.Composition;
using System.Windows;
using InstallerUI.ViewModels;

namespace InstallerUI.Views
{
    [Export("FilesInUseView", typeof (Window))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class FilesInUseView
    {
        [ImportingConstructor]
        public FilesInUseView(FilesInUseViewModel viewModel)
        {
            DataContext = viewModel;

            InitializeComponent();
        }
    }
}
