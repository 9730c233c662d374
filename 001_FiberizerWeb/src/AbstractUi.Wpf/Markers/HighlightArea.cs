/*
 * Turns a pair of view-port X positions into a full-height screen band over a trace plot, and
 * publishes it as ScreenX1, ScreenX2, ScreenY1, ScreenY2 and their deltas for the control
 * template. Every recomputation goes through InvalidateAllProps, which refreshes the
 * view-port-to-screen mapping from the current Trace and arranged size and then writes the screen
 * properties. It runs when HighlightAreaData or Trace is replaced, when the trace reports a change
 * to PointsToNorm, ViewPort or VerticalOffset, and when arrange delivers a new size. Writing X1 or
 * X2 directly leaves the screen values unchanged until one of those events occurs, because their
 * change callback does nothing.
 */
namespace FiberizerWeb.AbstractUi.Markers
{
    using Brasazo.FiberizerModel;
    using Brasazo.PortableGeometry;
    using Brasazo.PortableGeometry.Extensions;
    using Brasazo.SharedCommons.Mvvm.PropertyObserver;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Rect = Brasazo.PortableGeometry.Rect;
    using Size = System.Windows.Size;

    /// <summary>
    /// Immutable pair of band edges in view-port X units; their order does not matter, because
    /// UpdateAll sorts them before mapping.
    /// </summary>
    public class HighlightAreaData
    {
        public double X1 { get; private set; }
        public double X2 { get; private set; }

        public HighlightAreaData(double x1, double x2)
        {
            X1 = x1;
            X2 = x2;
        }
    }

    [TemplatePart(Name = "PART_Line", Type = typeof(System.Windows.Shapes.Line))]
    public sealed class HighlightArea : Control
    {
        /// <summary>
        /// Assigning a new instance copies its edges into X1 and X2 and triggers a recomputation;
        /// the default value is a zero-width band at 0.
        /// </summary>
        public static readonly DependencyProperty HighlightAreaDataProperty = DependencyProperty.Register("HighlightAreaData", typeof(HighlightAreaData), typeof(HighlightArea), new PropertyMetadata(new HighlightAreaData(0,0), OnHighlightAreaDataChanged));
        public HighlightAreaData HighlightAreaData
        {
            get { return (HighlightAreaData)GetValue(HighlightAreaDataProperty); }
            set { SetValue(HighlightAreaDataProperty, value); }
        }

        public static readonly DependencyProperty X1Property = DependencyProperty.Register("X1", typeof(double), typeof(HighlightArea), new PropertyMetadata(0.0, OnPropertyChanged));
        public double X1
        {
            get { return (double)GetValue(X1Property); }
            set { SetValue(X1Property, value); }
        }

        public static readonly DependencyProperty X2Property = DependencyProperty.Register("X2", typeof(double), typeof(HighlightArea), new PropertyMetadata(0.0, OnPropertyChanged));
        public double X2
        {
            get { return (double)GetValue(X2Property); }
            set { SetValue(X2Property, value); }
        }


