/*
 * Turns one parsed OTDR trace, and an optional paired trace measured in the other direction, into
 * a read-only report model: header fields, chart axes, event and segment tables, pass/fail results
 * and rendered images. The constructor checks the input and converts it once into two models.
 * `_otdrData` holds the raw block view used for header values, and `_sorData` holds the model used
 * for events, span figures and thresholds. Nearly everything else is built lazily on first read
 * and then cached in a private field. Collaborators such as `ReportGenerator`, `IImageGetter` and
 * the threshold checker do the actual formatting, rendering and judging.
 */
using FiberizerReport.Interception;

namespace FiberizerReport
{
    using Brasazo.SorExaminer.DomainModel.Sor;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using FiberizerShared;
    
    using Brasazo.FiberizerModel.Utils;
    using Brasazo.PortableGeometry;
    using Brasazo.PortableGeometry.Extensions;
    using Brasazo.SharedCommons;
    using Brasazo.SorExaminer;
    using Brasazo.SorExaminer.EventsTable;
    using Brasazo.SorExaminer.OtdrDataFormat;

    using Rect = Brasazo.PortableGeometry.Rect;
    using Size = System.Windows.Size;
    using SorMath = Brasazo.OtdrDataFormat.OtdrDataFormat.SorMath;

    using FiberizerWeb.AbstractUi.Ruler;
    using FiberizerWeb.Shared.MarkupExt;

    public class SorDataReportView
    {
        /// <summary>
        /// Raw block view of the trace, produced by `ToSorData`. The constructor guarantees it is
        /// non-null, and header properties read `FixedParameters`, `GeneralParameters`,
        /// `IitParameters` and `SupplierParameters` from it.
        /// </summary>
        private readonly OtdrDataKnownBlocks _otdrData;
        /// <summary>
        /// Model derived from `_otdrData`. The constructor guarantees it has at least one key
        /// event, which is what the event lists, segments, span figures and chart sizing rely on.
        /// </summary>
        private readonly SorData _sorData;

        private readonly ReportGenerator _reportGenerator;
        private readonly ReportInput _reportInput;
        private readonly IImageGetter _imageGetter;


        /// <summary>
        /// Matched case-insensitively against event comments by `SetSelectedEvents`, and passed on
        /// unchanged when the paired view is created.
        /// </summary>
        private readonly string _selectedEventName;
        /// <summary>
        /// Passed to the image getter with every image request. When `ReportInput.EnableFilter` is
        /// null, it falls back to whether the trace came from the program's own devices.
        /// </summary>
        private readonly bool _enableFilter;

        /// <summary>
        /// Stays null when no checker is passed in. In that case every pass property reports a pass
        /// and every `XActive` flag reports false.
        /// </summary>
        private readonly IOtdrThresholdChecker _thresholdChecker;

        public PassFailThresholdReportView PassFailThreshold { get; private set; }

        /// <summary>
        /// The report fails if span distance, span loss or optical return loss fails, or if any
        /// span key event is not passing. Reading this builds the span event list if it has not
        /// been built yet.
        /// </summary>
        public bool IsFail
        {
            get
            {
                return
                    !SpanDistancePass ||
                    !SpanLossPass ||
                    !OpticalReturnLossPass ||
                    SpanKeyEvents.Any(x => !x.IsPass);
            }
        }

        /// <summary>
        /// Thresholds apply only when a checker exists and reports itself enabled for OTDR. Each
        /// flag below also needs its own setting to be true, and a missing settings object yields
        /// false rather than throwing.
        /// </summary>
        public bool ApplyPassFailThresholds => _thresholdChecker != null && _thresholdChecker.IsEnabledForOtdr;
        public bool SpliceLossActive => ApplyPassFailThresholds && _thresholdChecker?.ChekerSettings?.SpliceLossActive == true;
        public bool ConnectorLossActive => ApplyPassFailThresholds && _thresholdChecker?.ChekerSettings?.ConnectorLossActive == true;
        public bool ReflectanceActive => ApplyPassFailThresholds && _thresholdChecker?.ChekerSettings?.ReflectanceActive == true;
        public bool AttenuationActive => ApplyPassFailThresholds && _thresholdChecker?.ChekerSettings?.AttenuationActive == true;
        public bool TotalLossActive => ApplyPassFailThresholds && _thresholdChecker?.ChekerSettings?.TotalLossActive == true;
        public bool TotalORLActive => ApplyPassFailThresholds && _thresholdChecker?.ChekerSettings?.TotalORLActive == true;
        public bool FiberLengthActive => ApplyPassFailThresholds && _thresholdChecker?.ChekerSettings?.FiberLengthActive == true;
        

