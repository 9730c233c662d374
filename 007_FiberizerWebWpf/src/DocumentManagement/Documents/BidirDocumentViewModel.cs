/*
 * Presents two SOR traces of one fiber, measured from opposite ends, as a single bidirectional
 * document, with the second trace drawn green and mirrored onto the first trace's axis. Update
 * builds the normalized transforms for both traces from the providers in the current meta, and it
 * runs again whenever those providers' transforms or the meta itself change. Viewport changes on
 * the first trace drive Synch, which, when zoomed in with centering on, shifts one trace
 * vertically so both line up on screen. Event edits are applied to deep clones of both SOR
 * datasets, with the second receiving reversed markers, and then merged into a single averaged
 * meta event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Caliburn.Micro;
using Brasazo.FiberizerModel.Utils;
using FiberizerWeb.ViewModels.Files;
using Brasazo.FiberizerModel;
using Brasazo.PortableGeometry;
using Brasazo.PortableGeometry.Extensions;
using Brasazo.SharedCommons.Lists;
using Brasazo.SharedCommons.Miscellanea;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using Brasazo.SorExaminer;
using Brasazo.SorExaminer.ChartViewModelFactory;
using Brasazo.SorExaminer.DocumentManagement;
using Brasazo.SorExaminer.DomainModel;
using Brasazo.SorExaminer.DomainModel.Sor;
using Brasazo.SorExaminer.EventsTable;
using Rect = Brasazo.PortableGeometry.Rect;
using Matrix = Brasazo.PortableGeometry.Matrix;
using Vector2 = SharpDX.Vector2;

namespace FiberizerWeb.DocumentManagement.Documents
{
	public class BidirDocumentViewModel : DocumentViewModel
	{
		/// <summary>
		/// Starts true; while set, Synch aligns the two traces' offsets and
		/// ResetZoomAndVerticalOffset also resets the vertical offset.
		/// </summary>
		private bool _isCentering = true;
		/// <summary>
		/// Normalized X limits written by Update from the ends of the two traces, and used by Synch
		/// to clamp the viewport horizontally.
		/// </summary>
		private double _leftBound;
		private double _rightBound;
		private readonly SorFileViewModel _firstSorFileViewModel;
		private readonly SorFileViewModel _secondSorFileViewModel;
		private readonly TraceViewModel _firstTrace;
		private readonly TraceViewModel _secondTrace;
		private readonly BidirFileViewModel _metainfo;
		private readonly Components _components = new Components();
		/// <summary>
		/// Set when Synch sees a zoomed viewport, so that the next full-height viewport resets both
		/// offsets to zero only once.
		/// </summary>
		private bool _wasOnSyncMode;
		private CompositionObserver<TraceViewModel> _observerFirst;
		private CompositionObserver<TraceViewModel> _observerSecond;
		private CompositionObserver<BidirFileViewModel> _observedMeta;

		public override TraceViewModel MetaTrace
		{
			get { return _firstTrace; }
		}

		/// <summary>
		/// A new array is built on every read, so after the meta is replaced each trace is paired
		/// with the provider from the new meta.
		/// </summary>
		public override IEnumerable<Tuple<TraceViewModel, ISpaceTrasnformationProvider>> KeyEventsProviders
		{
			get
			{
				return new[]
				{
					Tuple.Create(_firstTrace, _metainfo.Meta.FirstProvider),
					Tuple.Create(_secondTrace, _metainfo.Meta.SecondProvider)
				};
			}
		}

		public bool IsCentering
		{
			get { return _isCentering; }
			set
			{
				if (_isCentering == value) return;
				_isCentering = value;
				Synch(_firstTrace.ViewPort);
				NotifyOfPropertyChange(() => IsCentering);
			}
		}

		public override ISpaceTrasnformationProvider ActiveProvider
		{
			// Single throws if ActiveTrace is neither of the two traces of this document.
			get { return KeyEventsProviders.Single(p => p.Item1 == ActiveTrace).Item2; }
		}

		/// <summary>
		/// The order matters: both traces must exist and be set before Update writes their
		/// transforms, and Update runs once here so the transforms are ready before any observer
		/// handler can call Synch.
		/// </summary>
		public BidirDocumentViewModel(BidirFileViewModel metainfo) : base(metainfo, metainfo, new BidirProperties(metainfo))
		{
			if (metainfo == null) throw new ArgumentNullException("metainfo");
			_metainfo = metainfo;
			_firstSorFileViewModel = metainfo.First;
			_secondSorFileViewModel = metainfo.Second;
			// One threshold checker is shared by both traces.
			INotifyOtdrThresholdChecker comparer = IoC.Get<INotifyOtdrThresholdChecker>();
            _firstTrace = new TraceViewModel(_firstSorFileViewModel.Data, _firstSorFileViewModel, comparer) { IgnoreSorSettingsChanges = true};
			_secondTrace = new TraceViewModel(_secondSorFileViewModel.Data, _secondSorFileViewModel, comparer,true) { IgnoreSorSettingsChanges = true};
			_secondTrace.TraceColor = Colors.Green;
			SetTraces(_firstTrace, _secondTrace);
			// Re-runs Update whenever either provider's OW-to-ML transform changes.
			_components.Add(_metainfo.Meta.FirstProvider.SubscribeTransormChanged(Space.OW, Space.ML, Update));
			_components.Add(_metainfo.Meta.SecondProvider.SubscribeTransormChanged(Space.OW, Space.ML, Update));
			Update();
			// The document's VerticalOffset follows the first trace only, and only the first
			// trace's viewport triggers Synch; current-event changes from either trace go to
			// LoadManyTracesSelectedEvent.
			_observerFirst = _firstTrace.TrackProp().RegisterHandler(t => t.VerticalOffset,
					t => { VerticalOffset = t.NormalizedVerticalOffset; })
					.RegisterHandler(t => t.ViewPort, t => Synch(t.ViewPort))
					.RegisterHandler(t => t.CurrentEvent, LoadManyTracesSelectedEvent);
			_observerSecond = _secondTrace.TrackProp().RegisterHandler(t => t.CurrentEvent, LoadManyTracesSelectedEvent);
            // Replacing Meta swaps the providers, so the subscriptions are rebuilt in UpdateMeta.
            _observedMeta = _metainfo.TrackProp().RegisterHandler(t => t.Meta, t => UpdateMeta());
		}

		private void UpdateMeta()
		{
			// Removes the subscriptions held for the previous meta's providers before adding ones
			// for the new providers, so Update is not tied to stale providers.
			_components.Clear();
			_components.Add(_metainfo.Meta.FirstProvider.SubscribeTransormChanged(Space.OW, Space.ML, Update));
			_components.Add(_metainfo.Meta.SecondProvider.SubscribeTransormChanged(Space.OW, Space.ML, Update));
			Update();
		}

		public override bool ShouldShowTracesTab
		{
			get { return true; }
		}

		public Visibility ReAnalyseVisibility
		{
			// Visible only while editing; OnIsEditingChange raises the change notification for it.
			get { return !IsEditing ? Visibility.Collapsed : Visibility.Visible; }
		}

		protected override void OnIsEditingChange()
		{
			base.OnIsEditingChange();
			NotifyOfPropertyChange("ReAnalyseVisibility");
		}

		public override void ResetZoomAndVerticalOffset()
		{
			ResetZoom();
			if (IsCentering) ResetVerticalOffset();
		}

		public void ReAnalyse()
		{
			_metainfo.ReAnalyse();
		}


		/// <summary>
		/// Event positions live in EV space and raw samples in OW space, so each trace needs two
		/// transforms into the shared normalized space. In each composer, entry 0 is built from
		/// OW-to-EV and becomes TraceToNorm; the duplicated entry 1 starts as identity and becomes
		/// EventsToNorm.
		/// </summary>
		private void Update()
		{
			BidirData data = _metainfo.Meta;
			double lastEvent = data.FirstProvider.GetTransform(Space.EV, Space.ML).TransformX(GetEndOfTrace(_firstSorFileViewModel.Data));
			double beforeFirst = data.SecondProvider.GetTransform(Space.EV, Space.ML).TransformX(GetEndOfTrace(_secondSorFileViewModel.Data));

			Rect first = data.FirstProvider.GetEnvelope(Space.EV);
			Rect second = data.SecondProvider.GetEnvelope(Space.EV);

			var union = Rect.Union(first, second);
			// Each rectangle keeps its own horizontal extent but takes the union's vertical
			// extent, so both traces share one vertical scale.
			first = new Rect(first.X, union.Y, first.Width, union.Height);
			second = new Rect(second.X, union.Y, second.Width, union.Height);

			AreaComposer firstRegion = new AreaComposer(first, data.FirstProvider.GetTransform(Space.OW, Space.EV))
			.DuplicateLast().SetLastTransformation(Matrix.Identity)
			.Transform(data.FirstProvider.GetTransform(Space.EV, Space.ML))
			.FlipVertical();

			double firstLength = data.First.Span.GetEndLen();
			AreaComposer secondRegion = new AreaComposer(second, data.SecondProvider.GetTransform(Space.OW, Space.EV))
			.DuplicateLast().SetLastTransformation(Matrix.Identity)
			.Transform(data.SecondProvider.GetTransform(Space.EV, Space.ML))
			.FlipVertical()
			.FlipHorizontal(firstLength);

			// Normalizing both regions against the same union bounds makes one normalized viewport
			// cover matching areas of both traces.
			Rect bounds = Rect.Union(firstRegion.Bounds, secondRegion.Bounds);
			firstRegion.FromRectToNorm(bounds);
			secondRegion.FromRectToNorm(bounds);

			_firstTrace.TraceToNorm = firstRegion[0].Transformation;
			_firstTrace.EventsToNorm = firstRegion[1].Transformation;
			_secondTrace.TraceToNorm = secondRegion[0].Transformation;
			_secondTrace.EventsToNorm = secondRegion[1].Transformation;

			// Measurements on the measurable area follow the first trace's events space.
			SetMeasurableAreaTransformations(data.FirstProvider.GetTransform(Space.ML, Space.EV) * _firstTrace.EventsToNorm);
			// The end of each trace is mapped into normalized X; Synch passes these values to
			// ClampHorizontally.
			_rightBound = _firstTrace.EventsToNorm.TransformX((Owt)lastEvent);
			_leftBound = _secondTrace.EventsToNorm.TransformX((Owt)beforeFirst);
		}

		public void SynchAtStart()
		{
			Synch(_firstTrace.ViewPort);
		}

		/// <summary>
		/// Vector2 is a struct, so the offset is subtracted from a copy and Points stays unchanged;
		/// the test uses the positions as drawn. An empty Points list gives false.
		/// </summary>
		private bool IsTraceOnScreen(Rect screen, TraceViewModel trace)
		{
			return trace.Points.Any(p =>
			{
				p.Y -= (float)trace.VerticalOffset;
				return screen.Contains(p);
			});
		}

		/// <summary>
		/// True means the first trace is the anchor and the second is moved. When both are visible,
		/// the trace whose average is nearer the viewport centre wins, e.g. deltas 0.1 and 0.3 give
		/// true; when only the second is visible it gives false; otherwise true.
		/// </summary>
		private bool CorrectByFirst(bool firstOnScreen, bool secondOnScreen, double firstCenterDelta, double secondCenterDelta)
		{
			if (firstOnScreen && secondOnScreen)
				return firstCenterDelta <= secondCenterDelta;
			if (secondOnScreen)
				return false;
			return true;

		}

		/// <summary>
		/// A viewport taller than 0.9 counts as unzoomed, e.g. height 0.95 returns here, resetting
		/// both offsets once after a zoomed phase if centering is on.
		/// </summary>
		private void Synch(Rect viewPort)
		{
			if (viewPort.Height > (1 - 0.1))
			{
				if (IsCentering && _wasOnSyncMode)
				{
					_firstTrace.VerticalOffset = 0;
					_secondTrace.VerticalOffset = 0;
					_wasOnSyncMode = false;
				}
				return;
			}
			_wasOnSyncMode = true;
			if (IsCentering)
			{
				// The clamped normalized viewport is mapped separately into each trace's own
				// coordinates through its NormToTrace.
				viewPort = viewPort.ClampHorizontally(_rightBound, _leftBound);
				Rect firstScreen = _firstTrace.NormToTrace.Transform(viewPort);
				Rect secondScreen = _secondTrace.NormToTrace.Transform(viewPort);
				bool firstOnScreen = IsTraceOnScreen(firstScreen, _firstTrace);
				bool secondOnScreen = IsTraceOnScreen(secondScreen, _secondTrace);
				// Trace ends in OW space cap the sample windows, so the averages never include
				// points beyond the end of a trace.
				double firstEnd = _firstTrace.SorTrace.GetTransform(Space.EV, Space.OW).TransformX(GetEndOfTrace(_firstSorFileViewModel.Data));
				double secondEnd = _secondTrace.SorTrace.GetTransform(Space.EV, Space.OW).TransformX(GetEndOfTrace(_secondSorFileViewModel.Data));
				// The first trace is sampled over the left half of its screen rect and the second
				// over the right half. For example, with Left 100, Width 40 and end 110, the first
				// window becomes 100..110 instead of 100..120.
				IEnumerable<Vector2> first = BinarySearchUtils.InRange(_firstTrace.Points, Math.Min(firstScreen.Left, firstEnd),
					Math.Min(firstScreen.Left + firstScreen.Width * 0.5, firstEnd), false, p => p.X);
				IEnumerable<Vector2> second = BinarySearchUtils.InRange(_secondTrace.Points, Math.Min(secondScreen.Right - secondScreen.Width * 0.5, secondEnd),
					Math.Min(secondScreen.Right, secondEnd), false, p => p.X);
				// Nothing to align if neither trace is visible or if either window holds no
				// points.
				if ((!firstOnScreen && !secondOnScreen) || !first.Any() || !second.Any())
					return;
				float t1 = first.Average(p => p.Y);
				float t2 = second.Average(p => p.Y);

				// Setting the second offset to t2 - t1 + first offset makes t2 - offset2 equal t1
				// - offset1, so both window averages are drawn at the same height; the else branch
				// is the mirror case.
				if (CorrectByFirst(firstOnScreen, secondOnScreen,
					Math.Abs(viewPort.Center().Y - _firstTrace.TraceToNorm.TransformY(t1)),
					Math.Abs(viewPort.Center().Y - _secondTrace.TraceToNorm.TransformY(t2))))
					_secondTrace.VerticalOffset = t2 - t1 + _firstTrace.VerticalOffset;
				else
					_firstTrace.VerticalOffset = t1 - t2 + _secondTrace.VerticalOffset;
			}
			// Published on every zoomed call, even when centering is off.
			IoC.Get<IEventAggregator>().PublishOnUIThread("VerticalOffset");
		}

		private Owt GetEndOfTrace(SorData sor)
		{
			// With fewer than two key events, the end of the trace is taken as the last data point
			// converted to EV space; otherwise it is the last key event's time.
			if (sor.KeyEvents.Count < 2)
				return sor.GetTransform(Space.OW, Space.EV).TransformX(sor.DataPoints.MaxOwt);
			return sor.KeyEvents[sor.KeyEvents.Count - 1].EventPropagationTime;
		}

		/// <summary>
		/// Marks the target file dirty because its event data is rewritten in place.
		/// </summary>
		public void CopyFirstToSecond()
		{
			Copy(_firstSorFileViewModel.Data, _secondSorFileViewModel.Data);
			_secondSorFileViewModel.IsDirty = true;
		}

		public void CopySecondToFirst()
		{
			Copy(_secondSorFileViewModel.Data, _firstSorFileViewModel.Data);
			_firstSorFileViewModel.IsDirty = true;
		}

		public void Copy(SorData from, SorData to)
		{
			// Removes every event between the first and the last, keeping those two. If the source
			// has fewer than two events, the target is still left trimmed.
			while (to.KeyEvents.Count > 2)
				to.KeyEvents.RemoveAt(1);

			EventsCollection source = from.KeyEvents;
			if (source.Count < 2) return;
			Owt length = source[source.Count - 1].EventPropagationTime;

			// Reflects a source position into the target's direction and clamps it to the target's
			// EV range. For example, with length 10, 3 maps to 7 and 12 maps to -2, which is
			// clamped to 0.
			Func<Owt, Owt> reflect = x => SorMath.Clamp((Owt)0d, to.GetTransform(Space.OW, Space.EV).TransformX(to.DataPoints.MaxOwt), length - x);
			foreach (MyEvent ev in from.KeyEvents.Skip(1).Take(from.KeyEvents.Count - 2))
			{
				Owt[] converted = ev.MarkerLocations.Select(reflect).ToArray();
				// The source's markers are reversed and the middle slot takes the reflected event
				// time; converted[4] is not used.
				MyEvent newEvent = EventCalculator.CreateEvent(to, new[] { converted[3], converted[2], reflect(ev.EventPropagationTime), converted[1], converted[0] });
				newEvent.IsReflective = ev.IsReflective;
				newEvent.IsAddedByUser = ev.IsAddedByUser;
				newEvent.IsRelocatedByUser = ev.IsRelocatedByUser;
				to.KeyEvents.Add(newEvent);
			}
		}

		/// <summary>
		/// Builds a function that averages a first-trace position with a reflected second-trace
		/// position, e.g. length 10, x 3, y 6.8 gives (3 + 3.2) / 2 = 3.1. With checkEvents set, it
		/// also requires equal counts and every event to lie within max/100 of its mirrored
		/// counterpart. Both callers pass false, so only the check for at least two events applies
		/// to them.
		/// </summary>
		private static Func<Owt, Owt, Owt> Match(SorData first, SorData second, bool checkEvents)
		{
			EventsCollection fd = first.KeyEvents;
			EventsCollection sd = second.KeyEvents;


			if (checkEvents && fd.Count != sd.Count)
				throw new InvalidOperationException("Events count don't match");
			if (fd.Count < 2)
				throw new InvalidOperationException("There are less than 2 events");
			Owt length = fd[fd.Count - 1].EventPropagationTime - fd[0].EventPropagationTime;
			// Max is the shorter of the two trace ends in EV space, so averaged positions stay
			// inside both traces.
			Owt max = first.GetTransform(Space.OW, Space.EV).TransformX(first.DataPoints.MaxOwt).Min(second.GetTransform(Space.OW, Space.EV).TransformX(second.DataPoints.MaxOwt));
			Func<Owt, Owt> reflect = x => SorMath.Clamp((Owt)0d, max, length - x);
			if (checkEvents)
			{
				Owt threshold = max / 100;
				for (int i = 0; i < fd.Count; ++i)
					if (((fd[i].EventPropagationTime - reflect(sd[sd.Count - i - 1].EventPropagationTime)).Abs() > threshold))
						throw new InvalidOperationException("Event № " + i + " do not match each other");
			}
			return (x, y) => SorMath.Clamp((Owt)0d, max, (x + reflect(y)) / 2);
		}

		/// <summary>
		/// Numeric fields are plain means, flags are set if either side has them, and the comment
		/// comes from a unless it is null. The markers of b are first put into a's order so that
		/// each pair is averaged through avg.
		/// </summary>
		private MyEvent Merge(MyEvent a, MyEvent b, Func<Owt, Owt, Owt> avg)
		{
			MyEvent result = new MyEvent(avg(a.EventPropagationTime, b.EventPropagationTime))
			{
				EventReflectance = (a.EventReflectance + b.EventReflectance) / 2,
				LeadInFiberAttenuationCoefficient =
					(a.LeadInFiberAttenuationCoefficient + b.LeadInFiberAttenuationCoefficient) / 2,
				EventLoss = (a.EventLoss + b.EventLoss) / 2,
				IsReflective = a.IsReflective || b.IsReflective,
				IsAddedByUser = a.IsAddedByUser || b.IsAddedByUser,
                IsRelocatedByUser = a.IsRelocatedByUser || b.IsRelocatedByUser,
				IsClipped = a.IsClipped || b.IsClipped,
				Comment = a.Comment ?? b.Comment
			};
			FiveMarkersCollection transposed = TransposeMarkers(b.MarkerLocations);
			for (int i = 0; i < 5; ++i)
				result.MarkerLocations[i] = avg(a.MarkerLocations[i], transposed[i]);
			return result;
		}

		/// <summary>
		/// Swaps markers 0 and 3 and markers 1 and 2 while keeping marker 4; the array overload
		/// below instead reverses all five.
		/// </summary>
		public static FiveMarkersCollection TransposeMarkers(FiveMarkersCollection markers)
		{
			return new FiveMarkersCollection(new[] { markers[3], markers[2], markers[1], markers[0], markers[4] });
		}

		public static T[] TransposeMarkers<T>(T[] markers)
		{
			return new[] { markers[4], markers[3], markers[2], markers[1], markers[0] };
		}

		/// <summary>
		/// Edits apply to deep clones, so neither file's SorData changes; only the meta event at i
		/// is replaced. The same index i is used for the first clone, the second clone and the
		/// meta, and the second clone receives transposed markers.
		/// </summary>
		public override async Task<int> SaveEvent(int i, double[] markers)
		{
			SorData first = SorPersist.DeepClone(_firstSorFileViewModel.Data);
			SorData second = SorPersist.DeepClone(_secondSorFileViewModel.Data);
			int firstInd = SaveEvent(i, NormToEvents(_firstTrace, markers), first);
			int secondInd = SaveEvent(i, NormToEvents(_secondTrace, markers), second, true);

			Func<Owt, Owt, Owt> avg = Match(first, second, false);
			MyEvent merged = Merge(first.KeyEvents[firstInd], second.KeyEvents[secondInd], avg);
			// An event that was added earlier keeps its added state; any other event is flagged as
			// modified.
			if (_metainfo.Meta.KeyEvents[i].IsAdded)
				merged.IsAdded = true;
			else
				merged.IsModified = true;
			_metainfo.Meta.KeyEvents[i] = merged;
			_metainfo.IsDirty = true;
			return _metainfo.Meta.KeyEvents.IndexOf(merged);
		}

        /// <summary>
        /// Works like SaveEvent, but appends the merged event to the meta and returns the position
        /// IndexOf reports for it.
        /// </summary>
        public override async Task<int> InsertEvent(double[] markers)
        {
            SorData first = SorPersist.DeepClone(_firstSorFileViewModel.Data);
            SorData second = SorPersist.DeepClone(_secondSorFileViewModel.Data);

            MyEvent firstResult = InsertEvent(NormToEvents(_firstTrace, markers), first);
            MyEvent secondResult = InsertEvent(NormToEvents(_secondTrace, markers), second, true);

			Func<Owt, Owt, Owt> avg = Match(first, second, false);
			MyEvent merged = Merge(firstResult, secondResult, avg);
			merged.IsAdded = true;
			_metainfo.Meta.KeyEvents.Add(merged);
			_metainfo.IsDirty = true;
			merged.IsAdded = true;
			return _metainfo.Meta.KeyEvents.IndexOf(merged);
		}

		/// <summary>
		/// Changes the given SorData directly and flags the new event as added by the user.
		/// </summary>
		private MyEvent InsertEvent(Owt[] markers, SorData sor, bool transpose = false)
		{
			if (transpose)
				markers = TransposeMarkers(markers);
			MyEvent myEvent = EventCalculator.CreateEvent(sor, markers);
			myEvent.IsAddedByUser = true;
			sor.KeyEvents.Add(myEvent);
			return myEvent;
		}

		private static int SaveEvent(int i, Owt[] markers, SorData sor, bool transpose = false)
		{
			if (transpose)
				markers = TransposeMarkers(markers);
			// Replaces event i with the modified event and returns that event's Index.
			return (sor.KeyEvents[i] = EventCalculator.Modify(sor.KeyEvents[i], sor, markers)).Index;
		}

		/// <summary>
		/// Unlike SaveEvent, this writes into both files' own SorData. Both lookups finish before
		/// any change is made, so an ambiguous match on either side leaves both files untouched.
		/// The first file needs at least one key event for its length.
		/// </summary>
		public void CopyMetaToBoth(Owt[] markers)
		{
			double threshold = 1d;
            var firstMeta = _firstSorFileViewModel.Data.KeyEvents;
			Owt length = firstMeta[firstMeta.Count - 1].EventPropagationTime;
            var secondMeta = _secondSorFileViewModel.Data;
			Owt max = secondMeta.GetTransform(Space.OW, Space.EV).TransformX(secondMeta.DataPoints.MaxOwt);
			Func<Owt, Owt> reflect = x => SorMath.Clamp((Owt)0d, max, length - x);
            // Marker 2 is the event position used for matching; the second file matches on its
            // reflected value.
            Owt[] firstAvalibleMarkers = markers.ToArray();

            int firstFound = Find(firstAvalibleMarkers[2], _firstSorFileViewModel, (Owt)threshold);
			if (firstFound == -2) // more than 1 event found
				return;
			Owt[] converted = markers.Select(reflect).ToArray();

			int secondFound = Find(converted[2], _secondSorFileViewModel, (Owt)threshold);
			if (secondFound == -2) // more than 1 event found
				return;
			
			CopyMetaEventTo(firstFound, firstAvalibleMarkers, _firstSorFileViewModel, false);
			CopyMetaEventTo(secondFound, converted, _secondSorFileViewModel, true);
		}

        /// <summary>
        /// Counts events whose time lies strictly within threshold of distance: none gives -1,
        /// exactly one gives that event's Index, and more than one shows a warning and gives -2.
        /// </summary>
        private int Find(Owt distance, SorFileViewModel sor, Owt threshold)
		{
			List<MyEvent> found = sor.Data.KeyEvents.Where(e => ((e.EventPropagationTime - distance).Abs() < threshold))
				.ToList();
			switch (found.Count)
			{
				case 0:
					return -1;
				case 1:
					return found[0].Index;
				default:
					IoC.Get<Fiberizer.Common.IMessageBoxService>().ShowWarning($"There found {found.Count} events within {threshold * 1000:F1}m threshold!", null);
					return -2;				
			}				
		}

		/// <summary>
		/// A negative index inserts a new event with the markers; otherwise the event at that index
		/// is modified in place.
		/// </summary>
		private void CopyMetaEventTo(int index, Owt[] markers, SorFileViewModel sor, bool transposeMarkers)
		{
			if (index < 0)
				InsertEvent(markers, sor.Data, transposeMarkers);
			else
				SaveEvent(index, markers, sor.Data, transposeMarkers);
		}

		/// <summary>
		/// Replaces the base handler without calling it, and only resets the current events.
		/// </summary>
		protected override void OnCurrentEventChanged()
		{
			ResetCurrentEvents();
		}
	}
}
