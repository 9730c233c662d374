/*
 * Removes fiber-to-fiber splices in closures when part of a cable disappears. ForCableId and
 * ForClosures must be called before either Run method; otherwise the closure list is null and the
 * loop throws. Connection keys are strings that start with the cable id, so modules are selected
 * by a prefix and fibers by an ending. Each matching entry and the entry keyed by its value are
 * both removed.
 */
using FiberizerWeb.Abstract;
using InventoryProj.Common.PCL.Models.v2;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FiberizerWeb.Tasks
{
    public class BreakClosureConnectionsTask : IBreakClosureConnectionsTask
    {
        private List<Closure> _affectedClosures;
        private Guid _cableId;

        public IBreakClosureConnectionsTask ForCableId(Guid cableId)
        {
            _cableId = cableId;
            return this;
        }

        public IBreakClosureConnectionsTask ForClosures(List<Closure> affectedClosures)
        {
            _affectedClosures = affectedClosures;
            return this;
        }

        public void RunForModule(int module)
        {
            // Selects keys that begin with the cable id followed by an underscore and the module
            // number.
            var prefix = $"{_cableId}_{module}";
            BreakConnections(key => key.StartsWith(prefix));
        }

        public void RunForFiber(int fiber)
        {
            var cablePrefix = $"{_cableId}";
            var fiberSuffix = $"_{fiber}";
            // Selects keys that start with the cable id and end with an underscore and the fiber
            // number, in any module.
            BreakConnections(key => key.StartsWith(cablePrefix) && key.EndsWith(fiberSuffix));
        }

        private void BreakConnections(Func<string, bool> predicate)
        {
            foreach (var closure in _affectedClosures)
            {
                var connections = closure.FiberToFiberConnections;
                // Materialised before removal, because the dictionary is changed inside the loop.
                var keys = connections.Keys.Where(predicate).ToList();
                // Each value is the key of the opposite connection end, so it is collected to
                // remove that mirrored entry as well.
                var valuesUsedAsKeys = keys.Select(x => connections[x]).ToList();
                CleanKeysAndValuesUsedAsKeys(closure.FiberToFiberConnections, keys, valuesUsedAsKeys);
            }
        }

        private static void CleanKeysAndValuesUsedAsKeys(Dictionary<string, string> dictionary, IEnumerable<string> keys, IEnumerable<string> valuesUsedAsKeys)
        {
            foreach (var key in keys)
                dictionary.Remove(key);

            // Only values that are still present as keys are removed, which covers both ends of
            // each splice.
            foreach (var key in valuesUsedAsKeys.Where(dictionary.ContainsKey).ToList())
                dictionary.Remove(key);
        }
    }
}
