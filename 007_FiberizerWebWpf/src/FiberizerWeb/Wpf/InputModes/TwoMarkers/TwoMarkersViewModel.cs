/*
 * Runs a two-marker measuring mode. Two controllers, M1 and M2, are joined by one bond and placed
 * in norm space. Whenever a marker moves or an observed setting changes, UpdateParams recomputes
 * loss, attenuation and reflectance for each trace in Document.KeyEventsProviders. Observers on
 * the document, its events table, the key-events provider, the user settings and this instance's
 * calculation mode all lead into UpdateParams. Selecting a segment in the events table loads that
 * event's marker positions. An edit is then either cancelled by reloading the event or committed
 * through Document.SaveEvent, which reselects the saved segment.
 */
namespace Brasazo.SorExaminer.InputModes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using FiberizerWeb.AbstractUi.Markers;
    using FiberizerWeb.AbstractUi.Utils;
    using DomainModel.Sor;
    using FiberizerWeb.DocumentManagement.Documents;
    using FiberizerWeb.InputModes.Base;
    using FiberizerModel.Utils;
    using FiberizerWeb.InputModes;
    using FiberizerWeb.Infrastructure;
    using Brasazo.PortableGeometry;
    using Brasazo.PortableGeometry.Extensions;
    using Brasazo.SharedCommons.Mvvm.PropertyObserver;
    using SharpDX;

    public class TwoMarkersViewModel : MarkersViewModel, IMarkerController
    {
        #region Backing Fields
        private Len _m2MinusM1;
        private Db _m2MinusM1Level;
        private DbByKm _m2MinusM1DbKm;
        private bool _isLocked;
        /// <summary>
        /// Pushing starts enabled, while lock and minimum distance start at their defaults of false
        /// and 0. The constructor copies these values into the bond.
        /// </summary>
        private bool _isPushing = true;
        private double _minDistanceOnScreen;
        private Len _m1Len;
        private Len _m2Len;
        #endregion

        private readonly CompositionObserver<DocumentViewModel> _documentObserver;
        private readonly CompositionObserver<EventsTableViewModel> _eventsTableObserver;
        private readonly CompositionObserver<IKeyEventsProvider> _keyEventsProviderObserver;
        private readonly CompositionObserver<TwoMarkersViewModel> _selfObserver;
        private readonly CompositionObserver<UserCloudSettings> _userSettingObserver;
        private CollectionTracker<Controller> _controllersObserver;

        public TwoMarkersViewModel()
        {
            _userSettingObserver =
                UserCloudSettings.TrackProp()
                                 .RegisterHandler(c => c.ShowLsaLine, c => UpdateParams());

            _eventsTableObserver = new CompositionObserver<EventsTableViewModel>().RegisterHandler(c => c.CurrentSegment,
                c => OnCurrentSegmentChanged(c.CurrentSegment));

            // When the EventsTable is replaced, the events-table observer is pointed at the new
            // table so its CurrentSegment changes are tracked, and then the values are recomputed.
            _documentObserver = new CompositionObserver<DocumentViewModel>().RegisterHandler(c => c.EnableFilter,
                c => UpdateParams()).RegisterHandler(c => c.EventsTable, c =>
                {
                    _eventsTableObserver.Value = c.EventsTable;
                    UpdateParams();
                });

            _keyEventsProviderObserver =
                new CompositionObserver<IKeyEventsProvider>().RegisterHandler(c => c.BackscatterCoefficient,
                    c => UpdateParams());

            // CurrentEventCalculationMode supplies the value function of the EventMap built in
            // UpdateParams, so a change of mode needs a recompute.
            _selfObserver = this.TrackProp().RegisterHandler(x => x.CurrentEventCalculationMode, x => UpdateParams());

            // Markers and the M1/M2 properties hold the same two Controller instances, with index
            // 0 as M1 and index 1 as M2.
            Markers = new Controller[2];
            Markers[0] = M1 = new Controller("M1");
            Markers[1] = M2 = new Controller("M2");

            Bonds = new Bond[]
            {
                new Bond(M1, M2),
            };

            // Copies the current bond settings into the bond so it starts in step with this view
            // model. The IsLocked, IsPushing and MinDistanceOnScreen setters keep it in step
            // afterwards.
            foreach (var pair in Bonds)
            {
                pair.IsEnabled = BondsEnabled;
                pair.IsPushing = IsPushing;
                pair.IsLocked = IsLocked;
                pair.MinDistanceOnScreen = MinDistanceOnScreen;
            }

            // Any change to a marker's Value triggers UpdateParams. This subscription is made only
            // after both markers exist.
            _controllersObserver =
                new CollectionTracker<Controller>(Markers).WatchItemPropertyChangeNotifyPerItem(
                    c => c.Value, c => UpdateParams());
        }
        

        #region Props

        /// <summary>
        ///     Length(M2) - Length(M1)
        /// </summary>
        public Len M2MinusM1Len
        {
            get => _m2MinusM1;
            set
            {
                if (_m2MinusM1 == value)
                {
                    return;
                }
                _m2MinusM1 = value;
                NotifyOfPropertyChange(() => M2MinusM1Len);
            }
        }

        /// <summary>
        /// Magnitude of the level difference, so -0.35 dB gives 0.35 dB. It has no setter, so its
        /// change is raised by the M2MinusM1Level setter.
        /// </summary>
        public Db AbsM2MinusM1Level => (Db)Math.Abs(_m2MinusM1Level.Value);

        /// <summary>
        ///     Loss(M2) - Loss(M1)
        /// </summary>
        public Db M2MinusM1Level
        {
            get => _m2MinusM1Level;
            set
            {
                if (_m2MinusM1Level == value)
                {
                    return;
                }
                _m2MinusM1Level = value;
                NotifyOfPropertyChange(() => M2MinusM1Level);
                NotifyOfPropertyChange(() => AbsM2MinusM1Level);
            }
        }

        public DbByKm M2MinusM1LevelByLen
        {
            get => _m2MinusM1DbKm;
            set
            {
                if (_m2MinusM1DbKm == value)
                {
                    return;
                }
                // Stored as an absolute value, so an attenuation of -0.2 dB/km is kept and shown
                // as 0.2 dB/km.
                _m2MinusM1DbKm = (DbByKm)Math.Abs(value.Value);
                NotifyOfPropertyChange(() => M2MinusM1LevelByLen);
            }
        }

        public Controller M1 { get; set; }

        public Controller M2 { get; set; }

        public bool IsLocked
        {
            get => _isLocked;
            set
            {
                if (_isLocked == value)
                {
                    return;
                }
                _isLocked = value;
                NotifyOfPropertyChange(() => IsLocked);
                // The lock state is copied to every bond, so the bonds follow this property.
                foreach (var Bond in Bonds)
                {
                    Bond.IsLocked = _isLocked;
                }
            }
        }

        public bool IsPushing
        {
            get => _isPushing;
            set
            {
                if (_isPushing == value)
                {
                    return;
                }
                _isPushing = value;
                NotifyOfPropertyChange(() => IsPushing);
                foreach (var Bond in Bonds)
                {
                    Bond.IsPushing = _isPushing;
                }
            }
        }

        public double MinDistanceOnScreen
        {
            get => _minDistanceOnScreen;
            set
            {
                // Uses a tolerance instead of exact equality, so tiny floating-point differences
                // raise no change. LoadEvent relies on setting -1 and then restoring the saved
                // value.
                if (Math.Abs(_minDistanceOnScreen - value) < 1e-10)
                {
                    return;
                }
                _minDistanceOnScreen = value;
                NotifyOfPropertyChange(() => MinDistanceOnScreen);
                foreach (var Bond in Bonds)
                {
                    Bond.MinDistanceOnScreen = _minDistanceOnScreen;
                }
            }
        }

        public Len M1Len
        {
            get => _m1Len;
            set
            {
                if (_m1Len == value)
                {
                    return;
                }
                _m1Len = value;
                NotifyOfPropertyChange(() => M1Len);
            }
        }

        public Len M2Len
        {
            get => _m2Len;
            set
            {
                if (_m2Len == value)
                {
                    return;
                }
                _m2Len = value;
                NotifyOfPropertyChange(() => M2Len);
            }
        }
        #endregion

        /// <summary>
        /// Recomputes the per-trace results from the current marker positions. It does nothing
        /// while either marker or this instance has SeaseUpdating set, or while there is no
        /// document. This lets LoadEvent move both markers and then recompute only once.
        /// </summary>
        protected override void UpdateParams()
        {
            if (M1.SeaseUpdating || M2.SeaseUpdating || SeaseUpdating || Document == null)
            {
                return;
            }

            // The map uses the current calculation mode's value function. At the end, the active
            // trace's values are passed to its Get methods.
            var dataMap = new EventMap(CurrentEventCalculationMode.GetValueFunc);

            //выкидываем старые подписки на обновления
            foreach (var disposable in _activeProviderSubscription)
            {
                disposable.Dispose();
            }
            // Clearing before the loop leaves exactly one transform subscription for each trace
            // with data points after every run, so repeated runs do not pile up handlers.
            _activeProviderSubscription.Clear();

            Dictionary<ITrace, Lsa> lsaActualOnTraceSpace = new Dictionary<ITrace,Lsa>();
            //обновляем данные, подписки и LSA
            foreach (var tuple in Document.KeyEventsProviders)
            {
                var trace = tuple.Item1;
                var sor = tuple.Item2;

                var calcEvents = trace.SorTrace.DataPoints;

                // A trace without data points still gets an empty entry in the map. It gets no LSA
                // entry and no subscription.
                if (calcEvents.Count == 0)
                {
                    dataMap[trace] = new EventMap.Data();
                    continue;
                }

                //пересчёт координат маркеров из норм в пространство трейса
                var normToTrace = trace.NormToTrace;
                // The marker values are in norm space, and each trace has its own transform, so
                // the same markers map to different OWT values on each trace.
                var owtM1 = (Owt)normToTrace.TransformX((double)M1);
                var owtM2 = (Owt)normToTrace.TransformX((double)M2);

				// The setting is passed to the calculator, and it also decides whether the
				// calculator's Lsa is mapped back for drawing.
				bool lsaLine = UserCloudSettings.ShowLsaLine;
                var lossAttenuationCalculator =
                    new LossAttenuationCalculator(sor, calcEvents, lsaLine,
                        owtM1, owtM2);   

                //мапим LSA результат на ось маркеров конкретно для данного трейса, чтобы можно было его нарисовать
                if (lsaLine)
                {
                    var lsaOnTrace = lossAttenuationCalculator.Lsa;
                    // K and L are converted to doubles and transformed back into norm space, keyed
                    // by trace. Dictionary.Add throws if the same trace is listed twice.
                    lsaActualOnTraceSpace.Add(trace, trace.TraceToNorm.Transform(new Lsa((double)lsaOnTrace.K, (double)lsaOnTrace.L)));
                }

                //формирует результаты расчёта, которые будут показаны в таблице событий и разметке
                dataMap[trace] = new EventMap.Data
                {
                    Reflectance = (Db)CalcReflectance(trace.SorTrace, owtM1, owtM2).Value,
                    Attenuation = lossAttenuationCalculator.Attenuation,
                    Loss = (Db)lossAttenuationCalculator.Loss
                };

                //подписывается на изменения конфигурации спейсов, привязывая к обновлению
                _activeProviderSubscription.Add(
                    sor.SubscribeTransormChanged(Brasazo.SorExaminer.DomainModel.Sor.Space.Sor, Brasazo.SorExaminer.DomainModel.Sor.Space.Norm, UpdateParams));


                //забираем результат, если трейс == активный, чтобы обновить контролы в разметке
                if (trace == Document.ActiveTrace)
                {
                    // Only the active trace's calculator results fill the distance and level
                    // properties shown for the markers. Other traces contribute through dataMap
                    // only.
                    M1Len = (Len)lossAttenuationCalculator.M1Len;
                    M2Len = (Len)lossAttenuationCalculator.M2Len;
                    M2MinusM1Len = (Len)lossAttenuationCalculator.M2MinusM1Len;
                    M2MinusM1Level = (Db)lossAttenuationCalculator.Loss;
                    M2MinusM1LevelByLen = lossAttenuationCalculator.Attenuation;
                }
            }
            
            //отображает если есть результат
            Reflectance = dataMap.GetReflectance(dataMap[Document.ActiveTrace].Reflectance);
            Loss = dataMap.GetLoss(dataMap[Document.ActiveTrace].Loss);
            Attenuation = dataMap.GetAttenuation(dataMap[Document.ActiveTrace].Attenuation);
            // Moving a marker can make the selected segment match or differ from the stored event,
            // so the edit flags are re-raised.
            UpdateEditing();

			// Only traces added above get LSA points, so with ShowLsaLine off the dictionary
			// passed here is empty.
			SetLsaLinePointsM1M2(M1, M2, lsaActualOnTraceSpace);
        }

        /// <summary>
        /// Cancel is offered when editing is allowed, a segment is selected and the markers no
        /// longer match the stored event.
        /// </summary>
        public bool CanCancelEdit => !IsReadOnly && IsSegmentSelected() && !IsSegmentIntact();

        /// <summary>
        /// Commit also needs IsSegmentCanBeSaved: the event must use the two-marker technique and
        /// the moved markers must fit between its neighbouring events.
        /// </summary>
        public bool CanCommitEdit => !IsReadOnly && IsSegmentSelected() && !IsSegmentIntact() && IsSegmentCanBeSaved();

        /// <summary>
        /// Throws when nothing is selected or when CurrentSegment is outside the key-event list;
        /// for example, index 5 with 5 events throws.
        /// </summary>
        private int GetSegmentEventIndexOrThrow()
        {
            if (!IsSegmentSelected())
            {
                throw new ArgumentException("Event index");
            }
            var idx = Document.EventsTable.CurrentSegment;
            if (idx >= Document.Metainfo.KeyEventsProvider.KeyEvents.Count || idx < 0)
            {
                throw new ArgumentException("Event index");
            }
            return idx;
        }

        /// <summary>
        /// Converts the stored event's M1 and M2 into norm space and compares them with the current
        /// markers. The segment counts as intact only when both differences are below
        /// NormMarkersEventIntactThreshold.
        /// </summary>
        private bool IsSegmentIntact()
        {
            if (!IsSegmentSelected())
            {
                return false;
            }

            var e = Document.Metainfo.KeyEventsProvider.KeyEvents[GetSegmentEventIndexOrThrow()];
            var eventsToNorm = Document.MetaTrace.EventsToNorm;
            var m1Norm = (double)eventsToNorm.TransformX(e.M1);
            var m2Norm = (double)eventsToNorm.TransformX(e.M2);
            return Math.Abs(M1 - m1Norm) < NormMarkersEventIntactThreshold && Math.Abs(M2 - m2Norm) < NormMarkersEventIntactThreshold;
        }

        /// <summary>
        /// The markers are converted from norm into event space. RangeExt.SectionInRange then
        /// checks them against the nearest event left of the stored M1 and the nearest event right
        /// of the stored M2.
        /// </summary>
        private bool IsSegmentCanBeSaved()
        {
            if (!IsSegmentSelected())
            {
                return false;
            }

            var sorEvents = Document.Metainfo.KeyEventsProvider.KeyEvents;
            var normToEvent = Document.MetaTrace.NormToEvents;
            var evt = sorEvents[GetSegmentEventIndexOrThrow()];
            if (evt.LossMeasurementTechnique != LossMeasurementTechnique.TwoMarkers)
            {
                return false;
            }

            var m2Next = sorEvents.GetNearestRightEvent(evt.M2);
            var m1Prev = sorEvents.GetNearestLeftEvent(evt.M1);

            return RangeExt.SectionInRange(normToEvent.TransformX((Owt)M1.Value), normToEvent.TransformX((Owt)M2.Value), m1Prev, m2Next);
        }

        private bool IsSegmentSelected()
        {
            // -1 is the events table's no-selection value, which SaveEvent and
            // OnCurrentSegmentChanged also use.
            return Document.EventsTable.CurrentSegment != -1;
        }

        public void CancelEdit()
        {
            // Reloading the stored event resets both markers and recomputes, which discards the
            // unsaved marker moves.
            LoadEvent(Document.EventsTable.CurrentSegment);
            UpdateEditing();
        }

        public async Task CommitEdit()
        {
            await SaveEvent();

            UpdateEditing();
        }

        /// <summary>
        /// Sends M1 and M2 as they stand in norm space. The event's propagation time, M3 and M4 are
        /// converted with the EventsToNorm transform first, so all five values are in norm space.
        /// </summary>
        private async Task SaveEvent()
        {
            var evt = Document.Metainfo.KeyEventsProvider.KeyEvents[GetSegmentEventIndexOrThrow()];
            var normToEvents = Document.MetaTrace.EventsToNorm;

            var idx = await Document.SaveEvent(GetSegmentEventIndexOrThrow(), new[]
            {
                    (double)M1,
                    (double)M2,
                    (double)normToEvents.TransformX(evt.EventPropagationTime),
                    (double)normToEvents.TransformX(evt.M3),
                    (double)normToEvents.TransformX(evt.M4)
                });

            // Going through -1 makes CurrentSegment change even when idx equals the old index.
            // OnCurrentSegmentChanged ignores the -1 step.
            Document.EventsTable.CurrentSegment = -1;
            Document.EventsTable.CurrentSegment = idx;
            UpdateEditing();
        }

        private void UpdateEditing()
        {
            NotifyOfPropertyChange(() => CanCancelEdit);
            NotifyOfPropertyChange(() => CanCommitEdit);
        }



        /// <summary>
        /// Clamps both markers into the trace's OWT range. It takes the level at M1 and the highest
        /// point between the two marker indices, in either order. pulse90 is that peak minus the M1
        /// level; for example, Y values of -20 and -5 give 15. The pulse length is read at the
        /// peak's position after converting it into Sor space.
        /// </summary>
        private Db CalcReflectance(IKeyEventsProvider sor, Owt m1RawOwt, Owt m2RawOwt)
        {
            m1RawOwt = SorMath.Clamp((Owt)0d, sor.DataPoints.MaxOwt, m1RawOwt);
            m2RawOwt = SorMath.Clamp((Owt)0d, sor.DataPoints.MaxOwt, m2RawOwt);
            var m1Index = sor.DataPoints.IndexOf(m1RawOwt);
            var m2Index = sor.DataPoints.IndexOf(m2RawOwt);
            var level = sor.DataPoints[m1RawOwt, ApproximationMode.ByValue].Y;
            var left = Math.Min(m1Index, m2Index);
            var right = Math.Max(m1Index, m2Index);
            var minMax = sor.DataPoints.GetMinMax(left, right);

            var dataToSorView = ((ISpaceTrasnformationProvider)sor).GetTransform(Brasazo.SorExaminer.DomainModel.Sor.Space.Data, Brasazo.SorExaminer.DomainModel.Sor.Space.Sor);
            // The view supplies the pulse length at the peak and the backscatter coefficient used
            // by GetReflectance.
            var view = SorView.GetView(sor as SorData, dataToSorView);

            var pulse90 = minMax.MaxY - level;
            var pulseLenM = view.GetPulseLenght(dataToSorView.TransformX(minMax.MaxX));
            var backscatter = view.Target.BackscatterCoefficient;

            return SorCalculator.GetReflectance(pulse90, pulseLenM, backscatter);
        }

        /// <summary>
        /// Points all three document-related observers at the new document. The value must not be
        /// null, because EventsTable and MetaTrace are read from it.
        /// </summary>
        public override DocumentViewModel Document
        {
            get => base.Document;
            set
            {
                base.Document = value;
                _documentObserver.Value = value;
                _eventsTableObserver.Value = value.EventsTable;
                _keyEventsProviderObserver.Value = value.MetaTrace.SorTrace;
            }
        }

        /// <summary>
        /// -1 means no selection and is ignored. Otherwise this mode is activated if another
        /// markers view model is active, the event's markers are loaded, and the document is asked
        /// to bring the segment into view.
        /// </summary>
        private void OnCurrentSegmentChanged(int currentEvent)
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
            Document.BringToSegment(M1.Value, M2.Value, currentEvent);
        }

        /// <summary>
        /// With no selected segment, the highlight is cleared and the results are recomputed from
        /// the current markers. Otherwise the selected event is loaded, which also recomputes.
        /// </summary>
        protected override void OnActivate()
        {
            var idx = Document.EventsTable.CurrentSegment;
            if (idx == -1)
            {
                HighlightArea = null;
                UpdateParams();
            }
            else
            {
                LoadEvent(idx);
            }
        }

        /// <summary>
        /// Out-of-range indices are ignored. Bonds are disabled and MinDistanceOnScreen is set to
        /// -1 while both markers jump to the stored positions. SeaseUpdating blocks UpdateParams
        /// during the moves. Afterwards the bond settings are restored and a single recompute runs.
        /// </summary>
        private void LoadEvent(int i)
        {
            var events = Document.Metainfo.KeyEventsProvider.KeyEvents;
            if (i >= events.Count || i < 0)
            {
                return;
            }
            var evt = events[i];
            var prevEvt = (i - 1) >= 0 ? events[i - 1] : null;
            BondsEnabled = false;
            var minDistanceOnScreen = MinDistanceOnScreen;
            MinDistanceOnScreen = -1;
            var model2Norm = Document.MetaTrace.EventsToNorm;
            using (SeaseUpdating.Set())
            {
                M1.Value = (double)model2Norm.TransformX(evt.M1);
                M2.Value = (double)model2Norm.TransformX(evt.M2);
                if (prevEvt != null)
                {
                    // Highlights the span from the previous event's propagation time to this
                    // event's. The first event (index 0) sets no highlight and keeps whatever was
                    // there before.
                    HighlightArea = new HighlightAreaData((double)model2Norm.TransformX(prevEvt.EventPropagationTime), (double)model2Norm.TransformX(evt.EventPropagationTime));
                }
            }
            BondsEnabled = true;
            MinDistanceOnScreen = minDistanceOnScreen;
            UpdateParams();
        }

        /// <summary>
        /// Holds the transform-change subscriptions made by the latest UpdateParams run; they are
        /// disposed at the start of the next run.
        /// </summary>
        private readonly List<IDisposable> _activeProviderSubscription = new List<IDisposable>();
    }
}