        /// <summary>
        /// Without a checker, the null-conditional call gives null and `?? true` turns it into a
        /// pass. The same pattern is used for span loss and optical return loss below. The value is
        /// judged at the trace's nominal wavelength.
        /// </summary>
        public bool SpanDistancePass
        {
            get { return _thresholdChecker?.IsPass(OtdrThresholdMode.SpanDistance, null, SpanDistanceKm, _sorData.NominalWavelength, false, false) ?? true; }
        }

        public bool SpanLossPass
        {
            get { return _thresholdChecker?.IsPass(OtdrThresholdMode.SpanLoss, null, SpanLoss, _sorData.NominalWavelength, false, false) ?? true; }
        }

        public bool OpticalReturnLossPass
        {
            get { return _thresholdChecker?.IsPass(OtdrThresholdMode.OpticalReturnLoss, null, OpticalReturnLoss, _sorData.NominalWavelength, false, false) ?? true; }
        }


        /// <summary>
        /// `DistanceZoomArea` and `DistanceUnit` are only read when `ChartDimensions` is first
        /// computed. They must be set before that first read, because later changes do not reach
        /// the cached axes.
        /// </summary>
        public Rect? DistanceZoomArea { get; set; }
        public int DistanceUnit { get; set; }


        private ChartDimensions _chartDimensions;
        /// <summary>
        /// Computed once on first access and cached, so it reflects the zoom area and distance unit
        /// present at that moment.
        /// </summary>
        public ChartDimensions ChartDimensions => _chartDimensions ?? (_chartDimensions = CreateChartDimensions());

        /// <summary>
        /// Steps run in a fixed order. The raw data is parsed and checked for null, converted to
        /// the model and checked for key events, then the filter flag is resolved, then the
        /// threshold view is built. A missing trace throws `NullReferenceException`, and a trace
        /// with no key events throws `FiberizerLocException` carrying the file name.
        /// </summary>
        public SorDataReportView(
            ReportGenerator reportGenerator,
            ReportInput reportInput,
            IImageGetter imageGetter,
            bool hideSpanLegend = false,
            string selectedEventName = null,
            IOtdrThresholdChecker thresholdChecker = null
            )
        {
            _reportGenerator = reportGenerator;
            _reportInput = reportInput;
            _imageGetter = imageGetter;

            _selectedEventName = selectedEventName;

            this._otdrData = this._reportInput.Data?.ToSorData();
            if (this._otdrData == null)
            {
                throw new NullReferenceException("otdrData is null");
            }

            _sorData = _otdrData.ToFiberizerModel();
            if (_sorData.KeyEvents.Count == 0)
            {
                throw new FiberizerLocException(FiberizerLocError.SorFileWithoutKeyEventsCannotBeLoaded, _reportInput.FileName);
            }

            _enableFilter = reportInput.EnableFilter ?? (_otdrData?.IsTheSorDataFromOurDevices() ?? false);

            // `PassFailThreshold` and `_thresholdChecker` are set together, so `PassFailThreshold`
            // stays null exactly when no checker was supplied.
            if (thresholdChecker != null)
            {
                PassFailThreshold = _reportGenerator.CreatePassFailThresholdReportView(thresholdChecker.ChekerSettings, _sorData.NominalWavelength);
                _thresholdChecker = thresholdChecker;
            }

            HideSpanLegend = hideSpanLegend;
        }

