/*
 * Connects the collection tag tree to a shared context button and to right-click handling. Both
 * paths resolve the TreeViewItem under the mouse and open the collection context menu through
 * ShareContextMenuHelper, with this control as the owner.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FiberizerWeb.Shared;
using FiberizerWeb.ViewModels;
using Brasazo.SharedCommons;

namespace FiberizerWeb.Views
{
    public partial class CollectionOperationsControl : UserControl
    {
        private SharedButtonManager _shareButtonManager;

        public CollectionOperationsControl()
        {
            this.InitializeComponent();

            // Share Button Manager
            Button shareButton = (Button)this.Resources["sharedContextButton"];
            // The predicate decides per item whether the shared button applies, by asking the
            // helper if a context menu exists for that item's CollectionViewModel; items bound to
            // another type would throw on the cast.
            _shareButtonManager = new SharedButtonManager(_tagsTree, shareButton, dataContext =>
            {
                return ShareContextMenuHelper.HasContextMenu(this, (CollectionViewModel)dataContext);
            }, (parentGrid, e) =>
            {
                // OriginalSource is the element actually hit, possibly deep inside the item
                // template, so the code walks up the visual tree to reach the enclosing
                // TreeViewItem.
                ShareContextMenuHelper.ShowCollectionContextMenu((e.OriginalSource as DependencyObject).GetVisualParent<TreeViewItem>(), this);
            });
        }

        private void _tagsTree_OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShareContextMenuHelper.ShowCollectionContextMenu((e.OriginalSource as DependencyObject).GetVisualParent<TreeViewItem>(), this);
        }

    }
}
