/*
 * Holds the display state of one RTU port for binding: its state text, enabled flag, measurement
 * period, base trace, last success and failure times, and the route it connects to. Each setter
 * returns early when the value is unchanged; otherwise it raises change notifications for the
 * property and for the read-only properties computed from it. The connected route is looked up in
 * the shared CollectionsPanelViewModel from the IoC container on every read, not cached. The
 * period is kept as a DateTime offset from a fixed start, so it can be converted to and from whole
 * seconds.
 */
using System;
using System.Globalization;
using Caliburn.Micro;

namespace FiberizerWeb.ViewModels.RightPanel
{
    public sealed class RtuPortViewModel : PropertyChangedBase
    {
        private string _state;
        private Guid? _routeId;
        private bool _enabled;
        private DateTime? _period;
        private DateTime? _lastSucceeded;
        private DateTime? _lastFailed;
        private BaseTraceViewModel _baseTrace;

        public int Index { get; set; }

        public string State
        {
            get { return _state; }
            set
            {
                if (_state == value)
                    return;

                _state = value;
                NotifyOfPropertyChange(() => State);
            }
        }

        public Guid? RouteId
        {
            get { return _routeId; }
            set
            {
                if (value.Equals(_routeId))
                    return;

                _routeId = value;
                NotifyOfPropertyChange(() => RouteId);
                // ConnectedRoute has no backing field, so bindings only see a new route because it
                // is notified here.
                NotifyOfPropertyChange(() => ConnectedRoute);
            }
        }

        public RouteViewModel ConnectedRoute
        {
            get
            {
                if (RouteId == null)
                    return null;

                // Resolved from the IoC container on each read, so the result always follows
                // RouteId and the panel's current route collection.
                var collectionsPanel = IoC.Get<CollectionsPanelViewModel>();

                var collection = collectionsPanel.GetRoute(RouteId.Value);
                return collection;
            }
        }

        /// <summary>
        /// Does nothing when no route is connected or the panel cannot find it; otherwise it
        /// selects and expands that route in the collections panel by its Id.
        /// </summary>
        public void SelectRoute()
        {
            var route = ConnectedRoute;
            if (route == null)
                return;

            var collectionsPanel = IoC.Get<CollectionsPanelViewModel>();
            collectionsPanel.SelectAndExpandCollection(route.Id);
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                    return;

                _enabled = value;
                NotifyOfPropertyChange(() => Enabled);
            }
        }

        public DateTime? Period
        {
            get { return _period; }
            set
            {
                if (_period == value)
                    return;

                _period = value;
                NotifyOfPropertyChange(() => Period);
                NotifyOfPropertyChange(() => PeriodFormatted);
            }
        }

        /// <summary>
        /// Needs Period to be set, because Period.Value throws InvalidOperationException on null;
        /// the fractional seconds are truncated by the int cast.
        /// </summary>
        public int PeriodInSec() => (int)Period.Value.Subtract(SomeValidStartDateTime).TotalSeconds;

        /// <summary>
        /// Shows only the time of day, so ToDateTime(90) displays "00:01:30", and 90000 seconds
        /// (one day plus one hour) displays "01:00:00". The text "null" is shown when no period is
        /// set.
        /// </summary>
        public string PeriodFormatted => Period?.ToString("HH:mm:ss", Culture) ?? "null";

        public static CultureInfo Culture { get; private set; } = CultureInfo.InvariantCulture;

        public static DateTime SomeValidStartDateTime { get; private set; } = new DateTime(1, 1, 1);

        /// <summary>
        /// Inverse of PeriodInSec: ToDateTime(90) adds 90 seconds to SomeValidStartDateTime, and
        /// PeriodInSec then returns 90 again.
        /// </summary>
        public static DateTime ToDateTime(int periodInSeconds) => SomeValidStartDateTime.Add(TimeSpan.FromSeconds(periodInSeconds));

        public DateTime? LastSucceeded
        {
            get => _lastSucceeded;
            set
            {
                if (_lastSucceeded == value)
                    return;

                _lastSucceeded = value;
                NotifyOfPropertyChange(() => SuccessWasEarlier);
                NotifyOfPropertyChange(() => FailureWasEarlier);
                NotifyOfPropertyChange(() => LastSucceeded);
            }
        }

        public DateTime? LastFailed
        {
            get => _lastFailed;
            set
            {
                if (_lastFailed == value)
                    return;

                _lastFailed = value;
                NotifyOfPropertyChange(() => SuccessWasEarlier);
                NotifyOfPropertyChange(() => FailureWasEarlier);
                NotifyOfPropertyChange(() => LastFailed);
            }
        }

        /// <summary>
        /// True when a success exists and either no failure exists or the failure is not later.
        /// Example: success at 10:00 and failure at 09:00 gives true; equal times also give true.
        /// When both are null, this and FailureWasEarlier are both false.
        /// </summary>
        public bool SuccessWasEarlier
        {
            get
            {
                if (LastSucceeded == null)
                    return false;
                if (LastFailed == null)
                    return true;

                if (LastFailed == null || LastSucceeded == null)
                    return false;

                return LastFailed <= LastSucceeded;
            }
        }

        /// <summary>
        /// Mirrors SuccessWasEarlier with a strict comparison, so on equal times only
        /// SuccessWasEarlier is true. At most one of the two is ever true.
        /// </summary>
        public bool FailureWasEarlier
        {
            get
            {
                if (LastFailed == null)
                    return false;
                if (LastSucceeded == null)
                    return true;

                if (LastSucceeded == null || LastFailed == null)
                    return false;

                return LastSucceeded < LastFailed;
            }
        }

        public BaseTraceViewModel BaseTrace
        {
            get => _baseTrace;
            set
            {
                if (_baseTrace == value)
                    return;

                _baseTrace = value;
                NotifyOfPropertyChange(() => BaseTrace);
            }
        }
    }
}
