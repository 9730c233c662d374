/*
 * Presents one SOR trace file as an editable document: the constructor builds a trace view model
 * from the file node's data and keeps its normalization transforms and the document's vertical
 * offset and current event in step with it through subscriptions. Saving, inserting and deleting
 * events all follow the same pattern: while updates on the key event collection are suspended, the
 * event is rebuilt by EventCalculator, a MarkersCorrector adjusts neighbouring markers, and the
 * span is synced before a removal or after an insertion. Edits that touch the last event can
 * prompt the user to set the end-of-fiber splice loss. Analysis and shoulder repairs run through
 * the files panel's exception handler and mark the node dirty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using FiberizerWeb.Abstract;
using FiberizerWeb.DocumentManagement;
using FiberizerWeb.InputModes;
using FiberizerWeb.ViewModels;
using FiberizerWeb.ViewModels.Dialogs;
using FiberizerWeb.ViewModels.Files;
using FiberizerWeb.ViewModels.VScout;
using Languages;
using Brasazo.FiberizerModel.Extensions;
using Brasazo.FiberizerModel.Utils;
using Brasazo.PortableGeometry;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using Brasazo.SorExaminer.DocumentManagement;
using Brasazo.SorExaminer.DomainModel.Sor;
using Brasazo.SorExaminer.EventsTable;
using SchemeEditorShared.V2;
using SchemeEditorShared.V2.Util;

namespace FiberizerWeb.DocumentManagement.Documents
{
	public class SingleTraceDocumentViewModel : DocumentViewModel
	{
		private readonly SorFileViewModel _node;
		private CompositionObserver<Brasazo.SorExaminer.TraceViewModel> _observer;
		private readonly Brasazo.SorExaminer.TraceViewModel _trace;

		public override Brasazo.SorExaminer.TraceViewModel MetaTrace
		{
			get { return _trace; }
		}

		public static SingleTraceDocumentViewModel Create(SorFileViewModel node, bool skipInputContextCreating = false)
		{
			var viewModel = new SingleTraceDocumentViewModel(node, skipInputContextCreating);
			return viewModel;
		}

		/// <summary>
		/// Holds the transform-change subscriptions created in the constructor, so they live as
		/// long as this document.
		/// </summary>
		public readonly Brasazo.SharedCommons.Miscellanea.Components Components = new Brasazo.SharedCommons.Miscellanea.Components();


		#region Ctor

		private SingleTraceDocumentViewModel(SorFileViewModel node, bool skipInputContextCreating)
			: base(node, node, new SorFileProperties(node),
				new SorFileSummary(node, IoC.Get<INotifyOtdrThresholdChecker>()), new SorFileAnalysis(node))
		{
			_node = node;
			_skipInputContextCreating = skipInputContextCreating;
			_trace = new Brasazo.SorExaminer.TraceViewModel(_node.Data, _node, IoC.Get<INotifyOtdrThresholdChecker>());
			SetTraces(_trace);

			// When the trace-to-OWT transform changes, events are mapped straight from OWT to
			// normalized space, while trace points chain trace-to-OWT with OWT-to-normalized.
			Components.Add(_node.Data.SubscribeTransormChangedWithAction(Space.Trace, Space.Owt,
				() =>
				{
					var owtToNorm = _node.Data.GetOwtToNorm();
					var traceToOwt = _node.Data.GetTransform(Space.Trace, Space.Owt);
					_trace.EventsToNorm = owtToNorm;
					_trace.TraceToNorm = traceToOwt * owtToNorm;
				}));

			// The measurable area works in meters, so its transform is built as meters-to-OWT
			// followed by OWT-to-normalized.
			Components.Add(_node.Data.SubscribeTransormChangedWithAction(Space.Trace, Space.Meter,
				() =>
				{
					var metersToNorm = _node.Data.GetTransform(Space.Meter, Space.Owt) * _node.Data.GetOwtToNorm();
					base.SetMeasurableAreaTransformations(metersToNorm);
				}));

			// Forwards trace changes one way into the document and events table;
			// OnCurrentEventChanged carries the current event back the other way.
			_observer = new CompositionObserver<Brasazo.SorExaminer.TraceViewModel>(_trace)
				.RegisterHandler(t => t.VerticalOffset, t => { VerticalOffset = t.NormalizedVerticalOffset; })
				.RegisterHandler(t => t.CurrentEvent, t => { EventsTable.CurrentEvent = t.CurrentEvent; })
				.RegisterHandler(t => t.CurrentEventClick, t => { EventsTable.NotifyCurrentEventClick(); });

			// The observer handlers react only to later changes, so the starting offset is copied
			// here.
			VerticalOffset = _trace.NormalizedVerticalOffset;
		}

		/// <summary>
		/// Converts the normalized markers to event space, rebuilds event i from them, and returns
		/// the event's index after the edit, which can differ from i.
		/// </summary>
		public override async Task<int> SaveEvent(int i, double[] markers)
		{
			EventsCollection events = _node.Data.KeyEvents;

			// Pass the scope to all additional procedures for not
			// updating events and spans before complete all inner processes

			int insertIndex;

			using (events.SuspendUpdates())
			{
				// calculate from params
				var correctorBeforeModify = new MarkersCorrector(events);

				var newMarkersOwt = NormToEvents(_trace, markers);
				// If the new markers move the event to another position, the edit is handled as a
				// delete followed by an insert, so the corrector and the span see both steps.
				bool insertionRequired = correctorBeforeModify.IsEptIndexWillChange(i, newMarkersOwt);

				if (insertionRequired)
				{
					correctorBeforeModify.BeforeDeleting(i);
					_node.Data.Span.SyncBeforeDeleteEvent(i);
				}

				MyEvent newEvent = EventCalculator.Modify(events[i], _node.Data, newMarkersOwt);
				events[i] = newEvent;
				// The collection can place the modified event at a different index, so its
				// position is looked up again instead of reusing i.
				insertIndex = events.IndexOf(newEvent);

				if (insertionRequired)
				{
					correctorBeforeModify
						.AfterInsert(insertIndex)
						.RecalculateAffected(_node.Data);
					_node.Data.Span.SyncAfterInsertEvent(insertIndex);
				}
				else
				{
					correctorBeforeModify
						.AfterMarkersChanged(insertIndex)
						.RecalculateAffected(_node.Data);
				}

				// Runs after the span has been synced for any move, so the span begin reflects the
				// final event order.
				_node.Data.Span.UpdateSpanBegin();

				correctorBeforeModify
					.CorrectShouldersForMergedEvents()
					.RecalculateAffected(_node.Data);


				// other
				_node.IsDirty = true;

				// The prompt is needed if the event either was last before the edit or is last
				// after it.
				if (insertIndex == events.Count - 1 || i == events.Count - 1)
				{
					// Awaited inside the using block, so updates stay suspended while the dialog
					// is open.
					await AskAdjustLastMarker();
				}
			}

			EventsTable.UpdateEventsTable();
			return insertIndex;
		}

		/// <summary>
		/// Looks at the final merged group of events; if every event in it already counts as M3/M4
		/// at the end of the fiber, nothing is asked, otherwise a yes answer sets the end-of-fiber
		/// splice loss on the whole group.
		/// </summary>
		private async Task AskAdjustLastMarker()
		{
			List<MyEvent> mergedEvents = _node.Data.KeyEvents.ToMergedEvents().Last();
			bool isLastEventM3M4 = mergedEvents.All(x => EventCalculator.IsM3M4AtTheEndOfFiber(_node.Data, x));
			
			if (isLastEventM3M4) return;
			
			if (await IoC.Get<Fiberizer.Common.IMessageBoxService>().AskYesNoAsync(Strings.IDS_SaveMarkerAsk, Strings.IDS_Save_marker))
				EventCalculator.SetEndOfFiberSpliceLoss(_node.Data, mergedEvents);
		}

		public override async Task<int> InsertEvent(double[] markers)
		{
			var events = _node.Data.KeyEvents;

			using (events.SuspendUpdates())
			{
				// New events are flagged as added by the user, then positioned by the collection
				// itself, so their index is read back after Add.
				var newEvent = EventCalculator.CreateEvent(_node.Data, NormToEvents(_trace, markers));

				newEvent.IsAdded = true;
				newEvent.IsAddedByUser = true;

				events.Add(newEvent);
				var insertIndex = events.IndexOf(newEvent);

				var corrector = new MarkersCorrector(_node.Data.KeyEvents)
					.AfterInsert(insertIndex)
					.RecalculateAffected(_node.Data);

				_node.Data.Span.SyncAfterInsertEvent(insertIndex);

				corrector
					.CorrectShouldersForMergedEvents()
					.RecalculateAffected(_node.Data);

				_node.IsDirty = true;

				if (insertIndex == events.Count - 1)
				{
					await AskAdjustLastMarker();
				}

				EventsTable.UpdateEventsTable();
				return insertIndex;
			}
		}

		/// <summary>
		/// Must run while the event is still in the collection, because the corrector and the span
		/// sync both look it up by its index before removal.
		/// </summary>
		public override void CorrectShouldersBeforeDeleting(int deleteEventIndex)
		{
			new MarkersCorrector(_node.Data.KeyEvents)
				.BeforeDeleting(deleteEventIndex)
				.RecalculateAffected(_node.Data);

			_node.Data.Span.SyncBeforeDeleteEvent(deleteEventIndex);
		}

		/// <summary>
		/// After removal, Count equals the deleted index only when the deleted event was the last
		/// one, e.g. deleting index 4 of 5 leaves Count 4.
		/// </summary>
		public override async Task CorrectShouldersAfterDeleting(int deleteEventIndex)
		{
			if (deleteEventIndex == _node.Data.KeyEvents.Count)
				await AskAdjustLastMarker();
		}

		protected override void OnCurrentEventChanged()
		{
			_trace.CurrentEvent = EventsTable.CurrentEvent;
		}

		/// <summary>
		/// Shows the analysis settings dialog; only on OK does it re-analyze the node, reload the
		/// active trace and publish the "Points" message.
		/// </summary>
		public async Task Analyze()
		{
			var analyzeSettingsVm = new AnalyzeSettingsDialogViewModel(UserCloudSettings, null);
			await IoC.Get<IWindowManager>().ShowDialogAsync(analyzeSettingsVm);

			if (analyzeSettingsVm.IsOkPressed)
			{
				await IoC.Get<FilesPanelViewModel>().ExceptionHandler.RunSafely(BusyIndicatorState.Analysing,
					async () =>
					{
						await _node.Analyze(analyzeSettingsVm.GetSettings());
						ActiveTrace.ReloadData();
						await IoC.Get<IEventAggregator>().PublishOnUIThreadAsync("Points");
					});
			}
		}

		public async Task CheckFixShoulders()
		{
			if (!_node.Data.KeyEvents.HasEmptyShoulders())
				return;

			if (await IoC.Get<Fiberizer.Common.IMessageBoxService>().AskYesNoAsync(
				Strings.IDS_MarkersIncorrectAsk,
				Strings.IDS_Markers_are_incorrect))
			{
				await IoC.Get<FilesPanelViewModel>().ExceptionHandler.RunSafely(
					BusyIndicatorState.Analysing,
					async () => FixShoulders());
			}
		}

		public async Task CheckFixMergedEventShoulders()
		{
			if (!_node.Data.KeyEvents.HaveMergedEventsWrongShoulder())
				return;

			if (await IoC.Get<Fiberizer.Common.IMessageBoxService>().AskYesNoAsync(
				Strings.IDS_MarkersIncorrectAsk,
				Strings.IDS_Markers_are_incorrect))
			{
				await IoC.Get<FilesPanelViewModel>().ExceptionHandler.RunSafely(
					BusyIndicatorState.Analysing,
					async () =>
					{
						new MarkersCorrector(_node.Data.KeyEvents)
							.CorrectShouldersForMergedEvents()
							.RecalculateAffected(_node.Data);
						_node.IsDirty = true;
						EventsTable.UpdateEventsTable();
					});
			}
		}

		/// <summary>
		/// Rebuilds every event's markers from its propagation time when any event has empty
		/// shoulders.
		/// </summary>
		private void FixShoulders()
		{
			var sor = _node.Data;

			// Checked again so that a direct call is a no-op when all shoulders are already set.
			if (!sor.KeyEvents.HasEmptyShoulders())
				return;

			Brasazo.PortableGeometry.Matrix owtToDist = sor.GetTransform(Space.Owt, Space.Meter);
			Brasazo.PortableGeometry.Matrix distToOwt = sor.GetTransform(Space.Meter, Space.Owt);

			// Marker positions are computed in meters from each event's propagation time, in
			// KeyEvents order, so MarkersLocations[i] matches KeyEvents[i].
			var markers = sor.KeyEvents.Select(x => (double)owtToDist.TransformX(x.EventPropagationTime)).ToList();
			var corrector = new EventMarkersGetter(markers, sor.GetM2M4Delta(), sor.GetM3Delta(), 0);

			for (int i = 0; i < corrector.MarkersLocations.Count; i++)
			{
				if (sor.KeyEvents[i].LossMeasurementTechnique == LossMeasurementTechnique.OneMarker)
				{
					// For one-marker events the outer markers are collapsed onto the inner ones:
					// marker 0 takes marker 1's position and marker 4 takes marker 3's.
					corrector.MarkersLocations[i][0] = corrector.MarkersLocations[i][1];
					corrector.MarkersLocations[i][4] = corrector.MarkersLocations[i][3];
				}

				// Converts the marker positions from meters back to OWT, the space
				// EventCalculator.Modify takes.
				var distMarkers = corrector.MarkersLocations[i].Select(km => distToOwt.TransformX((Owt)km)).ToArray();

				MyEvent newEvent = EventCalculator.Modify(sor.KeyEvents[i], sor, distMarkers);
				sor.KeyEvents[i] = newEvent;
			}

			_node.IsDirty = true;
		}

		#endregion
	}
}
