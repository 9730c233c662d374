using System;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Text;
using AbstractUi.Sl.Ported;
using Brasazo.SharedCommons.Lists;
using Brasazo.SharedCommons.Mvvm;

namespace Brasazo.SorExaminer.DomainModel.Sor
{
	[DebuggerDisplay("{Index}\t{EventLoss}")]
	public sealed class MyEvent : MyPropertyChangedBase
	{
		private Db _eventReflectance;

		/// <summary>
		/// @brief The event reflectance.
		/// </summary>
		public Db EventReflectance
		{
			get
			{
				return _eventReflectance;
			}
			set
			{
				if(_eventReflectance == value)
					return;

				_eventReflectance = value;
				NotifyOfPropertyChange(() => EventReflectance);
			}
		}

		private Db _eventLoss;
		
		/// <summary>
		/// @brief The event loss.
		/// </summary>
		public Db EventLoss
		{
			get
			{
				return _eventLoss;
			}
			set
			{
				if(_eventLoss == value)
					return;

				_eventLoss = value;
				NotifyOfPropertyChange(() => EventLoss);
				NotifyStatus();
			}
		}

		/// <summary>
		/// @brief Returns the event loss as defined by the event analysis model. 
		/// Returns NULL to be filtered in the loss graph.
		/// @returns the event loss as defined by event analysis model.
		/// </summary>
		public Db? ViewModelEventLoss
		{
			get
			{
				// if the loss is not calculable, do not return value.
				if(!IsLossCalculable)
					return null;

				return EventLoss;
			}
		}

		/// <summary>
		/// @brief Returns the event reflectance as defined by the event analysis model. 
		/// Returns NULL to be filtered in the loss graph.
		/// @returns the event reflectance as defined by event analysis model.
		/// </summary>
		public Db? ViewModelReflectance
		{
			get
			{
				// if the reflectance is not verified, do not return value.
				if(!IsReflective)
					return null;

				return EventReflectance;
			}
		}

		private DbByOwt _leadInFiberAttenuationCoefficient;

		/// <summary>
		/// @brief The propagation parameters of the lead-in fiber at the specified wavelength.
		/// </summary>
		public DbByOwt LeadInFiberAttenuationCoefficient
		{
			get
			{
				return _leadInFiberAttenuationCoefficient;
			}
			set
			{
				if(_leadInFiberAttenuationCoefficient == value)
					return;

				_leadInFiberAttenuationCoefficient = value;
				NotifyOfPropertyChange(() => LeadInFiberAttenuationCoefficient);
			}
		}

		private int _index;

		/// <summary>
		/// @brief The index of the event
		/// </summary>
		public int Index
		{
			get
			{
				return _index;
			}
			set
			{
				if(_index == value)
					return;

				_index = value;
				NotifyOfPropertyChange(() => Index);
				NotifyOfPropertyChange(() => IsBeginOfFiber);
				NotifyOfPropertyChange(() => IsBeginOfFiberWithLoss);
				NotifyOfPropertyChange(() => CumulativeLoss);
			}
		}

		/// <summary>
		/// @brief The index of the merged event (merged event being an event with two to 
		/// five markers. This property will default to the event index if event is not a 
		/// merged event.
		/// </summary>
		public int MergedEventIndex { get; set; }

		/// <summary>
		/// @brief The index of the 'main' event within the merged event. First event being 
		/// index 0, last event being 4 (note: it might be less than 4 if merged event coudn't 
		/// be resolved completely).
		/// </summary>
		public int SubMergedEventIndex { get; set; }

		/// <summary>
		/// @brief This method will return the string containing primary and secondary (
		/// if event is merged) indexes of an event separated by a '.' character. Event 
		/// directly after the BoF will have primary index of 0 and secondary index 0 
		/// (0.0). If event is merged event, string will be 0.1.
		/// </summary>
		public string GetFullEventIndex()
		{
			if(IsMergedEvent)
				return string.Format("{0}.{1}", MergedEventIndex + 1, SubMergedEventIndex + 1);
			else
				return string.Format("{0}", MergedEventIndex + 1);
		}

		private bool _isReflective;
		/// <summary>
		/// @brief Returns whether event is reflective event.
		/// </summary>
		public bool IsReflective
		{
			get
			{
				return _isReflective;
			}
			set
			{
				if(_isReflective == value)
					return;

				_isReflective = value;
				NotifyOfPropertyChange(() => IsReflective);
				NotifyStatus();
			}
		}

		private bool _isClipped;
		/// <summary>
		/// @brief Returns whether event is clipped event.
		/// </summary>
		public bool IsClipped
		{
			get
			{
				return _isClipped;
			}
			set
			{
				if(_isClipped == value)
					return;

				_isClipped = value;
				NotifyOfPropertyChange(() => IsClipped);
			}
		}