        /// <summary>
        /// Builds the X and Y axes for a 600×450 chart. It first finds the full trace rectangle in
        /// distance/dB space, then the visible part of it. That visible part is mapped to real
        /// units and given ruler-based tick steps.
        /// </summary>
        private ChartDimensions CreateChartDimensions()
        {
            var initialViewPrt = new Rect();
            // The trace list always holds just this one trace, so the loop and the longest-trace
            // search below each see one entry.
            var sorDataAndVerticalOffsets = ImageGetter.SetVerticalOffsets(new List<SorData> { _sorData }, 3);
            Rect viewPortRect;
            // With a zoom area, the full rectangle is the union of each trace envelope shifted
            // down by its vertical offset. The visible viewport is then derived from the zoom area
            // relative to that rectangle.
            if (DistanceZoomArea != null)
            {
                foreach (var sorDataAndVerticalOffset in sorDataAndVerticalOffsets)
                {
                    var traceEnv = sorDataAndVerticalOffset.TraceSor.GetEnvelope(Space.DistAndDbConstAttDependent);

                    traceEnv = new Rect(
                        traceEnv.X, 
                        traceEnv.Y - sorDataAndVerticalOffset.VerticalOffset,
                        traceEnv.Width,
                        traceEnv.Height);
                    

                    initialViewPrt.Union(traceEnv);
                }
                viewPortRect = Brasazo.FiberizerModel.Utils.OwtUtils.GetViewPortFromDistanceZoomArea(DistanceZoomArea.Value, initialViewPrt);
            }
            else
            {
                // Without a zoom area, the rectangle is the trace with noise stripped and borders
                // expanded. The viewport is the unit rectangle (0,0,1,1), which stands for that
                // whole normalized area.
                var longestTrace = sorDataAndVerticalOffsets.OrderByDescending(x => x.TraceSor.KeyEvents.Last().EventPropagationTime.Value).FirstOrDefault();

                Rect tracePureRect = ImageGetter.StripNoise(longestTrace.TraceSor, longestTrace.VerticalOffset, Space.DistAndDbConstAttDependent);
                initialViewPrt.Union(ImageGetter.ExpandBorder(longestTrace.TraceSor, tracePureRect));
                
                viewPortRect = new Rect(0, 0, 1, 1);
            }

            // Inverting the distance-to-normalized transform maps normalized viewport coordinates
            // back into distance and dB. Scaling X by the km-to-unit coefficient then expresses
            // distance in the selected `DistanceUnit`.
            var unitMatrix = OwtUtils.GetDistanceToNorm(initialViewPrt).DoInvert();

            var uniUnitCoeff = (double)DistanceUnitSettings.GetFromKmCoeff((UnitOfDistance)DistanceUnit, default(DistanceUnitSettings.DistanceUnitMode));

            unitMatrix.Scale(uniUnitCoeff, 1);

            var controlSize = new Size(600, 450);

            Rect viewPortInUnits = unitMatrix.Transform(viewPortRect);
            // 600/60 and 450/60 give the ruler targets for width and height, 10 and 7.5. Only the
            // first two ticks are taken, so the step is their difference. This requires the ruler
            // to return at least two ticks.
            var ruler = RulerUtils.CalcRuler(viewPortInUnits.Left, viewPortInUnits.Right, controlSize.Width / 60).Take(2).ToArray();
            var rulerY = RulerUtils.CalcRuler(viewPortInUnits.Top, viewPortInUnits.Bottom, controlSize.Height / 60).Take(2).ToArray();

            // X values are divided back by the coefficient, so min, max and step are passed in
            // kilometres, while the step still falls on a round grid in the chosen unit. For
            // example, with a coefficient of 1000 and ticks at 0 and 500, the step becomes 0.5.
            var axisDim = new AxisDim { Min = viewPortInUnits.Left / uniUnitCoeff, Max = viewPortInUnits.Right / uniUnitCoeff, Step = (ruler[1] - ruler[0]) / uniUnitCoeff };
            var axisDimY = new AxisDim { Min = viewPortInUnits.Top, Max = viewPortInUnits.Bottom, Step = rulerY[1] - rulerY[0] };

            // Y limits and step are rounded to three decimals through `decimal`, so a step of
            // 0.12345 becomes 0.123.
            return new ChartDimensions
            {
                X = _reportGenerator.CreateAxisRespectingDistanceUnit(axisDim.Min, axisDim.Max, axisDim.Step),
                Y = new Axis
                {
                    Min = Math.Round((decimal)axisDimY.Min, 3),
                    Max = Math.Round((decimal)axisDimY.Max, 3),
                    Step = Math.Round((decimal)axisDimY.Step, 3),
                },
            };
        }

        #region paried sor

