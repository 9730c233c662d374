/*
 * Finds net routes that no longer fit the graph and deletes them from the data store, the
 * collections panel and the graph. A route counts as broken when an end location is gone, when a
 * cable id that parses as a Guid is gone, or when no path between its ends matches the route's
 * string form. The three results are merged and de-duplicated. The store delete is awaited before
 * any view models or graph entries are removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FiberizerWeb.Abstract;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.FiberizerWebDataOperationsService.PathEnumeration;
using FiberizerWeb.ViewModels;

namespace FiberizerWeb.Tasks
{
    public class RemoveObsoleteCableRoutesTask : IRemoveObsoleteCableRoutesTask
    {
        private readonly DataStore _dataStore;
        private readonly Graph _graph;
        private readonly StrongCollectionViewModel<NetRouteViewModel> _myNetRoutes;

        public RemoveObsoleteCableRoutesTask(InfrastructureProvider infrastructureProvider,
            CollectionsPanelViewModel collectionsPanelViewModel, DataStore dataStore)
        {
            _graph = infrastructureProvider.Graph;
            _myNetRoutes = collectionsPanelViewModel.MyNetRoutes;
            _dataStore = dataStore;
        }

        public async Task RunAsync()
        {
            var routesToRemove = new List<NetRoute>();
            routesToRemove.AddRange(BrokenLocationRoutes());
            routesToRemove.AddRange(BrokenCableRoutes());
            routesToRemove.AddRange(BrokenTopologyRoutes());

            // A route found by more than one check would otherwise be listed twice.
            routesToRemove = routesToRemove.Distinct().ToList();

            if (routesToRemove.Any())
            {
                var routeIds = routesToRemove.Select(x => x.Id).ToList();
                await _dataStore.Current.DeleteNetRoutes(routeIds);

                RemoveInModel(routeIds);
            }
        }

        private List<NetRoute> BrokenLocationRoutes()
        {
            return _graph.NetRoutes.Where(r => r.EndLocations.Any(id => !_graph.Locations.ContainsKey(id))).ToList();
        }

        private List<NetRoute> BrokenCableRoutes()
        {
            // Cable entries that are not Guids are skipped rather than counted as broken.
            return _graph.NetRoutes.Where(r => r.Cables.Where(x => Guid.TryParse(x, out Guid g)).Select(Guid.Parse).Any(id => !_graph.Cables.ContainsKey(id))).ToList();
        }

        private List<NetRoute> BrokenTopologyRoutes()
        {
            var routeBuilder = new CableRouteBuilder(_graph);
            return _graph.NetRoutes.Where(r =>
            {
                // EndLocations needs at least two entries here, or indexing throws.
                var start = r.EndLocations[0];
                var end = r.EndLocations[1];

                if (!_graph.Locations.ContainsKey(start) || !_graph.Locations.ContainsKey(end))
                {
                    // Routes with a missing end are left to BrokenLocationRoutes.
                    return false;
                }

                if (routeBuilder.Start(_graph.Locations[start]).GetReachableLocations().All(x => x.Id != end))
                {
                    return true;
                }

                // A reachable end is not enough: the route survives only if some rebuilt route
                // ending at the end location has the same string form.
                var targetKey = r.ToString();

                return routeBuilder
                    .GetRoutesEndingInLocation(_graph.Locations[end])
                    .Select(x => x.ToOpticalCableRoute(_graph.Cables))
                    .All(x => x.ToString() != targetKey);
            }).ToList();
        }

        private void RemoveInModel(List<Guid> routeIds)
        {
            foreach (var routeId in routeIds)
            {
                // Each deleted id must have exactly one view model in the panel, or Single throws.
                var vm = _myNetRoutes.Childs.Single(x => x.Id == routeId);
                _myNetRoutes.RemoveChild(vm);
                _graph.NetRoutes.Remove(vm.Route);
            }
        }
    }
}
