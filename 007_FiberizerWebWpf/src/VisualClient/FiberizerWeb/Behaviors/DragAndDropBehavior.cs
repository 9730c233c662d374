/*
 * Highlights a Grid while files are dragged over it, expands its collection once the drag has
 * hovered for 400 ms, and passes dropped file paths to a copy service. OnAttached turns on
 * dropping and hooks DragEnter, DragLeave and Drop. All three go through DragOnElement, which sets
 * the border colour of the grid's first child and starts or stops the single expand timer. A drop
 * resolves DragAndDropCopy through Caliburn's IoC and awaits its Run, with the grid's DataContext
 * as the target collection.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Threading;
using System;
using Caliburn.Micro;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.ViewModels;

namespace FiberizerWeb.Behaviors
{
    public class DragAndDropBehavior : Behavior<Grid>
    {
        private DispatcherTimer _expandTimer;

        private Border _border;

        private Border Border
        {
            // Casts the grid's first child to Border on first use and caches it, so the grid must
            // have a Border as its first child by the time a drag arrives.
            get { return _border ?? (_border = (Border) AssociatedObject.Children[0]); }
        }
        
        protected override void OnAttached()
        {
            base.OnAttached();

            // Without AllowDrop the grid raises none of the drag events hooked below.
            AssociatedObject.AllowDrop = true;
            AssociatedObject.DragEnter += OnDragEnter;
            AssociatedObject.DragLeave += OnDragLeave;
            AssociatedObject.Drop += OnDrop;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            Cleanup();
        }

        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Cleanup();
        }

        private void Cleanup()
        {
            AssociatedObject.Unloaded -= OnUnloaded;
            AssociatedObject.DragEnter -= OnDragEnter;
            AssociatedObject.DragLeave -= OnDragLeave;
            AssociatedObject.Drop -= OnDrop;
        }

        private void OnDragEnter(object sender, DragEventArgs e)
        {
            // Only file drags light the border and start the timer, while DragLeave resets the
            // border for any drag.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                DragOnElement(true);
            }
        }
        
        private void OnDragLeave(object sender, DragEventArgs e)
        {
            DragOnElement(false);
        }
        
        private async void OnDrop(object sender, DragEventArgs e)
        {
            // Clears the highlight and cancels a pending expand before the data is checked, so a
            // drop of non-file data also resets the border.
            DragOnElement(false);

            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                return;
            }

            var filesPath = (string[]) e.Data.GetData(DataFormats.FileDrop);
            if (filesPath == null || filesPath.Length == 0)
            {
                return;
            }

            var uploader = IoC.Get<DragAndDropCopy>();
            // The grid's DataContext must be a CollectionViewModel for this direct cast, unlike
            // the timer's tick, which tests it with as.
            await uploader.Run((CollectionViewModel) AssociatedObject.DataContext, filesPath);
        }

        private void DragOnElement(bool en)
        {
            if (en)
            {
                Border.BorderBrush = new SolidColorBrush(Colors.Gray);
                StartTimer();
                return;
            }
            
            Border.BorderBrush = new SolidColorBrush(Colors.Transparent);
            StopTimer();
        }

        private void StartTimer()
        {
            _expandTimer = new DispatcherTimer {Interval = TimeSpan.FromMilliseconds(400)};
            // The handler stops the timer first, which makes it one-shot: IsExpanded is set once
            // after 400 ms of hovering, unless DragLeave or Drop stopped the timer earlier.
            _expandTimer.Tick += (sender, args) =>
            {
                StopTimer();
                var vm = AssociatedObject.DataContext as CollectionViewModel;
                if (vm != null)
                {
                    vm.IsExpanded = true;
                }
            };
            _expandTimer.Start();
        }

        private void StopTimer()
        {
            if (_expandTimer != null)
            {
                _expandTimer.Stop();
                // Setting the field to null lets StopTimer run again with no effect.
                _expandTimer = null;
            }
        }
    }
}
