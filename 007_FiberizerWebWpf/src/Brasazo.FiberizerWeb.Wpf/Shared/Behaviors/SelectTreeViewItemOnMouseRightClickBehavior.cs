/*
 * Selects and focuses the enclosing tree item when the right mouse button goes down on any
 * FrameworkElement it is attached to. From the clicked element it walks up the visual tree to the
 * nearest TreeViewItem. If no such ancestor exists, nothing happens.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace FiberizerWeb.Shared.Behaviors
{
    public class SelectTreeViewItemOnMouseRightClickBehavior : Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseRightButtonDown += OnMouseRightButtonDown;
        }

        /// <summary>
        /// Removing the handler stops a detached behavior from changing the selection.
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseRightButtonDown -= OnMouseRightButtonDown;
        }

        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var treeViewItem = ToTreeViewItem(sender);
            if (treeViewItem != null)
            {
                treeViewItem.IsSelected = true;
                // Focus is moved after selecting, so keyboard focus lands on the item the click
                // selected.
                treeViewItem.Focus();
            }
        }

        /// <summary>
        /// Returns the sender itself when it is a TreeViewItem, otherwise the nearest TreeViewItem
        /// ancestor. It returns null when the walk reaches the root without finding one, or when
        /// the sender is not a DependencyObject.
        /// </summary>
        private static TreeViewItem ToTreeViewItem(object sender)
        {
            var dependencyObject = sender as DependencyObject;
            while (dependencyObject != null && !(dependencyObject is TreeViewItem))
            {
                dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
            }
            return dependencyObject as TreeViewItem;
        }
    }
}
