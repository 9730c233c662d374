/*
 * Holds one trace's measurement parameters, data points, key events and landmarks as a
 * change-notifying object; most setters return early on an equal value and otherwise store it and
 * raise that property's change. Several quantities are kept both as a time value (Owt) and as a
 * distance (Len), and their getters prefer the time field when it is non-zero, converting through
 * RefractionIndex otherwise. The displayed points come from a filtered collection when one is set
 * and from the originals otherwise, and the filter methods switch between the two and announce
 * DataPoints. The constructor builds the Span and a SorDataSyncronizer over this instance, whose
 * recalculations stay suspended until EnableSyncronizer is called.
 */
using Brasazo.SharedCommons.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Brasazo.PortableGeometry;
using Brasazo.SharedCommons;
using Brasazo.SharedCommons.Lists;
using OtdrDataFormat = Brasazo.OtdrDataFormat.OtdrDataFormat;
using Brasazo.FiberizerModel.Utils;
using SorMath = Brasazo.FiberizerModel.Utils.SorMath;

namespace Brasazo.SorExaminer.DomainModel.Sor
{
	public sealed class SorData : MyPropertyChangedBase, IKeyEventsProvider, ISpaceTrasnformationProvider
	{
		/// <summary>
		/// Points shown in place of OriginalDataPoints; null means no filter is active, so
		/// DataPoints falls back to the originals.
		/// </summary>
		private DataPointsCollection _filteredDataPoints;
		private EventsCollection _keyEvents;
		/// <summary>
		/// Read only while _acquisitionOffset is zero; a non-zero time offset always takes priority
		/// in both offset getters.
		/// </summary>
		private Len _acquisitionOffsetDistance;
		private double _laserFrequency;
		private string _job;
		private string _group;
		private OtdrDataFormat.MeasurementDirection _measurementDirection;
		/// <summary>
		/// Range pair: _acquisitionRangeDistance is read only while _acquisitionRange is zero, so
		/// the two range getters always derive from the same source.
		/// </summary>
		private Owt _acquisitionRange;
		private Len _acquisitionRangeDistance;
		private Owt _acquisitionOffset;
		private double _refractionIndex;
		private Db _backscatterCoefficient;
		private Db _eventLossThreshold;
		private Db _reflectanceThreshold;
		private Db _endOfFiberThreshold;
		private Db _endToEndLoss;
		private Db _opticalReturnLoss;
		private TraceType _traceType;
		private UnitOfDistance _distanceUnits;
		private string _cableId;
		private string _fiberId;
		private FiberType _fiberType;
		private string _originatingLocation;
		private string _terminatingLocation;
		private string _cableCode;
		private LineStatus _lineStatus;
		/// <summary>
		/// User offset pair; the distance view is scaled by 1000 relative to the time view in both
		/// directions (see UserOffset).
		/// </summary>
		private Owt _userOffset;
		private Len _userOffsetDistance;
		private string _operator;
		private string _comment;
		private string _brasatorPlatformSerialNumber;
		private string _brasatorModuleSerialNumber;
		private string _brasatorPlatformName;
		private string _brasatorModuleName;
		private string _supplierName;
		private string _otdrMainframeId;
		private string _otdrMainframeSerialNumber;
		private string _opticalModuleId;
		private string _opticalModuleSerialNumber;
		private string _softwareRevision;
		private string _other;
		/// <summary>
		/// Built in the constructor; once enabled it keeps EndToEndLoss, OpticalReturnLoss and the
		/// marker positions in step with span and key-event changes.
		/// </summary>
		private SorDataSyncronizer _sorDataSyncronizer;

		/// <summary>
		/// All data accumulated. NULL for filtred files.
		/// </summary>
		public DataPointsCollection OriginalDataPoints { get; set; }

		/// <summary>
		/// Currently displayed data points collection. Not NULL after the file is loaded.
		/// </summary>
		public DataPointsCollection DataPoints => _filteredDataPoints ?? OriginalDataPoints;


