/*
 * Finds the highest fiber number used by fiber-to-fiber connections in modules of one module type,
 * across the closures and ODFs of the infrastructure graph. It first collects the cable types that
 * include such a module and keeps only locations that hold a cable of those types. Then, for each
 * closure and ODF, it keeps the connection keys whose addressed module, looked up on the key's
 * cable by module number, has the module type. ModuleTypeId must be called before
 * GetMaxUsedFiberId, which returns 0 when nothing matches.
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
    public class ModuleTypeUtils
    {
        /// <summary>
        /// Compared against ModuleType.Id, both for the modules of cable types and for the module
        /// each key addresses.
        /// </summary>
        private Guid _moduleTypeId;

        private readonly Dictionary<Guid, Location> _locations = IoC.Get<InfrastructureProvider>().Infrastructure.Graph
            .Locations;

        private readonly Dictionary<Guid, Cable> _cables = IoC.Get<InfrastructureProvider>().Infrastructure.Graph
            .Cables;

        /// <summary>
        /// Cable type prototypes, used only to learn which cable types contain the module type.
        /// </summary>
        private readonly Dictionary<Guid, CableType> _cableTypes = IoC.Get<InfrastructureProvider>()
            .Infrastructure.Prototypes
            .CableTypes;

        /// <summary>
        /// Fluent setter that returns this, so that GetMaxUsedFiberId can follow in one expression.
        /// </summary>
        public ModuleTypeUtils ModuleTypeId(Guid moduleTypeId)
        {
            _moduleTypeId = moduleTypeId;
            return this;
        }

        public int GetMaxUsedFiberId()
        {
            // Holds the ids of cable types whose modules include the module type, so that later
            // membership tests are constant time.
            var hashSetCableTypes = new HashSet<Guid>(
                _cableTypes.Values.Where(x => x.Modules.Any(y => y.ModuleType.Id == _moduleTypeId)).Select(x => x.Id));

            var locations = _locations.Values.Where(x =>
                    x.Cables
                        .Select(y => _cables[y])
                        .Any(z => hashSetCableTypes.Contains(z.ProtoCableId)))
                .ToList();

            // Guards the Max call below, which would throw on an empty list.
            if (locations.Any())
            {
                var maxUsedFiberIdInMatchingModules = locations.Max(location =>
                {
                    var maxUsedFiberIdOfTheClosuresAtLocation = location.Closures.Any()
                        ? location.Closures.Values.Max(closure =>
                        {
                            var cables = closure.Cables
                                .Select(z => _cables[z])
                                .Where(z => hashSetCableTypes.Contains(z.ProtoCableId))
                                .ToList();

                            var cableIds = new HashSet<Guid>(cables.Select(x => x.Id));

                            // A key passes only if its cable is a matching cable of this closure
                            // and the module that the key names on that cable has the module type.
                            var fiberToFiberConnectionsFiberKeys = closure.FiberToFiberConnections.Keys
                                .Where(x => cableIds.Contains(x.CableId()))
                                .Where(x => _cables[x.CableId()].Modules[x.Module()].ModuleType.Id ==
                                            _moduleTypeId)
                                .ToList();

                            if (fiberToFiberConnectionsFiberKeys.Any())
                            {
                                var maxUsedFiberIdInModuleInTheClosure = fiberToFiberConnectionsFiberKeys
                                    .Max(x => x.Fiber());

                                return maxUsedFiberIdInModuleInTheClosure;
                            }
                            else
                            {
                                return 0;
                            }
                        })
                        : 0;

                    var maxUsedFiberIdOfTheOdfsAtLocation = location.Odfs.Any()
                        ? location.Odfs.Values.Max(odf =>
                        {
                            // The ODF's own cable must be of a cable type that holds the module
                            // type; otherwise the ODF contributes 0.
                            if (!odf.Cable.HasValue || !hashSetCableTypes.Contains(_cables[odf.Cable.Value].ProtoCableId))
                            {
                                return 0;
                            }

                            // Unlike the closure branch, these keys are not checked against a
                            // cable type, only against the module type of the module they address.
                            var fiberToFiberConnectionsFiberKeys = odf.FiberToFiberConnections.Keys
                                .Where(x =>
                                    _cables[x.CableId()].Modules[x.Module()].ModuleType.Id == _moduleTypeId)
                                .ToList();

                            if (fiberToFiberConnectionsFiberKeys.Any())
                            {
                                var maxUsedFiberIdInModuleInTheOdf = fiberToFiberConnectionsFiberKeys
                                    .Max(x => x.Fiber());

                                return maxUsedFiberIdInModuleInTheOdf;
                            }
                            else
                            {
                                return 0;
                            }
                        })
                        : 0;

                    // For example, a closure maximum of 12 and an ODF maximum of 8 give 12 for
                    // this location.
                    var result = Math.Max(maxUsedFiberIdOfTheClosuresAtLocation,
                        maxUsedFiberIdOfTheOdfsAtLocation);

                    return result;
                });

                return maxUsedFiberIdInMatchingModules;
            }

            return 0;
        }
    }
}