		private bool _hideLoss;

		/// <summary>
		/// @brief Demanded from OTDR manufacturer. Splice is not marked with attenuation. 
		/// This does not nessesearly mean that splice loss is 0dB.
		/// </summary>
		public bool HideLoss
		{
			get
			{
				return _hideLoss;
			}
			set
			{
				if(_hideLoss == value)
					return;

				_hideLoss = value;
				NotifyOfPropertyChange(() => IsLossCalculable);
				NotifyOfPropertyChange(() => HideLoss);
				NotifyStatus();
			}
		}

		/// <summary>
		/// @brief Returns whether the event is the start of fiber.
		/// </summary>
		public bool IsBeginOfFiber
		{
			get
			{
				return Index == 0;
			}
		}

		/// <summary>
		/// @brief The characteristics of the beginning of fiber changes.
		/// </summary>
		public bool IsBeginOfFiberWithLoss
		{
			get
			{
				return IsBeginOfFiber && // The start of fiber.
						DoubleUtil.AreClose(M1.Value, M2.Value) == false; // BoF marker locations must be different from each other.
			}
		}

		/// <summary>
		/// @brief Returns whether the event is the end of fiber.
		/// </summary>
		private bool _isEndOfFiber;

		public bool IsEndOfFiber
		{
			get
			{
				return _isEndOfFiber;
			}

			set
			{
				if(_isEndOfFiber == value)
					return;

				_isEndOfFiber = value;
				NotifyOfPropertyChange(() => IsEndOfFiber);
				NotifyOfPropertyChange(() => IsEndOfFiberWithLoss);
				NotifyStatus();

			}
		}

		/// <summary>
		/// @brief Return whether there is a change between EOF marker points.
		/// </summary>
		public bool IsEndOfFiberWithLoss
		{
			get
			{
				return IsEndOfFiber && // The end of fiber.
						DoubleUtil.AreClose(M3.Value, M4.Value) == false;
			}
		}

		private bool _isAddedByUser;

		/// <summary>
		/// @brief Returns whether the event was manually added by the user.
		/// </summary>
		public bool IsAddedByUser
		{
			get
			{
				return _isAddedByUser;
			}
			set
			{
				if(_isAddedByUser == value)
					return;

				_isAddedByUser = value;
				NotifyOfPropertyChange(() => IsAddedByUser);
			}
		}

		private bool _isAdded;

		/// <summary>
		/// @brief Returns whether the landmark is an added landmark.
		/// </summary>
		public bool IsAdded
		{
			get
			{
				return _isAdded;
			}
			set
			{
				if(_isAdded == value)
					return;

				_isAdded = value;
				NotifyOfPropertyChange(() => IsAdded);
			}
		}

		private bool _isRelocatedByUser;
		/// <summary>
		/// @brief Returns whether event position was changed by the user.
		/// </summary>
		public bool IsRelocatedByUser
		{
			get
			{
				return _isRelocatedByUser;
			}
			set
			{
				if(_isRelocatedByUser == value)
					return;

				_isRelocatedByUser = value;
				NotifyOfPropertyChange(() => IsRelocatedByUser);
			}
		}

		private bool _isValid = true;
		/// <summary>
		/// @brief Gets or sets whether this event is valid. If not treated as a normal event without 
		/// tilt and title, its only color is changed.
		/// </summary>
		public bool IsValid
		{
			get
			{
				return _isValid;
			}
			set
			{
				if(_isValid == value)
					return;

				_isValid = value;
				NotifyOfPropertyChange(() => IsValid);
				NotifyStatus();
			}
		}

		private Owt _eventPropagationTime;
		/// <summary>
		/// @brief The time elapsed since the event occurred. 
		/// Please ensure the setter is called before any caculations.
		/// </summary>
		public Owt EventPropagationTime
		{
			get
			{
				return _eventPropagationTime;
			}
			set
			{
				if(_eventPropagationTime == value)
					return;

				_eventPropagationTime = value;
				NotifyOfPropertyChange(() => EventPropagationTime);
			}
		}

		private LossMeasurementTechnique _lossMeasurementTechnique;

		/// <summary>
		/// @brief The loss measurement technique used for this landmark.
		/// </summary>
		public LossMeasurementTechnique LossMeasurementTechnique
		{
			get
			{
				return _lossMeasurementTechnique;
			}
			set
			{
				if(_lossMeasurementTechnique == value)
					return;

				_lossMeasurementTechnique = value;
				NotifyOfPropertyChange(() => LossMeasurementTechnique);
				NotifyOfPropertyChange(() => LossMeasurementTechniqueShortStr);
			}
		}

