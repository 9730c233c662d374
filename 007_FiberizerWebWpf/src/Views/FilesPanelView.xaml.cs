/*
 * Hosts the files list. A shared edit button is wired through SharedButtonManager, with
 * FileViewModel.CanEdit as its gate and Edit as its action. Right-clicking an item opens the files
 * context menu. A left click on the file that is already selected closes an overlapping right
 * panel through the panel view model.
 */
using FiberizerWeb.Shared;
using FiberizerWeb.ViewModels;
using FiberizerWeb.ViewModels.Files;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brasazo.SharedCommons;

namespace FiberizerWeb.Views
{
    public partial class FilesPanelView : UserControl
    {
        private SharedButtonManager _shareButtonManager;

        public FilesPanelView()
        {
            this.InitializeComponent();

            // Share Button Manager
            Button shareButton = (Button)this.Resources["sharedEditButton"];
            // Both lambdas cast data contexts to FileViewModel, so list items must be bound to
            // that type.
            _shareButtonManager = new SharedButtonManager(Items, shareButton, dataContext =>
            {
                return ((FileViewModel)dataContext).CanEdit;
            }, (parentGrid, e) =>
            {
                ((FileViewModel)parentGrid.DataContext).Edit();
            });
        }

        private void FileViewModelGrid_RightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The sender is the item grid the handler is attached to, so walking up from it
            // reaches the ListBoxItem. The raw args are passed along for positioning the menu.
            ShareContextMenuHelper.ShowFilesContextMenu((sender as DependencyObject).GetVisualParent<ListBoxItem>(), this, e);

            // Marking the event handled stops it from bubbling further to ancestor handlers.
            e.Handled = true;
        }

        private void ListBoxItem_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FilesPanelViewModel vm = (FilesPanelViewModel)DataContext;
            FileViewModel fileVM = (FileViewModel)((FrameworkElement)sender).DataContext;
            // Only a click on the file that is already selected closes the panel. The null check
            // covers rows without a bound file.
            if (fileVM != null && vm.SelectedFile == fileVM)
            {
                vm.RightPanelManagerViewModel.CloseIfOpenOverlapRightPanel();
            }
        }

    }
}
