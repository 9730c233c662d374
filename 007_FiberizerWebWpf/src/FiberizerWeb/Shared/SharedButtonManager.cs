/*
 * Moves one button between the items of a ListBox or TreeView, so it shows only on the item under
 * the mouse. On each mouse move the manager finds the item container under the pointer and asks
 * the show callback whether that item's data qualifies. If so, it places the button into that
 * item's Grid named sharedButtonContainer. Leaving the control or scrolling removes the button. A
 * click passes the hosting Grid and the last mouse event to the click callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brasazo.SharedCommons;

namespace FiberizerWeb.Shared
{
    public class SharedButtonManager
    {
        /// <summary>
        /// Item templates need a Grid with this name; items without one never get the button.
        /// </summary>
        private const string SharedButtonContainerName = "sharedButtonContainer";
        private readonly Button _sharedButton;
        private readonly Func<object, bool> _show;
        /// <summary>
        /// Item the button was last placed on, so repeated moves over the same item do nothing.
        /// </summary>
        private FrameworkElement _prevContainerItem;
        /// <summary>
        /// Stored on every move, so the click handler can pass the latest pointer event.
        /// </summary>
        private MouseEventArgs _lastMouseEventArgs;

        public SharedButtonManager(ItemsControl items, Button sharedButton, Func<object, bool> show, Action<Grid, MouseEventArgs> click)
        {
            if (!(items is ListBox) && !(items is TreeView))
                throw new NotSupportedException("only treeView and listBox are supported");

            if (sharedButton == null)
                throw new ArgumentNullException("sharedButton");

            _sharedButton = sharedButton;
            _show = show;
            _sharedButton.Click += (sender, e) =>
            {
                // The button can only be clicked while it sits in an item's Grid, so its Parent is
                // that Grid.
                var parent = (Grid)_sharedButton.Parent;
                click(parent, _lastMouseEventArgs);
            };

            items.MouseLeave += (sender, args) => // when leave 
                RemoveSharedButtonFromParentGrid();
            items.MouseWheel += (sender, args) => // when scroll back 
                RemoveSharedButtonFromParentGrid();

            items.MouseMove += Items_MouseMove;
        }

        private void Items_MouseMove(object sender, MouseEventArgs e)
        {
            _lastMouseEventArgs = e;
            var containerItem = GetContainerItem(sender, e);
            if (containerItem == null || !_show(containerItem.DataContext))
            {
                RemoveSharedButtonFromParentGrid();
                return;
            }

            // Both conditions are needed. After MouseLeave or MouseWheel has removed the button,
            // Parent is null, so coming back to the same item adds it again.
            if (containerItem == _prevContainerItem && _sharedButton.Parent != null)
                return; // do nothing until the same item 
            _prevContainerItem = containerItem;

            // A WPF element can have only one logical parent, so the button must leave the old
            // Grid before joining the new one.
            RemoveSharedButtonFromParentGrid();
            AddSharedButtonToParent(containerItem);
        }

        private static FrameworkElement GetContainerItem(object sender, MouseEventArgs e)
        {
            FrameworkElement containerItem = null;
            if (sender is ListBox)
                containerItem = (e.OriginalSource as DependencyObject).GetVisualParent<ListBoxItem>();
            else if (sender is TreeView)
                containerItem = (e.OriginalSource as DependencyObject).GetVisualParent<TreeViewItem>();
            return containerItem;
        }

        private void AddSharedButtonToParent(FrameworkElement containerItem)
        {
            var container = containerItem.FindFirstChild<Grid>(x => x.Name == SharedButtonContainerName);
            // If the item has no such Grid, the button stays detached.
            container?.Children.Add(_sharedButton);
        }

        private void RemoveSharedButtonFromParentGrid()
        {
            if (_sharedButton.Parent != null)
                ((Grid)_sharedButton.Parent).Children.Remove(_sharedButton);
        }
    }
}
