/*
 * Gathers, for one location, the port fibres an ODF fibre may be patched to and the patch-cord
 * keys offered between two connector types. Initialize must run first. It snapshots the targets
 * from the location's connectable ODFs and the connector keys already in use, and the later calls
 * only filter or look up those snapshots. Connector lists are cached per type pair for the
 * helper's life.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FiberizerWeb.Abstract;
using InventoryProj.Common.PCL.Models;
using InventoryProj.Common.PCL.Utils;

namespace FiberizerWeb.ViewModels
{
    // The fibres an ODF fibre can be patched to: the fibres on the ports of the location's other ODFs; and the patch
    // cords (connector pair keys) between two connector types: those the location's connections use, or a first one.
    public class OdfFiberToFiberConnectionHelper : IOdfFiberToFiberConnectionHelper
    {
        private readonly Dictionary<string, List<string>> _connectors = new Dictionary<string, List<string>>();
        private List<string> _keys;

        public List<OdfFiberPortInfoViewModel> AllAvailableTargets { get; private set; }

        public IOdfFiberToFiberConnectionHelper Initialize(LocationViewModel viewModel)
        {
            var cables = viewModel.CableViewModelsForMyLocation;
            // An ODF counts only when its cable is among the location's cables, so the indexer
            // below cannot miss. Each fibre-to-port entry gives one target.
            AllAvailableTargets = viewModel.OdfViewModelsThatCouldBeConnectedToMe
                .Where(odf => odf.Odf.Cable.HasValue && cables.ContainsKey(odf.Odf.Cable.Value))
                .SelectMany(odf => odf.Odf.FiberToPortConnections.Select(connection =>
                {
                    var cable = cables[odf.Odf.Cable.Value];
                    var module = cable.Cable.Modules[connection.Key.Module()];
                    return new OdfFiberPortInfoViewModel(new FiberInfoViewModel(cable, module, connection.Key.Fiber()), odf, connection.Value);
                }))
                .ToList();
            _keys = viewModel.OdfViewModelsThatCouldBeConnectedToMe.SelectMany(odf => odf.Odf.FiberToFiberConnections.Values).Select(c => c.ConnectorTypeKey).Distinct().ToList();
            return this;
        }

        // The fibres of the other cables' ODFs.
        public List<OdfFiberPortInfoViewModel> GetAvailableTargetsFor(OdfFiberToPortConnectionViewModel odfFiberToPortConnectionVm)
        {
            var cableId = odfFiberToPortConnectionVm.Source.OpticalCableViewModel.Id;
            // Drops targets on ODFs of the source fibre's own cable.
            return AllAvailableTargets.Where(x => x.OdfViewModel.Odf.Cable != cableId).ToList();
        }

        public IEnumerable<string> GetOrCreateAvailableConnectorsFor(OpticalConnectorType? firstEndType, OpticalConnectorType? secondEndType)
        {
            // The two type names, with null as None, are sorted ordinally, so (A, B) and (B, A)
            // give the same key.
            var pair = string.Join("-", new[] { firstEndType, secondEndType }.Select(x => x?.ToString() ?? "None").OrderBy(x => x, StringComparer.Ordinal));
            if (!_connectors.TryGetValue(pair, out var keys))
            {
                // A key matches when the dash-separated parts of its FirstPart, sorted the same
                // way, equal the pair. If no key matches, one key built from the pair and "0" is
                // cached instead.
                _connectors[pair] = keys = _keys.Where(k => string.Join("-", k.FirstPart().Split('-').OrderBy(x => x, StringComparer.Ordinal)) == pair).ToList();
                if (keys.Count == 0)
                    keys.Add(ConnectorTypeKeyExtensions.BuildKey(pair, "0"));
            }
            return keys;
        }
    }
}
