/*
 * Places a marker control's single visual child on a trace's plot, at a point taken from bound X
 * and Y controllers or from local coordinates when none is bound. Setting a controller registers
 * the marker in that controller's Markers collection and points a composition observer at it to
 * track its Value. One coordinate is driven and the other derived from the trace. Vertical markers
 * compute Y from X via a fitted LSA line or the trace's direct function, while horizontal markers
 * compute X from Y via the trace's inverse. Changes to controllers, the trace's view port, offset
 * or points, and the layout properties all invalidate arrangement. ArrangeOverride then maps the
 * point to screen space and lays out the child according to Stretch.
 */
using System.Collections.Generic;
using Brasazo.PortableGeometry;
using Brasazo.PortableGeometry.Extensions;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using FiberizerWeb.AbstractUi.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Point = Brasazo.PortableGeometry.Point;
using Rect = System.Windows.Rect;
using Size = System.Windows.Size;

namespace FiberizerWeb.AbstractUi.Markers
{
    public class MarkerBase : Control
    {
        /// <summary>
        /// Observers whose handlers follow whatever object is currently assigned to their Value, so
        /// the marker reacts to the current trace and controllers only.
        /// </summary>
        protected readonly CompositionObserver<IMarkableTrace> _tracesComposer;
        protected readonly CompositionObserver<Controller> _xControllerComposer;
        protected readonly CompositionObserver<Controller> _yControllerComposer;

        /// <summary>
        /// Reused between arrangements and refreshed from the trace view port and the arrange
        /// bounds before each mapping to screen.
        /// </summary>
        protected internal ViewPortAndRenderSize ViewPortAndRenderSize { get; private set; }

        public static readonly DependencyProperty XProperty = DependencyProperty.Register("X", typeof(Controller),
                                                                                          typeof(MarkerBase),
                                                                                          new PropertyMetadata(null,
                                                                                                               OnXChanged));

        /// <summary>
        /// Local X used when no X controller is bound, and mirrored into the controller when one
        /// is.
        /// </summary>
        private double _x;
        /// <summary>
        /// Reads through the bound controller if there is one. Writes store locally and then push
        /// to the controller. The skip test compares against the local copy, so a value equal to it
        /// is not re-sent even if the controller has since moved.
        /// </summary>
        protected double _X
        {
            get
            {
                return X != null ? (double)X : _x;
            }
            set
            {
                if (_x == value)
                    return;
                _x = value;
                if (X == null)
                    return;
                X.Value = _x;
            }
        }