        /// <summary>
        /// Creates the paired view through the report generator, using the same image getter,
        /// legend flag, selected event name and threshold checker, so both directions are judged
        /// alike. Without `PairedInput`, `_paired` stays null and the check repeats on each access.
        /// </summary>
        private void EnsureInitPairedSor()
        {
            if (_paired != null)
                return;
            if (_reportInput.PairedInput != null)
                _paired = _reportGenerator.CreateSorDataReportView(_reportInput.PairedInput, _imageGetter, HideSpanLegend, _selectedEventName, _thresholdChecker);
        }

        private SorDataReportView _paired;
        public SorDataReportView Paired
        {
            get
            {
                EnsureInitPairedSor();
                return _paired;
            }
        }

        #endregion


        public bool HideSpanLegend { get; }

        private List<SegmentReportView> _segments;
        public List<SegmentReportView> Segments
        {
            get
            {
                EnsureInitSegments();
                return _segments;
            }
        }

        #region events

        private List<EventReportView> _keyEvents;
        private List<EventReportView> _spanKeyEvents;
        private List<PairedEventReportView> _pairedSpanKeyEvents;
        private List<PairedEventReportView> _pairedKeyEvents;
        private PairedSorReportEventSummary _eventSummary = null;

        private byte[] _image;
        private byte[] _spanImage;
        private byte[] _geoMapImage;
        private byte[] _bidirImage;


        private EventReportView _selectedEvent;
        private EventReportView _selectedLeftEvent;
        private EventReportView _selectedRightEvent;

        /// <summary>
        /// Adds one segment per merged-event group, taking the group's first event. A
        /// begin-of-fiber event is skipped unless it is flagged as carrying loss.
        /// </summary>
        private void EnsureInitSegments()
        {
            _segments = new List<SegmentReportView>();
            foreach (var mergedEvent in _sorData.KeyEvents.ToMergedEvents().Select(mergedEvents => mergedEvents[0]))
            {
                if (!mergedEvent.IsBeginOfFiber || mergedEvent.IsBeginOfFiberWithLoss)
                {
                    _segments.Add(new SegmentReportView(mergedEvent, _sorData, _thresholdChecker));
                }
            }
        }

        public List<EventReportView> KeyEvents
        {
            get
            {
                EnsureInitEvents();
                return _keyEvents;
            }
        }

        /// <summary>
        /// Events of the span only, as opposed to `KeyEvents`, which covers the whole trace.
        /// Pass/fail, `SpanBegin` and `SpanEnd` are based on this list.
        /// </summary>
        public List<EventReportView> SpanKeyEvents
        {
            get
            {
                EnsureInitSpanEvents();
                return _spanKeyEvents;
            }
        }

        public List<PairedEventReportView> PairedSpanKeyEvents
        {
            get
            {
                EnsureInitPairedSpanEvents();
                return _pairedSpanKeyEvents;
            }
        }
        
        /// <summary>
        /// Returns the same list as `PairedSpanKeyEvents`. The same holds for
        /// `PairedSpanKeyEvents3`.
        /// </summary>
        public List<PairedEventReportView> PairedSpanKeyEvents2
        {
            get
            {
                return PairedSpanKeyEvents;
            }
        }    
        public List<PairedEventReportView> PairedSpanKeyEvents3
        {
            get
            {
                return PairedSpanKeyEvents;
            }
        }

        public List<PairedEventReportView> PairedKeyEvents
        {
            get
            {
                EnsureInitPairedEvents();
                return _pairedKeyEvents;
            }
        }

        /// <summary>
        /// Built lazily from this view by `SorReportSummary`, which is told whether a paired trace
        /// exists.
        /// </summary>
        public PairedSorReportEventSummary EventSummary
        {
            get
            {
                EnureInitEventSummary();
                return _eventSummary;
            }
        }

        /// <summary>
        /// These return null when the list is empty, through `FirstOrDefault` and `LastOrDefault`.
        /// </summary>
        public EventReportView BeginOfFiber { get { return KeyEvents.FirstOrDefault(); } }

        public EventReportView EndOfFiber { get { return KeyEvents.LastOrDefault(); } }
        
        public EventReportView SpanBegin { get { return SpanKeyEvents.FirstOrDefault(); } }

        public EventReportView SpanEnd { get { return SpanKeyEvents.LastOrDefault(); } }

