/*
 * Shows several SOR trace files together in one read-only comparison document and can save that
 * comparison as a stored file. The constructor orders the creator's files by span distance,
 * longest first, and wraps each in a TraceViewModel paired with its file in _traceSorMap. It then
 * colours the traces, stacks them vertically and ties their scaling to one shared envelope.
 * SetActiveTrace looks the selected trace up in that map to rebuild the side panes, and
 * CompareManyEx.SetVerticalOffsets walks the map in order whenever the offset step changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using C1.WPF;
using Languages;
using Brasazo.FiberizerModel.Utils;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using Brasazo.SorExaminer;
using Brasazo.SorExaminer.DocumentManagement;
using Brasazo.SorExaminer.DomainModel.Sor;
using Brasazo.SorExaminer.EventsTable;
using FiberizerWeb.Utils;
using InventoryProj.Common.PCL.Utils;
using Brasazo.PortableGeometry;
using Caliburn.Micro;
using FiberizerWeb.Abstract;
using FiberizerWeb.ViewModels;
using FiberizerWeb.ViewModels.Dialogs;
using FiberizerWeb.ViewModels.Files;
using Matrix = Brasazo.PortableGeometry.Matrix;

namespace FiberizerWeb.DocumentManagement.Documents
{
    public class CompareManyDocumentViewModel : DocumentViewModel
    {
        /// <summary>
        /// Each displayed trace paired with the file it came from, in span-sorted order; the first
        /// pair is the blue trace and the reference level for the vertical offsets.
        /// </summary>
        private readonly List<KeyValuePair<TraceViewModel, SorFileViewModel>> _traceSorMap;

        public double DefaultMinVerticalOffset { get; } = 0;          // Min offset in db
        public double DefaultMaxVerticalOffset { get; } = 3;          // Max offset in db
        public double DefaultVerticalOffset { get; } = 3;             // Default offset in db

        /// <summary>
        /// Extra dB added per position in the stack; at 0 the traces sit only at their
        /// sync-pin-aligned levels.
        /// </summary>
        private double _verticalOffsetDelta;

        /// <summary>
        /// The active file lives in Metainfo; the setter also tells the creator and reads the
        /// file's filter state, so it must not be given null.
        /// </summary>
        private SorFileViewModel ActiveNode
        {
            get { return Metainfo as SorFileViewModel; }
            set
            {
                Metainfo = value;
                ((CompareManyFileViewModel)Creator).SetActiveNode(value);

                _enableFilter = value.GetFilterCurrentState();
                NotifyOfPropertyChange(() => EnableFilter);
            }
        }

        /// <summary>
        /// Follows ActiveTrace so the metadata panes show the selected trace; SetActiveTrace raises
        /// its change.
        /// </summary>
        public override TraceViewModel MetaTrace
        {
            get { return ActiveTrace; }
        }

        public double VerticalOffsetDelta
        {
            get => _verticalOffsetDelta;
            set
            {
                // Skips recomputing every offset, and the UI broadcast, when the step is
                // unchanged.
                if (value.Equals(_verticalOffsetDelta)) return;
                _verticalOffsetDelta = value;
                NotifyOfPropertyChange(() => VerticalOffsetDelta);

                // With a step of 3 and three traces, the stack adds 0, 3 and 6 dB on top of the
                // sync alignment.
                CompareManyEx.SetVerticalOffsets(_traceSorMap, VerticalOffsetDelta);
            }
        }

        /// <summary>
        /// One observer per trace, kept for the document's lifetime so the CurrentEvent handlers
        /// stay registered.
        /// </summary>
        private readonly List<CompositionObserver<TraceViewModel>> _traceObserver = new List<CompositionObserver<TraceViewModel>>();

        /// <summary>
        /// The base panes are built from creator.Sors[0] in the creator's order, before sorting; an
        /// empty list throws here.
        /// </summary>
        public CompareManyDocumentViewModel(CompareManyFileViewModel creator)
            : base(
                  creator,
                  creator.Sors[0],
                  new SorFileProperties(creator.Sors[0]),
                  new SorFileSummary(creator.Sors[0], IoC.Get<INotifyOtdrThresholdChecker>()),
                  new SorFileAnalysis(creator.Sors[0]))
        {
            DisableEditing = true;
            IsPreview = creator.IsPreview;

            // Wrap SorFileViewModels by TraceViewModels,  sort got by span distance
            var sortedSors = CompareManyEx.SortSorsBySpanDistance(creator.Sors);
            // The order of this list decides each trace's colour and its position in the vertical
            // stack.
            _traceSorMap = sortedSors
                .Select(x =>
                    new KeyValuePair<TraceViewModel, SorFileViewModel>(
                        new TraceViewModel(x.Data, x, IoC.Get<INotifyOtdrThresholdChecker>(), false)
                        { IgnoreSorSettingsChanges = true }, x))
                .ToList();

            // Set colors
            CompareManyEx.ColorizeTraces(_traceSorMap.Select(x => x.Key).ToList());

            // Apply traces
            var originalTraces = _traceSorMap.Select(x => x.Key).ToArray();
            // Traces must be applied before SetCommonNorm, which iterates Traces.
            SetTraces(originalTraces);

            // Bind trace observers
            foreach (var trace in originalTraces)
            {
                _traceObserver.Add(CompositionObserver.TrackProp(trace)
                    .RegisterHandler(t => t.CurrentEvent, LoadManyTracesSelectedEvent));
            }

            // Set vertical offset
            _verticalOffsetDelta = DefaultVerticalOffset;
            // The field was assigned directly, bypassing the setter, so the offsets are applied
            // explicitly here.
            CompareManyEx.SetVerticalOffsets(_traceSorMap, VerticalOffsetDelta);

            // Bind attenuations
            SetCommonNorm();
        }

        public bool IsPreview { get; }
        /// <summary>
        /// Asks for a name, proposing a unique one and validating it, then creates the comparison
        /// on the store and selects the new file; cancelling saves nothing.
        /// </summary>
        public async Task SavePreview()
        {
            var collectionsPanel = IoC.Get<CollectionsPanelViewModel>();
            var dataStore = IoC.Get<DataStore>();
            var windowManager = IoC.Get<IWindowManager>();
            var filesPanel = IoC.Get<FilesPanelViewModel>();
            var shell = IoC.Get<ShellViewModel>();
            var exceptionHandler = IoC.Get<IExceptionHandler>();

            var tag = collectionsPanel.SelectedCollection as TagViewModel;
            // If the selected collection is not a tag, tag is null and a null id is passed.
            var existingFileNames = await dataStore.Current.GetFileNamesWithExtension(tag?.Id, "compare");

            CreateCompareManyViewModel dlg = new CreateCompareManyViewModel();
            dlg.Name = NewCollectionNameAlgoritm.GenerateNewName(Strings.IDS_ProposeCompareName, existingFileNames, false);

            dlg.AddNameValidationRule(
                new NameProhibitedSymbolRule(),
                new NameProhibitedOnWindowsRule(),
                new NameAlreadyUsedRule(existingFileNames)).Initialize();

            await windowManager.ShowDialogAsync(dlg);

            if (!dlg.IsOkPressed)
                return;

            await exceptionHandler.RunSafely(
                BusyIndicatorState.CreatingCompareMany,
                async () =>
                {
                    // The ids come from the Files panel's checked items, sorted by name, not from
                    // this document's traces.
                    var ids = filesPanel.CheckedItems.OfType<SorFileViewModel>()
                        .OrderBy(x => x.Name)
                        .Select(x => x.Id);

                    var compareId = await dataStore.Current.CreateCompareMany(tag?.Id, dlg.Name, ids.ToList());

                    await shell.SelectFileInTag(tag, compareId);
                    filesPanel.ClearCheckedItems();

                },
                false);
        }

        public override bool ShouldShowTracesTab => true;

        protected override void SetActiveTrace(TraceViewModel newActiveTrace, bool keepZorder)
        {
            // First throws if the trace is not in the map. ActiveNode is set before the panes are
            // rebuilt because they are built from it.
            ActiveNode = _traceSorMap.First(x => x.Key == newActiveTrace).Value;

            Properties = new SorFileProperties(ActiveNode);
            Analysis = new SorFileAnalysis(ActiveNode);
            Summary = new SorFileSummary(ActiveNode, IoC.Get<INotifyOtdrThresholdChecker>());

            base.SetActiveTrace(newActiveTrace, keepZorder);
            NotifyOfPropertyChange<TraceViewModel>(() => MetaTrace);
        }

        public override void ResetZoomAndVerticalOffset()
        {
            // Resets to the minimum of 0 dB, not the default 3, so traces overlap at their aligned
            // levels.
            VerticalOffsetDelta = DefaultMinVerticalOffset;
            base.ResetZoomAndVerticalOffset();
        }

        /// <summary>
        /// Recomputes the scaling whenever the active file's pixel-to-norm transform changes. Every
        /// trace is scaled against one envelope covering all traces, so their dB axes match. The
        /// subscription is on whichever file is active when this runs.
        /// </summary>
        private void SetCommonNorm()
        {
            ActiveNode.Data.SubscribeTransormChangedWithAction(
                Space.SorPixel, Space.Norm, () =>
                {
                    var envelope = new Rect();
                    foreach (var trace in Traces)
                    {
                        var traceEnvelope = trace.SorTrace.GetEnvelope(Space.Owt);
                        // Shifting by the trace's offset makes the envelope cover the trace where
                        // it is actually drawn in the stack.
                        traceEnvelope.Y -= trace.VerticalOffset;
                        envelope.Union(traceEnvelope);
                    }
                    // The measurable area uses the active file's transform combined with the
                    // shared envelope.
                    var owtToNorm = OwtUtils.GetOwtToNorm(ActiveNode.Data, envelope);

                    SetMeasurableAreaTransformations(ActiveNode.Data.GetTransform(Space.Owt, Space.Norm) * owtToNorm);

                    // Change transformations in traces
                    foreach (var trace in Traces)
                    {
                        // The same envelope is used for each trace, so each one's own OWT-to-norm
                        // mapping lands on a common scale.
                        var localOwtToNorm = OwtUtils.GetOwtToNorm(trace.SorTrace, envelope);
                        trace.EventsToNorm = localOwtToNorm;

                        var pixelToNorm = trace.SorTrace.GetTransform(Space.SorPixel, Space.Norm);

                        // Chains the trace's own pixel-to-norm transform with the shared-envelope
                        // mapping.
                        trace.TraceToNorm = pixelToNorm * localOwtToNorm;
                    }
                });
        }

        public override Task<int> SaveEvent(int i, double[] markers)
        {
            // Editing is disabled in this document, so both event-editing entry points throw.
            throw new NotImplementedException("Multi trace works only in read only mode");
        }

        public override Task<int> InsertEvent(double[] markers)
        {
            throw new NotImplementedException("Multi trace works only in read only mode");
        }

        protected override void OnCurrentEventChanged()
        {
            // Event changes only clear the current events; no per-trace selection is kept.
            ResetCurrentEvents();
        }
    }


    public static class CompareManyEx
    {
        /// <summary>
        /// The first trace is always opaque blue; every later trace takes the generator's next
        /// pastel colour.
        /// </summary>
        public static void ColorizeTraces(List<TraceViewModel> traces)
        {
            var colorGenerator = new RandomPastelColorGenerator();
            for (int i = 0; i < traces.Count; i++)
            {
                if (i == 0)
                    traces[i].TraceColor = System.Windows.Media.Color.FromArgb(255, 0, 0, 255);
                else
                    traces[i].TraceColor = colorGenerator.GetNext();
            }
        }

        public static List<SorFileViewModel> SortSorsBySpanDistance(List<SorFileViewModel> sors)
        {
            // Longest span first; OrderByDescending is stable, so files with equal spans keep
            // their input order.
            return sors
                .Select(x => new { SpanDistance = x.Data.Span.GetDistance(), SorFileVm = x })
                .OrderByDescending(x => x.SpanDistance)
                .Select(x => x.SorFileVm)
                .ToList();
        }

        public static void SetVerticalOffsets(
            List<KeyValuePair<TraceViewModel, SorFileViewModel>> traceSorMap, double offsetDeltaDb)
        {
            // The first pair is the reference level; an empty map throws here.
            var firstTraceSyncPinOwtLevel = OwtUtils.GetOwtSyncronizationPinLevel(traceSorMap.First().Value.Data);
            int count = 0;
            foreach (var trace in traceSorMap)
            {
                var currentFileSyncPinOwtLevel = OwtUtils.GetOwtSyncronizationPinLevel(trace.Value.Data);
                // With a first pin level of 10, this pin at 12 and a step of 3, the second trace
                // gets 12 - 10 + 3 × 1 = 5, while the first always gets 0.
                trace.Key.VerticalOffset = currentFileSyncPinOwtLevel - firstTraceSyncPinOwtLevel + offsetDeltaDb * count;
                ++count;
            }
            // Broadcasts a "VerticalOffset" message so listeners redraw after all offsets are set.
            IoC.Get<IEventAggregator>().PublishOnUIThread("VerticalOffset");
        }
    }
}
