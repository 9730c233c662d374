/*
 * Draws, over a trace plot, the segment of a precomputed straight-line fit between two view-port X
 * positions, clipped to the control's width and shifted by the trace's vertical offset.
 * LsaLinePoints carries the edges and one fit per trace. The control picks the fit for its own
 * Trace, evaluates it at both edges, maps the two points to screen space, and publishes
 * ScreenX1/Y1/X2/Y2 and ScreenMaxY for the template. All of this happens in InvalidateAllProps. It
 * runs when LsaLinePoints or Trace is replaced, when the trace's PointsToNorm, ViewPort or
 * VerticalOffset changes, and when arrange brings a new size.
 */
namespace FiberizerWeb.AbstractUi.Markers
{
    using Brasazo.FiberizerModel;
    using Brasazo.PortableGeometry;
    using Brasazo.SharedCommons.Mvvm.PropertyObserver;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using Brasazo.PortableGeometry.Extensions;
    using Point = Brasazo.PortableGeometry.Point;
    using Rect = Brasazo.PortableGeometry.Rect;
    using Size = System.Windows.Size;

    /// <summary>
    /// Edges in view-port X units and one fit per trace; LsaLine looks up its own fit in LsaLines,
    /// keyed by its Trace.
    /// </summary>
    public class LsaLineData
    {
        public double X1 { get; private set; }
        public double X2 { get; private set; }
        public Dictionary<ITrace, Lsa> LsaLines { get; private set; }
        public LsaLineData(double x1, double x2, Dictionary<ITrace, Lsa> lsaLines)
        {
            X1 = x1;
            X2 = x2;
            LsaLines = lsaLines;
        }
    }

    [TemplatePart(Name = "PART_Line", Type = typeof(System.Windows.Shapes.Line))]
    public sealed class LsaLine : Control
    {
        /// <summary>
        /// The default value has zero edges and an empty dictionary, which leaves every screen
        /// coordinate at zero until real data arrives.
        /// </summary>
        public static readonly DependencyProperty LsaLinePointsProperty = DependencyProperty.Register("LsaLinePoints", typeof(LsaLineData), typeof(LsaLine), new PropertyMetadata(new LsaLineData(0, 0, new Dictionary<ITrace, Lsa>()), OnLsaLinePointsChanged));
        public LsaLineData LsaLinePoints
        {
            get { return (LsaLineData)GetValue(LsaLinePointsProperty); }
            set { SetValue(LsaLinePointsProperty, value); }
        }

        public static readonly DependencyProperty X1Property = DependencyProperty.Register("X1", typeof(double), typeof(LsaLine), new PropertyMetadata(0.0, OnPropertyChanged));
        public double X1
        {
            get { return (double)GetValue(X1Property); }
            set { SetValue(X1Property, value); }
        }

        public static readonly DependencyProperty X2Property = DependencyProperty.Register("X2", typeof(double), typeof(LsaLine), new PropertyMetadata(0.0, OnPropertyChanged));
        public double X2
        {
            get { return (double)GetValue(X2Property); }
            set { SetValue(X2Property, value); }
        }


