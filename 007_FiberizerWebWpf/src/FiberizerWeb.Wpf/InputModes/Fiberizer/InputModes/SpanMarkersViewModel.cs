/*
 * Shows two bonded markers, M1 and M2, starting at the current key event and spaced by the span
 * distance given to the constructor, and reports their positions and separation in kilometres. The
 * events-table observer calls LoadSpan when the current event changes. A collection tracker calls
 * UpdateParams whenever either marker's Value changes. SeaseUpdating guards suppress that
 * recomputation while LoadSpan moves the markers, and a final UpdateParams call after the guard
 * closes brings the lengths up to date.
 */
using System.Linq;
using System;
using Brasazo.FiberizerModel.Utils;

using Brasazo.SorExaminer.DomainModel.Sor;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using FiberizerWeb.AbstractUi.Markers;
using FiberizerWeb.InputModes.Base;
using Brasazo.PortableGeometry.Extensions;
using SharpDX;
using FiberizerWeb.Utils;
using FiberizerWeb.DocumentManagement.Documents;


namespace Brasazo.SorExaminer.InputModes
{
	public class SpanMarkersViewModel : MarkersViewModel, IMarkerController
	{
		/// <summary>
		/// The span length in kilometres, converted through a Kilometer-to-Meter transform when M2
		/// is placed.
		/// </summary>
		readonly double _spanDistanceKm;
		readonly Bond _bond;
		private Len _m1Len, _m2Len;
		private readonly CompositionObserver<EventsTableViewModel> _eventsTableObserver;
		private CollectionTracker<Controller> _controllersObserver;

		#region Bindable
		public Controller M1 { get; set; }
		public Controller M2 { get; set; }

		public Len M1Len
		{
			get => _m1Len;
			set
			{
				// An unchanged value skips notification. A real change also notifies M2MinusM1Len,
				// which depends on both lengths.
				if (_m1Len == value)
					return;
				_m1Len = value;
				NotifyOfPropertyChange(() => M1Len);
				NotifyOfPropertyChange(() => M2MinusM1Len);
			}
		}

		public Len M2Len
		{
			get => _m2Len;
			set
			{
				if (_m2Len == value)
					return;
				_m2Len = value;
				NotifyOfPropertyChange(() => M2Len);
				NotifyOfPropertyChange(() => M2MinusM1Len);
			}
		}

		/// <summary>
		/// Taking the absolute value makes marker order irrelevant: M1 at 3.0 km and M2 at 2.5 km
		/// give 0.5.
		/// </summary>
		public Len M2MinusM1Len => (Len)Math.Abs(M2Len.Value - M1Len.Value);
		#endregion

		public SpanMarkersViewModel(double spanDistanceKm)
		{
			this._spanDistanceKm = spanDistanceKm;
			this._eventsTableObserver = new CompositionObserver<EventsTableViewModel>()
				.RegisterHandler(c => c.CurrentEvent, c => OnCurrentEventChanged(c.CurrentEvent))
				.RegisterHandler(c => c.CurrentEventClick, c => OnCurrentEventChanged(c.CurrentEvent));

			Markers = new Controller[2];
			Markers[0] = M1 = new Controller("M1");
			Markers[1] = M2 = new Controller("M2");

			_bond = new Bond(M1, M2);
			Bonds = new Bond[] { this._bond };

			// LoadSpan later records the spacing with SetCurrentLockDistance once both markers are
			// placed.
			_bond.IsEnabled = BondsEnabled;
			_bond.IsPushing = true;
			_bond.IsLocked = true;


			// Tracks each marker's Value, so dragging either one refreshes M1Len and M2Len.
			this._controllersObserver = new CollectionTracker<Controller>(Markers)
			   .WatchItemPropertyChangeNotifyPerItem(c => c.Value, c => UpdateParams());
		}

		protected override void UpdateParams()
		{
			// Skips while either marker or this view model is mid-update, or while no Document is
			// set. LoadSpan calls this again once its guard is released.
			if (M1.SeaseUpdating || M2.SeaseUpdating)
				return;

			if (SeaseUpdating)
				return;

			if (Document == null)
				return;

			// Each marker goes through NormToTrace to an Owt value, then through the SorTrace
			// Norm-to-Kilometer transform into a Len.
			var m = Document.ActiveTrace.NormToTrace;
			var m1Len = (Owt)m.TransformX(M1);
			var m2Len = (Owt)m.TransformX(M2);
			var mm = Document.ActiveTrace.SorTrace.GetTransform(Space.Norm, Space.Kilometer);
			this.M1Len = (Len)mm.TransformX((double)m1Len);
			this.M2Len = (Len)mm.TransformX((double)m2Len);
		}

		/// <inheritdoc />
		public override DocumentViewModel Document
		{
			get
			{
				return base.Document;
			}
			set
			{
				base.Document = value;
				_eventsTableObserver.Value = value.EventsTable;
			}
		}

		private void OnCurrentEventChanged(int currentEvent)
		{
			if (currentEvent == -1)
			{
				return;
			}

			// Unlike the splitter view, there is no span check, so any valid event moves the
			// markers.
			if (Document.ActiveMarkersVm != this)
			{
				Activate();
			}

			LoadSpan(currentEvent);
		}

		/// <inheritdoc />
		protected override void OnActivate()
		{
			var i = Document.EventsTable.CurrentEvent;
			if (i != -1)
			{
				LoadSpan(i);
			}
		}

		private void LoadSpan(int i)
		{
			var events = Document.Metainfo.KeyEventsProvider.KeyEvents;
			if ((i >= events.Count) || (i < 0))
			{
				return;
			}

			var ev = events[i];
			// Bonds are switched off while both markers are placed and the lock distance is taken,
			// then switched back on.
			BondsEnabled = false;

			var toNorm = Document.MetaTrace.EventsToNorm;
			var toMeters = Document.MetaTrace.SorTrace.GetTransform(Space.Kilometer, Space.Meter);

			using (SeaseUpdating.Set())
			{
				M1.Value = SorMath.TransformX(toNorm, ev.EventPropagationTime);
				// ReSharper disable once PossibleInvalidOperationException
				M2.Value = SorMath.TransformX(toNorm, ev.EventPropagationTime + toMeters.TransformX(_spanDistanceKm));
				_bond.SetCurrentLockDistance();
			}

			BondsEnabled = true;
			UpdateParams();
		}
	}
}