		/// <summary>
		/// @brief returns the short string identifying the Loss Measurement Technique used. 
		/// If not LSA: "OT", "2P", "LS".
		/// </summary>
		public string LossMeasurementTechniqueShortStr
		{
			get
			{
				switch(LossMeasurementTechnique)
				{
					case LossMeasurementTechnique.TwoPoint:
						return "2P";
					case LossMeasurementTechnique.LeastSquares:
						return "LS";
					default:
						// not a string which should be translated.
						return "OT"; // assume OTDR trace.
				}
			}
		}

		private string _comment;

		public string Comment
		{
			get
			{
				return _comment;
			}
			set
			{
				if(_comment == value)
					return;

				_comment = value;
				NotifyOfPropertyChange(() => Comment);
			}
		}

		/// <summary>
		/// @brief An array of the positions of the markers ordered as M1, M2, M3, M4, M5.
		/// The size of this collection cannot be changed and all elements are initialized 
		/// to 0.
		/// </summary>
		private FiveMarkersCollection _markerLocations = new FiveMarkersCollection();
		public FiveMarkersCollection MarkerLocations
		{
			get
			{
				return _markerLocations;
			}
			set
			{
				if(ReferenceEquals(_markerLocations, value))
					return;

				_markerLocations = value;
				NotifyOfPropertyChange(() => MarkerLocations);
			}
		}

		/// <summary>
		/// @brief Gets or sets the position of M1.
		/// </summary>
		public Owt M1
		{
			get
			{
				return MarkerLocations[0];
			}

			set
			{
				MarkerLocations[0] = value;
			}
		}

		/// <summary>
		/// @brief Gets or sets the position of M2.
		/// </summary>
		public Owt M2
		{
			get
			{
				return MarkerLocations[1];
			}

			set
			{
				MarkerLocations[1] = value;
			}
		}

		/// <summary>
		/// @brief Gets or sets the position of M3.
		/// </summary>
		public Owt M3
		{
			get
			{
				return MarkerLocations[2];
			}

			set
			{
				MarkerLocations[2] = value;
			}
		}

		/// <summary>
		/// @brief Gets or sets the position of M4.
		/// </summary>
		public Owt M4
		{
			get
			{
				return MarkerLocations[3];
			}

			set
			{
				MarkerLocations[3] = value;
			}
		}

		/// <summary>
		/// @brief Gets or sets the position of M5.
		/// </summary>
		public Owt M5
		{
			get
			{
				return MarkerLocations[4];
			}

			set
			{
				MarkerLocations[4] = value;
			}
		}

		/// <summary>
		/// @brief The LS coefficients for the section between M1 and M2.
		/// </summary>
		public LsaCoeffsByOwt LsaM1M2 { get; set; }


		/// <summary>
		/// @brief The LS coefficients for the section between M3 and M4.
		/// </summary>
		public LsaCoeffsByOwt LsaM3M4 { get; set; }

		private Db _cumulativeLoss;
		/// <summary>
		/// @brief The cumulative loss value up until that event.
		/// </summary>
		public Db CumulativeLoss
		{
			get
			{
				return _cumulativeLoss;
			}

			set
			{
				if(_cumulativeLoss == value)
					return;

				_cumulativeLoss = value;
				NotifyOfPropertyChange(() => CumulativeLoss);
			}
		}

		/// <summary>
		/// @brief Landmark identification number.
		/// </summary>
		private int _landmarkNumber = 9999;
		public int LandmarkNumber
		{
			get
			{
				return _landmarkNumber;
			}
			set
			{
				if(_landmarkNumber == value)
					return;

				_landmarkNumber = value;
				NotifyOfPropertyChange(() => LandmarkNumber);
			}
		}

		/// <summary>
		/// @brief The length of the lead in fiber for which LOPP and OWT values have 
		/// been computed.
		/// </summary>
		private Owt _leadInSegmentLength;
		public Owt LeadInSegmentLength
		{
			get
			{
				return _leadInSegmentLength;
			}
			set
			{
				if(_leadInSegmentLength == value)
					return;

				_leadInSegmentLength = value;
				NotifyOfPropertyChange(() => LeadInSegmentLength);
			}
		}

		/// <summary>
		/// @brief Returns whether the loss should be calculated in Event Analysis world.
		/// </summary>
		/// <returns> true if the loss should be calculated in Event Analysis world</returns>
		public bool IsLossCalculable
		{
			get
			{
				// if lost must be hidden, do not calculate.
				if(HideLoss)
					return false;

				// if start of fiber has no change, do not calculate.
				if(IsBeginOfFiber && !IsBeginOfFiberWithLoss)
					return false;

				// if end of fiber, do not calculate.
				if(IsEndOfFiber)
					return false;

				return true;
			}

		}