		/// <summary>
		/// Unlike most setters here, this one has no equality check, so assigning the same
		/// collection again still raises KeyEvents; the syncronizer registers a handler on this
		/// property to re-point its event observer and refresh derived values.
		/// </summary>
		public EventsCollection KeyEvents
		{
			get { return _keyEvents; }
			set
			{
				_keyEvents = value;
				NotifyOfPropertyChange(() => KeyEvents);
			}
		}
		public ObservableCollection<MyLandmark> Landmarks { get; set; }

		public double FixedParametersPulseWidth { get; set; }

		public DateTime TimeStampUtc { get; set; }

		public double ActualWavelength { get; set; }

		/// <summary>
		/// Setting the distance raises no notification and has no visible effect while
		/// _acquisitionOffset is non-zero, because the getter then converts the time offset with
		/// the current RefractionIndex.
		/// </summary>
		public Len AcquisitionOffsetDistance
		{
			get
			{
				return _acquisitionOffset != 0 ? _acquisitionOffset.ToLen(RefractionIndex) : _acquisitionOffsetDistance;
			}
			set { _acquisitionOffsetDistance = value; }
		}

		public int NumberOfAverages { get; set; }

		public Second AveragingTime { get; set; }

		public double LaserFrequency
		{
			get { return _laserFrequency; }
			set
			{
				if (_laserFrequency == value)
				{
					return;
				}
				_laserFrequency = value;
				NotifyOfPropertyChange(() => LaserFrequency);
			}
		}

		public string Job
		{
			get { return _job; }
			set
			{
				if (Equals(_job, value))
				{
					return;
				}
				_job = value;
				NotifyOfPropertyChange(() => Job);
			}
		}

		public string Group
		{
			get { return _group; }
			set
			{
				if (Equals(_group, value))
				{
					return;
				}
				_group = value;
				NotifyOfPropertyChange(() => Group);
			}
		}

		public OtdrDataFormat.MeasurementDirection MeasurementDirection
		{
			get { return _measurementDirection; }
			set
			{
				if (Equals(_measurementDirection, value))
				{
					return;
				}
				_measurementDirection = value;
				NotifyOfPropertyChange(() => MeasurementDirection);
			}
		}

		/// <summary>
		/// Setter stores the time value without notification; when it is zero the getter converts
		/// the stored distance with RefractionIndex instead.
		/// </summary>
		public Owt AcquisitionRange
		{
			get { return _acquisitionRange != 0 ? _acquisitionRange : _acquisitionRangeDistance.ToOwt(RefractionIndex); }
			set { _acquisitionRange = value; }
		}

		/// <summary>
		/// Both range getters derive from _acquisitionRange when it is non-zero, so a distance set
		/// here is only seen while the time range is zero.
		/// </summary>
		public Len AcquisitionRangeDistance
		{
			get { return _acquisitionRange != 0 ? _acquisitionRange.ToLen(RefractionIndex) : _acquisitionRangeDistance ; }
			set { _acquisitionRangeDistance = value; }
		}

		public Owt FrontPanelOffset { get; set; }

		public Db NoiseFloorLevel { get; set; }

		public short NoiseFloorScaleFactor { get; set; }

		public Db PowerOffsetFirstPoint { get; set; }

		/// <summary>
		/// Only AcquisitionOffset is announced here, although AcquisitionOffsetDistance also
		/// changes, since its getter reads the same field.
		/// </summary>
		public Owt AcquisitionOffset
		{
			get { return _acquisitionOffset != 0 ? _acquisitionOffset : _acquisitionOffsetDistance.ToOwt(RefractionIndex); }
			set
			{
				if (_acquisitionOffset == value)
				{
					return;
				}
				_acquisitionOffset = value;
				NotifyOfPropertyChange(() => AcquisitionOffset);
			}
		}

		/// <summary>
		/// The Owt/Len getters convert with this value at read time, so changing it changes every
		/// derived distance or time, yet only RefractionIndex itself is announced.
		/// </summary>
		public double RefractionIndex
		{
			get { return _refractionIndex; }
			set
			{
				if (_refractionIndex == value)
				{
					return;
				}
				_refractionIndex = value;
				NotifyOfPropertyChange(() => RefractionIndex);
			}
		}

		public Db BackscatterCoefficient
		{
			get { return _backscatterCoefficient; }
			set
			{
				if (_backscatterCoefficient == value)
				{
					return;
				}
				_backscatterCoefficient = value;
				NotifyOfPropertyChange(() => BackscatterCoefficient);
			}
		}

