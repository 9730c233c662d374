/*
 * Drives a five-marker editor (M1, M2, Ept, M3, M4) that selects, inserts, edits and deletes key
 * events on an optical trace and shows loss, reflectance, attenuation and distance for the marked
 * span. The markers hold normalized x positions in [0,1]; they are converted to each trace's event
 * space to build a trial event, and back from stored events when one is loaded. The registered
 * observers call UpdateParams whenever markers, the selected event, the filter, the backscatter
 * coefficient or the calculation mode change. Bulk marker moves run inside SeaseUpdating scopes
 * with bonds disabled, so only one recalculation follows. The marker order M1, M2, Ept, M3, M4 is
 * shared by every array built here and by the Markers array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Linq.Expressions;
using System.Timers;
using System.Threading.Tasks;
using Brasazo.PortableGeometry;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using Brasazo.SharedCommons.Lists;
using Brasazo.FiberizerModel.Utils;
using Brasazo.SorExaminer.DomainModel.Sor;
using Brasazo.SharedCommons;
using Brasazo.SharedCommons.Mvvm;
using FiberizerWeb.AbstractUi.Markers;
using FiberizerWeb.AbstractUi.Utils;
using FiberizerWeb.DocumentManagement.Documents;
using FiberizerWeb.Commands;
using FiberizerWeb.Utils;
using FiberizerWeb.InputModes;
using FiberizerWeb.InputModes.Base;
using Serilog;
using SorMath = Brasazo.FiberizerModel.Utils.SorMath;

namespace Brasazo.SorExaminer.InputModes
{
    /// <summary>
    /// Bonds chain neighbouring markers; IsLsMode decides whether the outer markers M1 and M4 move
    /// freely (LS mode) or stay bound to M2 and M3 (two-point mode).
    /// </summary>
    public class FiveMarkersViewModel : MarkersViewModel, IMarkerController
    {
        #region Editing

        /// <summary>
        /// True when no event is selected (IsEventIntact returns false for -1) or the markers no
        /// longer match the selected event.
        /// </summary>
        public bool CanInsert
        {
            get { return !IsReadOnly && !IsEventIntact(); }
        }

        /// <summary>
        /// Needs a selected event whose markers were moved or whose stored loss technique does not
        /// fit the current LS mode.
        /// </summary>
        public bool CanCommitEdit
        {
            get { return !IsReadOnly && IsEventSelected() && (!IsEventIntact() || !IsEventLossTechiqueIntact()); }
        }

        /// <summary>
        /// Uses the same condition as CanCommitEdit, so a pending edit can always be either
        /// committed or cancelled.
        /// </summary>
        public bool CanCancelEdit
        {
            get { return !IsReadOnly && IsEventSelected() && (!IsEventIntact() || !IsEventLossTechiqueIntact()); }
        }

        public bool CanDelete
        {
            get
            {
                if (Document == null)
                {
                    return false;
                }

                if (IsReadOnly)
                {
                    return false;
                }

                // Only an unedited, selected event can be deleted.
                if (!IsEventSelected() || !IsEventIntact())
                {
                    return false;
                }

                EventsCollection events = Document.Metainfo.KeyEventsProvider.KeyEvents;
                int i = Document.EventsTable.CurrentEvent;
                // The first event (index 0) can never be deleted and at least three events must
                // exist; e.g. with 3 events, index 1 or 2 may go but index 0 may not.
                return i < events.Count && i > 0 && events.Count > 2;
            }
        }

        private bool IsEventSelected()
        {
            return Document.EventsTable.CurrentEvent != -1;
        }

        /// <summary>
        /// Compares the live markers with the selected event's stored markers, each converted to
        /// normalized x, within NormMarkersEventIntactThreshold.
        /// </summary>
        private bool IsEventIntact()
        {
            int i = Document.EventsTable.CurrentEvent;
            if (i == -1)
            {
                return false;
            }

            MyEvent sorEvent = Document.Metainfo.KeyEventsProvider.KeyEvents[i];
            double[] markersFromTrace = GetMarkersFromTrace(Document.MetaTrace, sorEvent)
                .Select(x => (double)x)
                .ToArray();

            return new[] {M1.Value, M2.Value, Ept.Value, M3.Value, M4.Value}.Equal(markersFromTrace,
                (x, y) => Math.Abs(x - y) < NormMarkersEventIntactThreshold);
        }

        /// <summary>
        /// Reports whether the selected event's loss technique agrees with the current mode;
        /// returns false when nothing is selected.
        /// </summary>
        private bool IsEventLossTechiqueIntact()
        {
            int i = Document.EventsTable.CurrentEvent;
            if (i == -1)
            {
                return false;
            }

            MyEvent sorEvent = Document.Metainfo.KeyEventsProvider.KeyEvents[i];
            // In LS mode TwoPoint and OnePointLsReverse count as mismatches.
            if (IsLsMode)
            {
                if (sorEvent.LossMeasurementTechnique == LossMeasurementTechnique.TwoPoint ||
                    sorEvent.LossMeasurementTechnique == LossMeasurementTechnique.OnePointLsReverse)
                {
                    return false;
                }
            }
            else
            {
                // In two-point mode both LS techniques count as mismatches.
                if (sorEvent.LossMeasurementTechnique == LossMeasurementTechnique.OnePointLsReverse ||
                    sorEvent.LossMeasurementTechnique == LossMeasurementTechnique.OnePointLsAuto)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Raises change notices for all four command guards, since each depends on marker values,
        /// selection and mode.
        /// </summary>
        private void UpdateEditing()
        {
            NotifyOfPropertyChange(() => CanInsert);
            NotifyOfPropertyChange(() => CanDelete);
            NotifyOfPropertyChange(() => CanCommitEdit);
            NotifyOfPropertyChange(() => CanCancelEdit);
        }

        #region CancelEdit

        /// <summary>
        /// Discards edits by reloading the stored markers; with no selection LoadEvent only
        /// switches to LS mode.
        /// </summary>
        public void CancelEdit()
        {
            LoadEvent(Document.EventsTable.CurrentEvent);
            UpdateEditing();
        }

        #endregion
        #region CommitEdit

        public async Task CommitEdit()
        {
            await SaveEvent(Document.EventsTable.CurrentEvent);
            UpdateEditing();
        }

        #endregion
        #region Insert

        /// <summary>
        /// The new event takes the marker values in event order and its loss technique from the
        /// current mode.
        /// </summary>
        public async Task Insert()
        {
            if (!CanInsert)
            {
                return;
            }


            EventsCollection events = Document.Metainfo.KeyEventsProvider.KeyEvents;
            var position = await Document.InsertEvent(new[]{M1.Value, M2.Value, Ept.Value, M3.Value, M4.Value});
            events[position].LossMeasurementTechnique = IsLsMode
                ? LossMeasurementTechnique.OnePointLsAuto
                : LossMeasurementTechnique.TwoPoint;
            // Selecting the returned position makes the inserted event current, which also reaches
            // the handler registered on CurrentEvent in the constructor.
            Document.EventsTable.CurrentEvent = position;
            UpdateEditing();
        }

        #endregion

        /// <summary>
        /// Writes the current markers into event i; out-of-range indexes are ignored.
        /// </summary>
        private async Task SaveEvent(int i)
        {
            EventsCollection events = Document.Metainfo.KeyEventsProvider.KeyEvents;
            if (i >= events.Count || i < 0)
            {
                return;
            }
            // The returned position can differ from i, so the selection follows the saved event.
            var position = await Document.SaveEvent(i, new[] {M1.Value, M2.Value, Ept.Value, M3.Value, M4.Value});
            events[position].LossMeasurementTechnique = IsLsMode
                ? LossMeasurementTechnique.OnePointLsAuto
                : LossMeasurementTechnique.TwoPoint;
            Document.EventsTable.CurrentEvent = position;
            UpdateEditing();
        }

        #region SwitchEvent

        public bool CanNextEvent
        {
            get
            {
                if (Document == null)
                {
                    return false;
                }

                EventsCollection events = Document.Metainfo.KeyEventsProvider.KeyEvents;
                int i = Document.EventsTable.CurrentEvent;

                // With no selection (-1) and any events present this is true, and NextEvent then
                // selects index 0.
                return events != null && i < events.Count - 1;
            }
        }

        /// <summary>
        /// False for index 0 and for no selection.
        /// </summary>
        public bool CanPrevEvent
        {
            get { return Document != null && Document.EventsTable.CurrentEvent > 0; }
        }

        public void NextEvent()
        {
            Document.EventsTable.CurrentEvent++;
        }

        public void PrevEvent()
        {
            Document.EventsTable.CurrentEvent--;
        }

        #endregion

        /// <summary>
        /// Deletion happens with event updates suspended, and neighbouring shoulders are corrected
        /// both before and after removal.
        /// </summary>
        public async Task Delete()
        {
            if (!CanDelete)
            {
                return;
            }

            EventsCollection events = Document.Metainfo.KeyEventsProvider.KeyEvents;
            int pos = Document.EventsTable.CurrentEvent;

            using (events.SuspendUpdates())
            {
                Document.CorrectShouldersBeforeDeleting(pos);
                events.RemoveAt(pos);
                await Document.CorrectShouldersAfterDeleting(pos);
            }

            // Deleting the last event selects its predecessor; e.g. with 4 events, removing index
            // 3 leaves 3 and selects index 2, otherwise the index stays and now points at the next
            // event.
            Document.EventsTable.CurrentEvent = pos >= events.Count ? pos - 1 : pos;
            LoadEvent(Document.EventsTable.CurrentEvent);
            // Marks the document as modified and refreshes the navigation guards that depend on
            // the new count.
            Document.Metainfo.IsDirty = true;

            NotifyOfPropertyChange(() => CanNextEvent);
            NotifyOfPropertyChange(() => CanPrevEvent);
            NotifyOfPropertyChange(() => CanDelete);
        }

        /// <summary>
        /// Converts the event's stored marker times into normalized x using the trace's
        /// EventsToNorm matrix, in marker order.
        /// </summary>
        private Owt[] GetMarkersFromTrace(TraceViewModel trace, MyEvent sorEvent)
        {
            Matrix traceToNorm = trace.EventsToNorm;
            return new[]
            {
                traceToNorm.TransformX(sorEvent.M1),
                traceToNorm.TransformX(sorEvent.M2),
                traceToNorm.TransformX(sorEvent.EventPropagationTime),
                traceToNorm.TransformX(sorEvent.M3),
                traceToNorm.TransformX(sorEvent.M4)
            };
        }

        /// <summary>
        /// An out-of-range index, including -1, only resets to LS mode and leaves the markers where
        /// they are.
        /// </summary>
        private void LoadEvent(int i)
        {
            EventsCollection events = Document.Metainfo.KeyEventsProvider.KeyEvents;
            if (i >= events.Count || i < 0)
            {
                IsLsMode = true;
                return;
            }

            LoadEvent(Document.MetaTrace, events[i]);
        }

        /// <summary>
        /// Places the markers on a stored event without intermediate recalculation or bond
        /// interference.
        /// </summary>
        public void LoadEvent(TraceViewModel trace, MyEvent sorEvent)
        {
            // Every technique except TwoPoint is treated as LS mode.
            IsLsMode = sorEvent.LossMeasurementTechnique != LossMeasurementTechnique.TwoPoint;

            // Bonds are disabled and the minimum distance is temporarily set to -1 (pushed to
            // every bond) so that writing the five values one by one is not constrained by
            // neighbouring markers.
            BondsEnabled = false;
            double minDistOnScreen = MinDistanceOnScreen;
            MinDistanceOnScreen = -1;
            Owt[] markers = GetMarkersFromTrace(trace, sorEvent);

            // reversed markers case
            if (trace.IsReversed())
            {
                // On a reversed trace the transform inverts the order, so the values are sorted
                // ascending to keep M1 on the left.
                markers = markers.OrderBy(x => x).ToArray();
            }

            // Inside this scope UpdateParams returns early, so the five assignments cause no
            // recalculation.
            using (SeaseUpdating.Set())
            {
                M1.Value = (double)markers[0];
                M2.Value = (double)markers[1];
                Ept.Value = (double)markers[2];
                M3.Value = (double)markers[3];
                M4.Value = (double)markers[4];
            }

            BondsEnabled = true;
            MinDistanceOnScreen = minDistOnScreen;
            // Bond locks are reapplied for the possibly changed mode, then the parameters are
            // computed once for the final positions.
            LockMarkers();
            UpdateParams();
        }

        /// <summary>
        /// With no selected event the markers are given LS positions around their current place;
        /// otherwise the selected event is loaded.
        /// </summary>
        protected override void OnActivate()
        {
            int eventToLoad = Document.EventsTable.CurrentEvent;
            if (eventToLoad == -1)
            {
                IsLsMode = true;
                LsModeChangedFromUi();
                UpdateParams();
            }
            else
            {
                LoadEvent(eventToLoad);
            }
        }

        #endregion

        #region Params

        /// <summary>
        /// Distance of Ept along the cable, set at the end of UpdateParams.
        /// </summary>
        private Len _distance;
        private readonly CompositionObserver<EventsTableViewModel> _eventsTableObserver;
        private readonly CompositionObserver<DocumentViewModel> _documentObserver;
        private readonly CompositionObserver<IKeyEventsProvider> _keyEventsProviderObserver;
        private readonly CompositionObserver<FiveMarkersViewModel> _selfObserver;
        /// <summary>
        /// Watches the Value of every marker and triggers UpdateParams on each change.
        /// </summary>
        private CollectionTracker<Controller> _controllersObserver;
        /// <summary>
        /// Lock requested directly; combined with _isLockedByMarker in LockMarkers.
        /// </summary>
        private bool _isLocked;
        private bool _isLockedByMarker;
        /// <summary>
        /// Subscription to the active provider's fiber-to-cable transform changes; replaced on
        /// every UpdateParams so only one stays alive.
        /// </summary>
        private IDisposable _activeProviderSubscription;

        /// <summary>
        /// Raises a change notice only when the value actually changes.
        /// </summary>
        public Len Distance
        {
            get { return _distance; }
            set
            {
                if (_distance == value)
                {
                    return;
                }

                _distance = value;
                NotifyOfPropertyChange(() => Distance);
            }
        }

        /// <summary>
        /// Marker controllers holding normalized x; created once in the constructor and shared with
        /// the Markers array.
        /// </summary>
        public Controller M1 { get; set; }
        public Controller M2 { get; set; }
        public Controller Ept { get; set; }
        public Controller M3 { get; set; }
        public Controller M4 { get; set; }

        /// <summary>
        /// Changing the lock reapplies bond locks at once.
        /// </summary>
        public bool IsLocked
        {
            get { return _isLocked; }
            set
            {
                if (_isLocked == value)
                {
                    return;
                }

                _isLocked = value;
                LockMarkers();
                NotifyOfPropertyChange(() => IsLocked);
            }
        }

        public bool IsLockedByMarker
        {
            get { return _isLockedByMarker; }
            set
            {
                if (_isLockedByMarker == value)
                {
                    return;
                }

                _isLockedByMarker = value;
                LockMarkers();
                NotifyOfPropertyChange(() => IsLockedByMarker);
            }
        }

        /// <summary>
        /// Builds a trial event from the markers on every key-event trace, publishes the active
        /// trace's values and the LS line points.
        /// </summary>
        protected override void UpdateParams()
        {
            // Skips recalculation while any marker or this view model is inside a SeaseUpdating
            // scope; the caller recalculates afterwards.
            if (M1.SeaseUpdating || M2.SeaseUpdating || M3.SeaseUpdating || M4.SeaseUpdating || Ept.SeaseUpdating)
            {
                return;
            }

            if (SeaseUpdating)
            {
                return;
            }

            if (Document == null)
            {
                return;
            }
            TraceViewModel trace = Document.ActiveTrace;
            double indexOfRefraction = Document.Metainfo.KeyEventsProvider.RefractionIndex;

            // Collects per-trace results; CurrentEventCalculationMode picks how GetLoss and the
            // other getters combine them.
            EventMap eventMap = new EventMap(CurrentEventCalculationMode.GetValueFunc);
            Dictionary<ITrace, Lsa> lsLinePointsM1M2 = new Dictionary<ITrace, Lsa>();
            Dictionary<ITrace, Lsa> lsLinePointsM3M4 = new Dictionary<ITrace, Lsa>();
            // Each trace may appear once here, because Dictionary.Add throws on a repeated key.
            foreach (Tuple<TraceViewModel, ISpaceTrasnformationProvider> tuple in Document.KeyEventsProviders)
            {
                TraceViewModel traceViewModel = tuple.Item1;
                Matrix transform =
                    traceViewModel.NormToEvents;

                double[] arr = new double[]
                {
                    M1.Value,
                    M2.Value,
                    Ept.Value,
                    M3.Value,
                    M4.Value
                };
                // Markers are converted from normalized x to this trace's event-space times.
                Owt[] arr2 = transform.TransformArrOwtX(arr);


                SorData data = traceViewModel.SorTrace as SorData;
                ISorDataView sorView = SorView.GetView(data, data.GetTransform(Space.Laser, Space.Fiber));

                // Times are clamped to the trace's data range in fiber space, so markers off the
                // trace still give a usable event.
                arr2 =
                    arr2.Select(
                            x => SorMath.Clamp((Owt) sorView.Min, (Owt) sorView.Max, x))
                        .ToArray();
                // When no event can be built, a zero event stands in and the trace gets no LS
                // lines.
                MyEvent currentEvent = traceViewModel.SorTrace.TryCreateEventFromMarkers(arr2);
                if (currentEvent == null)
                {
                    currentEvent = new MyEvent((Owt)0d);
                    lsLinePointsM1M2.Add(traceViewModel, null);
                    lsLinePointsM3M4.Add(traceViewModel, null);
                }
                else
                {
                    Lsa lsaM1M2 = traceViewModel.TraceToNorm.Transform(
                        new Lsa(
                            (double)currentEvent.LsaM1M2.K,
                            (double)currentEvent.LsaM1M2.L));

                    Lsa lsaM3M4 = traceViewModel.TraceToNorm.Transform(
                        new Lsa(
                            (double)currentEvent.LsaM3M4.K,
                            (double)currentEvent.LsaM3M4.L));

                    // On a reversed trace the M1-M2 and M3-M4 sections appear on the opposite
                    // sides on screen, so the fitted lines are swapped.
                    if (traceViewModel.IsReversed())
                    {
                        lsLinePointsM1M2.Add(traceViewModel, lsaM3M4);
                        lsLinePointsM3M4.Add(traceViewModel, lsaM1M2);
                    }
                    else
                    {
                        lsLinePointsM1M2.Add(traceViewModel, lsaM1M2);
                        lsLinePointsM3M4.Add(traceViewModel, lsaM3M4);
                    }
                }

                // Attenuation is converted to dB/km using the document's refraction index.
                eventMap[tuple.Item1] = new EventMap.Data
                {
                    Loss = currentEvent.EventLoss,
                    Attenuation = currentEvent.LeadInFiberAttenuationCoefficient.ToDbByKm(indexOfRefraction),
                    Reflectance = currentEvent.EventReflectance
                };
            }

            // Values shown are those of the active trace, passed through the event map's
            // mode-dependent getters.
            EventMap.Data calculatedValue = eventMap[trace];

            Loss = eventMap.GetLoss(calculatedValue.Loss);
            Reflectance = eventMap.GetReflectance(calculatedValue.Reflectance);
            Attenuation = eventMap.GetAttenuation(calculatedValue.Attenuation);

            // The old subscription is disposed before a new one is made so transform changes call
            // UpdateParams only once.
            _activeProviderSubscription?.Dispose();
            _activeProviderSubscription = Document.ActiveProvider.SubscribeTransormChanged(Space.Fiber, Space.Cable,
                UpdateParams);

            Matrix tr = Document.ActiveProvider.GetTransform(Space.Fiber, Space.Cable);
            Owt[] m = trace.NormToEvents.TransformArrOwtX(new double[]
            {
                M1.Value,
                M2.Value,
                Ept.Value,
                M3.Value,
                M4.Value
            });

            // Ept (index 2) in the active trace's event space is mapped to cable space and becomes
            // Distance.
            Distance = (Len)tr.TransformX(m[2]).Value;

            UpdateEditing();
            SetLsaLinePointsM1M2(M1.Value, M2.Value, lsLinePointsM1M2);
            SetLsaLinePointsM3M4(M3.Value, M4.Value, lsLinePointsM3M4);
        }

        /// <summary>
        /// Clears every bond lock so markers can be repositioned freely.
        /// </summary>
        private void UnlockMarkers()
        {
            foreach (Bond bond in Bonds)
            {
                bond.IsLocked = false;
            }
        }

        /// <summary>
        /// In two-point mode the M1-M2 and M3-M4 bonds are always locked, so the outer markers
        /// follow the inner ones; all other bonds follow IsLocked or IsLockedByMarker.
        /// </summary>
        private void LockMarkers()
        {
            bool locked = IsLocked || IsLockedByMarker;
            foreach (Bond bond in Bonds)
            {
                if (!IsLsMode)
                {
                    if (bond.LeftController == M1 || bond.LeftController == M3)
                    {
                        bond.IsLocked = true;
                        continue;
                    }
                }

                bond.IsLocked = locked;
            }
        }

        #endregion

        #region ObservableProperties
        /// <summary>
        /// Pushing is on by default and copied into every bond in the constructor.
        /// </summary>
        private bool _isPushing = true;

        public FiveMarkersViewModel()
        {
            // Both a change of the current event and a click on it reload and show that event.
            _eventsTableObserver = new CompositionObserver<EventsTableViewModel>()
                .RegisterHandler(c => c.CurrentEvent, c => OnCurrentEventChanged(c.CurrentEvent))
                .RegisterHandler(c => c.CurrentEventClick, c => OnCurrentEventChanged(c.CurrentEvent));

            // A replaced events table is re-targeted before recalculating, so later selection
            // changes are still seen.
            _documentObserver = new CompositionObserver<DocumentViewModel>()
                .RegisterHandler(c => c.EnableFilter, c => UpdateParams())
                .RegisterHandler(c => c.EventsTable, c =>
                {
                    _eventsTableObserver.Value = c.EventsTable;
                    UpdateParams();
                });

            _keyEventsProviderObserver = new CompositionObserver<IKeyEventsProvider>()
                .RegisterHandler(c => c.BackscatterCoefficient, c => UpdateParams());

            _selfObserver = this.TrackProp()
                .RegisterHandler(x => x.CurrentEventCalculationMode, x => UpdateParams());

            // Array order must stay M1, M2, Ept, M3, M4, matching GetMarkersFromTrace and the
            // arrays sent to the document.
            Markers = new Controller[5];
            Markers[0] = M1 = new Controller("M1");
            Markers[1] = M2 = new Controller("M2");
            Markers[2] = Ept = new Controller("Ept");
            Markers[3] = M3 = new Controller("M3");
            Markers[4] = M4 = new Controller("M4");

            // Four bonds link each pair of neighbouring markers from left to right.
            Bonds = new[]
            {
                new Bond(M1, M2),
                new Bond(M2, Ept),
                new Bond(Ept, M3),
                new Bond(M3, M4)
            };

            // Initial bond settings are copied from the current property values; later changes are
            // pushed by the setters.
            foreach (Bond bond in Bonds)
            {
                bond.IsEnabled = BondsEnabled;
                bond.IsPushing = IsPushing;
                bond.IsLocked = IsLocked;
                bond.MinDistanceOnScreen = MinDistanceOnScreen;
            }

            // Every marker Value change triggers UpdateParams, which ignores changes made under
            // SeaseUpdating.
            _controllersObserver = Markers.Track()
                .WatchItemPropertyChangeNotifyPerItem(c => c.Value, c => UpdateParams());
        }
        #endregion

        #region View Port

        /// <summary>
        /// Moves the whole marker set so Ept lands on p.X, clamping the other markers to [0,1];
        /// e.g. Ept 0.5 to 0.7 shifts by 0.2 and an M4 at 0.9 stops at 1.0.
        /// </summary>
        public override void BringToView(Point p)
        {
            double shiftX = p.X - Ept.Value;

            BondsEnabled = false;
            using (SeaseUpdating.Set())
            {
                M1.Value = (M1.Value + shiftX).Clamp(0, 1);
                M2.Value = (M2.Value + shiftX).Clamp(0, 1);
                Ept.Value = p.X;
                M3.Value = (M3.Value + shiftX).Clamp(0, 1);
                M4.Value = (M4.Value + shiftX).Clamp(0, 1);
            }

            // The single notice on Ept triggers one recalculation after the silent moves.
            Ept.NotifyValue();
            BondsEnabled = true;


        }

        /// <summary>
        /// Ignores a cleared selection; otherwise makes this editor active, loads the event,
        /// refreshes navigation guards and scrolls to it.
        /// </summary>
        private void OnCurrentEventChanged(int currentEvent)
        {
            if (currentEvent == -1)
            {
                return;
            }

            if (Document.ActiveMarkersVm != this)
            {
                Activate();
            }

            LoadEvent(currentEvent);

            NotifyOfPropertyChange(() => CanNextEvent);
            NotifyOfPropertyChange(() => CanPrevEvent);
            NotifyOfPropertyChange(() => CanDelete);

            BringToEvent(currentEvent);
        }

        /// <summary>
        /// Scrolls the viewport to show the loaded event without changing its size.
        /// </summary>
        private void BringToEvent(int currentEvent)
        {
            if (currentEvent == -1)
            {
                return;
            }

            // When markers are ordered, both ends get a margin of 5% of the viewport width; e.g.
            // width 0.2, M1 0.30, M4 0.60: the left edge moves to 0.29, then the right edge to
            // 0.61 (left 0.41), and since M1 is then hidden the view centres on Ept.
            if (Markers.Select(x => x.Value).AreOrdered())
            {
                // magic to bring markers
                if (!Document.ViewPort.ContainsX(M1.Value - Document.ViewPort.Width * 0.05))
                {
                    Document.ViewPort = new Rect(
                        M1.Value - Document.ViewPort.Width * 0.05,
                        Document.ViewPort.Y,
                        Document.ViewPort.Width,
                        Document.ViewPort.Height);
                }

                if (!Document.ViewPort.ContainsX(M4.Value + Document.ViewPort.Width * 0.05))
                {
                    // Places the right edge at M4 plus the margin.
                    Document.ViewPort = new Rect(
                        M4.Value + Document.ViewPort.Width * 0.05 - Document.ViewPort.Width,
                        Document.ViewPort.Y,
                        Document.ViewPort.Width,
                        Document.ViewPort.Height);

                    // If the span is wider than the viewport, centring on Ept is used instead.
                    if (!Document.ViewPort.ContainsX(M1.Value))
                    {
                        Document.ViewPort = new Rect(
                            Ept.Value - Document.ViewPort.Width / 2,
                            Document.ViewPort.Y,
                            Document.ViewPort.Width,
                            Document.ViewPort.Height);
                    }
                }

                // When either outer marker's trace level is off-screen, the viewport Y is set a
                // third of its height below the level of M3 for the first event, or of Ept
                // otherwise.
                double y1 = Document.ActiveTrace.NormXtoY(M1.Value);
                double y4 = Document.ActiveTrace.NormXtoY(M4.Value);

                if (!Document.ViewPort.ContainsY(y1) || !Document.ViewPort.ContainsY(y4))
                {
                    var controller = currentEvent == 0 ? M3 : Ept;
                    double res = Document.ActiveTrace.NormXtoY(controller);
                    Document.ViewPort = new Rect(
                        Document.ViewPort.X,
                        res - Document.ViewPort.Height / 3,
                        Document.ViewPort.Width,
                        Document.ViewPort.Height);
                }
            }
            else
            {
                // Unordered markers only scroll when Ept is hidden, centring horizontally on M3
                // for the first event or Ept otherwise.
                if (!Document.ViewPort.ContainsX(Ept.Value))
                {
                    var controller = currentEvent == 0 ? M3 : Ept;
                    double res = Document.ActiveTrace.NormXtoY(controller);
                    Document.ViewPort = new Rect(
                        controller.Value - Document.ViewPort.Width / 2,
                        res - Document.ViewPort.Height / 3,
                        Document.ViewPort.Width,
                        Document.ViewPort.Height);
                }
            }
        }

        /// <summary>
        /// The value must not be null, as its EventsTable and MetaTrace are read to re-target the
        /// observers.
        /// </summary>
        public override DocumentViewModel Document
        {
            get { return base.Document; }
            set
            {
                base.Document = value;
                _documentObserver.Value = value;
                _eventsTableObserver.Value = value.EventsTable;
                _keyEventsProviderObserver.Value = value.MetaTrace.SorTrace;
            }
        }

        private bool _isLsMode = true;

        #endregion


        #region Lsa

        /// <summary>
        /// Set directly when loading events: it only raises notices for both IsLsMode and
        /// IsLsModeUi and never moves markers.
        /// </summary>
        public bool IsLsMode
        {
            get { return _isLsMode; }
            set
            {
                if (_isLsMode == value)
                {
                    return;
                }

                _isLsMode = value;
                NotifyOfPropertyChange(() => IsLsMode);
                NotifyOfPropertyChange(() => IsLsModeUi);
            }
        }

        /// <summary>
        /// Bound to the view; a change here also repositions M1 and M4 through LsModeChangedFromUi.
        /// </summary>
        public bool IsLsModeUi
        {
            get { return IsLsMode; }
            set
            {
                if (IsLsMode == value)
                {
                    return;
                }

                IsLsMode = value;
                LsModeChangedFromUi();
            }
        }

        /// <summary>
        /// Repositions the outer markers for the new mode with bonds unlocked and disabled, then
        /// restores bonds, locks and parameters.
        /// </summary>
        private void LsModeChangedFromUi()
        {
            UnlockMarkers();
            BondsEnabled = false;
            if (_isLsMode)
            {
                EventsCollection events = Document.Metainfo.KeyEventsProvider.KeyEvents;
                // Finds the nearest events left of M2 and right of M3 in event space to bound the
                // LS sections.
                MyEvent leftEvent = events.GetNearestLeftEvent(SorMath.TransformX(Document.ActiveTrace.NormToEvents, (Owt)M2.Value));
                MyEvent rightEvent = events.GetNearestRightEvent(SorMath.TransformX(Document.ActiveTrace.NormToEvents, (Owt)M3.Value));

                // Their neighbouring bounds, converted back to normalized x, become the new M1 and
                // M4 positions.
                Owt m1 = SorMath.TransformX(Document.ActiveTrace.EventsToNorm, leftEvent.LeftM3Bound());
                Owt m4 = SorMath.TransformX(Document.ActiveTrace.EventsToNorm, (Owt)(double)rightEvent.RightM2Bound());

                // M1 is clamped to [0,1] and never placed right of M2; e.g. a bound at 0.35 with
                // M2 at 0.30 gives 0.30.
                double newM1 = m1.Value.Clamp(0, 1);
                if (newM1 > M2.Value)
                {
                    newM1 = M2.Value;
                }

                // Likewise M4 is clamped and never placed left of M3.
                double newM4 = m4.Value.Clamp(0, 1);
                if (newM4 < M3.Value)
                {
                    newM4 = M3.Value;
                }

                M1.Value = newM1;
                M4.Value = newM4;
            }
            else
            {
                // In two-point mode M1 is set from M2 and M4 from M3.
                M1.Value = M2;
                M4.Value = M3;
            }

            BondsEnabled = true;
            LockMarkers();

            UpdateParams();
        }

        #endregion

        #region IsPushing

        /// <summary>
        /// Changes are copied into every bond.
        /// </summary>
        public bool IsPushing
        {
            get { return _isPushing; }
            set
            {
                if (_isPushing == value)
                {
                    return;
                }

                _isPushing = value;
                NotifyOfPropertyChange(() => IsPushing);
                foreach (var bond in Bonds)
                {
                    bond.IsPushing = _isPushing;
                }
            }
        }

        private double _minDistanceOnScreen;

        /// <summary>
        /// Changes smaller than 1e-10 are ignored; real changes are copied into every bond.
        /// </summary>
        public double MinDistanceOnScreen
        {
            get { return _minDistanceOnScreen; }
            set
            {
                if (Math.Abs(_minDistanceOnScreen - value) < 1e-10)
                {
                    return;
                }

                _minDistanceOnScreen = value;
                NotifyOfPropertyChange(() => MinDistanceOnScreen);
                foreach (var bond in Bonds)
                {
                    bond.MinDistanceOnScreen = _minDistanceOnScreen;
                }
            }
        }

        #endregion
    }
}
