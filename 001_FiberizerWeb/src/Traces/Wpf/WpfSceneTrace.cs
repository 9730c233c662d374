/*
 * Turns one trace's points into screen-space WPF points for its owning visualizer and lets the
 * user drag that trace vertically. UpdatePoints rebuilds Points whenever the trace's Points or
 * PointsToNorm change, whenever Screen changes while notifications aren't suppressed, and whenever
 * the owner asks. The screen matrix chains the trace's PointsToNorm with a map from the effective
 * viewport to a rect of Screen's size. A drag runs OnBorderDragStart, then repeated
 * OnVerticalDragDelta calls, then OnBorderDragStop, and each step reports back to the owner.
 */
using Brasazo.PortableGeometry;
using Brasazo.PortableGeometry.Extensions;
using Brasazo.PortableGeometry.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using Caliburn.Micro;
using FiberizerWeb.AbstractUi.Utils;
using AbstractUi.Traces;
using PortableGeometry = Brasazo.PortableGeometry;

namespace FiberizerWeb.AbstractUi.Traces.Wpf
{
    public class WpfSceneTrace : PropertyChangedBase, ITraceDrawData
    {
        private readonly WpfTraceVisualizer _owner;
        /// <summary>
        /// Handed by ref to FilterAndFill on every UpdatePoints, so whatever that call leaves here
        /// carries into the next call.
        /// </summary>
        private List<double> _histo; 

        /// <summary>
        /// When the owner ignores viewports, the unit rect stands in, so the whole normalized range
        /// is mapped onto the screen.
        /// </summary>
        private PortableGeometry.Rect EffectiveViewPort
        {
            get
            {
                return _owner.UseViewPort ? Trace.ViewPort : new PortableGeometry.Rect(0, 0, 1, 1);
            }
        }
        /// <summary>
        /// Kept in a field so the two handler registrations stay referenced as long as this object.
        /// </summary>
        private CompositionObserver<IWpfVisualizableTrace> _traceComposition;

        /// <summary>
        /// While true, setting Screen only stores the size. The owner sets many sizes this way and
        /// then calls UpdatePoints once per trace itself.
        /// </summary>
        public bool SuppressNotifyOfPropertyChanged { get; set; }
        private PortableGeometry.Size _screen;
        /// <summary>
        /// The code treats incoming drag deltas as totals since OnBorderDragStart. These fields
        /// hold the last totals so each call can turn them into a step.
        /// </summary>
        private double _prevVerticalChange;
        private double _prevHorizontalChange;

        public PortableGeometry.Size Screen
        {
            get { return _screen; }
            set
            {
                // An equal size returns here, so Points is not rebuilt and nothing is notified.
                if (_screen == value)
                {
                    return;
                }
                _screen = value;
                if (!SuppressNotifyOfPropertyChanged)
                {
                    NotifyOfPropertyChange(() => Screen);
                    UpdatePoints();
                }
            }
        }

        public IWpfVisualizableTrace Trace { get; }

        public Color Color
        {
            get { return Trace.TraceColor; }
        }

        public List<System.Windows.Point> Points { get; private set; }
        public double? SpanBegin { get; private set; }
        public bool IsReverse { get; private set; }

        public WpfSceneTrace(IWpfVisualizableTrace trace, WpfTraceVisualizer owner)
        {
            _owner = owner;
            Trace = trace;
            _traceComposition = new CompositionObserver<IWpfVisualizableTrace>(trace)
                .RegisterHandler(t => t.PointsToNorm, _ =>
                {
                    UpdatePoints();
                })
                .RegisterHandler(t => t.Points, _ =>
                {
                    UpdatePoints();
                });
        }

        /// <summary>
        /// Returns without touching Points when either screen dimension is below 1e-08 in size or
        /// the owner is hidden. In that case Points can still be null before its first successful
        /// run.
        /// </summary>
        public void UpdatePoints()
        {
            if (Math.Abs(Screen.Width) < 1e-08 ||
                Math.Abs(Screen.Height) < 1e-08)
            {
                return;   
            }
            if (!_owner.Visible)
            {
                return;
            }

            var screenMatrix = GetScreenMatrix();
            // The list is created once and cleared on later calls rather than replaced.
            if (Points == null)
                Points = new List<System.Windows.Point>();
            else
                Points.Clear();


            var traces = _owner.UseViewPort ? Trace.Points : Trace.FullPoints;

            var verticalOffset = _owner.UseVerticalOffset ? Trace.VerticalOffset : 0;

            IsReverse = Trace.TraceToNorm.IsReversingXAxis();
            SpanBegin = CalculateSpanBegin();
            traces.FilterAndFill(Points, screenMatrix, verticalOffset, Screen.Width, ref _histo);
        }

        /// <summary>
        /// Maps SpanBegin minus one through EventsToNorm and then from viewport to screen, and
        /// keeps only X. For example, SpanBegin 10 starts from event x 9. A null SpanBegin starts
        /// from -1.
        /// </summary>
        private double CalculateSpanBegin()
        {
            var s2sMatrix = new ViewPortAndRenderSize();
            s2sMatrix.Update(EffectiveViewPort, Screen);

            var sp = Trace.EventsToNorm.Transform(new PortableGeometry.Point((double)Trace.SpanBegin.GetValueOrDefault() - 1, 0));
            var scXY = s2sMatrix.ViewPortToScreen.Transform(new PortableGeometry.Point(sp.X, sp.Y));
            return scXY.X;
        }

        private PortableGeometry.Matrix GetScreenMatrix()
        {
            return Trace.PointsToNorm *
                    EffectiveViewPort.ToRect(new PortableGeometry.Rect(Screen));
        }

        public void OnBorderDragStart()
        {
            _prevVerticalChange = 0;
            _prevHorizontalChange = 0;
            _owner.BeginDraggingOf(this);
        }

        /// <summary>
        /// Builds screen-to-viewport and the inverse of PointsToNorm so that a pixel step becomes a
        /// step in the trace's own point units. Only the Y part shifts VerticalOffset. Points are
        /// then rebuilt and the owner redraws the drag overlay.
        /// </summary>
        public void OnVerticalDragDelta(double deltaX, double deltaY)
        {
            var viewPortToScreen = new PortableGeometry.Rect(Screen).ToRect(EffectiveViewPort);
            var screenToNorm = Trace.PointsToNorm.DoInvert();
            var transform = viewPortToScreen * screenToNorm;
            var realDelta = transform.Transform(new PortableGeometry.Vector(GetHorizontalChange(deltaX), GetVerticalChange(deltaY)));
            Trace.VerticalOffset -= realDelta.Y;
            UpdatePoints();
            _owner.Drag(this);
        }

        public void OnBorderDragStop()
        {
            _owner.StopDraggingOf(this);
        }

        private double GetVerticalChange(double deltaY)
        {
            // For example, totals of 5 and then 12 give steps of 5 and then 7.
            var result = deltaY - _prevVerticalChange;
            _prevVerticalChange = deltaY;
            return result;
        }

        private double GetHorizontalChange(double deltaX)
        {
            var result = deltaX - _prevHorizontalChange;
            _prevHorizontalChange = deltaX;
            return result;
        }
    }
}
