/*
 * Scans the shared infrastructure graph for fiber-to-fiber connections made on cables of one
 * prototype cable type, and reports either the highest module number those connections use or, for
 * each module, the highest fiber number. Both queries keep only locations that hold at least one
 * cable of that type. They then gather connection keys from each closure, where the key's cable
 * must be one of that closure's matching cables. They also gather keys from each ODF, where the
 * ODF's own cable must be of the type and so must each key's cable. Keys are strings from which
 * CableId, Module and Fiber read the parts, and CableTypeId must be called before either query,
 * since both compare against the stored id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using FiberizerWeb.FiberizerWebDataOperationsService;
using InventoryProj.Common.PCL.Models.v2;
using InventoryProj.Common.PCL.Utils;

namespace FiberizerWeb.Utils
{
    public class CableTypeUtils
    {
        /// <summary>
        /// Compared against Cable.ProtoCableId in every filter, and set only by CableTypeId.
        /// </summary>
        private Guid _cableTypeId;

        /// <summary>
        /// Resolved once when the instance is built, so a later replacement of the graph's
        /// dictionary is not seen by this instance.
        /// </summary>
        private readonly Dictionary<Guid, Location> _locations = IoC.Get<InfrastructureProvider>().Infrastructure.Graph
            .Locations;

        private readonly Dictionary<Guid, Cable> _cables = IoC.Get<InfrastructureProvider>().Infrastructure.Graph
            .Cables;

        /// <summary>
        /// Stores the type id and returns this instance so a query can be chained, as in new
        /// CableTypeUtils().CableTypeId(id).GetMaxUsedModuleId().
        /// </summary>
        public CableTypeUtils CableTypeId(Guid cableTypeId)
        {
            _cableTypeId = cableTypeId;
            return this;
        }

        /// <summary>
        /// Takes the maximum over matching locations of the larger of the closure maximum and the
        /// ODF maximum; 0 means that no location or no connection matched.
        /// </summary>
        public int GetMaxUsedModuleId()
        {
            // Looking up an id that is absent from _cables throws KeyNotFoundException, here and
            // in every later lookup of this kind.
            var locations = _locations.Values.Where(x =>
                    x.Cables
                        .Select(y => _cables[y])
                        .Any(z => z.ProtoCableId == _cableTypeId))
                .ToList();

            // Max throws on an empty sequence, so an empty list must short-circuit to 0 instead.
            if (locations.Any())
            {
                var maxUsedModuleId = locations.Max(location =>
                {
                    var maxUsedModuleIdOfTheClosuresAtLocation = location.Closures.Any()
                        ? location.Closures.Values.Max(closure =>
                        {
                            var cables = closure.Cables
                                .Select(z => _cables[z])
                                .Where(z => z.ProtoCableId == _cableTypeId)
                                .ToList();

                            var cableIds = new HashSet<Guid>(cables.Select(x => x.Id));

                            // The key's cable must be one of this closure's matching cables, not
                            // just any cable of the type anywhere in the graph.
                            var fiberToFiberConnectionsFiberKeys = closure.FiberToFiberConnections.Keys
                                .Where(x => cableIds.Contains(x.CableId())).ToList();

                            if (fiberToFiberConnectionsFiberKeys.Any())
                            {
                                var maxUsedModuleIdInTheClosure = fiberToFiberConnectionsFiberKeys
                                    .Max(x => x.Module());

                                return maxUsedModuleIdInTheClosure;
                            }

                            return 0;
                        })
                        : 0;

                    var maxUsedModuleIdOfTheOdfsAtLocation = location.Odfs.Any()
                        ? location.Odfs.Values.Max(odf =>
                        {
                            // An ODF with no cable, or with a cable of another type, contributes
                            // 0.
                            if (!odf.Cable.HasValue || _cables[odf.Cable.Value].ProtoCableId != _cableTypeId)
                            {
                                return 0;
                            }

                            // Keys are filtered by the type of their own cable, which this code
                            // allows to be a different cable from the ODF's cable.
                            var fiberToFiberConnectionsFiberKeys = odf.FiberToFiberConnections.Keys
                                .Where(x => _cables[x.CableId()].ProtoCableId == _cableTypeId)
                                .ToList();

                            if (fiberToFiberConnectionsFiberKeys.Any())
                            {
                                var maxUsedModuleIdInTheOdf = fiberToFiberConnectionsFiberKeys
                                    .Max(x => x.Module());

                                return maxUsedModuleIdInTheOdf;
                            }

                            return 0;
                        })
                        : 0;

                    // For example, closures reaching module 3 and ODFs reaching module 5 give 5
                    // for this location.
                    var result = Math.Max(maxUsedModuleIdOfTheClosuresAtLocation,
                        maxUsedModuleIdOfTheOdfsAtLocation);

                    return result;
                });

                return maxUsedModuleId;
            }

            return 0;
        }

        /// <summary>
        /// key of the hash map - module id
        /// value of the hash map - a biggest fiber id in the given module in the cable with the given cable type id
        /// absent value in map - a given module has no used fiber ids of the cable with the given cable type id
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, int> GetMaxUsedFiberIdInEveryModule()
        {
            // Same location filter as GetMaxUsedModuleId; when nothing matches, the result is an
            // empty dictionary rather than an exception.
            var locations = _locations.Values.Where(x =>
                    x.Cables
                        .Select(y => _cables[y])
                        .Any(z => z.ProtoCableId == _cableTypeId))
                .ToList();

            IEnumerable<string> fiberKeys;
            if (locations.Any())
            {
                fiberKeys = locations.SelectMany(location =>
                {
                    var fiberToFiberConnectionsFiberKeysAtClosuresAtLocation = location.Closures.Any()
                        ? location.Closures.Values.SelectMany(closure =>
                        {
                            var cables = closure.Cables
                                .Select(z => _cables[z])
                                .Where(z => z.ProtoCableId == _cableTypeId)
                                .ToList();

                            var cableIds = new HashSet<Guid>(cables.Select(x => x.Id));

                            return closure.FiberToFiberConnections.Keys
                                .Where(x => cableIds.Contains(x.CableId())).ToList();
                        })
                        : Enumerable.Empty<string>();

                    var fiberToFiberConnectionsFiberKeysAtOdfsAtLocation = location.Odfs.Any()
                        ? location.Odfs.Values.SelectMany(odf =>
                        {
                            // Same ODF guard as in GetMaxUsedModuleId; a skipped ODF adds no keys.
                            if (!odf.Cable.HasValue || _cables[odf.Cable.Value].ProtoCableId != _cableTypeId)
                            {
                                return Enumerable.Empty<string>();
                            }

                            return odf.FiberToFiberConnections.Keys
                                .Where(x => _cables[x.CableId()].ProtoCableId == _cableTypeId)
                                .ToList();
                        })
                        : Enumerable.Empty<string>();

                    var res = fiberToFiberConnectionsFiberKeysAtClosuresAtLocation
                        .Concat(fiberToFiberConnectionsFiberKeysAtOdfsAtLocation)
                        .ToList();

                    return res;
                }).ToList();
            }
            else
            {
                fiberKeys = Enumerable.Empty<string>();
            }

            // Groups keys by module and keeps the highest fiber in each module, so keys for module
            // 1 with fibers 4 and 7 and module 2 with fiber 2 give {1: 7, 2: 2}. A key found at
            // both a closure and an ODF does no harm, because only the maximum is kept.
            var hashMap = fiberKeys
                .GroupBy(x => x.Module())
                .ToDictionary(x => x.Key, x => x.Max(y => y.Fiber()));

            return hashMap;
        }
    }
}
