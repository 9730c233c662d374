/*
 * A marker that the user drags through its templated thumb; pixel drag distances are converted
 * into view-port units and added to the marker's position along the axis that its Orientation
 * allows. A drag start refreshes the view-port mapping from the trace and the current render size.
 * Each delta then updates the position while the SeaseUpdating flag of X is set, and completion
 * restores the cursor. Mouse movement and mouse leave events keep MouseIsOver up to date.
 */
namespace FiberizerWeb.AbstractUi.Markers
{
    using Brasazo.PortableGeometry.Extensions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    /// <summary>
    /// Draggable marker.
    /// </summary>
    [TemplatePart(Name = "PART_Thumb", Type = typeof(Thumb))]
    public sealed class Marker : MarkerBase
    {
        public static readonly DependencyProperty ThumbProperty = DependencyProperty.Register("Thumb", typeof(Thumb), typeof(Marker), new PropertyMetadata(null));
        public Thumb Thumb
        {
            get { return (Thumb)GetValue(ThumbProperty); }
            set { SetValue(ThumbProperty, value); }
        }


        /// <summary>
        /// Thumb stays null if the template has no PART_Thumb; in that case no drag handlers are
        /// attached, but mouse tracking is still attached.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Thumb = GetTemplateChild("PART_Thumb") as Thumb;

            if (Thumb != null)
            {
                Thumb.DragStarted += OnDragStarted;
                Thumb.DragDelta += OnDragDelta;
                Thumb.DragCompleted += OnDragCompleted;
            }

            this.MouseMove += Marker_MouseMove;
            this.MouseLeave += Marker_MouseLeave;

            base.OnApplyTemplate();
        }


        private void Marker_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MouseIsOver = true;
        }

        private void Marker_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MouseIsOver = false;
        }

        public static readonly DependencyProperty MouseIsOverProperty = DependencyProperty.Register("MouseIsOver", typeof(bool), typeof(Marker), new PropertyMetadata(false));
        public bool MouseIsOver
        {
            get { return (bool)GetValue(MouseIsOverProperty); }
            set { SetValue(MouseIsOverProperty, value); }
        }


        public static readonly DependencyProperty NeedToHighlightProperty = DependencyProperty.Register("NeedToHighlight", typeof(bool), typeof(Marker), new PropertyMetadata(false));
        public bool NeedToHighlight
        {
            get { return (bool)GetValue(NeedToHighlightProperty); }
            set { SetValue(NeedToHighlightProperty, value); }
        }


        /// <summary>
        /// Without a trace nothing happens, not even the cursor change. A horizontal marker moves
        /// up and down, hence the north-south cursor. The mapping is refreshed here so that every
        /// delta of this drag uses the current view port and size.
        /// </summary>
        private void OnDragStarted(object sender, DragStartedEventArgs e)
        {
            if (Trace == null)
            {
                return;
            }
            Cursor = Orientation == System.Windows.Controls.Orientation.Horizontal? Cursors.SizeNS : Cursors.SizeWE;
            ViewPortAndRenderSize.Update(Trace.ViewPort, RenderSize.ToSize());
        }

        private void OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (Trace == null)
            {
                return;
            }


            // Thumb deltas are pixel changes since the previous event, so each one is converted on
            // its own and added incrementally.
            Brasazo.PortableGeometry.Vector delta = ViewPortAndRenderSize.ScreenToViewPort.Transform(
                new Brasazo.PortableGeometry.Vector(e.HorizontalChange, e.VerticalChange));
            using (X.SeaseUpdating.Set())
            {
                // A vertical marker moves only along X and a horizontal one only along Y; the
                // other component of the delta is discarded.
                if (Orientation == System.Windows.Controls.Orientation.Vertical)
                {
                    _X += delta.X;
                }
                else
                {
                    _Y += delta.Y;
                }
            }

            // Raised outside the using block, after the scope returned by Set has been disposed.
            X.NotifyValue();
        }

        /// <summary>
        /// Setting the cursor to null removes the local cursor, so the inherited one applies again.
        /// </summary>
        private void OnDragCompleted(object sender, DragCompletedEventArgs dragCompletedEventArgs)
        {
            Cursor = null;
        }
    }
}