		private bool _isModified;

		/// <summary>
		/// @brief Gets or sets whether event locations has been manually modified.
		/// Typically used by Automated SOR Analysis
		/// </summary>
		public bool IsModified
		{
			get
			{
				return _isModified;
			}
			set
			{
				if(_isModified == value)
					return;

				if(_isAdded)
					return;

				_isModified = value;
				NotifyOfPropertyChange(() => IsModified);
			}
		}

		private bool _isMergedEvent;
		/// <summary>
		/// @brief Gets or sets whether event is a merged event. Merged events are events which
		/// consists of two to five markers.
		/// </summary>
		public bool IsMergedEvent
		{
			get
			{
				return _isMergedEvent;
			}
			set
			{
				if(_isMergedEvent == value)
					return;

				_isMergedEvent = value;
				NotifyOfPropertyChange(() => IsMergedEvent);
				NotifyStatus();
			}
		}

		/// <summary>
		/// @brief Return either status of the event.
		/// </summary>
		public EventStatus Status
		{
			get
			{
				if(IsBeginOfFiber)
					return EventStatus.BeginOfFiber;
				else if(IsEndOfFiber)
				{
					if(IsValid)
						return EventStatus.EndOfFiber;
					// Return that the fiber end has been found, but undeterminately.
					else
						return EventStatus.UndeterminedEnd;
				}
				else if(IsReflective)
					return EventStatus.Reflective;
				else if(EventLoss < 0) // This event is a gain due to a splice
					return EventStatus.SpliceGain;
				else
					return EventStatus.SpliceLoss;
			}
		}

		// This property is used for event analysis marker coloring.
		/// <summary>
		/// @brief Like the <see cref="Status"/> it returns the either status of the event
		/// depending on whether it is a merged event. If event is not merged event, 
		/// this ivariably returns what status returns.
		/// </summary>
		public EventStatus MergedEventStatus
		{
			get
			{
				if(IsMergedEvent)
					return EventStatus.MergedEvent;
				else
					return Status;
			}
		}

		/// <summary>
		/// @brief Gets the string id which corresponds to the <see cref="Status"/> property.
		/// </summary>
		public string StatusStringId
		{
			get
			{
				return "IDS_EventStatus_" + Status.ToString();
			}
		}

		/// <summary>
		/// @brief Gets the string id which corresponds to the <see cref="MergedEventStatus"/> property.
		/// </summary>
		public string MergedEventStatusStringId
		{
			get
			{
				return "IDS_EventStatus_" + MergedEventStatus.ToString();
			}
		}

		private void NotifyStatus()
		{
			NotifyOfPropertyChange(() => Status);
			NotifyOfPropertyChange(() => MergedEventStatus);
			NotifyOfPropertyChange(() => StatusStringId);
			NotifyOfPropertyChange(() => MergedEventStatusStringId);
		}

		/// <summary>
		/// @brief Gets or sets the event code for this event. This value is generated when 
		/// loading the OTDR trace and there is no need to use is when doing custom analysis.
		/// </summary>
		public string EventCode
		{
			get
			{
				StringBuilder code = new StringBuilder("XX", 6);
				if(IsClipped)
					code[0] = '2'; // is clipped
				else if(IsReflective)
					code[0] = '1';
				else
					code[0] = '0';

				if(!IsValid)
					code[1] = 'O'; // event not valid
				else if(IsAddedByUser)
					code[1] = 'A'; // event added by the user
				else if(IsEndOfFiber)
					code[1] = IsRelocatedByUser ? 'D' : 'E'; // EOF - relocated
				else
					code[1] = IsRelocatedByUser ? 'M' : 'F'; // regular splice - relocated

				code.Append(LandmarkNumber.ToString("0000")); // add leading zeroes (landmark number consists of 4 characters)
					
				return code.ToString();
			}
			set
			{
				if(value == null)
					return;

				IsReflective = value[0] != '0';
				IsClipped = value[0] == '2';

				IsValid = value[1] != 'O';
				IsAddedByUser = value[1] == 'A';
				IsEndOfFiber = value[1] == 'E' || value[1] == 'D';
				IsRelocatedByUser = value[1] == 'M' || value[1] == 'D';

				int landmarkNumber;
				if(value.Length >= 6 && Int32.TryParse(value.Substring(2, 4), out landmarkNumber))
					LandmarkNumber = landmarkNumber;
			}
		}

		/// <summary>
		/// @brief The MyEvent class constructor.
		/// </summary>
		public MyEvent()
		{
		}

		public MyEvent(Owt eventPropagationTime)
		{
			_eventPropagationTime = eventPropagationTime;
		}
	}
}
