/*
 * Lets the user drag a trace of the parent WpfTraceVisualizer up and down with the left mouse
 * button. A press hit-tests the pointer against each scene trace's polyline. On a hit it captures
 * the mouse and keeps that trace in _draggedTrace. Moves pass the offset from the press to that
 * trace, and the release frees the capture and clears the field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using FiberizerWeb.AbstractUi.Traces.Wpf;

namespace FiberizerWeb.AbstractUi.Behaviors
{
    /// <summary>
    /// Drags a trace of the <see cref="WpfTraceVisualizer"/> up and down: a press near the polyline of a trace starts the drag,
    /// mouse moves shift the trace, the release ends the drag.
    /// </summary>
    public class MouseInteractivityOverPolylineBehavior : Behavior<FrameworkElement>
    {
        private const double HitDistance = 4;

        private WpfSceneTrace _draggedTrace;
        /// <summary>
        /// Pointer position at the press. Moves report their offset from here, not from the
        /// previous move, so the delta is cumulative.
        /// </summary>
        private Point _dragStart;

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Works only when the element sits directly inside a WpfTraceVisualizer; otherwise the
            // press is left unhandled.
            var sceneTraces = (AssociatedObject.Parent as WpfTraceVisualizer)?.SceneTraces;
            if (sceneTraces == null)
            {
                return;
            }

            _dragStart = e.GetPosition(AssociatedObject);
            // When traces overlap, the first one in SceneTraces order within HitDistance wins. A
            // press off every trace stays unhandled.
            _draggedTrace = sceneTraces.FirstOrDefault(t => IsNear(t.Points, _dragStart));
            if (_draggedTrace == null)
            {
                return;
            }

            // Capture keeps move and release events coming even when the pointer leaves the
            // element mid-drag.
            AssociatedObject.CaptureMouse();
            _draggedTrace.OnBorderDragStart();
            e.Handled = true;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (_draggedTrace == null)
            {
                return;
            }

            var change = e.GetPosition(AssociatedObject) - _dragStart;
            _draggedTrace.OnVerticalDragDelta(change.X, change.Y);
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_draggedTrace == null)
            {
                return;
            }

            AssociatedObject.ReleaseMouseCapture();
            _draggedTrace.OnBorderDragStop();
            _draggedTrace = null;
            e.Handled = true;
        }

        private static bool IsNear(IList<Point> polyline, Point p)
        {
            if (polyline == null)
            {
                return false;
            }

            for (var i = 1; i < polyline.Count; i++)
            {
                var segment = polyline[i] - polyline[i - 1];
                var toP = p - polyline[i - 1];
                // t is p projected onto the segment, clamped to [0,1] so the nearest point stays
                // on it, and a zero-length segment uses its start. For the segment (0,0)-(10,0)
                // and p (14,0), t is 1.4 and clamps to 1, leaving a gap of (4,0), length 4, which
                // is a hit. A polyline with fewer than two points never hits.
                var t = segment.LengthSquared > 0 ? Math.Max(0, Math.Min(1, toP * segment / segment.LengthSquared)) : 0;
                if ((toP - t * segment).Length <= HitDistance)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
