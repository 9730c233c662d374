/*
 * Builds the rows of an OTDR events table from a key-events provider and keeps three selection
 * indices in step: CurrentEvent (a flat key-event index), CurrentSegment, and CurrentEventInTable
 * (a row position in EventsAndSegments). A row that merges several key events counts as that many
 * flat indices, so the private helpers convert between flat indices and row positions. The
 * constructor wires observers that rebuild the rows when the key-event collection, its instance or
 * the segment setting changes, and that re-raise IsPass when thresholds or the span's ends move.
 * Each selection setter feeds the others, and their equality guards end that loop.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Subjects;
using Caliburn.Micro;
using FiberizerWeb.Infrastructure;
using Brasazo.PortableGeometry;
using Brasazo.SharedCommons.Lists;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using Brasazo.SorExaminer.DomainModel.Sor;
using Brasazo.SorExaminer.EventsTable;

namespace FiberizerWeb.DocumentManagement.Documents
{
    public class EventsTableViewModel : PropertyChangedBase
    {
        private readonly INotifyOtdrThresholdChecker _thresholdChecker;
        private CompositionObserver<INotifyOtdrThresholdChecker> _thresholdCheckerObserver;
        private CompositionObserver<UserCloudSettings> _userCloudCompositionObserver;
        private CompositionObserver<Span> _spanObserver;

        public IKeyEventsProvider KeyEventsProvider { get; set; }

        private CompositionObserver<IKeyEventsProvider> _handler;

        private IList<EventViewModel> _events;

        private CollectionTracker<IEventsTableRow> _eventsAndSegmentsObserver;
        public ObservableCollection<IEventsTableRow> EventsAndSegments { get; private set; }


        /// <summary>
        /// raised when: the begin or end index of the span changed
        /// </summary>
        public Subject<object> SpanChangedSubject { get; } = new Subject<object>();

        public EventsTableViewModel(IKeyEventsProvider keyEventsProvider, INotifyOtdrThresholdChecker thresholdChecker)
        {
            _thresholdChecker = thresholdChecker;

            KeyEventsProvider = keyEventsProvider;

            EventsAndSegments = new ObservableCollection<IEventsTableRow>();
            // Selecting a row, or moving the selection inside a merged row, is routed back into
            // CurrentEvent, so a click in the table updates the shared selection.
            _eventsAndSegmentsObserver =
                EventsAndSegments.Track()
                    .WatchItemPropertyChangeNotifyPerItem(c => ((EventViewModel) c).CurrentIndexMergedInTable,
                        c => CurrentIndexMergedInTableChanged((EventViewModel) c))
                    .WatchItemPropertyChangeNotifyPerItem(c => ((EventViewModel) c).WasSelected,
                        c => EventSelectionChanged((EventViewModel) c));

            // Adding or removing key events rebuilds the table rows in place.
            CollectionTracker<MyEvent> events = KeyEventsProvider.KeyEvents.Track()
                .Group(g => g.WatchCollectionChange().NotifyPerOperation(UpdateEventsTable));

            _handler =
                CompositionObserver.TrackProp(KeyEventsProvider)
                    .RegisterHandler(k => k.KeyEvents, k =>
                    {
                        // Points the collection tracker at the new KeyEvents instance, so later
                        // adds and removes to it still rebuild the table.
                        events.Values = KeyEventsProvider.KeyEvents;
                        UpdateEventsTable();
                        // Events maps each key event to an EventViewModel; the adapter is keyed on
                        // Evnt and is rebuilt whenever the KeyEvents instance is replaced.
                        Events = CollectionAdapters.CreateAdapterWithCaching(k.KeyEvents,
                            e => new EventViewModel(KeyEventsProvider, e, _thresholdChecker), n => n.Evnt);
                    });

            UpdateEventsTable();

            Events = CollectionAdapters.CreateAdapterWithCaching(KeyEventsProvider.KeyEvents,
                e => new EventViewModel(KeyEventsProvider, e, _thresholdChecker), n => n.Evnt);

            _thresholdCheckerObserver =
                CompositionObserver.TrackProp(_thresholdChecker)
                    .RegisterHandler(th => th.ThresholdUpdated, e =>
                    {
                        NotifyOfPropertyChange(() => IsPass);
                        NotifyOfPropertyChange(() => ShowThresholdStatus);
                    });

            // The span observer is registered only when Span is non-null at construction.
            if (KeyEventsProvider.Span != null)
            {
                _spanObserver =
                    CompositionObserver.TrackProp(KeyEventsProvider.Span)
                        .RegisterHandler(e => e.BeginIndex, e =>
                        {
                            NotifyOfPropertyChange(() => IsPass);
                            SpanChangedSubject.OnNext(null);
                        })
                        .RegisterHandler(e => e.EndIndex, e =>
                        {
                            NotifyOfPropertyChange(() => IsPass);
                            SpanChangedSubject.OnNext(null);
                        })
                    ;
            }

            _userCloudCompositionObserver = CompositionObserver.TrackProp(IoC.Get<UserCloudSettings>())
                .RegisterHandler(x => x.ShowEventSegments, x =>
                {
                    // Return to default, update EventsTable and set last selected event.
                    int index = CurrentEvent;
                    // Resetting to -1 first forces the setter to run again after the rebuild;
                    // otherwise the equality guard would skip re-locating the old selection among
                    // the new rows. Setting -1 does not touch CurrentEventInTable.
                    CurrentEvent = -1;
                    UpdateEventsTable();
                    CurrentEvent = index;
                });
        }


        // EventsTable
        private int _currentEvent = -1;
        private int _currentSegment = -1;
        private int _currentEventInTable = -1;

        private void CurrentIndexMergedInTableChanged(EventViewModel @event)
        {
            int index = @event.MergedEvents[@event.CurrentIndexMergedInTable].Evnt.Index;
            CurrentEvent = index;
        }

        private void EventSelectionChanged(EventViewModel @event)
        {
            int index = @event.Evnt.Index;
            CurrentEvent = index;
        }

        public int CurrentEvent
        {
            get => _currentEvent;
            set
            {
                if (_currentEvent == value)
                {
                    return;
                }

                _currentEvent = value;
                NotifyOfPropertyChange(() => CurrentEvent);

                // -1 means no selection. It only raises the change and leaves the table row and
                // merged selections as they are.
                if (_currentEvent != -1)
                {
                    SetSelectionMergedEventByCurrentEvent();
                    // Setting CurrentEventInTable calls back into CurrentEvent with the same
                    // value, which returns at the guard above.
                    CurrentEventInTable = GetEventInTableByCurrentEvent();
                }
            }
        }

        public object CurrentEventClick { get; set; }

        public void NotifyCurrentEventClick()
        {
            NotifyOfPropertyChange(() => CurrentEventClick);
        }

        public int CurrentSegment
        {
            get => _currentSegment;
            set
            {
                if (_currentSegment == value)
                {
                    return;
                }

                _currentSegment = value;
                NotifyOfPropertyChange(() => CurrentSegment);

                // A segment is located through the event row that follows it.
                if (_currentSegment != -1)
                {
                    CurrentEventInTable = GetEventInTableBySegmentIndex();
                }
            }
        }

        public IList<EventViewModel> Events
        {
            get => _events;
            private set
            {
                if (Equals(value, _events))
                {
                    return;
                }

                _events = value;
                NotifyOfPropertyChange("Events");
            }
        }

        /// <summary>
        /// Rows are recreated from EventsTableData on every call. When ShowEventSegments is off,
        /// SegmentViewModel rows are dropped and only event rows remain.
        /// </summary>
        public void UpdateEventsTable()
        {
            bool showOnlyEvents = !UserCloudSettings.ShowEventSegments;

            EventsAndSegments.Clear();

            foreach (var item in EventsTableData.GetValue(KeyEventsProvider, _thresholdChecker))
            {
                if (showOnlyEvents && item is SegmentViewModel)
                {
                    continue;
                }
                EventsAndSegments.Add(item);
            }

        }

        public int CurrentEventInTable
        {
            get => _currentEventInTable;
            set
            {
                // Any position outside the current rows, including after a rebuild that shrank the
                // table, is treated as no selection.
                if (value < 0 || (value >= EventsAndSegments.Count))
                {
                    value = -1;
                }

                if (_currentEventInTable == value)
                {
                    return;
                }

                _currentEventInTable = value;
                // Derives both flat indices from the chosen row; a segment row gives CurrentEvent
                // -1 and an event row gives CurrentSegment -1.
                if (_currentEventInTable != -1)
                {
                    CurrentEvent = GetEventIndex();
                    CurrentSegment = GetSegmentIndex();
                }

                // Runs even when the position becomes -1, so merged selections are cleared or
                // realigned with CurrentEvent.
                SetSelectionMergedEventByCurrentEvent();
                NotifyOfPropertyChange(() => CurrentEventInTable);
            }
        }

        /// <summary>
        /// Clears the merged selection on every event row, then sets, on the row whose merged list
        /// holds CurrentEvent, the offset CurrentEvent minus the row's own Evnt.Index. For example,
        /// a row with Evnt.Index 5 merging events 5, 6 and 7 gets offset 2 when CurrentEvent is 7.
        /// </summary>
        private void SetSelectionMergedEventByCurrentEvent()
        {
            foreach (var item in EventsAndSegments)
            {
                EventViewModel eventViewModel = item as EventViewModel;

                if (eventViewModel != null)
                {
                    eventViewModel.UnselectAllMerged();

                    if (eventViewModel.MergedEvents != null)
                    {
                        foreach (var evnt in eventViewModel.MergedEvents)
                        {
                            if (evnt.Evnt.Index == CurrentEvent)
                            {
                                eventViewModel.CurrentIndexMergedInTable = CurrentEvent - eventViewModel.Evnt.Index;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A segment's flat index is that of the event row directly after it in the table.
        /// </summary>
        private int GetSegmentIndex()
        {
            if (EventsAndSegments[CurrentEventInTable] is SegmentViewModel)
            {
                var eventAfterSegment = EventsAndSegments[CurrentEventInTable + 1] as EventViewModel;
                return GetIndex(eventAfterSegment);
            }
            return -1;
        }

        private int GetEventIndex()
        {
            var currentEvent = EventsAndSegments[CurrentEventInTable] as EventViewModel;
            if (currentEvent != null)
            {
                return GetIndex(currentEvent);
            }
            return -1;
        }

        /// <summary>
        /// Counts flat event indices in row order, with a merged row taking MergedEvents.Count
        /// slots, and adds the row's selected merged offset when it is above 0. For rows A, B (3
        /// merged) and C, A is 0, B is 1 to 3, and C is 4. It returns -1 when the row is not in the
        /// table.
        /// </summary>
        private int GetIndex(EventViewModel eventToFind)
        {
            int index = -1;
            foreach (var item in EventsAndSegments.OfType<EventViewModel>())
            {
                index++;
                if (item == eventToFind)
                {
                    if (item.MergedEvents != null && item.CurrentIndexMergedInTable > 0)
                    {
                        return index + item.CurrentIndexMergedInTable;
                    }
                    return index;
                }

                if (item.MergedEvents != null)
                {
                    index += item.MergedEvents.Count - 1;
                }
            }
            return -1;
        }

        /// <summary>
        /// The inverse of GetIndex: it returns the event row that covers a flat index. With rows A,
        /// B (3 merged) and C, index 2 stops at B because the pointer reaches 3 after B, which lies
        /// within 2 to 4. It returns null when no row matches.
        /// </summary>
        private EventViewModel GetEvent(int index)
        {
            int pointerIndex = -1;
            foreach (var item in EventsAndSegments.OfType<EventViewModel>())
            {
                pointerIndex++;
                if (pointerIndex == index)
                {
                    return item;
                }

                if (item.MergedEvents != null)
                {
                    pointerIndex += item.MergedEvents.Count - 1;
                }

                if ((item.MergedEvents != null) && (pointerIndex >= index) &&
                    (pointerIndex <= index + item.MergedEvents.Count - 1))
                {
                    return item;
                }
            }
            return null;

        }

        private int GetEventInTableByCurrentEvent()
        {
            EventViewModel currentEvent = GetEvent(CurrentEvent);
            // IndexOf gives the row position, counting segment rows, or -1 when GetEvent found
            // nothing.
            return EventsAndSegments.IndexOf(currentEvent);
        }

        private int GetEventInTableBySegmentIndex()
        {
            EventViewModel currentEvent = GetEvent(CurrentSegment);
            // The segment row sits just above its following event, hence the minus one.
            return EventsAndSegments.IndexOf(currentEvent) - 1;
        }

        public UserCloudSettings UserCloudSettings => IoC.Get<UserCloudSettings>();

        public bool ShowThresholdStatus => _thresholdChecker.IsEnabledForOtdr;
        /// <summary>
        /// IsPass is true when checking is off or there are no event rows. Otherwise it is false as
        /// soon as any event row fails its slope, reflectance, splice-loss or total-loss check.
        /// Segment rows are not checked, and rows hidden by the setting are not counted.
        /// </summary>
        public bool IsPass
        {
            get
            {
                if (!_thresholdChecker.IsEnabledForOtdr)
                {
                    return true;
                }

                foreach (var item in EventsAndSegments.OfType<EventViewModel>())
                {
                    if (!(item.SlopePass && item.ReflectancePass && item.SpliceLossPass && item.TotalLossPass))
                    {
                        return false;
                    }
                }

                return true;
            }
        }
    }
}