        #endregion

        #region ctor events

        private void EnureInitEventSummary()
        {
            if (_eventSummary != null)
                return;

            _eventSummary = SorReportSummary.GetHorizontalEventSummary(this, Paired != null);
            
        }

        /// <summary>
        /// Builds the full event list and then resolves the selected event and its neighbours. The
        /// selected-event properties therefore call this first, so the selection is never read
        /// before it is computed.
        /// </summary>
        private void EnsureInitEvents()
        {
            if (_keyEvents != null)
                return;
            this._keyEvents = CreateReportEvents(_sorData.KeyEvents.ToList(), _sorData, _thresholdChecker);

            SetSelectedEvents();
        }

        private void EnsureInitSpanEvents()
        {
            if (_spanKeyEvents != null)
                return;
            this._spanKeyEvents = CreateReportEvents(_sorData.Span.KeyEvents.ToList(), _sorData, _thresholdChecker);
        }

        /// <summary>
        /// The paired trace's events are reversed so that index i walks it from its far end. For
        /// example, this trace [BOF, E1, E2, EOF] against a paired [BOF', F1, F2, EOF'] reversed to
        /// [EOF', F2, F1, BOF'] gives the pairs (E1, F2) and (E2, F1).
        /// </summary>
        private void EnsureInitPairedEvents()
        {
            if (_pairedKeyEvents != null)
                return;

            // The list is assigned before the `Paired` check, so without a paired trace it stays
            // empty rather than null and is not rebuilt.
            _pairedKeyEvents = new List<PairedEventReportView>();

            if (Paired == null)
                return;

            var thisEvents = KeyEvents;
            var pairedEvents = Paired.KeyEvents.ToList();
            pairedEvents.Reverse();

            // Stops at the shorter list, so extra events on either side are left unpaired. Begin
            // and end of fiber are excluded based on this trace's event only.
            for (var i = 0; i < thisEvents.Count && i < pairedEvents.Count; ++i)
            {
                if (thisEvents[i].IsBeginOfFiber == false && thisEvents[i].IsEndOfFiber == false)
                    _pairedKeyEvents.Add(new PairedEventReportView { A = thisEvents[i], B = pairedEvents[i] });
            }
        }

        /// <summary>
        /// Same pairing as `EnsureInitPairedEvents`, applied to span events instead of all key
        /// events.
        /// </summary>
        private void EnsureInitPairedSpanEvents()
        {
            if (_pairedSpanKeyEvents != null)
                return;

            _pairedSpanKeyEvents = new List<PairedEventReportView>();

            if (Paired == null)
                return;

            var thisEvents = SpanKeyEvents;
            var pairedEvents = Paired.SpanKeyEvents.ToList();
            pairedEvents.Reverse();

            for (var i = 0; i < thisEvents.Count && i < pairedEvents.Count; ++i)
            {
                if (thisEvents[i].IsBeginOfFiber == false && thisEvents[i].IsEndOfFiber == false)
                    _pairedSpanKeyEvents.Add(new PairedEventReportView { A = thisEvents[i], B = pairedEvents[i] });
            }

        }

        /// <summary>
        /// Groups the events into merged sets and emits a view for every member, keeping group
        /// order. Only members after the first in a multi-event group get `useMergedIndex`. For
        /// example, a group of three yields false, true, true, and a single event yields false.
        /// </summary>
        private List<EventReportView> CreateReportEvents(List<MyEvent> events, SorData sorData, IOtdrThresholdChecker thresholdChecker)
        {
            var res = new List<EventReportView>();
            foreach (var mergedEvents in events.ToList().ToMergedEvents())
            {
                for (var i = 0; i != mergedEvents.Count; i++)
                {
                    var mergedEvent = mergedEvents[i];
                    var useMergedIndex = mergedEvents.Count > 1 && i > 0;

                    var evtView = _reportGenerator.CreateEventReportView(mergedEvent, sorData, thresholdChecker, useMergedIndex);

                    res.Add(evtView);
                }
            }
            return res;
        }