		public Db EventLossThreshold
		{
			get { return _eventLossThreshold; }
			set
			{
				if (_eventLossThreshold == value)
				{
					return;
				}
				_eventLossThreshold = value;
				NotifyOfPropertyChange(() => EventLossThreshold);
			}
		}

		public Db ReflectanceThreshold
		{
			get { return _reflectanceThreshold; }
			set
			{
				if (_reflectanceThreshold == value)
				{
					return;
				}
				_reflectanceThreshold = value;
				NotifyOfPropertyChange(() => ReflectanceThreshold);
			}
		}

		public Db EndOfFiberThreshold
		{
			get { return _endOfFiberThreshold; }
			set
			{
				if (_endOfFiberThreshold == value)
				{
					return;
				}
				_endOfFiberThreshold = value;
				NotifyOfPropertyChange(() => EndOfFiberThreshold);
			}
		}

		public Db EndToEndLoss
		{
			get
			{
				return _endToEndLoss;
			}

			set
			{
				if (_endToEndLoss == value)
				{
					return;
				}
				_endToEndLoss = value;
				NotifyOfPropertyChange(() => EndToEndLoss);
			}
		}

		public TwoMarkersCollection EndToEndMarkerPositions { get; set; }

		public Db OpticalReturnLoss
		{
			get
			{
				return _opticalReturnLoss;
			}
			set
			{
				if (_opticalReturnLoss == value)
				{
					return;
				}
				_opticalReturnLoss = value;
				NotifyOfPropertyChange(() => OpticalReturnLoss);
			}
		}

		public TwoMarkersCollection OpticalReturnLossMarkerPositions { get; set; }

		public TraceType TraceType
		{
			get { return _traceType; }
			set
			{
				if (Equals(_traceType, value))
				{
					return;
				}
				_traceType = value;
				NotifyOfPropertyChange(() => TraceType);
			}
		}

		public UnitOfDistance DistanceUnits
		{
			get { return _distanceUnits; }
			set
			{
				if (Equals(_distanceUnits, value))
				{
					return;
				}
				_distanceUnits = value;
				NotifyOfPropertyChange(() => DistanceUnits);
			}
		}

		public string CableId
		{
			get { return _cableId; }
			set
			{
				if (Equals(_cableId, value))
				{
					return;
				}
				_cableId = value;
				NotifyOfPropertyChange(() => CableId);
			}
		}

		public string FiberId
		{
			get { return _fiberId; }
			set
			{
				if (Equals(_fiberId, value))
				{
					return;
				}
				_fiberId = value;
				NotifyOfPropertyChange(() => FiberId);
			}
		}

		public FiberType FiberType
		{
			get { return _fiberType; }
			set
			{
				if (Equals(_fiberType, value))
				{
					return;
				}
				_fiberType = value;
				NotifyOfPropertyChange(() => FiberType);
			}
		}

		public int NominalWavelength { get; set; }

		public string OriginatingLocation
		{
			get { return _originatingLocation; }
			set
			{
				if (Equals(_originatingLocation, value))
				{
					return;
				}
				_originatingLocation = value;
				NotifyOfPropertyChange(() => OriginatingLocation);
			}
		}

		public string TerminatingLocation
		{
			get { return _terminatingLocation; }
			set
			{
				if (Equals(_terminatingLocation, value))
				{
					return;
				}
				_terminatingLocation = value;
				NotifyOfPropertyChange(() => TerminatingLocation);
			}
		}

		public string CableCode
		{
			get { return _cableCode; }
			set
			{
				if (Equals(_cableCode, value))
				{
					return;
				}
				_cableCode = value;
				NotifyOfPropertyChange(() => CableCode);
			}
		}

		public LineStatus LineStatus
		{
			get { return _lineStatus; }
			set
			{
				if (Equals(_lineStatus, value))
				{
					return;
				}
				_lineStatus = value;
				NotifyOfPropertyChange(() => LineStatus);
			}
		}

