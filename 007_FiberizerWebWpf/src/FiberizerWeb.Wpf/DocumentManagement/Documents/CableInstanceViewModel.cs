/*
 * Presents one cable instance as a tree of cable, module and fiber nodes, built from prototype
 * types and the stored per-fiber measurements, and runs measurements from that tree. Initialize
 * must run before nearly every other member, because it sets CableInstanceParameters, the owning
 * file view model, ItemsSource and three reactive subscriptions, which Dispose later releases. The
 * subscriptions listen to this object's own PropertyChanged for ShouldShowSorInternal and
 * IsFastModeOnInternal and start or stop fast measurement, show SOR data and clear earlier SOR
 * data. New results come back through UpdateFiber or GetRefreshedCableInstanceParametersAsync,
 * which replace wavelength measurements, re-initialize fiber nodes, recompute test statuses from
 * the root and write serialized parameters to the data store body cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using FiberizerApi.Shared.Models;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.LorvarelService;
using FiberizerWeb.Tasks;
using FiberizerWeb.Utils;
using FiberizerWeb.ViewModels.Files;
using FiberizerWeb.ViewModels.RightPanel.CableInstance;
using Fiberizer.Common;
using InventoryProj.Common.PCL.Utils;
using Languages;

namespace FiberizerWeb.DocumentManagement.Documents
{
    /// <summary>
    /// Caliburn.Micro binds each CanX property as the guard for the method X, so Measure,
    /// SetupAndMeasure and StartNextMeasurement rely on their guards having been true.
    /// </summary>
    public class CableInstanceViewModel : PropertyChangedBase, IDisposable
    {
        private readonly DataStore _dataStore;

        /// <summary>
        /// Prototype lookups keyed by id; Initialize treats an id found in _cableTypes as a cable
        /// and any other id as a module type.
        /// </summary>
        private readonly Dictionary<Guid, CableType> _cableTypes;
        private readonly Dictionary<Guid, ModuleType> _moduleTypes;
        private readonly Dictionary<Guid, ApiFiberType> _fiberTypes;

        private readonly IMessageBoxService _messageBoxService;

        private CableInstanceFileViewModel _cableInstanceFileViewModel;
        private ICiTreeNode[] _itemsSource;
        private ICiTreeNode _selectedItem;
        private bool _shouldShowSor;
        private bool _isFastModeOn;
        private SingleTraceDocumentViewModel _fastModeResult;
        /// <summary>
        /// Starts at long.MaxValue, is reset to it before every fast run, and is overwritten by the
        /// fast task's callback.
        /// </summary>
        private long _tl1ServiceTimeMs = long.MaxValue;
        /// <summary>
        /// Non-null from the start of a fast run until TryStopFastMeasurement; the start
        /// subscription tests it to avoid a second run, and the cleanup subscription compares its
        /// ProtoFiber with the selection.
        /// </summary>
        private GenerateTraceFastTask _generateTraceFastTask;
        private IDisposable _startFastSubscription;
        private IDisposable _showSorSubscription;
        private IDisposable _stopAndCleanupSubscription;
        /// <summary>
        /// Wavelength nodes whose SOR was shown; on the next relevant property change the cleanup
        /// subscription nulls their SOR and trace view models and empties the list.
        /// </summary>
        private readonly List<CiFiberWavelengthMeasurementViewModel> _fiberWavelengthMeasurementsWaitingForCleanup = new List<CiFiberWavelengthMeasurementViewModel>();

        public CableInstanceViewModel(InfrastructureProvider infrastructureProvider, DataStore dataStore,
            IMessageBoxService messageBoxService)
        {
            var prototypes = infrastructureProvider.Infrastructure.Prototypes;
            _cableTypes = prototypes.CableTypes;
            _moduleTypes = prototypes.ModuleTypes;
            _fiberTypes = prototypes.FiberTypes;
            _dataStore = dataStore;
            _messageBoxService = messageBoxService;
        }

        public CableInstanceParameters CableInstanceParameters { get; private set; }

        public ICiTreeNode[] ItemsSource
        {
            get { return _itemsSource; }
            set
            {
                if (_itemsSource == value)
                {
                    return;
                }

                _itemsSource = value;
                NotifyOfPropertyChange(() => ItemsSource);
            }
        }

        /// <summary>
        /// Besides the guards, this raises IsFastModeOnInternal and ShouldShowSorInternal, the two
        /// names the subscriptions from Initialize react to, so a new selection can start, stop or
        /// switch fast measurement and SOR display.
        /// </summary>
        public ICiTreeNode SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (ReferenceEquals(_selectedItem, value))
                {
                    return;
                }

                _selectedItem = value;
                NotifyOfPropertyChange(() => SelectedItem);
                NotifyOfPropertyChange(() => CanMeasure);
                NotifyOfPropertyChange(() => CanSetupAndMeasure);
                NotifyOfPropertyChange(() => CanStartNextMeasurement);
                NotifyOfPropertyChange(() => MeasurementToolbarVisibility);
                NotifyOfPropertyChange(() => IsFastModeOnInternal);
                NotifyOfPropertyChange(() => ShouldShowSorInternal);
                // The next-fiber marker is recomputed on every selection change, not only after
                // measurements.
                UpdateNextMeasuredFiber();
            }
        }

        public bool CanMeasure
        {
            get { return SelectedItem is CiFiberViewModel; }
        }

        /// <summary>
        /// Valid only while CanMeasure holds; any other selection makes the cast fail.
        /// </summary>
        public async Task Measure()
        {
            await ((CiFiberViewModel)SelectedItem).GenerateSorAsync(false);
        }

        public bool CanSetupAndMeasure
        {
            get { return SelectedItem is CiFiberViewModel; }
        }

        public async Task SetupAndMeasure()
        {
            // Same as Measure except that it passes true to GenerateSorAsync.
            await ((CiFiberViewModel)SelectedItem).GenerateSorAsync(true);
        }

        public bool CanGetRefreshedCableInstanceParametersAsync
        {
            get { return true; }
        }

        /// <summary>
        /// Passed by Initialize to the root node as ParentRefreshFunc; it copies each fiber's
        /// refreshed wavelength measurements into the held parameters and the fiber node,
        /// recomputes statuses, then caches the refreshed object itself rather than the held one.
        /// </summary>
        public async Task GetRefreshedCableInstanceParametersAsync()
        {
            // Callback функция нужна для того, чтобы получить актуальные данные с Otdrs после выполнения измерения
            var refreshed = await _dataStore.Current.GetRefreshedCableInstanceParameters(_cableInstanceFileViewModel.Id);
            var refreshedFiberMeasurements = refreshed.FiberMeasurements;

            foreach (var viewModel in GetAllFibers())
            {
                CableInstanceParameters.FiberMeasurements[viewModel.FiberKey].WavelengthMeasurements =
                    refreshedFiberMeasurements[viewModel.FiberKey].WavelengthMeasurements;
                viewModel.Initialize(refreshedFiberMeasurements[viewModel.FiberKey].WavelengthMeasurements);
            }

            // Both tree builders return a one-element array, so Single always finds the root here.
            GetAndUpdateTestStatus(ItemsSource.Single());

            _dataStore.Current.UpdateBodyCache(_cableInstanceFileViewModel.Id, refreshed.SerializeToBytesJson(),
                isFilteredSorBody: false);
        }

        public Thickness FiberOffset { get; set; }

        /// <summary>
        /// Example: with a fiber selected whose status is NotTested, one untested fiber means it is
        /// that fiber, so this is false, while two untested fibers make it true; without a fiber
        /// selected any untested fiber is enough.
        /// </summary>
        public bool CanStartNextMeasurement
        {
            get
            {
                var notTestedFibers = GetNotTestedFibers();
                if (!CanMeasure)
                {
                    return notTestedFibers.Any();
                }

                var selectedFiberViewModel = (CiFiberViewModel) SelectedItem;
                return selectedFiberViewModel.CiTestStatus == CiTestStatus.NotTested
                    ? notTestedFibers.Count() > 1
                    : notTestedFibers.Any();
            }
        }

        public async Task StartNextMeasurement()
        {
            // Takes the first untested fiber in tree order (module, then fiber) and selects it
            // before measuring, so the selection notifications run first.
            var nextFiberForMeasurement = GetNotTestedFibers().First();
            SelectedItem = nextFiberForMeasurement;
            await nextFiberForMeasurement.GenerateSorAsync(false);
        }

        public Visibility MeasurementToolbarVisibility
        {
            // The toolbar stays visible with nothing selected as long as some fiber is still
            // untested.
            get { return CanMeasure || CanStartNextMeasurement ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// ShouldShowSor is the user's toggle; the notifications below feed the splitter and the
        /// selection-aware value the subscriptions watch.
        /// </summary>
        public bool ShouldShowSor
        {
            get
            {
                return _shouldShowSor;
            }

            set
            {
                if (_shouldShowSor == value)
                {
                    return;
                }

                _shouldShowSor = value;
                NotifyOfPropertyChange(() => ShouldShowSor);
                NotifyOfPropertyChange(() => ShouldShowGridSplitter);
                NotifyOfPropertyChange(() => ShouldShowSorInternal);
            }
        }

        /// <summary>
        /// True only while the toggle is on and a wavelength measurement node is selected.
        /// </summary>
        public bool ShouldShowSorInternal
        {
            get { return ShouldShowSor && SelectedItem is CiFiberWavelengthMeasurementViewModel; }
        }

        public bool ShouldShowGridSplitter
        {
            get { return ShouldShowSor || IsFastModeOn; }
        }

        public bool IsFastModeOn
        {
            get { return _isFastModeOn; }
            set
            {
                if (_isFastModeOn == value)
                {
                    return;
                }

                _isFastModeOn = value;
                NotifyOfPropertyChange(() => IsFastModeOn);
                NotifyOfPropertyChange(() => ShouldShowGridSplitter);
                NotifyOfPropertyChange(() => IsFastModeOnInternal);
            }
        }

        /// <summary>
        /// True only while fast mode is on and a fiber node is selected; the start subscription
        /// keys on this value, not on IsFastModeOn.
        /// </summary>
        public bool IsFastModeOnInternal
        {
            get { return IsFastModeOn && SelectedItem is CiFiberViewModel; }
        }

        public SingleTraceDocumentViewModel FastModeResult
        {
            get { return _fastModeResult; }
            set
            {
                if (ReferenceEquals(_fastModeResult, value))
                {
                    return;
                }

                _fastModeResult = value;
                NotifyOfPropertyChange(() => FastModeResult);
            }
        }

        public long Tl1ServiceTimeMs
        {
            get { return _tl1ServiceTimeMs; }
            set
            {
                if (_tl1ServiceTimeMs == value)
                {
                    return;
                }

                _tl1ServiceTimeMs = value;
                NotifyOfPropertyChange(() => Tl1ServiceTimeMs);
            }
        }

        /// <summary>
        /// Reads through CableInstanceParameters, so it fails before Initialize has run.
        /// </summary>
        public CreationParameters CreationParameters
        {
            get { return CableInstanceParameters.CreationParameters; }
        }

        /// <summary>
        /// Writes straight into the creation parameters; negative values are kept in memory and
        /// notified but not persisted. Example: 0.5 updates the body cache and the data store, -1
        /// skips both calls.
        /// </summary>
        public double EventLossThreshold
        {
            get { return CreationParameters.EventLossThreshold; }
            set
            {
                if (CreationParameters.EventLossThreshold.Equals(value))
                {
                    return;
                }

                CreationParameters.EventLossThreshold = value;
                NotifyOfPropertyChange(() => EventLossThreshold);

                if (CreationParameters.EventLossThreshold >= 0)
                {
                    _dataStore.Current.UpdateBodyCache(_cableInstanceFileViewModel.Id, CableInstanceParameters.SerializeToBytesJson(), isFilteredSorBody: false);
                    _dataStore.Current.SetEventLossThreshold(_cableInstanceFileViewModel.Id, CreationParameters.EventLossThreshold);
                }
            }
        }

        /// <summary>
        /// Returns this so construction and initialization can be chained; an id found in neither
        /// prototype dictionary makes the _moduleTypes indexer throw KeyNotFoundException.
        /// </summary>
        public CableInstanceViewModel Initialize(CableInstanceFileViewModel cableInstanceFileVm,
            CableInstanceParameters cableInstanceParameters, Guid protoCableId)
        {
            _cableInstanceFileViewModel = cableInstanceFileVm;
            CableInstanceParameters = cableInstanceParameters;

            var isNotModule = _cableTypes.ContainsKey(protoCableId);
            // The cable tree has one more level (cable, module, fiber) than the module tree
            // (module, fiber), and the left offset follows the same test.
            FiberOffset = isNotModule ? new Thickness(72, 0, 0, 0) : new Thickness(40, 0, 0, 0);

            ItemsSource = isNotModule
                ? CreateItemsSourceFromCableType(_cableTypes[protoCableId], GetRefreshedCableInstanceParametersAsync)
                : CreateItemsSourceFromModuleType(_moduleTypes[protoCableId], GetRefreshedCableInstanceParametersAsync);

            var root = ItemsSource.Single();
            // Statuses are computed before expanding because ExpandSomeNodes decides from
            // CiTestStatus; the root itself is not expanded, only its descendants.
            GetAndUpdateTestStatus(root);
            ExpandSomeNodes(root.Children);

            // Each Subscribe below attaches its own handler to PropertyChanged and removes it when
            // its subscription is disposed.
            var propertyChanges = Observable.FromEventPattern<System.ComponentModel.PropertyChangedEventHandler, System.ComponentModel.PropertyChangedEventArgs>(
                h => PropertyChanged += h,
                h => PropertyChanged -= h);

            // Throttle emits on a timer thread, so ObserveOn returns to the SynchronizationContext
            // captured when Initialize ran before view-model state is touched; starting waits for
            // one second without relevant changes.
            _startFastSubscription = propertyChanges
                .Where(x => new[] {nameof(ShouldShowSorInternal), nameof(IsFastModeOnInternal)}.Contains(x.EventArgs.PropertyName))
                .Throttle(TimeSpan.FromSeconds(1))
                .DistinctUntilChanged()
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(x =>
                {
                    if (IsFastModeOnInternal && _generateTraceFastTask == null)
                    {
                        // Not awaited; StartFastMeasurementAsync handles its own errors and turns
                        // fast mode off when it fails.
                        StartFastMeasurementAsync();
                    }
                    else if (!IsFastModeOnInternal)
                    {
                        TryStopFastMeasurement();
                    }
                });

            // Uses a shorter 250 ms quiet period than the fast-mode start.
            _showSorSubscription = propertyChanges
                .Where(x => new[] {nameof(ShouldShowSorInternal), nameof(IsFastModeOnInternal)}.Contains(x.EventArgs.PropertyName))
                .Throttle(TimeSpan.FromMilliseconds(250))
                .DistinctUntilChanged()
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(x =>
                {
                    if (ShouldShowSorInternal)
                    {
                        var currentWaveViewModel = ((CiFiberWavelengthMeasurementViewModel) SelectedItem);
                        // Not awaited; the node is queued so the cleanup subscription clears its
                        // SOR data on the next relevant change.
                        currentWaveViewModel.ShowSorAsync();
                        _fiberWavelengthMeasurementsWaitingForCleanup.Add(currentWaveViewModel);
                    }
                });

            // Has no throttle, so it acts on every relevant change before the throttled handlers:
            // clears SOR data shown earlier and stops a fast run whose ProtoFiber differs by
            // reference from the selected fiber's. Then, for instance, a fiber with a different
            // ProtoFiber gets its own run when the start subscription fires a second later, while
            // one sharing it keeps the current run.
            _stopAndCleanupSubscription = propertyChanges
                .Where(x => new[] {nameof(ShouldShowSorInternal), nameof(IsFastModeOnInternal)}.Contains(x.EventArgs.PropertyName))
                .DistinctUntilChanged()
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(x =>
                {
                    foreach (var toClean in _fiberWavelengthMeasurementsWaitingForCleanup)
                    {
                        toClean.SorFileViewModel = null;
                        toClean.SingleTraceDocumentViewModel = null;
                    }

                    _fiberWavelengthMeasurementsWaitingForCleanup.Clear();

                    if (IsFastModeOnInternal && _generateTraceFastTask != null && !ReferenceEquals(((CiFiberViewModel)SelectedItem).ProtoFiber,
                        _generateTraceFastTask.ProtoFiber))
                    {
                        TryStopFastMeasurement();
                    }
                });

            return this;
        }

        /// <summary>
        /// Assumes Initialize has run; before that the subscription fields are null.
        /// </summary>
        public void Dispose()
        {
            _startFastSubscription.Dispose();
            _showSorSubscription.Dispose();
            _stopAndCleanupSubscription.Dispose();
            _fiberWavelengthMeasurementsWaitingForCleanup.Clear();
        }

        /// <summary>
        /// Unlike UpdateNextMeasuredFiber, this only sets a flag and clears none already set.
        /// </summary>
        public void PrepareNextMeasuredFiber()
        {
            var fiberViewModel = GetNotTestedFibers().FirstOrDefault();
            if (fiberViewModel != null)
            {
                fiberViewModel.IsNextMeasuredFiber = true;
            }
        }

        /// <summary>
        /// A module-type root holds fibers directly and a cable root holds modules holding fibers;
        /// OfType drops other node types. Empty before Initialize, and lazily re-enumerated on each
        /// call.
        /// </summary>
        public IEnumerable<CiFiberViewModel> GetAllFibers()
        {
            return
                (ItemsSource ?? Array.Empty<CiFiberViewModel>()).SelectMany(
                    item => item is CiModuleTypeViewModel ? item.Children : item.Children.SelectMany(module => module.Children)).OfType
                    <CiFiberViewModel>();
        }

        /// <summary>
        /// Returns false when no fast run exists; otherwise stops it, forgets it and clears the
        /// shown result so a later start can create a new task.
        /// </summary>
        public bool TryStopFastMeasurement()
        {
            if (_generateTraceFastTask == null)
            {
                return false;
            }

            _generateTraceFastTask.Stop();
            _generateTraceFastTask = null;
            FastModeResult = null;
            return true;
        }

        /// <summary>
        /// Keeps the held parameters, the fiber node, the rolled-up statuses and the body cache in
        /// step; Single throws if the key matches no fiber or more than one.
        /// </summary>
        public void UpdateFiber(string fiberKey, Dictionary<double, WavelengthMeasurement> wavelengthMeasurements)
        {
            CableInstanceParameters.FiberMeasurements[fiberKey].WavelengthMeasurements = wavelengthMeasurements;

            GetAllFibers().Single(x => x.FiberKey == fiberKey).Initialize(wavelengthMeasurements);
            GetAndUpdateTestStatus(ItemsSource.Single());
            _dataStore.Current.UpdateBodyCache(_cableInstanceFileViewModel.Id, CableInstanceParameters.SerializeToBytesJson(), isFilteredSorBody: false);
        }

        /// <summary>
        /// All flags are cleared first so that at most one fiber is marked.
        /// </summary>
        public void UpdateNextMeasuredFiber()
        {
            foreach (var fiber in GetAllFibers())
            {
                fiber.IsNextMeasuredFiber = false;
            }

            var fiberViewModel = GetNotTestedFibers().FirstOrDefault();
            if (fiberViewModel != null)
            {
                fiberViewModel.IsNextMeasuredFiber = true;
            }
        }

        private ICiTreeNode[] CreateItemsSourceFromModuleType(ModuleType moduleType, Func<Task> refreshFunc)
        {
            var ciModuleViewModel = new CiModuleTypeViewModel
            {
                Children = moduleType.Fibers.Select(fiber =>
                {
                    // Module-type fibers are keyed by the fiber id alone, while cable fibers use
                    // module id, underscore and fiber id.
                    var key = fiber.Id.ToString();
                    var fiberMeasurements = CableInstanceParameters.FiberMeasurements;
                    // _fiberTypes.Values.First() is evaluated before the call, so an empty fiber
                    // type dictionary throws InvalidOperationException even when ProtoFiberId is
                    // present.
                    var protoFiber = _fiberTypes.GetOrDefault(fiberMeasurements[key].ProtoFiberId, _fiberTypes.Values.First());
                    return new CiFiberViewModel()
                    {
                        FiberKey = key,
                        Fiber = fiber,
                        ProtoFiber = protoFiber
                    }.Initialize(fiberMeasurements[key].WavelengthMeasurements);
                }).ToArray(),
                ModuleType = moduleType,
                CableLength = CableInstanceParameters.CreationParameters.Length,
                ParentRefreshFunc = refreshFunc
            };

            var root = new ICiTreeNode[] { ciModuleViewModel };
            return root;
        }

        private ICiTreeNode[] CreateItemsSourceFromCableType(CableType cableType, Func<Task> refreshFunc)
        {
            var viewModels = cableType
                .Modules.Select(module => CreateFromModule(module))
                .ToArray();

            var ciCableViewModel = new CiCableTypeViewModel()
            {
                Children = viewModels,
                CableType = cableType,
                CableLength = CableInstanceParameters.CreationParameters.Length,
                ParentRefreshFunc = refreshFunc
            };

            var root = new ICiTreeNode[] {ciCableViewModel};
            return root;
        }

        private CiModuleViewModel CreateFromModule(Module module)
        {
            var viewModels = module.Fibers.Select(fiber =>
            {
                // Example: a module with id M and a fiber with id F give the key "M_F", which must
                // match a key in FiberMeasurements or the indexer fails.
                var key = module.Id + "_" + fiber.Id;
                var fiberMeasurements = CableInstanceParameters.FiberMeasurements;
                var protoFiber = _fiberTypes.GetOrDefault(fiberMeasurements[key].ProtoFiberId, _fiberTypes.Values.First());
                return new CiFiberViewModel()
                {
                    FiberKey = key,
                    Fiber = fiber,
                    ProtoFiber = protoFiber
                }.Initialize(fiberMeasurements[key].WavelengthMeasurements);
            }).ToArray();

            var moduleViewModel = new CiModuleViewModel()
            {
                Children = viewModels,
                Module = module
            };

            return moduleViewModel;
        }

        /// <summary>
        /// The task field is set before RunAsync is awaited, so the subscriptions already see a
        /// running fast measurement while it works.
        /// </summary>
        private async Task StartFastMeasurementAsync()
        {
            string errorMessage = null;
            try
            {
                var selectedItem = (CiFiberViewModel) SelectedItem;
                var dialogSettings = FiberNamesInConfigureOtdrDialog.Build(_cableInstanceFileViewModel.Name, selectedItem.FiberKey);

                _generateTraceFastTask = IoC.Get<GenerateTraceFastTask>();
                _generateTraceFastTask.ProtoFiber = selectedItem.ProtoFiber;
                _generateTraceFastTask.CableInstanceFileId = _cableInstanceFileViewModel.Id;
                _generateTraceFastTask.FiberKey = selectedItem.FiberKey;
                _generateTraceFastTask.ProposedFileName = dialogSettings.ProposedFileName;
                _generateTraceFastTask.HeaderSuffix = dialogSettings.HeaderSuffix;
                _generateTraceFastTask.CableInstanceViewModel = this;
                // Reset so a value left from an earlier run is not shown until the new task
                // reports one.
                Tl1ServiceTimeMs = long.MaxValue;
                _generateTraceFastTask.UpdateTl1ServiceTimeMs = (milliseconds) =>
                {
                    Tl1ServiceTimeMs = milliseconds;
                };

                await _generateTraceFastTask.RunAsync();
            }
            catch (Tl1ServiceHubException)
            {
                // This failure only turns fast mode off, with no message; the resulting
                // IsFastModeOnInternal change lets the start subscription call
                // TryStopFastMeasurement.
                IsFastModeOn = false;
                return;
            }
            catch (Exception ex)
            {
                IsFastModeOn = false;
                // Uses the exception's message and falls back to ToString when the message is
                // null.
                errorMessage = ex.Message ?? ex.ToString();
            }

            // The error box is awaited after the catch block, once fast mode has already been
            // switched off.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                await _messageBoxService.ShowError(errorMessage, Strings.IDS_Error);
            }
        }

        /// <summary>
        /// Post-order roll-up: fibers keep their own status; a parent is Fail if any child fails,
        /// Ok if all are Ok, else NotTested. Example: {Ok, NotTested} gives NotTested, {Ok, Fail,
        /// NotTested} gives Fail, and no children gives Ok because All is true on an empty set.
        /// </summary>
        private static CiTestStatus GetAndUpdateTestStatus(ICiTreeNode treeRoot)
        {
            if (treeRoot is CiFiberViewModel)
            {
                return treeRoot.CiTestStatus;
            }

            var statuses = treeRoot.Children.Select(GetAndUpdateTestStatus).ToArray();
            treeRoot.CiTestStatus = statuses.Any(x => x == CiTestStatus.Fail) ? CiTestStatus.Fail :
                statuses.All(x => x == CiTestStatus.Ok) ? CiTestStatus.Ok : CiTestStatus.NotTested;
            return treeRoot.CiTestStatus;
        }

        /// <summary>
        /// Expands Fail and NotTested nodes and recurses only into them; Ok nodes and everything
        /// under them are left unchanged.
        /// </summary>
        private static void ExpandSomeNodes(IEnumerable<ICiTreeNode> children)
        {
            if (children == null)
            {
                return;
            }

            foreach (var child in children)
            {
                switch (child.CiTestStatus)
                {
                    case CiTestStatus.Fail:
                    case CiTestStatus.NotTested:
                        child.IsExpanded = true;
                        ExpandSomeNodes(child.Children);
                        break;
                }
            }
        }

        /// <summary>
        /// Lazy, so each enumeration re-reads current statuses; CanStartNextMeasurement walks it
        /// twice.
        /// </summary>
        private IEnumerable<CiFiberViewModel> GetNotTestedFibers()
        {
            return GetAllFibers().Where(x => x.CiTestStatus == CiTestStatus.NotTested);
        }
    }
}
