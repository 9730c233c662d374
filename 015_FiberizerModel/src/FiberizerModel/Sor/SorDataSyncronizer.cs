/*
 * Keeps a SorData's derived loss figures and marker positions in step with its key events and span
 * by observing property changes. Changes to the span's indices or loss flags update the key events
 * and markers. A Recalculated change on the events refreshes end-to-end loss and ORL. Replacing
 * the KeyEvents collection re-points the event observer, re-initialises the span and refreshes all
 * three. Every update is suspended until Enable is called, and the loss and marker updates also do
 * nothing while the span is invalid.
 */
using System;
using Brasazo.PortableGeometry;
using Brasazo.SharedCommons;
using Brasazo.SharedCommons.Lists;
using Brasazo.SharedCommons.Mvvm;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using FiberizerShared;
using AbstractUi.Sl.Ported;

namespace Brasazo.SorExaminer.DomainModel.Sor
{
	public sealed class SorDataSyncronizer
	{
		private readonly SorData _sorData;
		private CompositionObserver<SorData> _sorDataObserver;
		private CompositionObserver<EventsCollection> _keyEventsObserver;
		private CompositionObserver<Span> _spanObserver;
		/// <summary>
		/// Starts true so that property changes made while a file is being loaded alter nothing
		/// until Enable.
		/// </summary>
		private bool _suspendUpdates = true;

		/// <summary>
		/// Static hook shared by every instance; while it is null, UpdateOpticalReturnLoss leaves
		/// OpticalReturnLoss unchanged.
		/// </summary>
		public static Func<SorData, SorCalculateData> GetSorCalculateFunc;

		public SorDataSyncronizer(SorData sorData)
		{
			_sorData = sorData;

			_sorDataObserver = CompositionObserver.TrackProp(_sorData)
				.RegisterHandler(s => s.KeyEvents, s => SubsribeOnKeyEvents());

			_spanObserver = CompositionObserver.TrackProp(_sorData.Span)
				.RegisterHandler(s => s.BeginIndex, s => RecalculateEvents())
				.RegisterHandler(s => s.EndIndex, s => RecalculateEvents())
				.RegisterHandler(t => t.BeginIncludesEventLoss, t => RecalculateEvents())
				.RegisterHandler(t => t.EndIncludesEventLoss, t => RecalculateEvents());

			SubsribeOnKeyEvents();
		}

		public void Enable()
		{
			_suspendUpdates = false;
			RecalculateEvents();
		}

		private void RecalculateEvents()
		{
			if (_suspendUpdates)
			{
				return;
			}
			if (_sorData.KeyEvents != null)
			{
				_sorData.KeyEvents.Update();
			}
			UpdateEelOrlMarkers();
		}

		private void UpdateAll()
		{
			UpdateEndToEndLoss();
			UpdateOpticalReturnLoss();
			UpdateEelOrlMarkers();
		}

		private void SubsribeOnKeyEvents()
		{
			// The constructor's call lands here: it only creates the observer over the current
			// KeyEvents (null at construction) and returns. Later calls come from the KeyEvents
			// handler and go on below.
			if (_keyEventsObserver == null)
			{
				_keyEventsObserver = CompositionObserver.TrackProp(_sorData.KeyEvents)
					.RegisterHandler(ke => ke.Recalculated, ke =>
					{
						UpdateEndToEndLoss();
						UpdateOpticalReturnLoss();
					});
				return;
			}

			_keyEventsObserver.Value = _sorData.KeyEvents;

			if (_sorData.KeyEvents != null)
			{
				// Runs even while updates are suspended, unlike the UpdateAll step that follows.
				_sorData.KeyEvents.InitSpan(_sorData.Span);
			}
			UpdateAll();
		}

		private void UpdateEelOrlMarkers()
		{
			if (_suspendUpdates || !_sorData.Span.IsValid)
			{
				return;
			}
			_sorData.EndToEndMarkerPositions[0] = GetEndToEndM1();
			_sorData.EndToEndMarkerPositions[1] = GetEndToEndM2();
			_sorData.OpticalReturnLossMarkerPositions[0] = _sorData.Span.GetBeginOwt();
			_sorData.OpticalReturnLossMarkerPositions[1] = _sorData.Span.GetEndOwt();
		}

		private void UpdateEndToEndLoss()
		{
			if (_suspendUpdates || !_sorData.Span.IsValid)
			{
				return;
			}
			_sorData.EndToEndLoss = _sorData.Span.GetLoss();
		}

		private void UpdateOpticalReturnLoss()
		{
			if (_suspendUpdates || !_sorData.Span.IsValid)
			{
				return;
			}
			// Any exception from the hook sets OpticalReturnLoss to 0 instead of propagating.
			try
			{
				if (GetSorCalculateFunc != null)
				{
					var calculateData = GetSorCalculateFunc(_sorData);
					_sorData.OpticalReturnLoss = calculateData.Orl;
				}
			}
			catch
			{
				_sorData.OpticalReturnLoss = 0;
			}
		}

		/// <summary>
		/// Uses the event at the span's begin index: if its M1 and M2 differ, the marker sits at
		/// the event's propagation time, otherwise at M3.
		/// </summary>
		private Owt GetEndToEndM1()
		{
			if (!_sorData.Span.IsValid || _sorData.KeyEvents.Count == 0)
			{
				return 0;
			}
			var keyEvent = _sorData.KeyEvents[_sorData.Span.BeginIndex];
			return !DoubleUtil.AreClose(keyEvent.M1.Value, keyEvent.M2.Value)
				? keyEvent.EventPropagationTime : keyEvent.M3;
		}

		/// <summary>
		/// Uses the event at the span's end index: if its M3 and M4 differ, the marker sits at M3,
		/// otherwise at the event's propagation time.
		/// </summary>
		private Owt GetEndToEndM2()
		{
			if (!_sorData.Span.IsValid || _sorData.KeyEvents.Count == 0)
			{
				return 0;
			}
			var keyEvent = _sorData.KeyEvents[_sorData.Span.EndIndex];
			return !DoubleUtil.AreClose(keyEvent.M3.Value, keyEvent.M4.Value)
				? keyEvent.M3 : keyEvent.EventPropagationTime;
		}
	}
}