		/// <summary>
		/// Setting this stores the time, raises, then sets UserOffsetDistance to
		/// value.ToLen(RefractionIndex) * 1000, whose setter in turn sets UserOffset back to that
		/// distance's ToOwt / 1000; the early return on an equal value in each setter is what ends
		/// this mutual assignment. With _userOffset zero and a stored distance of 5000, the getter
		/// returns 5000.ToOwt(RefractionIndex) / 1000.
		/// </summary>
		public Owt UserOffset
		{
			get
			{
				return _userOffset != 0 ? _userOffset : _userOffsetDistance.ToOwt(RefractionIndex) / 1000 ;
			}
			set
			{
				if (_userOffset == value)
				{
					return;
				}
				_userOffset = value;
				NotifyOfPropertyChange(() => UserOffset);
				UserOffsetDistance = value.ToLen(RefractionIndex) * 1000;
			}
		}

		/// <summary>
		/// Mirror of UserOffset: a non-zero time offset wins and is converted and multiplied by
		/// 1000; otherwise the stored distance is returned as is.
		/// </summary>
		public Len UserOffsetDistance
		{
			get
			{
				return _userOffset != 0 ? _userOffset.ToLen(RefractionIndex) * 1000 : _userOffsetDistance;
			}
			set
			{
				if (_userOffsetDistance == value)
				{
					return;
				}
				_userOffsetDistance = value;
				NotifyOfPropertyChange(() => UserOffsetDistance);
				UserOffset = value.ToOwt(RefractionIndex) / 1000;
			}
		}

		public string Operator
		{
			get { return _operator; }
			set
			{
				if (Equals(_operator, value))
				{
					return;
				}
				_operator = value;
				NotifyOfPropertyChange(() => Operator);
			}
		}

		public string Comment
		{
			get { return _comment; }
			set
			{
				if (Equals(_comment, value))
				{
					return;
				}
				_comment = value;
				NotifyOfPropertyChange(() => Comment);
			}
		}

		/// <summary>
		/// Plain auto-properties below raise no change notification when assigned.
		/// </summary>
		public DbByKm AttenuationCoefficientThreshold { get; set; }

		public DateTime LocalTimeStamp { get; set; }

		public Owt DistnaceRangeUser { get; set; }

		/// <summary>
		/// Reads only the first data-spacing entry, so DataPoints must be set and hold at least one
		/// spacing entry.
		/// </summary>
		public Owt GetDistanceAcquired() { return DataPoints.DataSpacing[0].PointsRange; }

		/// <summary>
		/// A DistnaceRangeUser of -1 acts as "not set" and falls back to the acquired range; any
		/// other value, including 0, is returned as the range.
		/// </summary>
		public Owt GetDistanceRange()
		{
			return DistnaceRangeUser != -1 ? DistnaceRangeUser : GetDistanceAcquired();
		}

		/// <summary>
		/// Also reads only the first data-spacing entry of the displayed points.
		/// </summary>
		public Owt GetSamplingResolution() { return DataPoints.DataSpacing[0].DataSpacing; }

		#region 		Group E BrasaTor Specific Parameters



		/// <summary>
		/// These setters compare strings by value and raise the change under a literal name, so
		/// renaming one of these properties requires updating its literal too.
		/// </summary>
		public string BrasatorPlatformSerialNumber
		{
			get { return _brasatorPlatformSerialNumber; }
			set
			{
				if (_brasatorPlatformSerialNumber == value) return;
				_brasatorPlatformSerialNumber = value;
				NotifyOfPropertyChange("BrasatorPlatformSerialNumber");
			}
		}

		public string BrasatorModuleSerialNumber
		{
			get { return _brasatorModuleSerialNumber; }
			set
			{
				if (_brasatorModuleSerialNumber == value) return;
				_brasatorModuleSerialNumber = value;
				NotifyOfPropertyChange("BrasatorModuleSerialNumber");
			}
		}

		public string BrasatorPlatformName
		{
			get { return _brasatorPlatformName; }
			set
			{
				if (_brasatorPlatformName == value) return;
				_brasatorPlatformName = value;
				NotifyOfPropertyChange("BrasatorPlatformName");
			}
		}

		public string BrasatorModuleName
		{
			get { return _brasatorModuleName; }
			set
			{
				if (_brasatorModuleName == value) return;
				_brasatorModuleName = value;
				NotifyOfPropertyChange("BrasatorModuleName");
			}
		}

