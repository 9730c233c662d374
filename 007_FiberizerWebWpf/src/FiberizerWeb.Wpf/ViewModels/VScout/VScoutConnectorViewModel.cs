/*
 * Models one connector as a set of measured events, from which it derives a distance (the average
 * event position), a worst reflectance and a worst loss, and checks those events against pass/fail
 * thresholds. Call Init once after Events is assigned: it computes the derived values, initialises
 * each event and registers observers that recompute values and publish messages through the
 * Caliburn.Micro event aggregator on the UI thread. Validate recomputes everything, sets per-event
 * and connector validity flags, and reports which wavelengths were compared. Dispose releases the
 * events and the observers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Caliburn.Micro;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using Fiberizer.Common;
using System.Runtime.CompilerServices;
using FiberizerWeb.DocumentManagement.Documents.VScout;
using FiberizerWeb.Infrastructure;

namespace FiberizerWeb.ViewModels.VScout
{
	[DebuggerDisplay("{Index2} {IndexReversed2}")]
	public class VScoutConnectorViewModel : PropertyChangedBase, IVScoutOrdinaryConnector<VScoutEventViewModel>, IDisposable
	{
		/// <summary>
		/// Lets the DistanceKm setter ignore changes smaller than 1e-8 km, so recomputing the same
		/// average with floating-point noise raises no change notification.
		/// </summary>
		private const double Tolerance = 1e-8;

		/// <summary>
		/// Created by Init and disposed and set to null by Dispose; null until Init runs.
		/// </summary>
		private IDisposable[] _subscriptions;

		public double DistanceKm
		{
			get { return _distanceKm; }
			set
			{
				if (Math.Abs(_distanceKm - value) < Tolerance)
				{
					return;
				}

				_distanceKm = value;
				NotifyOfPropertyChange(() => DistanceKm);
			}
		}

		public bool IsValid
		{
			get { return _isValid; }
			set
			{
				if (_isValid == value)
				{
					return;
				}

				_isValid = value;
				NotifyOfPropertyChange(() => IsValid);
			}
		}

		/// <summary>
		/// Starts true; Validate resets it to true and then ANDs each partial result into it.
		/// </summary>
		private bool _isValid = true;

		private double _distanceKm;

		public bool IsSelected
		{
			get { return _isSelected; }
			set 
			{
				if (_isSelected == value)
				{
					return;
				}

				_isSelected = value;
				NotifyOfPropertyChange(() => IsSelected);
			}
		}
		private bool _isSelected;

		public int Index { get; set; }

		public LinkMapSpan Span { get; set; }

		/// <summary>
		/// True only when Index lies in the span and is not the span's EndIndex; Validate passes
		/// every check when this is false.
		/// </summary>
		public bool IsInsideSpanAndNoFiberEnd
		{
			get { return IsInsideSpan && !IsSpanEnd; }
		}

		private bool IsInsideSpan
		{
			// Without a span the connector counts as outside it, so OutOfSpan is then true.
			get { return Span?.HasElement(Index) ?? false; }
		}

		public bool OutOfSpan
		{
			get { return !IsInsideSpan; }
		}

		public string Index2
		{
			get { return _index2; }
			set
			{
				if (_index2 == value)
				{
					return;
				}

				_index2 = value;
				NotifyOfPropertyChange(() => Index2);
			}
		}
		private string _index2;

		public string IndexReversed2
		{
			get { return _indexReversed2; }
			set
			{
				if (_indexReversed2 == value)
				{
					return;
				}

				_indexReversed2 = value;
				NotifyOfPropertyChange(() => IndexReversed2);
			}
		}
		private string _indexReversed2;

		public bool OutOfSpan2
		{
			get { return _outOfSpan2; }
			set
			{
				if (_outOfSpan2 == value)
				{
					return;
				}

				_outOfSpan2 = value;
				NotifyOfPropertyChange(() => OutOfSpan2);
			}
		}
		private bool _outOfSpan2;

		public bool OutOfSpanWithEventLoss
		{
			get { return _outOfSpanWithEventLoss; }
			set
			{
				if (_outOfSpanWithEventLoss == value)
				{
					return;
				}

				_outOfSpanWithEventLoss = value;
				NotifyOfPropertyChange(() => OutOfSpanWithEventLoss);
			}
		}
		private bool _outOfSpanWithEventLoss;

		private bool IsSpanBegin
		{
			get { return Span != null && Index == Span.BeginIndex; }
		}

		private bool IsSpanEnd
		{
			get { return Span != null && Index == Span.EndIndex; }
		}

		/// <summary>
		/// Null when no event is reflective; otherwise the value of the event chosen by
		/// CalcReflectance.
		/// </summary>
		public double? Reflectance
		{
			get { return _eventWithReflectance?.Reflectance; }
		}

		/// <summary>
		/// Null when no event has a loss or when Type is LinkEnd, as set by CalcLoss.
		/// </summary>
		public double? Loss
		{
			get { return _eventWithLoss?.Loss; }
		}

		public bool ReflectanceIsValid
		{
			get { return _reflectanceIsValid; }
			set
			{
				if (_reflectanceIsValid == value)
				{
					return;
				}

				_reflectanceIsValid = value;
				NotifyOfPropertyChange(() => ReflectanceIsValid);
			}
		}

		private bool _reflectanceIsValid;

		public bool LossIsValid
		{
			get { return _lossIsValid; }
			set
			{
				if (_lossIsValid == value)
				{
					return;
				}

				_lossIsValid = value;
				NotifyOfPropertyChange(() => LossIsValid);
			}
		}

		private bool _lossIsValid;

		private VScoutEventViewModel _eventWithReflectance;
		private VScoutEventViewModel _eventWithLoss;

		public ConnectorType Type
		{
			get { return _type; }
			set 
			{
				if (_type == value)
				{
					return;
				}

				_type = value;
				NotifyOfPropertyChange(() => Type);
				// IsSplitter is computed from Type and has no setter, so its change must be
				// announced here.
				NotifyOfPropertyChange(() => IsSplitter); // #4108
			}
		}
		private ConnectorType _type;

		public SplitterRatio SplitterRatio
		{
			get { return _splitterRatio; }
			set
			{
				if (_splitterRatio == value)
				{
					return;
				}

				_splitterRatio = value;
				NotifyOfPropertyChange(() => SplitterRatio);
			}
		}
		private SplitterRatio _splitterRatio;

		public string Comment
		{
			get { return _comment; }
			set
			{
				if (_comment == value)
				{
					return;
				}

				_comment = value;
				NotifyOfPropertyChange(() => Comment);
			}
		}
		private string _comment;

		public bool IsSplitter
		{
			// Compares the display name attribute of the current connector type with "Splitter",
			// ignoring case.
			get { return String.Equals(Type.GetAttribute<DisplayNameAttribute>().Value, "Splitter", StringComparison.InvariantCultureIgnoreCase); }
		}

		public int? MergedEventCount
		{
			get { return _mergedEventCount; }
			set
			{
				if (_mergedEventCount == value)
				{
					return;
				}

				_mergedEventCount = value;
				NotifyOfPropertyChange(() => MergedEventCount);
			}
		}
		private int? _mergedEventCount;

		public void AddEvent()
		{
			// Does not change Events itself; it only publishes a message carrying this connector.
			IoC.Get<IEventAggregator>().BeginPublishOnUIThread(
				new VScoutConnectorAddEventMessage
				{
					VScoutConnectorViewModel = this,
				});
		}

		public bool CanAddEvent => true;

		/// <summary>
		/// Does not check CanDeleteEvent; the event is removed, disposed, and the CanDeleteEvent
		/// binding is then refreshed.
		/// </summary>
		public void DeleteEvent(VScoutEventViewModel @event)
		{
			Events.Remove(@event);
			@event.Dispose();
			NotifyOfPropertyChange(() => CanDeleteEvent);
		}

		public bool CanDeleteEvent
		{
			// At least one event must remain, so deleting is allowed only with two or more.
			get { return 1 < Events.Count; }
		}

		public ObservableCollection<VScoutEventViewModel> Events { get; set; }

		public IVScoutElement Init()
		{
			CalcDistanceKm();
			CalcReflectance();
			CalcLoss();

			foreach (var @event in Events)
			{
				@event.Init();
			}

			// The first tracker marks the document dirty when Type, Comment or SplitterRatio
			// change; the second watches the Events collection and its items, recomputing derived
			// values and requesting validation.
			_subscriptions = new IDisposable[]
			{
				CompositionObserver.TrackProp(this)
					.RegisterHandler(_ => _.Type, _ => SendIsDirtyMessage())
					.RegisterHandler(_ => _.Comment, _ => SendIsDirtyMessage())
					.RegisterHandler(_ => _.SplitterRatio, _ => SendIsDirtyMessage()),
				new CollectionTracker<VScoutEventViewModel>(Events)
					.WatchItemPropertyOrCollectionChangeNotifyPerItem(e => e.Position, RefreshDistanceKmAndSendMessage)
					.WatchItemPropertyChangeNotifyPerItem(e => e.Reflectance, _ => { CalcReflectance(); SendValidateMessage(this); })
					.WatchItemPropertyChangeNotifyPerItem(e => e.ReflectanceType, _ => { CalcReflectance(); SendValidateMessage(this); })
					.WatchItemPropertyChangeNotifyPerItem(e => e.Loss, _ => { CalcLoss(); SendValidateMessage(this); })
					.Group(g =>
					{
						// Adding or removing events, or changing an event's Wavelength or
						// PingParent, publishes the merged-event message and a validation request
						// once per operation.
						g.WatchCollectionChange()
							.WatchItemPropertyChange(e => e.Wavelength)
							.WatchItemPropertyChange(e => e.PingParent)
							.NotifyPerOperation(a =>
							{
								SendTopologyChangedMessage(a);
								SendValidateMessage(this);
							});
					})
					.Group(g =>
					{
						// Any change that alters measured values marks the document dirty and asks
						// for totals to be recalculated, once per operation.
						g.WatchCollectionChange()
							.WatchItemPropertyChange(e => e.Wavelength)
							.WatchItemPropertyChange(e => e.Position)
							.WatchItemPropertyChange(e => e.Loss)
							.WatchItemPropertyChange(e => e.Reflectance)
							.WatchItemPropertyChange(e => e.ReflectanceType)
							.NotifyPerOperation(_ =>
							{
								SendIsDirtyMessage();
								SendCalculateTotalParametersMessage();
							});
					}),
			};
			return this;
		}

		public void Dispose()
		{
			foreach (var @event in Events)
			{
				@event.Dispose();
			}

			if (_subscriptions != null)
			{
				foreach (var subscription in _subscriptions)
				{
					subscription.Dispose();
				}
			}
			_subscriptions = null;
		}

		/// <summary>
		/// Returns every wavelength for which a threshold comparison was actually made, once per
		/// comparison, so a wavelength can appear several times.
		/// </summary>
		public List<int> Validate(IVscoutValidationSettings settings)
		{
			List<int> wavelengthsValidated = new List<int>();
			// Records the wavelength and passes the comparison result through; because of
			// short-circuiting it runs only when every earlier condition was false.
			Func<bool, int, bool> addValidatedWavelengthAndReturn = (x, wavelength) =>
			{
				wavelengthsValidated.Add(wavelength);
				return x;
			};
			CalcDistanceKm();
			CalcReflectance();
			CalcLoss();
			bool calculationDisabled = !settings.EnableOtdrPassFail;
			ReflectanceIsValid = LossIsValid = IsValid = true;
			foreach (var @event in Events)
			{
				double threshold;
				// Passes when pass/fail is disabled, the connector is outside the span or at its
				// end, the reflectance check is off, or no threshold exists for the wavelength;
				// e.g. threshold -40 and reflectance -35 gives -35 <= -40, false, so the event
				// fails.
				@event.ReflectanceIsValid = calculationDisabled ||
											!IsInsideSpanAndNoFiberEnd ||
											!settings.ReflectanceActive ||
											!settings.TryGetReflectance(@event.Wavelength, out threshold) ||
											addValidatedWavelengthAndReturn(@event.Reflectance <= threshold, @event.Wavelength);
				// Reflective events use the connector-loss threshold and others the splice-loss
				// threshold; an event without a loss passes.
				@event.LossIsValid = calculationDisabled ||
									 !IsInsideSpanAndNoFiberEnd ||
									 (
										 @event.IsReflective
											 ? 
												!settings.ConnectorLossActive || 
												@event.Loss == null || !settings.TryGetConnectorLoss(@event.Wavelength, out threshold) ||
														addValidatedWavelengthAndReturn(@event.Loss <= threshold, @event.Wavelength)
											 : 
												!settings.SpliceLossActive ||
												@event.Loss == null || !settings.TryGetSpliceLoss(@event.Wavelength, out threshold) ||
														addValidatedWavelengthAndReturn(@event.Loss <= threshold, @event.Wavelength)
								    );
				// Merged events are checked for reflectance only, with the parent event's
				// wavelength, and each result is ANDed straight into IsValid.
				foreach (var mergedEvent in @event.Merged)
				{
					mergedEvent.ReflectanceIsValid = calculationDisabled ||
													 !IsInsideSpanAndNoFiberEnd ||
													 !settings.ReflectanceActive ||
													 !settings.TryGetReflectance(@event.Wavelength, out threshold) ||
													 addValidatedWavelengthAndReturn(mergedEvent.Reflectance <= threshold, @event.Wavelength);
					IsValid &= mergedEvent.ReflectanceIsValid;
				}
			}
			// The connector flag is recomputed only when a reflective event exists, otherwise it
			// stays true; only reflective events' flags count.
			if (_eventWithReflectance != null)
			{
				ReflectanceIsValid = Events.Where(x => x.IsReflective).All(x => x.ReflectanceIsValid);
				IsValid &= ReflectanceIsValid;
			}
			if (_eventWithLoss != null)
			{
				// Only events that have a loss count towards the connector's loss flag.
				LossIsValid = Events.Where(x => x.Loss != null).All(x => x.LossIsValid);
				IsValid &= LossIsValid;
			}
			return wavelengthsValidated;
		}

		private void CalcDistanceKm()
		{
			// Average of all event positions, e.g. 1.2 and 1.4 give 1.3; an empty list yields 0,
			// since Average throws on an empty sequence.
			DistanceKm = Events.Count == 0 ? 0 : Events.Average(e => e.Position);
		}

		private void CalcReflectance()
		{
			// Picks the reflective event with the largest reflectance, the earliest winning ties;
			// e.g. -45, -38, -50 selects -38.
			var calc = Events.Where(x => x.IsReflective).ToArray();
			_eventWithReflectance = null;
			if (calc.Length > 0)
			{
				_eventWithReflectance = calc[0];
				for (int i = 1; i < calc.Length; i++)
				{
					if (_eventWithReflectance.Reflectance < calc[i].Reflectance)
					{
						_eventWithReflectance = calc[i];
					}
				}
			}
			// The Reflectance getter reads the chosen event, so bindings must be told it may have
			// changed.
			NotifyOfPropertyChange(() => Reflectance);
		}

		private void CalcLoss()
		{
			// LinkEnd connectors never report a loss.
			if (Type != ConnectorType.LinkEnd)
			{
				// Picks the event with the largest loss, the earliest winning ties; e.g. 0.2, 0.5,
				// 0.3 selects 0.5.
				var calc = Events.Where(x => x.Loss != null).ToArray();
				_eventWithLoss = null;
				if (calc.Length > 0)
				{
					_eventWithLoss = calc[0];
					for (int i = 1; i < calc.Length; i++)
					{
						if (_eventWithLoss.Loss < calc[i].Loss)
						{
							_eventWithLoss = calc[i];
						}
					}
				}
			}
			else
			{
				_eventWithLoss = null;
			}
			NotifyOfPropertyChange(() => Loss);
		}

		private static void SendIsDirtyMessage()
		{
			IoC.Get<IEventAggregator>().BeginPublishOnUIThread(new VScoutIsDirtyMessage());
		}

		private static void SendCalculateTotalParametersMessage()
		{
			IoC.Get<IEventAggregator>().BeginPublishOnUIThread(new VScoutCalculateTotalParametersMessage());
		}

		/// <summary>
		/// The changed event is ignored; the average is recomputed over all events before the
		/// position message is published.
		/// </summary>
		private void RefreshDistanceKmAndSendMessage(VScoutEventViewModel _)
		{
			CalcDistanceKm();
			IoC.Get<IEventAggregator>().BeginPublishOnUIThread(
				new VScoutConnectorPositionChangedMessage
				{
					VScoutConnectorViewModel = this,
				});
		}

		private void SendTopologyChangedMessage(MyCollectionChangeEventArgs _)
		{
			IoC.Get<IEventAggregator>().BeginPublishOnUIThread(
				new VScoutMergedEventChangedMessage
				{
					VScoutConnectorViewModel = this,
				});
		}

		/// <summary>
		/// The message carries the element to be validated, here always this connector.
		/// </summary>
		private static void SendValidateMessage(IVScoutElement vScoutElement)
		{
			IoC.Get<IEventAggregator>().BeginPublishOnUIThread(new VScoutValidateMessage
			{
				VScoutElement = vScoutElement,
			});
		}
	}
}