        /// <summary>
        /// Finds the first event whose comment equals the selected name, ignoring case, and records
        /// it with its left and right neighbours. A neighbour is null at the list ends. With no
        /// name or no match, all three stay null.
        /// </summary>
        void SetSelectedEvents()
        {
            for (var i = 0; i < _keyEvents.Count; i++)
            {
                if (!string.IsNullOrEmpty(_selectedEventName) && _keyEvents[i].Comment.ToLower() == this._selectedEventName.ToLower())
                {
                    _selectedEvent = _keyEvents[i];
                    _selectedLeftEvent = i == 0 ? null : _keyEvents[i - 1];
                    _selectedRightEvent = i == _keyEvents.Count - 1 ? null : _keyEvents[i + 1];
                    return;
                }
            }
        }

        #endregion


        /// <summary>
        /// Packs the raw data, filter flag, GPS and trace colour into one request. Every image
        /// property builds it anew and sends it to the image getter.
        /// </summary>
        public ImageGetterInput GetImageGetterInput()
        {
            return ImageGetterInput.Create(this._reportInput.Data, this._enableFilter, this._reportInput.Gps, this._reportInput.TraceColor);
        }


        /// <summary>
        /// Each image is requested once and cached as bytes. A null result is requested again on
        /// the next read.
        /// </summary>
        public byte[] Image { get { return _image ?? (_image = _imageGetter.Get(GetImageGetterInput())); } }
        
        public byte[] SpanImage { get { return _spanImage ?? (_spanImage = _imageGetter.GetSpan(GetImageGetterInput())); } }

        public byte[] GeoMapImage { get { return _geoMapImage ?? (_geoMapImage = _imageGetter.GetGeoMap(GetImageGetterInput())); } }

        /// <summary>
        /// Also reads `Paired.GetImageGetterInput()`, so this property needs a paired input to
        /// exist.
        /// </summary>
        public byte[] BidirImage { get { return _bidirImage ?? (_bidirImage = _imageGetter.GetBidir(GetImageGetterInput(), Paired.GetImageGetterInput())); } }



        public string FileName { get { return this._reportInput.FileName; } }

        public DateTime TimeStamp { get { return TimeStampUtc.ToLocalTime(); } }

        public DateTime TimeStampUtc { get { return this._otdrData.FixedParameters.TimeStampUtc; } }

        public int NominalWavelength { get { return this._otdrData.GeneralParameters.NominalWavelength; } }

        public double ActualWavelength { get { return this._otdrData.FixedParameters.ActualWavelength; } }

    
        /// <summary>
        /// A laser frequency of zero means none is recorded, so both this and `LaserFrequency`
        /// return null. Otherwise this one converts the value with `GHzToNm`.
        /// </summary>
        public double? LaserFrequencyWavelength
        {
            get
            {
                if (_sorData.LaserFrequency == 0) 
                    return null;
                return Brasazo.SharedCommons.SorMath.GHzToNm(_sorData.LaserFrequency);
            }
        }

        public double? LaserFrequency
        {
            get
            {
                if (_sorData.LaserFrequency == 0) 
                    return null;
                // The stored frequency divided by 1000.
                return _sorData.LaserFrequency / 1000;
            }
        }
        

        /// <summary>
        /// `FirstDataPoint` and its `Unit` string are virtual and assigned nowhere in this class,
        /// unlike the computed `FirstDataPointKm`. The same trio pattern is used for
        /// `AcquisitionRange`, `LastDataPoint`, `SamplingResoulution` and `SpanDistance`.
        /// </summary>
        [RespectDistanceUnit]
        public virtual double FirstDataPoint { get; }

        public virtual string FirstDataPointUnit { get; set; }

        public double FirstDataPointKm
        {
            get
            {
                // A zero one-way-time offset means the stored distance field is used as is.
                // Otherwise the time is converted to length with the trace's refractive index.
                // `AcquisitionRangeKm` follows the same rule.
                return _otdrData.FixedParameters.AcquisitionOffset == 0
                    ? _otdrData.FixedParameters.AcquisitionOffsetDistance
                    : SorMath.OwtToLen(_otdrData.FixedParameters.AcquisitionOffset, RefractiveIndex);
            }
        }
        

        public int NumberOfAverages { get { return _otdrData.FixedParameters.NumberOfAverages; } }

        /// <summary>
        /// Stores the duration as a time of day on the minimum date, so 90 seconds becomes
        /// 00:01:30.
        /// </summary>
        public DateTime AveragingTime { get { return new DateTime() + TimeSpan.FromSeconds(_otdrData.FixedParameters.AveragingTime); } }

