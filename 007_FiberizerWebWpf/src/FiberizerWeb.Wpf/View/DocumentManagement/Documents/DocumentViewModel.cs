/*
 * Abstract view model for a document that shows one or more traces over a shared normalized
 * viewport, with an events table, the file's properties, summary and analysis, and the commands
 * behind zoom, offsets and markers. A subclass must call SetTraces. It builds the trace tracker,
 * makes the first trace active (which builds the events table) and creates the InputContext.
 * Observers carry changes in both directions: a trace's viewport change is pulled into ViewPort
 * and pushed back to every trace, pass flags from the events table and summary feed IsPass, and
 * Metainfo's IsDirty is mirrored here. Many changes are also broadcast as plain strings through
 * the IEventAggregator on the UI thread. The distance conversion exposed through IMeasurableArea
 * is rebuilt whenever the settings' distance unit changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using FiberizerWeb.AbstractUi.Ruler;
using FiberizerWeb.AbstractUi.Utils;
using FiberizerWeb.InputModes.Base;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.ViewModels;
using FiberizerWeb.ViewModels.Files;
using Brasazo.PortableGeometry;
using Brasazo.PortableGeometry.Extensions;
using Brasazo.SharedCommons.Intervals;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using Brasazo.SorExaminer;
using Brasazo.SorExaminer.DocumentManagement;
using Brasazo.SorExaminer.DomainModel.Sor;
using Brasazo.SorExaminer.EventsTable;
using Brasazo.SorExaminer.InputModes;
using Rect = Brasazo.PortableGeometry.Rect;

namespace FiberizerWeb.DocumentManagement.Documents
{
    using Utils = FiberizerWeb.AbstractUi.Utils.Utils;

    /// <summary>
    /// Subclasses supply MetaTrace, event saving and insertion, and the reaction to the events
    /// table's current event, and must call SetTraces before traces, the active trace or the events
    /// table are used.
    /// </summary>
    public abstract class DocumentViewModel :
        EditingViewModel,
        IMeasurableArea
    {
        /// <summary>
        /// Kept in a field so the IsDirty handler built in the constructor stays registered.
        /// </summary>
        private CompositionObserver<FileViewModel> _metainfoTracker;
        /// <summary>
        /// Created once by the first SetEventsTable; later tables are swapped into its Value, so
        /// its handlers are registered only once.
        /// </summary>
        private CompositionObserver<EventsTableViewModel> _eventsTableTracker;
        /// <summary>
        /// Created on the first Summary assignment, which the constructor always makes; later
        /// summaries are swapped into its Value.
        /// </summary>
        private CompositionObserver<SorFileSummary> _sorFileSummaryTracker;
        /// <summary>
        /// Holds the throttled span-change subscription of the current events table, so it can be
        /// disposed when the table is replaced.
        /// </summary>
        private IDisposable _spanChangedSubscription;
        /// <summary>
        /// When a subclass sets this before calling SetTraces, no InputContext is created and
        /// InputContext stays null.
        /// </summary>
        protected bool _skipInputContextCreating;

        /// <summary>
        /// При открытии файла в полноэкранном режиме (не по D11910)
        /// </summary>
        private bool _isPinnedPropertiesByFullSizeMode;

        /// <summary>
        /// Set only by SetTraces, and left null there when _skipInputContextCreating is true.
        /// </summary>
        public InputContext InputContext { get; private set; }

        #region Loading

        public abstract TraceViewModel MetaTrace { get; }

        public abstract Task<int> SaveEvent(int i, double[] markers);
        public abstract Task<int> InsertEvent(double[] markers);


        /// <summary>
        /// True while either the shell's toggle or full-size mode pins the properties panel. _shell
        /// is assigned last in the constructor, so this cannot be read before construction ends.
        /// </summary>
        public bool IsPinnedProperties
        {
            get
            {
                return _shell.IsPinnedPropertiesByToggle ||
                    _isPinnedPropertiesByFullSizeMode;
            }
            set
            {
                // Setting true only sets the shell toggle. Setting false also clears the full-size
                // pin below, otherwise the getter would stay true and the panel could not be
                // unpinned.
                _shell.IsPinnedPropertiesByToggle = value;
                if (!value && _isPinnedPropertiesByFullSizeMode)
                {
                    _isPinnedPropertiesByFullSizeMode = false;
                }
                NotifyOfPropertyChange(() => IsPinnedProperties);
            }
        }

        /// <summary>
        /// Full-size mode pins the panel through its own flag, leaving the shell toggle untouched,
        /// so GoFromFullSize restores whatever the toggle said before.
        /// </summary>
        public void GoToFullSize()
        {
            _isPinnedPropertiesByFullSizeMode = true;
            NotifyOfPropertyChange(() => IsPinnedProperties);
        }

        public void GoFromFullSize()
        {
            _isPinnedPropertiesByFullSizeMode = false;
            NotifyOfPropertyChange(() => IsPinnedProperties);
        }

        /// <summary>
        /// Read-through to the shell. The handler registered in the constructor re-raises this
        /// notification when the shell's value changes.
        /// </summary>
        public bool IsVisibleInternalProperties
        {
            get { return _shell.IsVisibleInternalProperties; }
        }

        private EventsTableViewModel _eventsTable;

        public EventsTableViewModel EventsTable
        {
            get { return _eventsTable; }
            protected set
            {
                if (value == _eventsTable) return;
                _eventsTable = value;
                NotifyOfPropertyChange(() => EventsTable);
            }
        }

        public virtual bool ShouldShowTracesTab
        {
            get { return false; }
        }

        protected bool _enableFilter;
        /// <summary>
        /// The setter does not raise EnableFilter itself; the notification comes from
        /// OnEnableFilterChanged only after the asynchronous reload finishes.
        /// </summary>
        public bool EnableFilter
        {
            get { return _enableFilter; }
            set
            {
                if (_enableFilter == value) return;
                _enableFilter = value;
                OnEnableFilterChanged();
            }
        }

        /// <summary>
        /// Pushes the flag to Creator at once, then runs the reload through the files panel's
        /// exception handler with the LoadingFileBody state. Traces are redrawn, "EnableFilter" is
        /// published and the property notification is raised only after ChangeFilter completes.
        /// </summary>
        protected void OnEnableFilterChanged()
        {
            Creator.EnableFilter = EnableFilter;

            IoC.Get<FilesPanelViewModel>().ExceptionHandler.RunSafely(
                LoadingManagerState.LoadingFileBody,
                async ct =>
                {
                    // Перезагружаем данные о трассе
                    await Creator.ChangeFilter(EnableFilter);

                    // Обновляем графическое представление
                    foreach (var trace in Traces)
                    {
                        // Each trace is told its points changed, so every displayed trace picks up
                        // the reloaded data, not just the active one.
                        trace.NotifyPointsChanged();
                    }

                    IoC.Get<IEventAggregator>().PublishOnUIThread("EnableFilter");
                    NotifyOfPropertyChange(() => EnableFilter);
                });
        }


        public SorAwareFileViewModel Creator { get; set; }

        private FileViewModel _metainfo;

        public FileViewModel Metainfo
        {
            get { return _metainfo; }
            protected set
            {
                if (_metainfo == value) return;
                _metainfo = value;
                NotifyOfPropertyChange(() => Metainfo);
            }
        }

        /// <summary>
        /// Decided by runtime type, not by a flag.
        /// </summary>
        public bool IsCompareManyDocument
        {
            get { return this is CompareManyDocumentViewModel; }
        }

        private object _properties;
        public object Properties
        {
            get { return _properties; }
            protected set
            {
                // object.Equals treats two nulls as equal and otherwise defers to the value's
                // Equals, so assigning an equal object raises no notification.
                if (object.Equals(value, _properties)) return;
                _properties = value;
                NotifyOfPropertyChange(() => Properties);
            }
        }

        private object _analysis;
        public object Analysis
        {
            get { return _analysis; }
            protected set
            {
                if (object.Equals(value, _analysis)) return;
                _analysis = value;
                NotifyOfPropertyChange(() => Analysis);
            }
        }

        private object _summary;
        public object Summary
        {
            get { return _summary; }
            protected set
            {
                if (object.Equals(value, _summary)) return;
                _summary = value;
                // Rebinds the pass observer before notifying, so IsPass follows the new summary.
                TrackSorFileSummary();
                NotifyOfPropertyChange(() => Summary);
            }
        }

        private void TrackSorFileSummary()
        {
            // A summary that is not a SorFileSummary gives null here, and IsPass then ignores the
            // summary.
            var sfs = _summary as SorFileSummary;
            if (_sorFileSummaryTracker == null)
            {
                _sorFileSummaryTracker = new CompositionObserver<SorFileSummary>(sfs).RegisterHandler(
                    t => t.IsPass,
                    _ => NotifyOfPropertyChange(() => IsPass));
            }
            else
            {
                _sorFileSummaryTracker.Value = sfs;
            }
        }

        /// <summary>
        /// Resolved from the IoC container on every read rather than stored.
        /// </summary>
        public LorvarelSettings LorvarelSettings
        {
            get { return IoC.Get<LorvarelSettings>(); }
        }

        public UserCloudSettings UserCloudSettings
        {
            get { return IoC.Get<UserCloudSettings>(); }
        }

        private bool _isFastModeOn;

        public bool IsFastModeOn
        {
            get { return _isFastModeOn; }
            set
            {
                if (_isFastModeOn == value)
                    return;
                _isFastModeOn = value;
                NotifyOfPropertyChange(() => IsFastModeOn);
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                if (_isLoading == value) return;
                _isLoading = value;
                NotifyOfPropertyChange(() => IsLoading);
            }
        }

        private bool _isLoading;

        #endregion

        #region Shell

        private MarkersViewModel _activeMarkersVm;

        public MarkersViewModel ActiveMarkersVm
        {
            get { return _activeMarkersVm; }
            set
            {
                if (_activeMarkersVm == value) return;
                _activeMarkersVm = value;

                NotifyOfPropertyChange(() => ActiveMarkersVm);
                NotifyOfPropertyChange(() => IsEnabledBringToViewEvenly);
                NotifyOfPropertyChange(() => CanLockMarkers);
            }
        }

        #endregion

        #region Traces

        private TraceViewModel _activeTrace;
        private CollectionTracker<TraceViewModel> _tracesTracker;
        private ObservableCollection<TraceViewModel> _traces;

        #region Активный след

        /// <summary>
        /// SetActiveTrace does the work. The guard skips it when the same trace is assigned again,
        /// so the events table is not rebuilt needlessly.
        /// </summary>
        public TraceViewModel ActiveTrace
        {
            get { return _activeTrace; }
            set
            {
                if (_activeTrace == value) return;
                SetActiveTrace(value);
                NotifyOfPropertyChange(() => ActiveTrace);
            }
        }

        /// <summary>
        /// Reads the active trace's SorTrace, so it needs SetTraces to have set an active trace.
        /// </summary>
        public virtual ISpaceTrasnformationProvider ActiveProvider
        {
            get { return _activeTrace.SorTrace; }
        }

        /// <summary>
        /// Clears IsSelected on the old trace and sets it on the new one. Unless keepZorder is set,
        /// the new trace is moved to the end of Traces and "Traces" is published. The events table
        /// is always rebuilt afterwards.
        /// </summary>
        protected virtual void SetActiveTrace(TraceViewModel newActiveTrace, bool keepZorder = false)
        {
            if (_activeTrace != null)
            {
                _activeTrace.IsSelected = false;
            }

            _activeTrace = newActiveTrace;

            if (_activeTrace != null)
            {
                _activeTrace.IsSelected = true;
            }

            // Moving happens only when the trace is not already last, which avoids a needless
            // remove, add and publish.
            if (!keepZorder && Traces.LastOrDefault() != _activeTrace)
            {
                Traces.Remove(_activeTrace);
                Traces.Add(_activeTrace);
                IoC.Get<IEventAggregator>().PublishOnUIThread("Traces");
            }

            SetEventsTable();
        }

        #endregion

        #region Видимая область

        /// <summary>
        /// (0, 0, 1, 1) is the unzoomed viewport. ResetZoom restores it, and
        /// CanResetZoomAndVerticalOffset and CanCenterDirectionZoomArea compare against it.
        /// </summary>
        private Rect _viewPort = new Rect(0, 0, 1, 1);
        public virtual Rect ViewPort
        {
            get { return _viewPort; }
            set
            {
                // This guard ends the loop with the traces tracker. A trace's ViewPort change sets
                // this property, which pushes the same value back to every trace and then stops
                // here when the trace notifies again.
                if (_viewPort == value) return;
                _viewPort = value;

                foreach (var trace in Traces)
                {
                    trace.ViewPort = value;
                }

                IoC.Get<IEventAggregator>().PublishOnUIThread("ViewPort");
                NotifyOfPropertyChange(() => ViewPort);
                NotifyOfPropertyChange(() => CanResetZoomAndVerticalOffset);
                NotifyOfPropertyChange(() => CanCenterDirectionZoomArea);
            }
        }

        /// <summary>
        /// Scrolls the viewport so the segment m1..m2 is visible with a margin of 5% of the
        /// viewport width, and re-centres vertically if needed. A currentEvent of -1 means no
        /// event, and nothing happens.
        /// </summary>
        public void BringToSegment(double m1, double m2, int currentEvent)
        {
            if (currentEvent == -1) return;

            var shiftedLeft = false;
            var shiftedRight = false;

            // Example: a viewport from X=0.2 with width 0.4 and m1=0.1. The margin is 0.02 and
            // 0.08 lies outside, so X becomes 0.08.
            if (!ViewPort.ContainsX(m1 - ViewPort.Width * 0.05))
            {
                ViewPort = new Rect(m1 - ViewPort.Width * 0.05, ViewPort.Y, ViewPort.Width, ViewPort.Height);
                shiftedLeft = true;
            }

            // Checked only when no left shift happened. Example: viewport 0.2..0.6 and m2=0.7 give
            // 0.72, so X becomes 0.72-0.4=0.32 and the viewport covers 0.32..0.72.
            if (!shiftedLeft && !ViewPort.ContainsX(m2 + ViewPort.Width * 0.05))
            {
                ViewPort = new Rect(m2 + ViewPort.Width * 0.05 - ViewPort.Width, ViewPort.Y, ViewPort.Width, ViewPort.Height);
                shiftedRight = true;
            }

            // The Y values of both ends on the active trace. When both already fit vertically, the
            // horizontal shift is the only change.
            var y1 = TraceExt.NormXtoY(ActiveTrace, m1, true);
            var y2 = TraceExt.NormXtoY(ActiveTrace, m2, true);
            if (ViewPort.ContainsY(y1) && ViewPort.ContainsY(y2)) return;

            // Uses the end the view was shifted towards (m2 after a right shift, otherwise m1) and
            // places it one third of the height above the bottom edge.
            var y = shiftedRight ? y2 : y1;
            ViewPort = new Rect(ViewPort.X, y - ViewPort.Height / 3, ViewPort.Width, ViewPort.Height);
        }

        #endregion

        public double VerticalOffset
        {
            get { return _verticalOffset; }
            protected set
            {
                if (value.Equals(_verticalOffset))
                    return;
                _verticalOffset = value;
                NotifyOfPropertyChange(() => VerticalOffset);
            }
        }

        private double _verticalOffset;

        /// <summary>
        /// One pair per trace in the current Traces order, each trace paired with its own SorTrace
        /// as provider.
        /// </summary>
        public virtual IEnumerable<Tuple<TraceViewModel, ISpaceTrasnformationProvider>> KeyEventsProviders
        {
            get { return Traces.Select(t => Tuple.Create(t, (ISpaceTrasnformationProvider)t.SorTrace)); }
        }

        /// <summary>
        /// Wraps the array passed to SetTraces, so it keeps the original order while Traces gets
        /// reordered when the active trace changes.
        /// </summary>
        public ReadOnlyCollection<TraceViewModel> ReadOnlyTraces { get; set; }
        public ObservableCollection<TraceViewModel> Traces
        {
            get
            {
                return _traces;
            }
            // Needs _tracesTracker to exist already, which is why SetTraces creates the tracker
            // before assigning Traces.
            private set
            {
                _traces = value;
                _tracesTracker.Values = value;
                NotifyOfPropertyChange(() => Traces);
            }
        }

        public void ReloadData()
        {
            foreach (var trace in Traces)
            {
                trace.ReloadData();
            }
        }

        /// <summary>
        /// The tracker mirrors each trace's ViewPort into the document and re-evaluates
        /// CanResetZoomAndVerticalOffset when any trace's VerticalOffset changes.
        /// </summary>
        protected void SetTraces(params TraceViewModel[] traces)
        {
            _tracesTracker = CollectionTracker
                .Track(Traces)
                .WatchItemPropertyChangeNotifyPerItem(t => t.ViewPort, t => ViewPort = t.ViewPort)
                .WatchItemPropertyChangeNotifyPerItem(t => t.VerticalOffset, t => NotifyOfPropertyChange(() => CanResetZoomAndVerticalOffset));

            // A fresh collection from the given traces, which the tracker then follows through the
            // Traces setter.
            Traces = new ObservableCollection<TraceViewModel>(traces);
            ReadOnlyTraces = new ReadOnlyCollection<TraceViewModel>(traces);
            // First throws InvalidOperationException when no traces are passed. keepZorder keeps
            // the given order instead of moving the first trace to the end.
            SetActiveTrace(Traces.First(), true);
            // Written to the field directly, so setting the initial state does not trigger
            // OnEnableFilterChanged and its reload.
            _enableFilter = Creator.GetFilterCurrentState();
            if (!_skipInputContextCreating)
            {
                InputContext = InputContext.CreateContext(this);
            }
        }

        /// <summary>
        /// Ignores the call unless the trace's CurrentEvent is a valid index into its KeyEvents.
        /// Otherwise it activates the five-markers tab if needed, makes the trace active, loads
        /// that key event into the tab, and finally clears every trace's current event.
        /// </summary>
        protected void LoadManyTracesSelectedEvent(TraceViewModel trace)
        {
            var ke = trace.SorTrace.KeyEvents;
            int se = trace.CurrentEvent;

            if (se < 0 || se >= ke.Count) return;
            if (!InputContext.FiveMarkersTab.IsActive)
            {
                InputContext.FiveMarkersTab.Activate();
            }

            // Set before LoadEvent, so the events table is rebuilt for the new active trace before
            // the event is loaded.
            ActiveTrace = trace;
            InputContext.FiveMarkersTab.LoadEvent(trace, ke[se]);
            ResetCurrentEvents();
        }

        protected void ResetCurrentEvents()
        {
            foreach (var t in Traces)
            {
                // -1 is the "no event" value that BringToSegment also skips on.
                t.CurrentEvent = -1;
            }
        }

        #endregion

        #region Tables

        #region EventsTable

        /// <summary> Отменить все изменения </summary>
        public void Discard()
        {
            // Rebuilds the table first, then reloads every trace's data, then refreshes the new
            // table from that data.
            SetEventsTable();
            ReloadData();
            EventsTable.UpdateEventsTable();
        }

        /// <summary>
        /// Builds a new table from Metainfo's key events provider each time, rebinds the observer
        /// that forwards CurrentEvent and IsPass changes, and re-subscribes to span changes.
        /// </summary>
        private void SetEventsTable()
        {
            EventsTable = new EventsTableViewModel(
                Metainfo.KeyEventsProvider,
                IoC.Get<INotifyOtdrThresholdChecker>());
            if (_eventsTableTracker == null)
            {
                _eventsTableTracker = new CompositionObserver<EventsTableViewModel>(EventsTable)
                    .RegisterHandler(
                        t => t.CurrentEvent,
                        _ => OnCurrentEventChanged())
                    .RegisterHandler(
                        t => t.IsPass,
                        _ => NotifyOfPropertyChange(() => IsPass));
            }
            else
            {
                _eventsTableTracker.Value = EventsTable;
            }

            // Disposing the old subscription stops a replaced table from still triggering reloads.
            _spanChangedSubscription?.Dispose();
            // Throttle waits for 200 ms without further span changes, so a burst of edits causes a
            // single reload of the active trace followed by a "Points" broadcast.
            _spanChangedSubscription = EventsTable.SpanChangedSubject.Throttle(TimeSpan.FromMilliseconds(200)).Subscribe(_ =>
            {
                ActiveTrace.ReloadData();
                IoC.Get<IEventAggregator>().PublishOnUIThread("Points");
            });
        }

        #endregion

        /// <summary>
        /// Прошел ли тест.
        /// </summary>
        public bool IsPass
        {
            get
            {
                // The test fails if the events table exists and fails, or if the summary is a
                // SorFileSummary that fails. With neither present, it counts as passed.
                if (EventsTable != null && !EventsTable.IsPass)
                {
                    return false;
                }

                var summary = Summary as SorFileSummary;
                if (summary != null && !summary.IsPass)
                {
                    return false;
                }

                return true;
            }
        }

        #endregion

        #region Commands

        #region Command Validators

        #region CommitEdit()

        /// <summary>
        /// Visible only when the active markers are five-marker markers that are not read-only.
        /// InsertVisibility and CancelEditVisibility apply the same rule.
        /// </summary>
        public Visibility CommitEditVisibility
        {
            get
            {
                var fiveMarkersVm = ActiveMarkersVm as FiveMarkersViewModel;
                if (fiveMarkersVm == null || fiveMarkersVm.IsReadOnly)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        #endregion

        #region Insert()

        public Visibility InsertVisibility
        {
            get
            {
                var fiveMarkersVm = ActiveMarkersVm as FiveMarkersViewModel;
                if (fiveMarkersVm == null || fiveMarkersVm.IsReadOnly)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        #endregion

        #region CancelEdit()

        public Visibility CancelEditVisibility
        {
            get
            {
                var fiveMarkersVm = ActiveMarkersVm as FiveMarkersViewModel;
                if (fiveMarkersVm == null || fiveMarkersVm.IsReadOnly)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// True when zoomed, or when any trace's vertical offset differs from zero by more than
        /// 1e-10. The tolerance keeps tiny floating-point leftovers from counting as an offset.
        /// </summary>
        public bool CanResetZoomAndVerticalOffset
        {
            get
            {
                if (ViewPort != new Rect(0, 0, 1, 1))
                {
                    return true;
                }

                if (Traces.Any(trace => Math.Abs(trace.VerticalOffset) > 1e-10))
                {
                    return true;
                }

                return false;
            }
        }

        #endregion

        #region ResetZoomAndVerticalOffset()

        /// <summary>
        /// Goes through ResetZoom, so the ViewPort setter still propagates the change to every
        /// trace and raises its notifications.
        /// </summary>
        public virtual void ResetZoomAndVerticalOffset()
        {
            ResetZoom();
            ResetVerticalOffset();
        }

        public void ResetZoom()
        {
            ViewPort = new Rect(0, 0, 1, 1);
        }

        /// <summary>
        /// Resets every trace, not only the active one, then publishes a single "VerticalOffset"
        /// for all of them.
        /// </summary>
        public void ResetVerticalOffset()
        {
            foreach (var trace in Traces)
            {
                trace.VerticalOffset = 0;
            }
            IoC.Get<IEventAggregator>().PublishOnUIThread("VerticalOffset");
        }

        #endregion

        #region CenterDirectionZoomArea()

        public bool CanCenterDirectionZoomArea
        {
            get { return ViewPort != new Rect(0, 0, 1, 1); }
        }

        /// <summary>
        /// Clears the vertical offsets first, then asks Utils for a viewport centred on the active
        /// trace at the current viewport. A null result leaves the viewport unchanged. The cast
        /// throws InvalidCastException when SorTrace is not SorData.
        /// </summary>
        public virtual void CenterDirectionZoomArea()
        {
            ResetVerticalOffset();
            var newViewPort = Utils.GetCenteredViewPort((SorData)ActiveTrace.SorTrace, ViewPort);
            if (newViewPort != null)
            {
                ViewPort = newViewPort.Value;
            }
        }

        #endregion

        #endregion

        #endregion

        /// <summary>
        /// Uses Metainfo's name, so the document's text is the file's name.
        /// </summary>
        public override string ToString() { return Metainfo.Name; }


        #region Markers

        public bool CanLockMarkers { get { return ActiveMarkersVm != null; } }


        #region Метки можно перемещать по области


        public bool IsEnabledBringToViewEvenly { get { return ActiveMarkersVm != null; } }

        /// <summary>
        /// Callers are expected to check IsEnabledBringToViewEvenly first; without active markers
        /// this throws.
        /// </summary>
        public void BringToViewEvenly()
        {
            if (!IsEnabledBringToViewEvenly) throw new InvalidOperationException();
            ActiveMarkersVm.BringToViewEvenly();
        }

        #endregion



        #endregion


        #region Convert

        /// <summary>
        /// Explicit implementation, so it is reachable only through IMeasurableArea.
        /// </summary>
        Matrix IMeasurableArea.NormToDistanceInSelectedUnit { get { return _normToDistanceInSelectedUnit; } }

        private Matrix _normToDistanceInSelectedUnit;
        private CompositionObserver<LorvarelSettings> _distanceUnitObjserver;
        private Matrix _normToArea;

        /// <summary>
        /// Inverts the given area-to-norm matrix, subscribes once to the settings' DistanceUnit,
        /// and computes the conversion right away. The handler reads _normToArea when it fires, so
        /// a later call with a new matrix is used on the next unit change.
        /// </summary>
        protected void SetMeasurableAreaTransformations(Matrix areaToNorm)
        {
            // default "represents" a vector,not coordinates of a point
            // so it uses matrix-vector multiplication which is different from matrix-point multiplication
            // the following invertion causes correct back-convertion using the already-defined matrix-vector multiplication
            _normToArea = areaToNorm.DoInvert();

            if (_distanceUnitObjserver == null)
            {
                _distanceUnitObjserver = CompositionObserver.TrackProp(LorvarelSettings)
                    .RegisterHandler(x => x.DistanceUnit, x => SetNormToDistanceInSelectedUnit(_normToArea));
            }


            SetNormToDistanceInSelectedUnit(_normToArea);
        }

        private void SetNormToDistanceInSelectedUnit(Matrix normToArea)
        {
            // Kilometer leaves the matrix unscaled and is the base unit. The other listed units
            // scale only the X axis. Example: with Meter, an area distance of 2 becomes 2000. Any
            // unit not listed throws ArgumentException.
            switch (LorvarelSettings.DistanceUnit)
            {
                case UnitOfDistance.Meter:
                    // 1 norm x == 1 km
                    // 1 norm x == 1000 m
                    normToArea.Scale(1e+3, 1);
                    break;
                case UnitOfDistance.Feet:
                    normToArea.Scale(3280.839895013, 1);
                    break;
                case UnitOfDistance.Kilofeet:
                    normToArea.Scale(3.280839895013, 1);
                    break;
                case UnitOfDistance.USMile:
                    normToArea.Scale(0.6213711922373, 1);
                    break;
                default:
                    throw new ArgumentException("unknown distance units");
                case UnitOfDistance.Kilometer:
                    break;
            }

            // Raised by name because the property exists only as an explicit interface member.
            _normToDistanceInSelectedUnit = normToArea;
            NotifyOfPropertyChange("NormToDistanceInSelectedUnit");
        }

        /// <summary>
        /// The horizontal axis gets up to four decimals and any other axis up to five, with no
        /// trailing zeros. Example: 1.234567 gives "1.2346" and "1.23457".
        /// </summary>
        public virtual string GetText(Orientation axis, double value)
        {
            switch (axis)
            {
                case Orientation.Horizontal:
                    return value.ToString("0.####");
                default:
                    return value.ToString("0.#####");
            }
        }

        #endregion

        /// <summary>
        /// Deletion hooks that do nothing here, for subclasses to override.
        /// </summary>
        public virtual void CorrectShouldersBeforeDeleting(int deleteEventIndex) { }
        public virtual async Task CorrectShouldersAfterDeleting(int deleteEventIndex) { }

        /// <summary>
        /// Maps each marker's normalized X through the trace's NormToEvents transform and casts it
        /// to Owt, keeping the markers' order.
        /// </summary>
        protected static Owt[] NormToEvents(TraceViewModel trace, IEnumerable<double> markers)
        {
            var transform = trace.NormToEvents;
            return markers.Select(x => (Owt)transform.TransformX(x)).ToArray();
        }

        /// <summary>
        /// Closing hook with an empty default.
        /// </summary>
        protected internal virtual void OnClosed() { }

        /// <summary>
        /// Called by the events-table observer whenever the table's CurrentEvent changes.
        /// </summary>
        protected abstract void OnCurrentEventChanged();


        private IDisposable _subscribe;
        private ShellViewModel _shell;
        
        /// <summary>
        /// The order matters. Metainfo is set before its IsDirty handler is attached, and Summary
        /// is assigned so the summary observer always exists. _shell is resolved last, so members
        /// that read it cannot run before construction ends.
        /// </summary>
        protected DocumentViewModel(SorAwareFileViewModel creator, FileViewModel metainfo, object initialProperties, object initialSummary = null, object initialAnalysis = null) : base(metainfo)
        {
            Creator = creator;
            Metainfo = metainfo;
            // Mirrors the file's IsDirty onto this document whenever Metainfo raises that change.
            _metainfoTracker = CompositionObserver.TrackProp(Metainfo)
                .RegisterHandler(s => s.IsDirty, s => IsDirty = s.IsDirty)
                .NotifyingOnComonentChanged(false);

            Properties = initialProperties;
            Summary = initialSummary;
            Analysis = initialAnalysis;

            _shell = IoC.Get<ShellViewModel>();
            _subscribe = CompositionObserver.TrackProp(_shell).RegisterHandler(k => k.IsVisibleInternalProperties, k => NotifyOfPropertyChange(()=>IsVisibleInternalProperties));
        }
    }
}
