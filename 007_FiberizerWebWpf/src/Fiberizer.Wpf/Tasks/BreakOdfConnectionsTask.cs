/*
 * Removes ODF connections that involve a given cable's removed modules or fibers. ForCableId and
 * ForOdfs must be set first. An ODF can relate to the cable in two ways: it can terminate that
 * cable, or it can splice its own fibers to it. Each case is matched differently.
 */
using FiberizerWeb.Abstract;
using InventoryProj.Common.PCL.Models.v2;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FiberizerWeb.Tasks
{
    public class BreakOdfConnectionsTask : IBreakOdfConnectionsTask
    {
        private List<Odf> _affectedOdfs;
        private Guid _cableId;

        public IBreakOdfConnectionsTask ForCableId(Guid cableId)
        {
            _cableId = cableId;
            return this;
        }

        public IBreakOdfConnectionsTask ForOdfs(List<Odf> affectedOdfs)
        {
            _affectedOdfs = affectedOdfs;
            return this;
        }

        public void RunForModule(int module)
        {
            var prefix = $"{_cableId}_{module}";
            BreakConnections(key => key.StartsWith(prefix));
        }

        public void RunForFiber(int fiber)
        {
            var cablePrefix = $"{_cableId}";
            var fiberSuffix = $"_{fiber}";
            BreakConnections(key => key.StartsWith(cablePrefix) && key.EndsWith(fiberSuffix));
        }

        private void BreakConnections(Func<string, bool> predicate)
        {
            foreach (var odf in _affectedOdfs)
            {
                // This ODF terminates the cable, so its own keys name the cable's fibers. Port
                // entries are dropped, and fiber-to-fiber entries are removed together with their
                // partner entries.
                if (odf.Cable == _cableId)
                {
                    odf.FiberToPortConnections.Keys.Where(predicate).ToList().ForEach(x => odf.FiberToPortConnections.Remove(x));
                    var fiberKeys = odf.FiberToFiberConnections.Keys.Where(predicate).ToList();
                    // The partner key is taken from each value's FiberKey. It is kept only if that
                    // partner has its own entry in this ODF.
                    var otherFiberKeys = fiberKeys.Select(x => odf.FiberToFiberConnections[x].FiberKey).Where(odf.FiberToFiberConnections.ContainsKey).ToList();
                    CleanKeysAndValuesUsedAsKeys(odf.FiberToFiberConnections, fiberKeys, otherFiberKeys);
                }
                else
                {
                    // Here the keys name the other cable's fibers, so the match is made on the
                    // value's FiberKey instead. Only those entries are dropped, and there are no
                    // partner keys.
                    var keys = odf.FiberToFiberConnections.Where(x => predicate(x.Value.FiberKey)).Select(x => x.Key).ToList();
                    CleanKeysAndValuesUsedAsKeys(odf.FiberToFiberConnections, keys, Enumerable.Empty<string>());
                }
            }
        }

        private static void CleanKeysAndValuesUsedAsKeys(Dictionary<string, InventoryProj.Common.PCL.Models.FiberAndConnectorType> dictionary, IEnumerable<string> keys, IEnumerable<string> valuesUsedAsKeys)
        {
            foreach (var key in keys)
                dictionary.Remove(key);

            foreach (var key in valuesUsedAsKeys.Where(dictionary.ContainsKey).ToList())
                dictionary.Remove(key);
        }
    }
}
