/*
 * Keeps an ODF's fiber-to-port rows in step with the model's FiberToPortConnections dictionary.
 * Initialize builds one row per fiber of the ODF's cable, all offered the ports of the ODF type,
 * then sets each row's target and each port's IsUsed flag from the model. When a row's target
 * changes, TargetPortChanging breaks the affected connections, writes the new port into the model,
 * refreshes every row and port, and rebuilds the dependent fiber-to-fiber list. Both lists are
 * inside SuspendReactOnTargetChange scopes during this work.
 */
using Caliburn.Micro;
using FiberizerWeb.Abstract;
using FiberizerWeb.ScreenExtensions;
using InventoryProj.Common.PCL.Models;
using InventoryProj.Common.PCL.Models.v2;
using System.Collections.Generic;
using System.Linq;

namespace FiberizerWeb.ViewModels
{
    public class OdfFiberToPortConnectionListViewModel : PropertyChangedBase, IOdfFiberToPortConnectionList, ICanReactOnTargetChange
    {
        private List<OdfFiberToPortConnectionViewModel> _items;

        private InventoryProj.Common.PCL.Models.Types.OdfType OdfType { get; set; }
        private OdfViewModel ViewModel { get; set; }
        private InventoryProj.Common.PCL.Models.v2.Odf Model { get; set; }

        public IOdfFiberToFiberConnectionList DependentCollection { get; private set; }

        public List<OdfFiberToPortConnectionViewModel> Items
        {
            get { return _items; }
            set
            {
                if (_items == value) return;
                _items = value;
                NotifyOfPropertyChange(() => Items);
            }
        }

        public IOdfFiberToPortConnectionList Initialize(OdfViewModel odfViewModel, IOdfFiberToFiberConnectionList dependentCollection)
        {
            ViewModel = odfViewModel;
            Model = odfViewModel.Odf;
            // The ports of this ODF type become the selectable targets for every row.
            OdfType = IoC.Get<FiberizerWebDataOperationsService.InfrastructureProvider>().Infrastructure.Prototypes.OdfTypes[Model.OdfTypeId];
            DependentCollection = dependentCollection;

            var cables = ViewModel.LocationViewModel.CableViewModelsForMyLocation;

            using (SuspendReactOnTargetChange.Set(this))
            using (SuspendReactOnTargetChange.Set(DependentCollection))
            {
                var cable = cables[Model.Cable.Value];
                InitFiberToPortConnections(cable);
                DependentCollection.Initialize(ViewModel);
            }
            return this;
        }

        private void InitFiberToPortConnections(CableViewModel opticalCableVm)
        {
            // One shared list of port view models goes to every row, so an IsUsed flag set on one
            // entry is seen by all rows.
            var availableTargets = OdfType.Ports.Select(x => new OdfPortViewModel(x)).ToList();

            // Rows follow module order, then fiber order: two modules of 12 fibers give 24 rows.
            Items = opticalCableVm.Cable.Modules
                .SelectMany(fm =>
                    fm.Fibers.Select(f =>
                        new FiberInfoViewModel(opticalCableVm, fm, f.Id)
                    )
                )
                .Select(src =>
                    new OdfFiberToPortConnectionViewModel(src, availableTargets, this)
                ).ToList();

            RefreshTargetForEveryItem();
            RefreshIsUsedFlagForEveryAvailableTarget();
        }

        private void RefreshTargetForEveryItem()
        {
            var f2pconnections = Model.FiberToPortConnections;
            foreach (var item in Items)
            {
                string fromKey = item.Source.FiberKey;
                // The stored port's Index is used as a position in AvailableTargets. A fiber with
                // no entry in the dictionary gets a null target.
                item.Target = f2pconnections.ContainsKey(fromKey) ? item.AvailableTargets[f2pconnections[fromKey].Index] : null;
            }
        }

        private void RefreshIsUsedFlagForEveryAvailableTarget()
        {
            // With no rows there are no targets to flag, so the method returns early. Otherwise it
            // reads the shared list through the first row.
            var idx = new HashSet<int>(Model.FiberToPortConnections.Values.Select(x => x.Index));
            if (Items.Count == 0) return;
            var availableTargets = Items[0].AvailableTargets;
            foreach (var target in availableTargets)
                target.IsUsed = idx.Contains(target.Port.Index);
        }

        public void TargetPortChanging(OdfFiberToPortConnectionViewModel odfFiberToPortConnectionVm, OdfPortViewModel oldTarget, OdfPortViewModel newTarget)
        {
            using (SuspendReactOnTargetChange.Set(this))
            using (SuspendReactOnTargetChange.Set(DependentCollection))
            {
                IOdfConnectionBreaker breaker = IoC.Get<IOdfConnectionBreaker>().Initialize(ViewModel);

                string key = odfFiberToPortConnectionVm.Source.FiberKey;

                // Clearing or replacing a target first breaks the fiber's existing port and
                // fiber-to-fiber connections.
                if (oldTarget != null)
                    breaker.BreakFiberToPortAndFiberToFiberConnection(key);

                if (newTarget != null)
                {
                    if (Model.FiberToFiberConnections.ContainsKey(key))
                        breaker.BreakFiberToFiberToFiberConnection(key);

                    var f2pconnections = Model.FiberToPortConnections;

                    // A port held by another fiber is taken from it by breaking that fiber's
                    // connections first. Single throws unless exactly one entry uses the port.
                    if (newTarget.IsUsed)
                    {
                        int portIndex = newTarget.Port.Index;
                        breaker.BreakFiberToPortAndFiberToFiberConnection(f2pconnections.Single(x => x.Value.Index == portIndex).Key);
                    }

                    // A null newTarget skips this block, so the change only clears the fiber's
                    // connection.
                    f2pconnections[key] = newTarget.Port;
                }

                RefreshTargetForEveryItem();
                RefreshIsUsedFlagForEveryAvailableTarget();

                // Breaking connections can remove fiber-to-fiber entries, so the dependent list is
                // rebuilt from the model after every change.
                DependentCollection.Initialize(ViewModel);
            }
        }

        public bool CanReactOnTargetChange { get; set; }
    }
}
