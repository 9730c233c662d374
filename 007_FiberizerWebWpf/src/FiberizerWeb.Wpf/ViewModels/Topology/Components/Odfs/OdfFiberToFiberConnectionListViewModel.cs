/*
 * Lets the user pair each fiber of an ODF with a fiber on another ODF, plus a connector type, and
 * keeps each pairing recorded in both ODFs' FiberToFiberConnections dictionaries. Initialize
 * builds one row per fiber-to-port row and then refreshes every row from the model. Row setters
 * call TargetFiberChanging or TargetConnectorChanging only while CanReactOnTargetChange is true.
 * Those handlers update the model inside a SuspendReactOnTargetChange scope and finish with the
 * same refresh, which writes Target and Connector back onto the rows. The refresh steps run in a
 * fixed order: targets, IsUsed flags, available connectors, then connectors.
 */
using Caliburn.Micro;
using FiberizerWeb.Abstract;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.ScreenExtensions;
using InventoryProj.Common.PCL.Models;
using InventoryProj.Common.PCL.Models.v2;
using InventoryProj.Common.PCL.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace FiberizerWeb.ViewModels
{
    public class OdfFiberToFiberConnectionListViewModel : PropertyChangedBase, IOdfFiberToFiberConnectionList, ICanReactOnTargetChange
    {
        private List<OdfFiberToFiberConnectionViewModel> _items;

        /// <summary>
        /// Null until Initialize runs, so every member that reads Model or ViewModel needs
        /// Initialize to have been called first.
        /// </summary>
        private OdfViewModel ViewModel { get; set; }
        public bool CanReactOnTargetChange { get; set; }

        /// <summary>
        /// Reads ViewModel.Odf on every access rather than keeping a copy.
        /// </summary>
        private InventoryProj.Common.PCL.Models.v2.Odf Model { get { return ViewModel.Odf; } }
        private IOdfFiberToFiberConnectionHelper ConnectionHelper { get; set; }

        public List<OdfFiberToFiberConnectionViewModel> Items
        {
            get { return _items; }
            set
            {
                if (_items == value) return;
                _items = value;
                NotifyOfPropertyChange(() => Items);
            }
        }

        /// <summary>
        /// ViewModel must be set before the helper is created, because the helper is initialized
        /// from its LocationViewModel. The rows are built before UpdateFiberToFiberPart runs.
        /// Returns this so the call can be chained.
        /// </summary>
        public IOdfFiberToFiberConnectionList Initialize(OdfViewModel odfViewModel)
        {
            ViewModel = odfViewModel;
            ConnectionHelper = IoC.Get<IOdfFiberToFiberConnectionHelper>().Initialize(ViewModel.LocationViewModel);
            InitFiberToFiberConnections();
            ViewModel.OdfFiberConnections.UpdateFiberToFiberPart();
            return this;
        }

        private void InitFiberToFiberConnections()
        {
            // Builds one row per fiber-to-port row, in the same order. The helper computes the
            // fibers each row may be paired with.
            Items = ViewModel.OdfFiberConnections.OdfFiberToPortConnectionList.Items
                .Select(x => new OdfFiberToFiberConnectionViewModel(x, ConnectionHelper.GetAvailableTargetsFor(x), this))
                .ToList();

            // CanReactOnTargetChange is still false here, so the initial refresh only fills the
            // rows and does not call the change handlers. Setting the flag to true afterwards
            // turns on user edits.
            RefreshTargetsAndConnectors();
            CanReactOnTargetChange = true;
        }

        private void RefreshTargetForEveryItem()
        {
            var d = Model.FiberToFiberConnections;
            foreach (var item in Items)
            {
                var fromKey = item.OdfFiberToPortConnection.Source.FiberKey;
                Func<string, OdfFiberPortInfoViewModel> f = targetKey =>
                {
                    // Single throws if the stored fiber key is not among this row's
                    // AvailableTargets, or appears there more than once.
                    return item.AvailableTargets.Single(x => x.FiberKey == targetKey);
                };
                // A source fiber with no entry in the dictionary shows no target.
                item.Target = d.ContainsKey(fromKey) ? f(d[fromKey].FiberKey) : null;
            }
        }

        private void RefreshIsUsedFlagForEveryAvailableTarget()
        {
            foreach (var target in ConnectionHelper.AllAvailableTargets)
            {
                InventoryProj.Common.PCL.Models.v2.Odf targetOdf = target.OdfViewModel.Odf;
                // A target counts as used when its own ODF already has a pairing keyed by that
                // target fiber.
                target.IsUsed = targetOdf.FiberToFiberConnections.ContainsKey(target.FiberKey);
            }
        }

        private void RefreshAvailableConnectorsForEveryItem()
        {
            // Only rows with a target get a new connector list. Rows without a target keep
            // whatever list they already had.
            foreach (var item in Items.Where(x => x.Target != null))
            {
                var src = item.OdfFiberToPortConnection.Target;
                var target = item.Target.Port;

                // k1 is null when the row's fiber-to-port row has no port assigned.
                var k1 = src?.Port.OpticalConnectorType;
                var k2 = target?.OpticalConnectorType;
                item.AvailableConnectors = ConnectionHelper.GetOrCreateAvailableConnectorsFor(k1, k2).ToList();
            }
        }

        private void RefreshConnectorForEveryItem()
        {
            var d = Model.FiberToFiberConnections;
            foreach (var item in Items)
            {
                var fromKey = item.OdfFiberToPortConnection.Source.FiberKey;
                Func<string, string> f = connectorTypeKey =>
                {
                    // Single throws unless the stored connector key appears exactly once in this
                    // row's AvailableConnectors.
                    return item.AvailableConnectors.Single(x => x == connectorTypeKey);
                };
                item.Connector = d.ContainsKey(fromKey) ? f(d[fromKey].ConnectorTypeKey) : null;
            }
        }

        /// <summary>
        /// Removes the source fiber's old pairing, and frees the new target if it is already taken.
        /// It then writes the new pairing in both directions. For example, pairing fiber A with
        /// fiber B stores A→{B, key} here and B→{A, key} on the ODF reached through B's cable.
        /// </summary>
        public void TargetFiberChanging(OdfFiberToFiberConnectionViewModel odfFiberToFiberConnectionVm, OdfFiberPortInfoViewModel oldTarget, OdfFiberPortInfoViewModel newTarget)
        {
            using (SuspendReactOnTargetChange.Set(this))
            {
                IOdfConnectionBreaker breaker = IoC.Get<IOdfConnectionBreaker>().Initialize(ViewModel);

                string sourceFiberKey = odfFiberToFiberConnectionVm.OdfFiberToPortConnection.Source.FiberKey;
                if (oldTarget != null)
                    breaker.BreakFiberToFiberToFiberConnection(sourceFiberKey);

                if (newTarget != null)
                {
                    var d1 = Model.FiberToFiberConnections;

                    if (newTarget.IsUsed)
                        breaker.BreakFiberToFiberToFiberConnection(newTarget.FiberKey);

                    var src = odfFiberToFiberConnectionVm.OdfFiberToPortConnection.Target;
                    // The first connector type the helper returns becomes the default for the new
                    // pairing.
                    string key = ConnectionHelper.GetOrCreateAvailableConnectorsFor(newTarget.Port?.OpticalConnectorType, src?.Port.OpticalConnectorType).First();
                    d1[sourceFiberKey] = new FiberAndConnectorType { FiberKey = newTarget.FiberKey, ConnectorTypeKey = key };
                    // The opposite ODF is found through the target fiber's cable id, so both ends
                    // name each other with the same connector key.
                    breaker.GetOdfConnectedToCable(newTarget.FiberInfoViewModel.OpticalCableViewModel.Id).FiberToFiberConnections[newTarget.FiberKey] = new FiberAndConnectorType { FiberKey = sourceFiberKey, ConnectorTypeKey = key };
                }

                RefreshTargetsAndConnectors();
            }
        }

        /// <summary>
        /// Assumes the source fiber already has a pairing, because the entry is read by indexer.
        /// The same connector key is written to the mirrored entry on the ODF found through the
        /// target fiber key's cable id, so both sides stay in step.
        /// </summary>
        public void TargetConnectorChanging(OdfFiberToFiberConnectionViewModel odfFiberToFiberConnectionVm, string newTarget)
        {
            using (SuspendReactOnTargetChange.Set(this))
            {
                IOdfConnectionBreaker b = IoC.Get<IOdfConnectionBreaker>().Initialize(ViewModel);

                var src = odfFiberToFiberConnectionVm.OdfFiberToPortConnection.Source.FiberKey;
                Model.FiberToFiberConnections[src].ConnectorTypeKey = newTarget;
                string targetFiberKey = Model.FiberToFiberConnections[src].FiberKey;
                b.GetOdfConnectedToCable(targetFiberKey.CableId()).FiberToFiberConnections[targetFiberKey].ConnectorTypeKey = newTarget;

                RefreshTargetsAndConnectors();
            }
        }

        /// <summary>
        /// Targets are refreshed first because the connector steps read each row's Target. The
        /// connector step comes last because it needs the AvailableConnectors set just before it.
        /// </summary>
        private void RefreshTargetsAndConnectors()
        {
            RefreshTargetForEveryItem();
            RefreshIsUsedFlagForEveryAvailableTarget();
            RefreshAvailableConnectorsForEveryItem();
            RefreshConnectorForEveryItem();
        }
    }
}
