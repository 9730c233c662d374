using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brasazo.SharedCommons;
using FiberizerWeb.Shared;
using FiberizerWeb.ViewModels;

namespace FiberizerWeb.Views
{
    public partial class ShellView : Window
    {
        private SharedButtonManager _shareButtonManager;

        public ShellView()
        {
            InitializeComponent();

            // Share Button Manager
            Button shareButton = (Button)this.Resources["sharedContextButton"];
            _shareButtonManager = new SharedButtonManager(CollectionsTree, shareButton, dataContext =>
            {
                return ShareContextMenuHelper.HasContextMenu(this, dataContext as CollectionViewModel);
            }, (parentGrid, e) =>
            {
                ShowCollectionContextMenu(parentGrid.GetVisualParent<TreeViewItem>());
            });

            RightPanel.SizeChanged += (sender, e) =>
            {
                if (DataContext is ShellViewModel shell)
                    shell.SizeRightPanel = e.NewSize;
            };
        }

        // The shell starts once its window is up (the window manager has set the view model as the data context).
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is ShellViewModel shell)
                await shell.Init();
        }

        private void OnCollectionsTreeMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShowCollectionContextMenu((e.OriginalSource as DependencyObject).GetVisualParent<TreeViewItem>());
        }

        // The menu is opened by code, not by WPF's context-menu service: its placement target is set here, so that
        // its items reach the shell's methods from the node they were opened for (cal:Message.Attach).
        private void ShowCollectionContextMenu(TreeViewItem treeViewItem)
        {
            ShareContextMenuHelper.ShowCollectionContextMenu(treeViewItem, this);
            if (treeViewItem?.ContextMenu != null)
                treeViewItem.ContextMenu.PlacementTarget = treeViewItem;
        }
    }
}