        /// <summary>
        /// The trace supplies the view port that maps X1 and X2 onto the screen; while it is null,
        /// every screen coordinate is zero.
        /// </summary>
        public static readonly DependencyProperty TraceProperty = DependencyProperty.Register("Trace", typeof(IDiscreteTrace), typeof(HighlightArea), new PropertyMetadata(null, OnTraceChanged));
        private static void OnTraceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HighlightArea)d).OnTraceChanged((IDiscreteTrace)e.NewValue);
        }
        /// <summary>
        /// The dependency property already holds the new trace when this runs, so
        /// InvalidateAllProps uses it; the observer is then given the same trace, so later changes
        /// on it also trigger a recomputation.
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



        /// <summary>
        /// The screen values have private setters and are written only by InvalidateAllProps, which
        /// replaces all of them on every run.
        /// </summary>
        public static readonly DependencyProperty ScreenX1Property = DependencyProperty.Register("ScreenX1", typeof(double), typeof(HighlightArea), new PropertyMetadata(0.0, OnScreenX1Changed));
        private static void OnScreenX1Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        public double ScreenX1
        {
            get { return (double)GetValue(ScreenX1Property); }
            private set { SetValue(ScreenX1Property, value); }
        }


        public static readonly DependencyProperty ScreenX2Property = DependencyProperty.Register("ScreenX2", typeof(double), typeof(HighlightArea), new PropertyMetadata(0.0, OnScreenX2Changed));
        private static void OnScreenX2Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        public double ScreenX2
        {
            get { return (double)GetValue(ScreenX2Property); }
            private set { SetValue(ScreenX2Property, value); }
        }


        /// <summary>
        /// Width of the band in pixels, ScreenX2 minus ScreenX1; for example, edges mapped to 40
        /// and 120 give 80.
        /// </summary>
        public static readonly DependencyProperty ScreenXDeltaProperty = DependencyProperty.Register("ScreenXDelta", typeof(double), typeof(HighlightArea), new PropertyMetadata(0.0));
        public double ScreenXDelta
        {
            get { return (double)GetValue(ScreenXDeltaProperty); }
            private set { SetValue(ScreenXDeltaProperty, value); }
        }


        public static readonly DependencyProperty ScreenY1Property = DependencyProperty.Register("ScreenY1", typeof(double), typeof(HighlightArea), new PropertyMetadata(0.0, OnScreenY1Changed));
        void OnScreenY1Changed(double oldValue, double newValue)
        {
        }
        private static void OnScreenY1Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HighlightArea)d).OnScreenY1Changed((double)e.OldValue, (double)e.NewValue);
        }
        public double ScreenY1
        {
            get { return (double)GetValue(ScreenY1Property); }
            private set { SetValue(ScreenY1Property, value); }
        }


        public static readonly DependencyProperty ScreenY2Property = DependencyProperty.Register("ScreenY2", typeof(double), typeof(HighlightArea), new PropertyMetadata(0.0, OnScreenY2Changed));
        void OnScreenY2Changed(double oldValue, double newValue)
        {
        }
        private static void OnScreenY2Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HighlightArea)d).OnScreenY2Changed((double)e.OldValue, (double)e.NewValue);
        }
        public double ScreenY2
        {
            get { return (double)GetValue(ScreenY2Property); }
            private set { SetValue(ScreenY2Property, value); }
        }


        public static readonly DependencyProperty ScreenYDeltaProperty = DependencyProperty.Register("ScreenYDelta", typeof(double), typeof(HighlightArea), new PropertyMetadata(0.0));
        public double ScreenYDelta
        {
            get { return (double)GetValue(ScreenYDeltaProperty); }
            private set { SetValue(ScreenYDeltaProperty, value); }
        }




        /// <summary>
        /// Holds the view port, the render size and the transforms between them; it is refreshed at
        /// the start of each UpdateAll from Trace.ViewPort and the last arranged size.
        /// </summary>
        private readonly Utils.ViewPortAndRenderSize _viewPortAndRenderSize = new Utils.ViewPortAndRenderSize();

        /// <summary>
        /// Watches the current trace and calls InvalidateAllProps when its PointsToNorm, ViewPort
        /// or VerticalOffset changes; its Value is swapped in OnTraceChanged.
        /// </summary>
        private readonly CompositionObserver<IDiscreteTrace> _composition;

        public HighlightArea()
        {
            _composition = new CompositionObserver<IDiscreteTrace>()
                .RegisterHandler(t => t.PointsToNorm, t => InvalidateAllProps())
                .RegisterHandler(t => t.ViewPort, t => InvalidateAllProps())
                .RegisterHandler(t => t.VerticalOffset, t => InvalidateAllProps());
        }

        /// <summary>
        /// Last size passed to ArrangeOverride; it supplies the render size for the mapping and
        /// also the band height.
        /// </summary>
        private Size _finalSize;

        private double GetVerticalOffset(IDiscreteTrace trace)
        {
            if (trace == null) return 0;

            var val1 = trace.PointsToNorm * _viewPortAndRenderSize.ViewPortToScreen.To4X4();
            double val2 = val1.TransformHeight(-trace.VerticalOffset);
            return val2;
        }


        private double _x1, _x2;
        private double _screenX1, _screenX2, _screenY1, _screenY2;
        /// <summary>
        /// Computes the band into private fields first; InvalidateAllProps then copies them into
        /// the dependency properties in one pass, after all the values are known.
        /// </summary>
        private void UpdateAll()
        {
            // Without a trace, an empty view port is used for the mapping.
            _viewPortAndRenderSize.Update(Trace == null? Rect.Empty : Trace.ViewPort, _finalSize.ToSize());

            _x1 = X1;
            _x2 = X2;
            // Without a trace the band collapses to all zeros, but _x1 and _x2 still record the
            // current edges.
            if (Trace == null)
            {
                _screenX1 = _screenX2 = 0.0;
                _screenY1 = _screenY2 = 0.0;
                return;
            }

            // Sorting makes the left edge the smaller X whatever order the data gave; for example,
            // X1 = 0.7 and X2 = 0.2 become 0.2 and 0.7.
            double x1 = Math.Min(_x1, _x2);
            double x2 = Math.Max(_x1, _x2);

            _screenX1 = _viewPortAndRenderSize.ViewPortToScreen.TransformX(x1);
            _screenX2 = _viewPortAndRenderSize.ViewPortToScreen.TransformX(x2);
            // The band always spans the full arranged height, from 0 down to _finalSize.Height,
            // independent of the trace's vertical data.
            _screenY1 = 0;
            _screenY2 = _finalSize.Height;
        }


        /// <summary>
        /// A null value is ignored, so the previous edges and screen values stay in place.
        /// </summary>
        private static void OnHighlightAreaDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
                return;

            ((HighlightArea)d).X1 = ((HighlightAreaData)e.NewValue).X1;
            ((HighlightArea)d).X2 = ((HighlightAreaData)e.NewValue).X2;

            ((HighlightArea)d).InvalidateAllProps();
        }

        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private void InvalidateAllProps()
        {
            UpdateAll();

            ScreenX1 = _screenX1;
            ScreenY1 = _screenY1;
            ScreenX2 = _screenX2;
            ScreenY2 = _screenY2;

            // The deltas are taken from the properties just written, so they match the values that
            // bindings see.
            ScreenXDelta = ScreenX2 - ScreenX1;
            ScreenYDelta = ScreenY2 - ScreenY1;
        }

        /// <summary>
        /// The band depends on the arranged size, so a new size has to trigger a recomputation.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            Size size = base.ArrangeOverride(finalSize);

            // Recomputes only when the size actually changes; an arrange pass with a zero size
            // matches the field's default and does no work.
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
