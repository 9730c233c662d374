/*
 * Wraps a trace's data points, key events and display settings for the view layer, and holds the
 * transforms between trace coordinates and normalized plot space. Setting TraceToNorm derives the
 * 4×4 PointsToNorm and its inverse NormToTrace, which Direct and the interface point views rely
 * on. Points is a lazily built cache that NotifyPointsChanged clears. Events wraps each key event
 * in an EventViewModel, and SpanEvents pairs the span's begin and end events, in swapped order for
 * a BA trace. VerticalOffset is copied into the trace settings unless IgnoreSorSettingsChanges is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Caliburn.Micro;
using FiberizerWeb.AbstractUi.Markers;
using FiberizerWeb.AbstractUi.Traces.Wpf;
using Brasazo.PortableGeometry;
using Brasazo.PortableGeometry.Extensions;
using Brasazo.PortableGeometry.Utils;
using Brasazo.SharedCommons.Lists;
using Brasazo.SorExaminer.DomainModel.Sor;
using Brasazo.SorExaminer.EventsTable;
using SharpDX;
using Matrix = SharpDX.Matrix;
using win = System.Windows;

namespace Brasazo.SorExaminer
{

    public sealed class TraceViewModel : PropertyChangedBase, IMarkableTrace, IDiscreteTrace, IWpfVisualizableTrace
    {
        #region Private fields

        private readonly INotifyOtdrThresholdChecker _thresholdChecker;

        private Brasazo.PortableGeometry.Matrix _eventsToNorm;

        /// <summary>
        /// Cache behind Points. It is null until first read and after NotifyPointsChanged.
        /// </summary>
        private Vector2[] _points;
        private bool _isSelected;
        /// <summary>
        /// Set once in the constructor; it decides which span end comes first in SpanEvents.
        /// </summary>
        private readonly bool _ba;
        private IList<EventViewModel> _events;
        private IList<EventViewModel> _spanEvents;
        private Brasazo.PortableGeometry.Matrix _traceToNorm;
        private double _verticalOffset;
        private Matrix _pointsToNorm;

        #endregion

        #region Public properties

        public Brasazo.PortableGeometry.Matrix EventsToNorm
        {
            get { return _eventsToNorm; }
            set
            {
                if (value.Equals(_eventsToNorm)) return;
                _eventsToNorm = value;
                NotifyOfPropertyChange(() => EventsToNorm);
            }
        }

        public Brasazo.PortableGeometry.Matrix NormToEvents
        {
            // The inverse is recomputed on every read and is not cached.
            get { return EventsToNorm.DoInvert(); }
        }

        public string Name => SorTraceSettings.Name;

        public bool IgnoreSorSettingsChanges { get; set; }

        /// <summary>
        /// Built on first access from SorTrace in the order TraceToNorm implies. It is not rebuilt
        /// when TraceToNorm changes unless NotifyPointsChanged is called.
        /// </summary>
        public Vector2[] Points => _points ?? (_points = GetPointsTransformed(SorTrace, TraceToNorm));

        Owt? IWpfVisualizableTrace.SpanBegin
        {
            get
            {
                var sp = SorTrace?.Span;
                // Null when the trace has no span or no key events, so callers must handle a
                // missing begin.
                if (sp == null || SorTrace.KeyEvents.Count == 0) return null;
                return SorTrace.KeyEvents[sp.BeginIndex].EventPropagationTime;
            }
        }

        IEnumerable<win.Point> IWpfVisualizableTrace.Points
        {
            get
            {
                // Only the points whose normalized X lies inside the current ViewPort, in raw data
                // coordinates.
                return PointUtils2.NormalizePoints(SorTrace.DataPoints, ViewPort, PointsToNorm, TraceToNorm);
            }
        }

        IEnumerable<win.Point> IWpfVisualizableTrace.FullPoints
        {
            get
            {
                // Every data point with no viewport filtering, reversed when TraceToNorm flips X.
                return PointUtils2.ConvertDataPointsCollectionToListPoints(SorTrace.DataPoints, TraceToNorm);
            }
        }

        public void NotifyPointsChanged()
        {
            _points = null;
            NotifyOfPropertyChange(() => Points);
        }
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
            }
        }

        public IKeyEventsProvider SorTrace { get; private set; }

        public ISorTraceSettings SorTraceSettings { get; private set; }

        public void ReloadData()
        {
            // Rebuilds the event wrappers and span pair from SorTrace, in the same way as the
            // constructor.
            Events = SorTrace.KeyEvents.CreateAdapterWithCaching(e => new EventViewModel(SorTrace, e, _thresholdChecker),
                n => n.Evnt);
            // For a BA trace the span's end event comes first. For example, a span from index 1 to
            // 5 gives Events[5] then Events[1].
            var ba1Index = _ba ? SorTrace.Span.EndIndex : SorTrace.Span.BeginIndex;
            var ba2Index = _ba ? SorTrace.Span.BeginIndex : SorTrace.Span.EndIndex;
            // With no events, SpanEvents is null rather than an empty list.
            SpanEvents = Events.Count > 0
                ? new[] { Events[ba1Index], Events[ba2Index] }
                : null;
        }
        /// <summary>
        /// Current event is one which has been chosen by double click in events table, adjustmen tor analysis tab.
        /// This is required for quick baseline adjustment
        /// </summary>
        private int _currentEvent = -1;

        public TraceViewModel(IKeyEventsProvider sorTrace, ISorTraceSettings sorTraceSettings, INotifyOtdrThresholdChecker thresholdChecker, bool ba = false)
        {
            _thresholdChecker = thresholdChecker;
            SorTrace = sorTrace;
            SorTraceSettings = sorTraceSettings;

            // Stays identity until TraceToNorm is assigned, which the constructor never does.
            NormToTrace = Matrix.Identity;
            if (sorTraceSettings.TraceColor != null)
                TraceColor = sorTraceSettings.TraceColor.Value;

            // Goes through the setter. A nonzero offset is therefore written back into
            // sorTraceSettings, since IgnoreSorSettingsChanges is still false here.
            VerticalOffset = sorTraceSettings.VerticalOffset;

            Events =
                 SorTrace.KeyEvents.CreateAdapterWithCaching(e => new EventViewModel(SorTrace, e, _thresholdChecker),
                    n => n.Evnt);

            // _ba has to be assigned before the span indices below are chosen from it.
            _ba = ba;
            var ba1Index = _ba ? SorTrace.Span.EndIndex : SorTrace.Span.BeginIndex;
            var ba2Index = _ba ? SorTrace.Span.BeginIndex : SorTrace.Span.EndIndex;
            SpanEvents = Events.Count > 0
                ? new[] { Events[ba1Index], Events[ba2Index] }
                : null;
        }

        public IList<EventViewModel> Events
        {
            get { return _events; }
            private set
            {
                if (Equals(value, _events)) return;
                _events = value;
                NotifyOfPropertyChange(() => Events);
            }
        }

        public IList<EventViewModel> SpanEvents
        {
            get { return _spanEvents; }
            private set
            {
                if (Equals(value, _spanEvents)) return;
                _spanEvents = value;
                NotifyOfPropertyChange(() => SpanEvents);
            }
        }

        private static Vector2[] GetPointsTransformed(IKeyEventsProvider sor, Brasazo.PortableGeometry.Matrix m)
        {
            var count = sor.DataPoints.Count;
            var result = new List<Vector2>(count);
            // An empty trace yields an empty array, and m is not consulted.
            if (count == 0) return result.ToArray();
            // m only chooses the order. Each point goes through AsPointP and ToVector2 and is
            // never transformed by m.
            if (!m.IsReversingXAxis())
            {
                for (int i = 0; i < count; i++)
                    result.Add(sor.DataPoints[i].AsPointP().ToVector2());
            }
            else
            {
                for (int i = count - 1; i >= 0; i--)
                    result.Add(sor.DataPoints[i].AsPointP().ToVector2());
            }
            return result.ToArray();
        }

        public int CurrentEvent
        {
            get { return _currentEvent; }
            set
            {
                // Starts at -1, before any event has been chosen.
                if (_currentEvent == value)
                    return;
                _currentEvent = value;
                NotifyOfPropertyChange(() => CurrentEvent);
            }
        }

        public object CurrentEventClick { get; set; }

        /// <summary>
        /// Raises a change notification for CurrentEventClick without changing its value.
        /// </summary>
        public void NotifyCurrentEventClick()
        {
            NotifyOfPropertyChange(() => CurrentEventClick);
        }

        public Matrix NormToTrace { get; private set; }

        public System.Windows.Media.Color TraceColor { get; set; }

        public Brasazo.PortableGeometry.Matrix TraceToNorm
        {
            get { return _traceToNorm; }
            set
            {
                if (Equals(_traceToNorm, value)) return;

                _traceToNorm = value;
                // PointsToNorm is taken from value before value.Invert() is called, so
                // PointsToNorm holds the forward transform and NormToTrace the inverted one.
                PointsToNorm = value.To4X4();
                value.Invert();
                NormToTrace = value.To4X4();

                NotifyOfPropertyChange(() => TraceToNorm);
                NotifyOfPropertyChange(() => NormToTrace);
                NotifyOfPropertyChange(() => PointsToNorm);
            }
        }

        public Matrix PointsToNorm
        {
            get { return _pointsToNorm; }
            private set
            {
                if (value.Equals(_pointsToNorm)) return;
                _pointsToNorm = value;
                NotifyOfPropertyChange(() => PointsToNorm);
            }
        }

        /// <summary>
        /// The interface gets the 2D TraceToNorm matrix, not the 4×4 PointsToNorm.
        /// </summary>
        Brasazo.PortableGeometry.Matrix IWpfVisualizableTrace.PointsToNorm => TraceToNorm;

        /// <summary>
        /// Maps normalized x to a trace time, interpolates the level linearly, then maps it to
        /// normalized Y. It returns 0 when there are no points.
        /// </summary>
        public double Direct(double x)
        {
            if (Points.Length == 0)
                return 0d;
            var val = SorTrace.DataPoints[(Owt)NormToTrace.TransformX(x), ApproximationMode.Linear].Y;
            return PointsToNorm.TransformY((double)val);
        }

        private int GetPointIndex(double x)
        {
            float firstX = Points[0].X;
            var lastIndex = Points.Length - 1;
            float lastX = Points[lastIndex].X;
            // Estimates the index by proportion, assuming evenly spaced X. For example, with
            // firstX 0, lastX 10 and 11 points, x 2.5 gives 2.5, which truncates to 2; the result
            // is clamped to the range from 0 to lastIndex.
            double normalizedOffset = (x - firstX) / (lastX - firstX) * lastIndex;
            return Math.Min(lastIndex, Math.Max(0, (int)normalizedOffset));
        }

        public double Inverse(double y, double hintX)
        {
            // Always throws; the inverse lookup is not provided.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Defaults to the unit rectangle from (0,0) to (1,1) in normalized space.
        /// </summary>
        private Brasazo.PortableGeometry.Rect _viewPort = new Brasazo.PortableGeometry.Rect(0, 0, 1, 1);
        public Brasazo.PortableGeometry.Rect ViewPort
        {
            get { return _viewPort; }
            set
            {
                if (_viewPort == value) return;
                _viewPort = value;
                NotifyOfPropertyChange(() => ViewPort);
            }
        }

        /// <summary>
        /// The vertical offset expressed as a height in normalized space; it follows TraceToNorm.
        /// </summary>
        public double NormalizedVerticalOffset => TraceToNorm.TransformHeight(_verticalOffset);

        public double VerticalOffset
        {
            get { return _verticalOffset; }
            set
            {
                // Changes below 1e-15 are treated as no change, so no write-back or notification
                // happens.
                if (Math.Abs(_verticalOffset - value) < 1e-15) return;

                _verticalOffset = value;
                // IgnoreSorSettingsChanges lets the offset change locally without altering the
                // shared trace settings.
                if (!IgnoreSorSettingsChanges)
                {
                    SorTraceSettings.VerticalOffset = VerticalOffset;
                }
                NotifyOfPropertyChange(() => VerticalOffset);
                // NormalizedVerticalOffset is derived from this value, so its change is raised
                // too.
                NotifyOfPropertyChange(() => NormalizedVerticalOffset);
            }
        }

        public bool IsReversed()
        {
            return _traceToNorm.IsReversingXAxis();
        }

        #endregion

    }
}