        private static void OnXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MarkerBase)d).OnXChanged((Controller)e.OldValue, (Controller)e.NewValue);
        }

        /// <summary>
        /// Moves the marker's registration from the old controller's Markers to the new one around
        /// swapping the observed controller. A null controller leaves the marker on local
        /// coordinates.
        /// </summary>
        private void OnXChanged(Controller oldController, Controller newController)
        {
            if (oldController != null)
                oldController.Markers.Remove(this);
            _xControllerComposer.Value = newController;
            if (newController != null)
                newController.Markers.Add(this);
        }

        public Controller X
        {
            get { return (Controller)GetValue(XProperty); }
            set { SetValue(XProperty, value); }
        }

        public static readonly DependencyProperty YProperty = DependencyProperty.Register("Y", typeof(Controller),
                                                                                          typeof(MarkerBase),
                                                                                          new PropertyMetadata(null,
                                                                                                               OnYChanged));

        private double _y;
        protected double _Y
        {
            get
            {
                return Y != null ? (double)Y : _y;
            }
            set
            {
                if (_y == value)
                    return;
                _y = value;
                if (Y == null)
                    return;
                Y.Value = _y;
            }
        }

        private static void OnYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MarkerBase)d).OnYChanged((Controller)e.OldValue, (Controller)e.NewValue);
        }

        private void OnYChanged(Controller oldController, Controller newController)
        {
            if (oldController != null)
                oldController.Markers.Remove(this);
            _yControllerComposer.Value = newController;
            if (newController != null)
                newController.Markers.Add(this);
        }

        public Controller Y
        {
            get { return (Controller)GetValue(YProperty); }
            set { SetValue(YProperty, value); }
        }

        public static readonly DependencyProperty TraceProperty = DependencyProperty.Register("Trace", typeof(IMarkableTrace),
                                                                                              typeof(MarkerBase),
                                                                                              new PropertyMetadata(null,
                                                                                                                   OnTraceChanged));

        private static void OnTraceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MarkerBase)d).OnTraceChanged((IMarkableTrace)e.NewValue);
        }

        /// <summary>
        /// A new trace re-derives the dependent coordinate at once. Vertical markers get Y from X.
        /// Horizontal ones get X from Y through the trace inverse, with the current X passed as the
        /// second argument.
        /// </summary>
        private void OnTraceChanged(IMarkableTrace value)
        {
            _tracesComposer.Value = value;
            if (value != null)
            {
                if (Orientation == Orientation.Vertical)
                    _Y = GetYbyX();
                else
                    _X = Trace.Inverse(_Y, _X);
            }

            // Also runs when the trace is cleared, so the base arrangement takes over.
            InvalidateArrange();
        }

        /// <summary>
        /// Prefers a non-null fitted line stored for this trace in LsaLinePoints. A missing key or
        /// a null entry falls back to the trace's own function.
        /// </summary>
        private double GetYbyX()
        {
            if (LsaLinePoints.LsaLines.ContainsKey(Trace))
            {
                var lsa = LsaLinePoints.LsaLines[Trace];
                if (lsa != null)
                    return lsa.F(_X);
            }
            return Trace.Direct(_X);
        }

        public IMarkableTrace Trace
        {
            get { return (IMarkableTrace)GetValue(TraceProperty); }
            set { SetValue(TraceProperty, value); }
        }

        /// <summary>
        /// The default holds an empty dictionary, so GetYbyX uses Trace.Direct until data
        /// containing a line for the trace is supplied.
        /// </summary>
        public static readonly DependencyProperty LsaLinePointsProperty = DependencyProperty.Register("LsaLinePoints", typeof(LsaLineData),
                                                                                              typeof(MarkerBase),
                                                                                              new PropertyMetadata(new LsaLineData(0d, 0d, new Dictionary<ITrace, Lsa>()), OnLsaLinePointsChanged));

        /// <summary>
        /// Only vertical markers depend on the fitted line, so horizontal ones just rearrange.
        /// </summary>
        private static void OnLsaLinePointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var markerBase = (MarkerBase)d;
            if (markerBase.Trace == null) return;
            if (markerBase.Orientation == Orientation.Vertical)
                markerBase._Y = markerBase.GetYbyX();
            markerBase.InvalidateArrange();
        }

        public LsaLineData LsaLinePoints
        {
            get { return (LsaLineData)GetValue(LsaLinePointsProperty); }
            set { SetValue(LsaLinePointsProperty, value); }
        }

        /// <summary>
        /// Only decides whether a change of the trace's vertical offset triggers a rearrange;
        /// ArrangeOverride subtracts the offset either way.
        /// </summary>
        public static readonly DependencyProperty IgnoreVerticalOffsetProperty = DependencyProperty.Register("IgnoreVerticalOffset", typeof(bool),
                                                                                                      typeof(MarkerBase),
                                                                                                      new PropertyMetadata(
                                                                                                          false,
                                                                                                          OnIgnoreVerticalOffsetChanged));

        private static void OnIgnoreVerticalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MarkerBase)d).OnIgnoreVerticalOffsetChanged();
        }

        private void OnIgnoreVerticalOffsetChanged()
        {
            InvalidateArrange();
        }

        public bool IgnoreVerticalOffset
        {
            get { return (bool)GetValue(IgnoreVerticalOffsetProperty); }
            set { SetValue(IgnoreVerticalOffsetProperty, value); }
        }

        /// <summary>
        /// Vertical means X is driven and Y follows the trace; horizontal is the reverse. Changing
        /// it only rearranges and re-derives nothing until the next trace, points or controller
        /// change.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation),
                                                                                                    typeof(MarkerBase),
                                                                                                    new PropertyMetadata(
                                                                                                        Orientation.Vertical,
                                                                                                        OnOrientationChanged));

        private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MarkerBase)d).OnOrientationChanged((Orientation)e.OldValue, (Orientation)e.NewValue);
        }

        private void OnOrientationChanged(Orientation oldValue, Orientation newValue)
        {
            InvalidateArrange();
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof(MarkerStretch),
                                                                                                typeof(MarkerBase),
                                                                                                new PropertyMetadata(
                                                                                                    MarkerStretch.None,
                                                                                                    OnStretchChanged));

        private static void OnStretchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MarkerBase)d).OnStretchChanged((MarkerStretch)e.OldValue, (MarkerStretch)e.NewValue);
        }

        private void OnStretchChanged(MarkerStretch oldValue, MarkerStretch newValue)
        {
            InvalidateArrange();
        }

        public MarkerStretch Stretch
        {
            get { return (MarkerStretch)GetValue(StretchProperty); }
            set { SetValue(StretchProperty, value); }
        }

        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(string),
                                                                                            typeof(MarkerBase),
                                                                                            new PropertyMetadata(
                                                                                                "", OnCaptionChanged));

        private static void OnCaptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MarkerBase)d).OnCaptionChanged((string)e.OldValue, (string)e.NewValue);
        }

        private void OnCaptionChanged(string oldValue, string newValue)
        {
        }

        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        public MarkerBase()
        {
            // Every handler invalidates arrangement, since each tracked change can move the marker
            // on screen.
            _tracesComposer = new CompositionObserver<IMarkableTrace>()
                .RegisterHandler(t => t.NormalizedVerticalOffset, t =>
                    {
                        if (!IgnoreVerticalOffset)
                            InvalidateArrange();
                    })
                .RegisterHandler(t => t.ViewPort, t =>
                    {
                        InvalidateArrange();
                    })
                .RegisterHandler(t => t.PointsToNorm, t =>
                    {
                        InvalidateArrange();
                        if (Trace == null) return;
                        // New points change the curve, so the dependent coordinate is recomputed
                        // for the current orientation.
                        switch (Orientation)
                        {
                            case Orientation.Horizontal:
                                _X = Trace.Inverse(_Y, _X);
                                break;
                            case Orientation.Vertical:
                                _Y = GetYbyX();
                                break;
                        }
                    })
                .NotifyingOnComonentChanged(false);
            // Moving X re-derives Y only for vertical markers. For horizontal ones X is itself the
            // derived side, so the marker just moves.
            _xControllerComposer = new CompositionObserver<Controller>()
                .RegisterHandler(c => c.Value, c =>
                    {
                        InvalidateArrange();
                        if (Orientation != Orientation.Vertical) return;
                        if (Trace != null)
                            _Y = GetYbyX();
                    })
                .NotifyingOnComonentChanged(false);
           // Mirror of the X observer: a horizontal marker re-derives X from the new Y through the
           // trace inverse.
           _yControllerComposer = new CompositionObserver<Controller>()
               .RegisterHandler(c => c.Value, c =>
               {
                   InvalidateArrange();
                   if (Orientation != Orientation.Horizontal) return;
                   if (Trace != null)
                       _X = Trace.Inverse(_Y, _X);
               })
               .NotifyingOnComonentChanged(false);
            ViewPortAndRenderSize = new ViewPortAndRenderSize();
        }

        /// <summary>
        /// With no trace or no templated child the base arrangement is used, since there is nothing
        /// to position.
        /// </summary>
        protected override Size ArrangeOverride(Size bounds)
        {
            if (Trace == null)
            {
                base.ArrangeOverride(bounds);
                return bounds;
            }
            if (VisualTreeHelper.GetChildrenCount(this) <= 0)
            {
                base.ArrangeOverride(bounds);
                return bounds;
            }
            var layoutPart = (UIElement)VisualTreeHelper.GetChild(this, 0);
            if (layoutPart == null)
            {
                base.ArrangeOverride(bounds);
                return bounds;
            }
            // Maps the marker point from the trace view port into the arrange bounds, with Y
            // lowered by the trace's normalized vertical offset.
            ViewPortAndRenderSize.Update(Trace.ViewPort, bounds.ToSize());
            var offset = ViewPortAndRenderSize.ViewPortToScreen.Transform(new Point(_X, _Y - Trace.NormalizedVerticalOffset));
            var desiredSize = layoutPart.DesiredSize;
            switch (Stretch)
            {
                case MarkerStretch.None:
                    // Centers the child's desired size on the point, so a 10 by 10 child at (150,
                    // 80) gets the rect (145, 75, 10, 10).
                    layoutPart.Arrange(new Rect(offset.X - desiredSize.Width / 2, offset.Y - desiredSize.Height / 2,
                                                desiredSize.Width, desiredSize.Height));
                    break;
                case MarkerStretch.Vertically:
                    // Full-height strip centered on X; Y is ignored.
                    layoutPart.Arrange(new Rect(offset.X - desiredSize.Width / 2, 0.0,
                                                desiredSize.Width, bounds.Height));
                    break;
                case MarkerStretch.Horizontally:
                    // Full-width strip centered on Y; X is ignored.
                    layoutPart.Arrange(new Rect(0.0, offset.Y - desiredSize.Height / 2,
                                                bounds.Width, desiredSize.Height));
                    break;
                case MarkerStretch.FillLeft:
                    // Spans from the left edge to the marker's X, so X 150 gives width 150. A
                    // point left of the bounds is clamped to width 0.
                    var fillLeftW = offset.X;
                    if (fillLeftW < 0.0)
                        fillLeftW = 0.0;
                    layoutPart.Arrange(new Rect(0.0, 0.0, fillLeftW, bounds.Height));
                    break;
                case MarkerStretch.FillRight:
                    // Spans from X to the right edge, so bounds 400 wide and X 150 give width 250.
                    // A point past the right edge gives width 0 at that X.
                    var fillRightW = bounds.Width - offset.X;
                    if (fillRightW < 0.0)
                        fillRightW = 0.0;
                    layoutPart.Arrange(new Rect(offset.X, 0.0, fillRightW, bounds.Height));
                    break;
            }
            // A Stretch value not listed above arranges no child in this pass, and the whole
            // bounds are claimed in every case.
            return bounds;
        }
    }
}