        public static readonly DependencyProperty TraceProperty = DependencyProperty.Register("Trace", typeof(IDiscreteTrace), typeof(LsaLine), new PropertyMetadata(null, OnTraceChanged));
        private static void OnTraceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LsaLine)d).OnTraceChanged((IDiscreteTrace)e.NewValue);
        }
        /// <summary>
        /// The dependency property already holds the new trace, so the recomputation uses it; the
        /// observer then follows that trace so its later changes also trigger a recomputation.
        /// </summary>
        void OnTraceChanged(IDiscreteTrace value)
        {
            InvalidateAllProps();
            _composition.Value = value;
        }
        public IDiscreteTrace Trace
        {
            get { return (IDiscreteTrace)GetValue(TraceProperty); }
            set { SetValue(TraceProperty, value); }
        }



        public static readonly DependencyProperty ScreenX1Property = DependencyProperty.Register("ScreenX1", typeof(double), typeof(LsaLine), new PropertyMetadata(0.0, OnScreenX1Changed));
        private static void OnScreenX1Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Although the setters are public, each InvalidateAllProps run overwrites all four
        /// end-point values.
        /// </summary>
        public double ScreenX1
        {
            get { return (double)GetValue(ScreenX1Property); }
            set { SetValue(ScreenX1Property, value); }
        }


        public static readonly DependencyProperty ScreenX2Property = DependencyProperty.Register("ScreenX2", typeof(double), typeof(LsaLine), new PropertyMetadata(0.0, OnScreenX2Changed));
        private static void OnScreenX2Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        public double ScreenX2
        {
            get { return (double)GetValue(ScreenX2Property); }
            set { SetValue(ScreenX2Property, value); }
        }


        public static readonly DependencyProperty ScreenY1Property = DependencyProperty.Register("ScreenY1", typeof(double), typeof(LsaLine), new PropertyMetadata(0.0, OnScreenY1Changed));
        void OnScreenY1Changed(double oldValue, double newValue)
        {
        }
        private static void OnScreenY1Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LsaLine)d).OnScreenY1Changed((double)e.OldValue, (double)e.NewValue);
        }
        public double ScreenY1
        {
            get { return (double)GetValue(ScreenY1Property); }
            set { SetValue(ScreenY1Property, value); }
        }


        public static readonly DependencyProperty ScreenY2Property = DependencyProperty.Register("ScreenY2", typeof(double), typeof(LsaLine), new PropertyMetadata(0.0, OnScreenY2Changed));
        void OnScreenY2Changed(double oldValue, double newValue)
        {
        }
        private static void OnScreenY2Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LsaLine)d).OnScreenY2Changed((double)e.OldValue, (double)e.NewValue);
        }
        public double ScreenY2
        {
            get { return (double)GetValue(ScreenY2Property); }
            set { SetValue(ScreenY2Property, value); }
        }


        /// <summary>
        /// Copy of the arranged height, republished on each recomputation.
        /// </summary>
        public static readonly DependencyProperty ScreenMaxYProperty = DependencyProperty.Register("ScreenMaxY", typeof(double), typeof(LsaLine), new PropertyMetadata(0.0));
        public double ScreenMaxY
        {
            get { return (double)GetValue(ScreenMaxYProperty); }
            private set { SetValue(ScreenMaxYProperty, value); }
        }





        /// <summary>
        /// Mapping between the trace's view port and the arranged size, refreshed at the start of
        /// each UpdateAll.
        /// </summary>
        private readonly Utils.ViewPortAndRenderSize _viewPortAndRenderSize = new Utils.ViewPortAndRenderSize();

        private readonly CompositionObserver<IDiscreteTrace> _composition;

        public LsaLine()
        {
            _composition = new CompositionObserver<IDiscreteTrace>()
                .RegisterHandler(t => t.PointsToNorm, t => InvalidateAllProps())
                .RegisterHandler(t => t.ViewPort, t=> InvalidateAllProps())
                .RegisterHandler(t => t.VerticalOffset, t => InvalidateAllProps());
        }

        private Size _finalSize;

        /// <summary>
        /// Converts the trace's VerticalOffset into a screen height by passing its negation through
        /// the trace's PointsToNorm transform combined with the view-port-to-screen mapping; it
        /// returns zero when there is no trace.
        /// </summary>
        private double GetVerticalOffset(IDiscreteTrace trace)
        {
            if (trace == null) return 0;

            var val1 = trace.PointsToNorm * _viewPortAndRenderSize.ViewPortToScreen.To4X4();
            double val2 = val1.TransformHeight(-trace.VerticalOffset);
            return val2;
        }



        private double _x1, _x2;
        private Lsa _lsa;
        private Point _screenP1, _screenP2;
        /// <summary>
        /// Picks the fit for the current trace. A null trace or an empty dictionary yields no fit;
        /// otherwise the dictionary must contain Trace, because the indexer throws for a missing
        /// key.
        /// </summary>
        private void UpdateLsa()
        {
            _x1 = X1;
            _x2 = X2;
            if (Trace == null || LsaLinePoints.LsaLines.Count == 0)
            {
                _lsa = null;
                return;
            }


            _lsa = LsaLinePoints.LsaLines[Trace];
        }
        /// <summary>
        /// The order of steps matters: the mapping is refreshed first, then the fit is chosen, and
        /// then both edge points are evaluated on the fit and mapped to screen pixels.
        /// </summary>
        private void UpdateAll()
        {
            _viewPortAndRenderSize.Update(Trace == null ? Rect.Empty : Trace.ViewPort, _finalSize.ToSize());
            UpdateLsa();
            // Without a trace or a fit, both end points fall to the origin, and InvalidateAllProps
            // publishes them as they are.
            if (Trace == null || _lsa == null)
            {
                _screenP1 = new Point();
                _screenP2 = new Point();
                return;
            }

            // The edges are sorted so that _screenP1 comes from the smaller view-port X.
            double x1 = Math.Min(_x1, _x2);
            double x2 = Math.Max(_x1, _x2);
            var p1 = new Point(x1, _lsa.F(x1));
            var p2 = new Point(x2, _lsa.F(x2));
            _screenP1 = _viewPortAndRenderSize.ViewPortToScreen.Transform(p1);
            _screenP2 = _viewPortAndRenderSize.ViewPortToScreen.Transform(p2);
        }


        /// <summary>
        /// A null value is ignored, which leaves the previous line in place.
        /// </summary>
        private static void OnLsaLinePointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
                return;

            ((LsaLine)d).X1 = ((LsaLineData)e.NewValue).X1;
            ((LsaLine)d).X2 = ((LsaLineData)e.NewValue).X2;

            ((LsaLine)d).InvalidateAllProps();
        }

        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Clips the mapped segment to the horizontal span 0..width by sliding each end along the
        /// line. Example: ends (−10, 50) and (90, 150) with width 80 give slope 1, so the left end
        /// becomes (0, 60) and the right end becomes (80, 140); the vertical offset is then added
        /// to both Y values.
        /// </summary>
        private void InvalidateAllProps()
        {
            UpdateAll();
            
            ScreenMaxY = _finalSize.Height;
            double k = _screenP2.X - _screenP1.X;
            // A zero horizontal extent has no defined slope; this includes the no-trace case,
            // where both ends are at the origin. In that case the points are published without
            // clipping and without the vertical offset.
            if (k == 0)
            {
                ScreenX1 = _screenP1.X;
                ScreenY1 = _screenP1.Y;
                ScreenX2 = _screenP2.X;
                ScreenY2 = _screenP2.Y;
                return;
            }

            double slope = (_screenP2.Y - _screenP1.Y) / k;

            // An end at exactly 0 takes the else branch, which yields the same point.
            if (_screenP1.X > 0)
            {
                ScreenX1 = _screenP1.X;
                ScreenY1 = _screenP1.Y;
            }
            else
            {
                ScreenX1 = 0;
                ScreenY1 = _screenP1.Y - slope * _screenP1.X;
            }

            if (_screenP2.X < _finalSize.Width)
            {
                ScreenX2 = _screenP2.X;
                ScreenY2 = _screenP2.Y;
            }
            else
            {
                ScreenX2 = _finalSize.Width;
                ScreenY2 = _screenP2.Y - slope * (_screenP2.X - _finalSize.Width);
            }



            // A uniform vertical shift leaves the clipped X range and the slope unchanged, so it
            // can be added after clipping.
            double verticalOffset = GetVerticalOffset(Trace);
            ScreenY1 += verticalOffset;
            ScreenY2 += verticalOffset;
        }

        /// <summary>
        /// Recomputes only when the arranged size differs from the stored one; an arrange pass with
        /// a zero size matches the default and skips the work.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            Size size = base.ArrangeOverride(finalSize);

            if (_finalSize == finalSize)
            {
                return size;
            }
            _finalSize = finalSize;
            InvalidateAllProps();

            return size;
        }
    }
}
