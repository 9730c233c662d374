/*
 * Holds the fiber-to-fiber splices of one Closure and the rows the edit panel binds to. For each
 * cable in the closure, it builds one row per fiber, with every fiber on the closure's other
 * cables as a candidate target. Closure.FiberToFiberConnections stores each link twice, once keyed
 * by each fiber. A row that changes its target calls TargetFiberChanging, which rewrites the
 * dictionary and then recomputes Target and IsUsed on every row, inside a
 * SuspendReactOnTargetChange scope. EditAsync takes a JSON snapshot before the panel opens,
 * restores it on cancel and saves the location on accept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FiberizerWeb.Abstract;
using FiberizerWeb.ScreenExtensions;
using FiberizerWeb.ViewModels.RightPanel;
using InventoryProj.Common.PCL.Models.v2;
using InventoryProj.Common.PCL.Utils;
using Languages;
using Caliburn.Micro;
using Fiberizer.Common;

namespace FiberizerWeb.ViewModels
{
    public class ClosureViewModel : CollectionViewModel, IFiberToFiberConnectionTracker, ICanReactOnTargetChange
    {
        /// <summary>
        /// Owning location: it supplies the cable view models used to build rows, and it is what
        /// gets saved or has this closure removed.
        /// </summary>
        private readonly LocationViewModel _locationViewModel;
        /// <summary>
        /// These services are resolved from the IoC container when the object is built, not on each
        /// use.
        /// </summary>
        private readonly RightPanelManagerViewModel _rightPanelManagerViewModel = IoC.Get<RightPanelManagerViewModel>();
        private readonly IExceptionHandler _exceptionHandler = IoC.Get<IExceptionHandler>();
        private readonly IMessageBoxService _messageBoxService = IoC.Get<IMessageBoxService>();

        private Closure _closure;
        private List<ClosureOpticalCableToOpticalCableConnection> _fiberToFiberConnections;

        public ClosureViewModel(Closure closure, LocationViewModel locationViewModel)
        {
            // Assigning through the property, not the field, also raises change notifications for
            // AnotherName and DisplayName.
            Closure = closure;
            this._locationViewModel = locationViewModel;
        }

        public Closure Closure
        {
            get { return _closure; }
            set
            {
                if (_closure == value) return;
                _closure = value;
                NotifyOfPropertyChange(() => AnotherName);
                NotifyOfPropertyChange(() => DisplayName);
            }
        }

        /// <summary>
        /// Returns null both for a missing closure and for an empty name, so callers can supply
        /// their own fallback, as RemoveAsync does with "New Closure".
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (Closure == null)
                {
                    return null;
                }

                return !string.IsNullOrEmpty(Closure.Name)
                            ? Closure.Name
                            : null;
            }
        }

        /// <summary>
        /// Reads and writes Closure.Name with no null check, so Closure must be set; it notifies
        /// DisplayName too because both come from the same name.
        /// </summary>
        public string AnotherName
        {
            get { return Closure.Name; }
            set
            {
                if (Closure.Name == value) return;
                Closure.Name = value;
                NotifyOfPropertyChange(() => AnotherName);
                NotifyOfPropertyChange(() => DisplayName);
            }
        }

        /// <summary>
        /// Rebuilds every row from the closure's current cables; EditAsync calls it so the panel
        /// starts from fresh data.
        /// </summary>
        public void Update()
        {
            InitConnections();
        }

        /// <summary>
        /// One entry per cable in the closure, or null rather than an empty list when the closure
        /// has no cables.
        /// </summary>
        public List<ClosureOpticalCableToOpticalCableConnection> FiberToFiberConnections
        {
            get { return _fiberToFiberConnections; }
            set
            {
                if (_fiberToFiberConnections == value) return;
                _fiberToFiberConnections = value;
                NotifyOfPropertyChange(() => FiberToFiberConnections);
            }
        }

        public bool CanReactOnTargetChange { get; set; }

        /// <summary>
        /// Example: with links {A:B, B:A}, moving A's target from B to C removes both entries, and
        /// if C was linked to D it also removes D and C, then adds A:C and C:A.
        /// </summary>
        public void TargetFiberChanging(FiberToFiberConnectionViewModel fiberToFiberConnectionVm, FiberInfoViewModel oldTarget, FiberInfoViewModel newTarget)
        {
            using (SuspendReactOnTargetChange.Set(this))
            {
                var dictionary = Closure.FiberToFiberConnections;

                // Delete from the source the link to the old target
                if (oldTarget != null)
                {
                    var oldTargetKey = oldTarget.FiberKey;
                    // dictionary[oldTargetKey] is the old target's partner (the source), so both
                    // directions of the link are dropped; the indexer throws if the old target has
                    // no entry.
                    dictionary.Remove(dictionary[oldTargetKey]);
                    dictionary.Remove(oldTargetKey);
                }

                // Add the links from the source to the target
                if (newTarget != null)
                {
                    var newTargetKey = newTarget.FiberKey;

                    // A new target that is already spliced elsewhere loses that link in both
                    // directions, so each fiber keeps at most one partner.
                    if (dictionary.ContainsKey(newTargetKey))
                    {
                        dictionary.Remove(dictionary[newTargetKey]);
                        dictionary.Remove(newTargetKey);
                    }

                    var sourceKey = fiberToFiberConnectionVm.Source.FiberKey;
                    dictionary[sourceKey] = newTargetKey;
                    dictionary[newTargetKey] = sourceKey;
                }

                // Every row is refreshed, not only the changed one, because breaking links clears
                // the targets of other rows and changes IsUsed across all cables.
                foreach (var closureOpticalCableToOpticalCableConnection in FiberToFiberConnections)
                {
                    RefreshTarget(closureOpticalCableToOpticalCableConnection.ClosureFiberToFiberConnections);
                    RefreshIsUsedFlagForEveryAvailableTargets(closureOpticalCableToOpticalCableConnection.ClosureFiberToFiberConnections);
                }
            }
        }

        private void InitConnections()
        {
            using (SuspendReactOnTargetChange.Set(this))
            {
                // The indexer throws if a closure cable has no view model for this location.
                var opticalCableDictionary = _locationViewModel.CableViewModelsForMyLocation;

                // Cables are sorted by display name, which sets the order of the rows.
                var closureOpticalCableVms = Closure.Cables
                    .Select(x => opticalCableDictionary[x])
                    .OrderBy(x => x.DisplayName)
                    .ToList();

                var closureFiberToFiberConnectionDict = closureOpticalCableVms.Select(opticalCableVm => new ClosureOpticalCableToOpticalCableConnection(
                    opticalCableVm,
                    GetClosureFiberToFiberConnections(opticalCableVm, closureOpticalCableVms))).ToList();

                FiberToFiberConnections = closureFiberToFiberConnectionDict.Any() ? closureFiberToFiberConnectionDict : null;
            }
        }

        /// <summary>
        /// Flattens all modules into one FiberInfoViewModel per fiber, in module order then fiber
        /// order.
        /// </summary>
        private static List<FiberInfoViewModel> FiberModulesToFiberInfoViewModels(CableViewModel opticalCableVm)
        {
            return opticalCableVm.Cable.Modules.SelectMany(fm => from f in fm.Fibers
                                                                 select new FiberInfoViewModel(opticalCableVm, fm, f.Id)).ToList();
        }

        private List<FiberToFiberConnectionViewModel> GetClosureFiberToFiberConnections(CableViewModel opticalCableVm, IEnumerable<CableViewModel> closureOpticalCableVms)
        {
            var source = FiberModulesToFiberInfoViewModels(opticalCableVm);
            var result = source.Select(fmSource =>
            {
                // Each source gets its own new target objects, so IsUsed is stored per row; fibers
                // on the source's own cable are excluded. Example: two 12-fiber cables give 24
                // rows with 12 targets each.
                var targets = closureOpticalCableVms.SelectMany(FiberModulesToFiberInfoViewModels).Where(x => x.OpticalCableViewModel != fmSource.OpticalCableViewModel).ToList();
                return new FiberToFiberConnectionViewModel(fmSource, targets, this);
            }).ToList();
            RefreshTarget(result);
            RefreshIsUsedFlagForEveryAvailableTargets(result);
            return result;
        }

        private void RefreshTarget(IEnumerable<FiberToFiberConnectionViewModel> closureFiberToFiberConnectionVms)
        {
            // Single throws if the stored partner key matches no candidate target or matches more
            // than one, for example a link to a fiber on a cable that is not in the list.
            Func<FiberToFiberConnectionViewModel, string, FiberInfoViewModel> findTargetByKey = (item, key) => item.AvailableTargets.Single(x => x.FiberKey == key);

            var dictionary = Closure.FiberToFiberConnections;

            foreach (var closureFiberToFiberConnectionVm in closureFiberToFiberConnectionVms)
            {
                var sourceKey = closureFiberToFiberConnectionVm.Source.FiberKey;
                // A source with no dictionary entry has no partner, so its Target is cleared to
                // null.
                closureFiberToFiberConnectionVm.Target = dictionary.ContainsKey(sourceKey) ? findTargetByKey.Invoke(closureFiberToFiberConnectionVm, dictionary[sourceKey]) : null;
            }
        }

        private void RefreshIsUsedFlagForEveryAvailableTargets(IEnumerable<FiberToFiberConnectionViewModel> closureFiberToFiberConnectionVms)
        {
            var dictionary = Closure.FiberToFiberConnections;

            foreach (var closureFiberToFiberConnectionVm in closureFiberToFiberConnectionVms)
            {
                var sourceKey = closureFiberToFiberConnectionVm.Source.FiberKey;

                foreach (var target in closureFiberToFiberConnectionVm.AvailableTargets)
                {
                    var targetKey = target.FiberKey;
                    // Marks any target that appears in the dictionary, which includes the row's
                    // own current partner, because every link is stored in both directions.
                    target.IsUsed = targetKey != sourceKey && dictionary.ContainsKey(targetKey);
                }
            }
        }

        public async Task<bool> EditAsync()
        {
            Update();
            // The snapshot is taken after Update and before the panel opens, so a cancel undoes
            // every edit the panel made, including link changes.
            var backupJson = JsonConverterHelper.Serialize(Closure);

            bool dialogResult = await _rightPanelManagerViewModel.ShowOverlapRightPanel(new AddClosureViewModel(this));

            if (!dialogResult)
            {
                var backup = JsonConverterHelper.Deserialize<Closure>(backupJson);
                // The snapshot's state is applied to the existing Closure object; the Closure
                // property is not reassigned.
                Closure.InitializeFrom(backup);

                // Only DisplayName is re-notified here; AnotherName raises no change notification.
                NotifyOfPropertyChange(() => DisplayName);
            }
            else
            {
                // Obsolete cable routes are removed before the location is saved, the same order
                // RemoveAsync uses.
                await IoC.Get<IRemoveObsoleteCableRoutesTask>().RunAsync();
                await _exceptionHandler.RunSafelySave(DataStore.Current.UpdateLocation(_locationViewModel.Location));
            }

            return dialogResult;
        }

        public async Task RemoveAsync()
        {
            // The panel is closed before the confirmation prompt, whether or not the user then
            // confirms.
            _rightPanelManagerViewModel.CloseIfOpenOverlapRightPanel();

            // Uses "New Closure" when the name is empty; if the user declines, nothing is removed
            // or saved.
            if (!await _messageBoxService.AskDelete(string.Format(Strings.IDS_Are_you_sure_you_want_to_delete_X, this.DisplayName ?? "New Closure"), Strings.IDS_Remove_closure)) return;

            _locationViewModel.RemoveClosure(this);
            await IoC.Get<IRemoveObsoleteCableRoutesTask>().RunAsync();
            await _exceptionHandler.RunSafelySave(DataStore.Current.UpdateLocation(_locationViewModel.Location));
        }
    }
}