        [RespectDistanceUnit]
        public virtual double AcquisitionRange { get; }
        
        public virtual string AcquisitionRangeUnit { get; set; }

        public double AcquisitionRangeKm
        {
            get
            {
                return _otdrData.FixedParameters.AcquisitionRange == 0
                    ? _otdrData.FixedParameters.AcquisitionRangeDistance
                    : SorMath.OwtToLen(_otdrData.FixedParameters.AcquisitionRange, RefractiveIndex);
            }
        }

        public double FrontPanelOffset { get { return SorMath.OwtToLen(_otdrData.FixedParameters.FrontPanelOffset, RefractiveIndex); } }

        public double RefractiveIndex { get { return _otdrData.FixedParameters.RefractionIndex; } }

        public double BackscatterCoefficient { get { return _otdrData.FixedParameters.BackscatterCoefficient; } }

        public double EventLossThreshold { get { return this._otdrData.FixedParameters.EventLossThreshold; } }

        public double ReflectanceThreshold { get { return this._otdrData.FixedParameters.ReflectanceThreshold; } }

        public double EndOfFiberThreshold { get { return this._otdrData.FixedParameters.EndOfFiberThreshold; } }

        public string TraceType { get { return this._otdrData.FixedParameters.TraceType.ToString(); } }

        public string Job { get { return this._sorData.Job; } }

        public string CableId { get { return this._otdrData.GeneralParameters.CableId; } }

        public string FiberId { get { return this._otdrData.GeneralParameters.FiberId; } }

        public string Trace { get { return this._sorData.Group; } }

        public string FiberType { get { return this._otdrData.GeneralParameters.FiberType.ToString(); } }

        public string OriginatingLocation { get { return this._otdrData.GeneralParameters.OriginatingLocation; } }

        public string TerminatingLocation { get { return this._otdrData.GeneralParameters.TerminatingLocation; } }

        public string CableCode { get { return this._otdrData.GeneralParameters.CableCode; } }

        public string LineStatus { get { return this._otdrData.GeneralParameters.LineStatus.ToString(); } }

        /// <summary>
        /// A zero one-way-time offset returns the stored distance field unchanged. Otherwise the
        /// time converted with the refractive index is multiplied by 1000.
        /// </summary>
        public double UserOffset
        {
            get
            {
                return _otdrData.GeneralParameters.UserOffset == 0
                    ? _otdrData.GeneralParameters.UserOffsetDistance
                    : SorMath.OwtToLen(_otdrData.GeneralParameters.UserOffset, RefractiveIndex) * 1000;
            }
        }

        public string Operator { get { return this._otdrData.GeneralParameters.Operator; } }

        public string Comment { get { return this._otdrData.GeneralParameters.Comment; } }

        /// <summary>
        /// An unset local time stamp, equal to `default(DateTime)`, is reported as null.
        /// </summary>
        public DateTime? TimeStampOrigin
        {
            get
            {
                return _otdrData.IitParameters.LocalTimeStamp != default(DateTime) ? (DateTime?)_otdrData.IitParameters.LocalTimeStamp : null;
            }
        }

        public double? DistanceRange
        {
            get
            {
                if (_otdrData == null)
                    return null;

                // -1 marks no user distance range, in which case the end of the acquired points
                // (`LastDataPointKm`) is used. Otherwise the one-way time is converted with the
                // refractive index.
                return _otdrData.IitParameters.DistnaceRangeUser == -1
                    ? LastDataPointKm
                    : SorMath.OwtToLen(_otdrData.IitParameters.DistnaceRangeUser, RefractiveIndex);
            }
        }

        public bool IsForwardDirection
        {
            get
            {
                bool defaultValue = true;
                if (_otdrData != null)
                    return _otdrData.IitParameters.MeasurementDirection == MeasurementDirection.Forward;
                return defaultValue;
            }
        }

        public string SupplierName { get { return this._otdrData.SupplierParameters.SupplierName; } }

        public string OtdrMainframeId { get { return this._otdrData.SupplierParameters.OtdrMainframeId; } }

        public string OtdrMainframeSerialNumber { get { return this._otdrData.SupplierParameters.OtdrMainframeSerialNumber; } }