		public string SupplierName
		{
			get { return _supplierName; }
			set
			{
				if (_supplierName == value) return;
				_supplierName = value;
				NotifyOfPropertyChange(() => SupplierName);
			}
		}

		public string OtdrMainframeId
		{
			get { return _otdrMainframeId; }
			set
			{
				if (_otdrMainframeId == value) return;
				_otdrMainframeId = value;
				NotifyOfPropertyChange(() => OtdrMainframeId);
			}
		}

		public string OtdrMainframeSerialNumber
		{
			get { return _otdrMainframeSerialNumber; }
			set
			{
				if (_otdrMainframeSerialNumber == value) return;
				_otdrMainframeSerialNumber = value;
				NotifyOfPropertyChange(() => OtdrMainframeSerialNumber);
			}
		}

		public string OpticalModuleId
		{
			get { return _opticalModuleId; }
			set
			{
				if (_opticalModuleId == value) return;
				_opticalModuleId = value;
				NotifyOfPropertyChange(() => OpticalModuleId);
			}
		}

		public string OpticalModuleSerialNumber
		{
			get { return _opticalModuleSerialNumber; }
			set
			{
				if (_opticalModuleSerialNumber == value) return;
				_opticalModuleSerialNumber = value;
				NotifyOfPropertyChange(() => OpticalModuleSerialNumber);
			}
		}

		public string SoftwareRevision
		{
			get { return _softwareRevision; }
			set
			{
				if (_softwareRevision == value) return;
				_softwareRevision = value;
				NotifyOfPropertyChange(() => SoftwareRevision);
			}
		}

		public string Other
		{
			get { return _other; }
			set
			{
				if (_other == value) return;
				_other = value;
				NotifyOfPropertyChange(() => Other);
			}
		}

		//Span
		public Span Span { get; private set; }
		/// <summary>
		/// These four pass through to Span; the syncronizer observes the matching Span properties,
		/// so writing them triggers key-event and marker recalculation once it is enabled.
		/// </summary>
		public int SpanBeginIndex
		{
			get { return Span.BeginIndex; }
			set { Span.BeginIndex = value; }
		}
		public int SpanEndIndex
		{
			get { return Span.EndIndex; }
			set { Span.EndIndex = value; }
		}
		public bool SpanBeginIncludesEventLoss
		{
			get { return Span.BeginIncludesEventLoss; }
			set { Span.BeginIncludesEventLoss = value; }
		}
		public bool SpanEndIncludesEventLoss
		{
			get { return Span.EndIncludesEventLoss; }
			set { Span.EndIncludesEventLoss = value; }
		}

		public OtdrDataFormat.PonType PonType { get; set; }



		public int FirstSplitterRatio { get; set; }
		public int SecondSplitterRatio { get; set; }
		public Brasazo.OtdrDataFormat.OtdrDataFormat.HiddenSorDataInfo HiddenSorDataInfo { get; set; }

		/// <summary>
		/// When its IitParameters carry a non-zero Max, GetDataPointsMinLevel returns that instead
		/// of the points' own minimum.
		/// </summary>
		public OtdrDataFormat.OtdrDataKnownBlocks Source { get; set; }

		#endregion

		/// <summary>
		/// Span must be created before the syncronizer, because the syncronizer's constructor
		/// starts observing _sorData.Span; KeyEvents is still null at this point.
		/// </summary>
		public SorData()
		{
			EndToEndMarkerPositions = new TwoMarkersCollection();
			OpticalReturnLossMarkerPositions = new TwoMarkersCollection();
			Landmarks = new ObservableCollection<MyLandmark>();
			Span = new Span(this);
			_sorDataSyncronizer = new SorDataSyncronizer(this);
		}

		public bool IsHighResolution { get; set; }

		public bool IsAutoParameters { get; set; }

		public bool SupportDataPoints { get { return true; } }

		/// <summary>
		/// Replaces the displayed points without touching OriginalDataPoints; passing null has the
		/// same effect as ResetFilter.
		/// </summary>
		public void SetFilter(DataPointsCollection filteredPoints)
		{
			_filteredDataPoints = filteredPoints;
			NotifyOfPropertyChange(()=> DataPoints);
		}

