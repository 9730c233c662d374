/*
 * Lets the user pick a splitter event inside a span using three markers: A and B sit at the span's
 * begin and end, and S sits on the chosen key event. Setting Document connects its events table to
 * an observer, builds the list of selectable indices and places A and B. After that, each change
 * of the table's current event activates this view model and moves S through LoadEvent. Document
 * must be set before any event arrives, because every handler reads it.
 */
using System.Collections.Generic;
using System.Linq;
using System;

using Brasazo.FiberizerModel.Utils;
using Brasazo.SorExaminer.DomainModel.Sor;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using FiberizerWeb.AbstractUi.Markers;
using FiberizerWeb.InputModes.Base;
using Brasazo.PortableGeometry.Extensions;
using FiberizerWeb.DocumentManagement.Documents;

namespace Brasazo.SorExaminer.InputModes
{
	public class SelectSplitterMarkerViewModel : MarkersViewModel
	{
		/// <summary>
		/// Watches the events table assigned in the Document setter. Both CurrentEvent and
		/// CurrentEventClick go to OnCurrentEventChanged, so clicking the row that is already
		/// current still reloads it.
		/// </summary>
		private readonly CompositionObserver<EventsTableViewModel> _eventsTableObserver;
		private CollectionTracker<Controller> _controllersObserver;
		private int _splitterIndex;
		private List<IndexItem> _indexItems;
		public Controller A { get; set; }
		public Controller S { get; set; }
		public Controller B { get; set; }
		public int SplitterIndex
		{
			get
			{
				return _splitterIndex;
			}
			set
			{
				_splitterIndex = value;
				NotifyOfPropertyChange(() => SplitterIndex);
				// SelectedIndexItem reads the same field, so both bindings are refreshed together.
				NotifyOfPropertyChange(() => SelectedIndexItem);
			}
		}
		public int SelectedIndexItem
		{
			get
			{
				return _splitterIndex;
			}
			set
			{
				// The setter stores nothing itself. It changes the table's current event, which
				// the observer routes through OnCurrentEventChanged and LoadEvent back into
				// SplitterIndex. An event outside the span is dropped on that path, so the getter
				// keeps the old index.
				Document.EventsTable.CurrentEvent = value;
			}
		}
		public List<IndexItem> IndexItems
		{
			get { return _indexItems; }
			set
			{
				// List does not override Equals, so this is a reference check: a newly built list
				// with identical contents still notifies.
				if (Equals(value, _indexItems))
				{
					return;
				}

				this._indexItems = value;
				NotifyOfPropertyChange(() => IndexItems);
			}
		}

		public class IndexItem
		{
			public int Index { get; set; }
			public bool IsEnabled { get; set; }

			public IndexItem(int index, bool isEnabled)
			{
				Index = index;
				IsEnabled = isEnabled;
			}
		}

		public SelectSplitterMarkerViewModel()
		{
			this._eventsTableObserver = new CompositionObserver<EventsTableViewModel>()
				.RegisterHandler(c => c.CurrentEvent, c => OnCurrentEventChanged(c.CurrentEvent))
				.RegisterHandler(c => c.CurrentEventClick, c => OnCurrentEventChanged(c.CurrentEvent));

			Markers = new Controller[3];
			Markers[0] = A = new Controller("A");
			Markers[1] = S = new Controller("S");
			Markers[2] = B = new Controller("B");

			A.SeaseUpdating.Set();
			S.SeaseUpdating.Set();
			B.SeaseUpdating.Set();

			// No Bond links A, S and B, so each marker moves on its own.
			Bonds = new Bond[0];
		}

		/// <inheritdoc />
		protected override void UpdateParams()
		{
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

				// value must be non-null, since EventsTable and Metainfo are read from it at once.
				_eventsTableObserver.Value = value.EventsTable;

				// Each key event becomes an IndexItem that is enabled only if the span contains
				// it. For example, key events 0 to 4 with a span holding 1 to 3 give items 0 and 4
				// disabled.
				IndexItems = Document.Metainfo.KeyEventsProvider.KeyEvents.Select(
					x => new IndexItem(x.Index, Document.Metainfo.KeyEventsProvider.Span.HasEvent(x.Index))).ToList();

				// The span's begin and end OWT values are mapped through EventsToNorm into the
				// normalized coordinate the markers use.
				A.Value = (SorMath.TransformX(Document.MetaTrace.EventsToNorm, (Owt)Document.Metainfo.KeyEventsProvider.Span.GetBeginOwt()));
				B.Value = SorMath.TransformX(Document.MetaTrace.EventsToNorm, (Owt)Document.Metainfo.KeyEventsProvider.Span.GetEndOwt());
			}
		}

		private void OnCurrentEventChanged(int currentEvent)
		{
			// -1 means no event is current.
			if (currentEvent == -1)
			{
				return;
			}

			// Events outside the span are ignored here, so S can only land on an enabled
			// IndexItem.
			if (!Document.Metainfo.KeyEventsProvider.Span.HasEvent(currentEvent))  // spanmarkers viewmodel is not target
			{
				return;
			}
			
			if (Document.ActiveMarkersVm != this)
			{
				Activate();
			}

			LoadEvent(currentEvent);
		}

		/// <inheritdoc />
		protected override void OnActivate()
		{
			var i = Document.EventsTable.CurrentEvent;
			if (i != -1)
			{
				LoadEvent(i);
			}
		}

		private void LoadEvent(int i)
		{
			var events = Document.Metainfo.KeyEventsProvider.KeyEvents;

			// An out-of-range index leaves S and SplitterIndex unchanged.
			if ((i >= events.Count) || (i < 0))
			{
				return;
			}

			var ev = events[i];

			var matrix = Document.MetaTrace.EventsToNorm;

			// S and SplitterIndex change inside the SeaseUpdating scope, and UpdateParams, which
			// is empty here, runs after the scope closes.
			using (SeaseUpdating.Set())
			{
				// ReSharper disable once PossibleInvalidOperationException
				S.Value = SorMath.TransformX(matrix, ev.EventPropagationTime);
				SplitterIndex = i;
			}
			UpdateParams();
		}
	}
}