        public string OpticalModuleId { get { return this._otdrData.SupplierParameters.OpticalModuleId; } }

        public string OpticalModuleSerialNumber { get { return this._otdrData.SupplierParameters.OpticalModuleSerialNumber; } }

        public string SoftwareRevision { get { return this._otdrData.SupplierParameters.SoftwareRevision; } }

        public string Other { get { return this._otdrData.SupplierParameters.Other; } }

        public double? EndToEndLoss
        {
            get
            {
                if (_otdrData == null)
                    return null;
                return _otdrData.KeyEvents.EndToEndLoss;
            }
        }

        public double PulseWidth { get { return _sorData.FixedParametersPulseWidth; } }


        [RespectDistanceUnit]
        public virtual double LastDataPoint { get; }

        public virtual string LastDataPointUnit { get; set; }

        /// <summary>
        /// Uses the data-spacing entry keyed at one-way time zero, converting its points range to
        /// length. `SamplingResoulutionKm` converts the same entry's spacing instead.
        /// </summary>
        public double LastDataPointKm
        {
            get
            {
                return _otdrData.GetDataSpacing()[(Owt)0d].PointsRange.ToLen(this.RefractiveIndex).Value;
            }
        }


        [RespectDistanceUnit(DistanceUnitMode = DistanceUnitSettings.DistanceUnitMode.RepresentingDistanceMode)]
        public virtual double SamplingResoulution { get; }


        public virtual string SamplingResoulutionUnit { get; set; }

        public double SamplingResoulutionKm
        {
            get
            {
                return _otdrData.GetDataSpacing()[(Owt)0d].DataSpacing.ToLen(this.RefractiveIndex).Value;
            }
        }

        /// <summary>
        /// Null when the raw event block or its list is missing or empty. Otherwise the last
        /// event's propagation time is converted with the refractive index.
        /// </summary>
        public double? LastEventDistance
        {
            get
            {
                if (_otdrData.KeyEvents == null || (_otdrData.KeyEvents.KeyEvents == null || _otdrData.KeyEvents.KeyEvents.Any() == false))
                {
                    return null;
                }
                return SorMath.OwtToLen(_otdrData.KeyEvents.KeyEvents.Last().EventPropagationTime, RefractiveIndex);
            }
        }

        [RespectDistanceUnit]
        public virtual double SpanDistance { get; }

        public virtual string SpanDistanceUnit { get; set; }
        
        /// <summary>
        /// Span distance, loss, attenuation and latency all come from the model's span, and
        /// distance and loss feed the pass checks above.
        /// </summary>
        public double SpanDistanceKm { get { return _sorData.Span.GetDistance(); } }

        
        public double SpanLoss { get { return _sorData.Span.GetLoss(); } }

        public double SpanAttenuation { get { return _sorData.Span.GetAttenuation(); } }

        public double OpticalReturnLoss { get { return _sorData.OpticalReturnLoss.Value; } }

        public double Latency { get { return _sorData.Span.GetLatency(); } }

        /// <summary>
        /// The last end-to-end marker position, treated as one-way time and converted to kilometres
        /// with the model's refraction index. It returns null when there are no markers.
        /// </summary>
        public double? OpticalLength
        {
            get
            {
                if (_otdrData == null || _otdrData.KeyEvents == null || _otdrData.KeyEvents.EndToEndMarkerPositions.Any() == false)
                {
                    return null;
                }
                return new Owt(_otdrData.KeyEvents.EndToEndMarkerPositions.Last()).ToLen(_sorData.RefractionIndex).To(UnitOfDistance.Kilometre);
            }
        }


        public EventReportView SelectedEvent
        {
            get
            {
                EnsureInitEvents();
                return _selectedEvent;
            }
        }

        public EventReportView SelectedLeftEvent
        {
            get
            {
                EnsureInitEvents();
                return _selectedLeftEvent;
            }
        }

        public EventReportView SelectedRightEvent
        {
            get
            {
                EnsureInitEvents();
                return _selectedRightEvent;
            }
        }

        /// <summary>
        /// Holds an axis range and step as doubles before the values are converted to the report's
        /// `Axis` form.
        /// </summary>
        struct AxisDim
        {
            public double Min { get; set; }
            public double Max { get; set; }
            public double Step { get; set; }
        }
    }
}
