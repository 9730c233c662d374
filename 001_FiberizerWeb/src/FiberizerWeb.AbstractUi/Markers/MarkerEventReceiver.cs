/*
 * Turns a double left click on the control into a request to the marker controller. The click
 * position is mapped from control pixels into view-port coordinates and passed to BringToView.
 * Controller and ViewPort are dependency properties set from outside, and the click handler reads
 * both when the click happens.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FiberizerWeb.AbstractUi.Utils;
using Brasazo.PortableGeometry;
using Brasazo.PortableGeometry.Extensions;
using Rect = Brasazo.PortableGeometry.Rect;

namespace FiberizerWeb.AbstractUi.Markers
{
    public sealed class MarkerEventReceiver : ContentControl
    {
        /// <summary>
        /// Typed as object, but a double click only acts when the value implements
        /// IMarkerController; any other value leaves the click unhandled.
        /// </summary>
        public static readonly DependencyProperty ControllerProperty = DependencyProperty.Register("Controller", typeof(object), typeof(MarkerEventReceiver), new PropertyMetadata(null, OnControllerChanged));
        private static void OnControllerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MarkerEventReceiver)d).OnControllerChanged(e.OldValue, e.NewValue);
        }

        private void OnControllerChanged(object oldValue, object newValue)
        {

        }

        public object Controller
        {
            get { return GetValue(ControllerProperty); }
            set { SetValue(ControllerProperty, value); }
        }

        public static readonly DependencyProperty ViewPortProperty = DependencyProperty.Register("ViewPort", typeof(Rect), typeof(MarkerEventReceiver), new PropertyMetadata(default(Rect), OnViewPortChanged));
        private static void OnViewPortChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MarkerEventReceiver)d).OnViewPortChanged((Rect)e.OldValue, (Rect)e.NewValue);
        }

        private void OnViewPortChanged(Rect oldValue, Rect newValue)
        {

        }

        public Rect ViewPort
        {
            get { return (Rect)GetValue(ViewPortProperty); }
            set { SetValue(ViewPortProperty, value); }
        }

        public MarkerEventReceiver()
        {
            // Makes the control pick up the theme style keyed by its own type.
            DefaultStyleKey = typeof(MarkerEventReceiver);
            MouseLeftButtonDown += OnMouseLeftButtonDown;
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Single clicks fall through untouched, and a triple click reports 3 and falls through
            // as well.
            if (e.ClickCount == 2)
            {
                var controller = Controller as IMarkerController;
                if (controller != null)
                {
                    // Built fresh on every double click from the current ViewPort and RenderSize,
                    // so resizes and view-port changes made since the last click are taken into
                    // account.
                    var viewPortAndRenderSize = new ViewPortAndRenderSize();
                    viewPortAndRenderSize.Update(ViewPort, RenderSize.ToSize());

                    var matrix = viewPortAndRenderSize.ScreenToViewPort;
                    controller.BringToView(matrix.Transform(e.GetPosition(this).ToPoint()));

                    // Marked handled only when a controller received the point, so ancestors do
                    // not react to the same double click.
                    e.Handled = true;
                }
            }
        }
    }
}