		/// <summary>
		/// Installs new originals and drops any filter, so DataPoints immediately shows the new
		/// points.
		/// </summary>
		public void SetOriginalsAndResetFilter(DataPointsCollection points)
		{
			OriginalDataPoints = points;
			_filteredDataPoints = null;
			NotifyOfPropertyChange(() => DataPoints);
		}

		/// <summary>
		/// Moves the loaded points into the filtered slot and clears OriginalDataPoints, matching
		/// the rule that filtered files have no originals; DataPoints still shows the same
		/// collection, but a later ResetFilter would leave it null.
		/// </summary>
		public void InitAsFiltered()
		{
			_filteredDataPoints = OriginalDataPoints;
			OriginalDataPoints = null;
			NotifyOfPropertyChange(() => DataPoints);
		}

		public void ResetFilter()
		{
			_filteredDataPoints = null;
			NotifyOfPropertyChange(() => DataPoints);
		}

		/// <summary>
		/// Spans x from 0 to the displayed points' MaxOwt, and y between the minimum and maximum
		/// levels that GetMinMax reports.
		/// </summary>
		Rect ISpaceTrasnformationProvider.RawOwtEnvelope
		{
			get
			{
				var minMax = DataPoints.GetMinMax();
				var max = (double)DataPoints.MaxOwt;
				return new Rect(new Point(0.0, minMax.MinY.Value), new Point(max, minMax.MaxY.Value));
			}
		}

		public MyEvent TryCreateEventFromMarkers(Owt[] markers)
		{
			return EventCalculator.TryCreateEvent(this, markers);
		}

		/// <summary>
		/// Returns half the smallest gap between adjacent key events in distance space, clamped to
		/// [0.005, 0.1], then raised to at least two sample steps. Example: events at 1.00, 1.30
		/// and 2.00 give halves 0.15 and 0.35, so the minimum is 0.15, clamped to 0.1; with a step
		/// of 0.08 the floor 0.16 wins. With fewer than two events the loop never runs and the
		/// MaxValue start clamps to 0.1.
		/// </summary>
		public double GetEventsMatchingThresholdInKm()
		{
			double markerOffset = double.MaxValue;
			var matrix = SpacesExt.GetTransform(this, Space.Owt, Space.Distance);
			for (int i = 0; i < KeyEvents.Count-1; i++)
			{
				var a = SorMath.TransformX(matrix, KeyEvents[i].EventPropagationTime).Value;
				var b = SorMath.TransformX(matrix, KeyEvents[i+1].EventPropagationTime).Value;
				markerOffset = Math.Min(markerOffset, Math.Abs(a - b) / 2);
			}

			if (markerOffset < 0.005)
			{
				markerOffset = 0.005;
			}
			if (markerOffset > 0.1)
			{
				markerOffset = 0.1;
			}
			// The two-step floor is applied after the upper clamp, so the result can exceed 0.1
			// when sampling is coarse.
			var step = DataPoints.DataSpacing[0].DataSpacing.ToLen(RefractionIndex);
			if (markerOffset < 2 * step.Value)
			{
				markerOffset = 2 * step.Value;
			}

			return markerOffset;
		}

		/// <summary>
		/// Lifts the suspension and runs the first recalculation; call it once KeyEvents and the
		/// span are in place, since nothing derived is updated before then.
		/// </summary>
		public void EnableSyncronizer()
		{
			_sorDataSyncronizer.Enable();
		}

		/// <summary>
		/// An invalid span yields 0 whatever value OpticalReturnLoss holds.
		/// </summary>
		public double GetOrl()
		{
			if (!Span.IsValid)
			{
				return 0.0;
			}
			return OpticalReturnLoss.Value;
		}

		/// <summary>
		/// A Max of exactly 0.0 counts as absent, so the points' MinLevel is used in that case, as
		/// it is when Source or IitParameters is null.
		/// </summary>
		public double GetDataPointsMinLevel()
		{
			if (Source != null && Source.IitParameters != null && Source.IitParameters.Max != 0.0)
			{
				return Source.IitParameters.Max;
			}
			return (double)DataPoints.MinLevel;
		}
	}
}
