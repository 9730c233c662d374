/*
 * Lets a TreeView's selection be bound through the SelectedItem dependency property, since
 * TreeView.SelectedItem itself is read-only. Selection changes in the tree are copied into
 * SelectedItem. A value written from outside reaches the tree only when it is a TreeViewItem
 * container, which then gets IsSelected set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace FiberizerWeb.Shared.Behaviors
{
    public class BindableSelectedItemBehavior : Behavior<TreeView>
    {
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(BindableSelectedItemBehavior), new PropertyMetadata(OnSelectedItemChanged));

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>
        /// Only a TreeViewItem container is selected here. A plain data item leaves the tree
        /// unchanged, so binding SelectedItem to a data object only works from the tree to the
        /// binding.
        /// </summary>
        private static void OnSelectedItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var treeViewItem = e.NewValue as TreeViewItem;
            treeViewItem?.SetValue(TreeViewItem.IsSelectedProperty, true);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            // Both subscriptions stay in place until the tree raises Unloaded.
            AssociatedObject.SelectedItemChanged += OnTreeViewSelectedItemChanged;
            AssociatedObject.Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Removes both handlers when the tree unloads. The null check covers the case where the
        /// behavior is no longer attached to a tree.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (AssociatedObject != null)
            {
                AssociatedObject.Unloaded -= OnUnloaded;
                AssociatedObject.SelectedItemChanged -= OnTreeViewSelectedItemChanged;
            }
        }

        /// <summary>
        /// Assigning SelectedItem here goes back through OnSelectedItemChanged. That handler
        /// changes nothing unless the new value is a TreeViewItem.
        /// </summary>
        private void OnTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SelectedItem = e.NewValue;
        }
    }
}
