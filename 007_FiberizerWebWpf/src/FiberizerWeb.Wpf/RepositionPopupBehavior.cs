/*
 * Keeps a WPF Popup aligned with its placement target when the host window moves or resizes.
 * Attaching hooks Loaded and, if the target's window is already known, that window's
 * LocationChanged and SizeChanged. Loaded repeats that hookup once the window exists. Each handler
 * briefly changes HorizontalOffset to force the popup to update, and detaching removes the
 * handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;

namespace FiberizerWeb.Utils
{
    public class RepositionPopupBehavior : Behavior<Popup>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.Loaded += AssociatedObject_Loaded;
            // The target may be null or not yet inside a window here, so subscription is left to
            // Loaded.
            var w = AssociatedObject.PlacementTarget == null ? null : Window.GetWindow(AssociatedObject.PlacementTarget);
            if (w == null)
            {
                return;
            };
            
            w.LocationChanged += OnLocationChanged;
            w.SizeChanged += OnSizeChanged;
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            var w = AssociatedObject.PlacementTarget == null ? null : Window.GetWindow(AssociatedObject.PlacementTarget);
            if (w == null) return;

            // Removing before adding leaves one handler per event even if OnAttached already
            // subscribed or Loaded fires again.
            w.LocationChanged -= OnLocationChanged;
            w.SizeChanged -= OnSizeChanged;
            w.LocationChanged += OnLocationChanged;
            w.SizeChanged += OnSizeChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.Loaded -= AssociatedObject_Loaded;
            var w = AssociatedObject.PlacementTarget == null ? null : Window.GetWindow(AssociatedObject.PlacementTarget);

            if (w == null) return;
            
            w.LocationChanged -= OnLocationChanged;
            w.SizeChanged -= OnSizeChanged;
        }

        private void OnLocationChanged(object sender, EventArgs e)
        {
            // trick the Popup to reposition itself
            var offset = AssociatedObject.HorizontalOffset;
            // An offset of 10 becomes 11 and then 10 again, so the popup's final placement is
            // unchanged.
            AssociatedObject.HorizontalOffset = offset + 1;
            AssociatedObject.HorizontalOffset = offset;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var offset = AssociatedObject.HorizontalOffset;
            AssociatedObject.HorizontalOffset = offset + 1;
            AssociatedObject.HorizontalOffset = offset;
        }
    }
}
