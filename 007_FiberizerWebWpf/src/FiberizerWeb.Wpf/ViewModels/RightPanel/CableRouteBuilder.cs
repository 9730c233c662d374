/*
 * Treats locations as nodes and cables as edges: two distinct locations are neighbours through
 * each cable id that both list, if the graph's cable table has that id. Start stores the start
 * location and must be called before either query, because both read it. GetReachableLocations
 * walks breadth-first from it, while GetRoutesEndingInLocation recursively collects every path
 * that visits no location twice. A CableRoute found this way converts to cables, to a display
 * sequence of locations and cables, or to cable id strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FiberizerWeb.FiberizerWebDataOperationsService.PathEnumeration
{
    // The network as locations joined by cables (a cable joins the locations that list it): the locations reachable from
    // a start location and the routes (paths through distinct locations) from it to another.
    public class CableRouteBuilder
    {
        private readonly Graph _graph;
        private Location _start;

        public CableRouteBuilder(Graph graph)
        {
            _graph = graph;
        }

        /// <summary>
        /// Returns the builder itself so a query can be chained, as in
        /// builder.Start(a).GetReachableLocations().
        /// </summary>
        public CableRouteBuilder Start(Location start)
        {
            _start = start;
            return this;
        }

        /// <summary>
        /// Yields each reachable location once, in breadth-first order, and never the start itself.
        /// It is lazy, so the walk runs as the caller enumerates and starts again on each
        /// enumeration.
        /// </summary>
        public IEnumerable<Location> GetReachableLocations()
        {
            var visited = new HashSet<Guid> { _start.Id };
            var queue = new Queue<Location>(new[] { _start });
            while (queue.Count > 0)
            {
                // HashSet.Add returns false for an id already seen, so this filter both marks and
                // skips. A location joined by two cables is queued and yielded once.
                foreach (var neighbour in Neighbours(queue.Dequeue()).Select(x => x.Item2).Where(x => visited.Add(x.Id)))
                {
                    queue.Enqueue(neighbour);
                    yield return neighbour;
                }
            }
        }

        /// <summary>
        /// Gives an empty list when end cannot be reached. When end is the start, it gives the
        /// single route holding only the start.
        /// </summary>
        public IEnumerable<CableRoute> GetRoutesEndingInLocation(Location end)
        {
            var routes = new List<CableRoute>();
            Walk(new CableRoute(_start), end, routes);
            return routes;
        }

        private void Walk(CableRoute route, Location end, List<CableRoute> routes)
        {
            var last = route.Locations.Last();
            if (last.Id == end.Id)
            {
                routes.Add(route);
                return;
            }

            // A neighbour already on the route is skipped, which keeps each route free of repeats
            // and ends the recursion. Two cables between the same pair of locations give two
            // separate routes.
            foreach (var step in Neighbours(last).Where(x => route.Locations.All(l => l.Id != x.Item2.Id)))
                Walk(route.Then(step.Item1, step.Item2), end, routes);
        }

        /// <summary>
        /// Scans every location for each of the location's cables. A cable id missing from
        /// _graph.Cables gives no neighbours.
        /// </summary>
        private IEnumerable<Tuple<Guid, Location>> Neighbours(Location location)
        {
            return from cableId in location.Cables
                   where _graph.Cables.ContainsKey(cableId)
                   from other in _graph.Locations.Values
                   where other.Id != location.Id && other.Cables.Contains(cableId)
                   select Tuple.Create(cableId, other);
        }
    }

    // A route: its locations and the cables between them.
    public class CableRoute
    {
        public CableRoute(Location start)
        {
            Locations = new List<Location> { start };
            CableIds = new List<Guid>();
        }

        private CableRoute(List<Location> locations, List<Guid> cableIds)
        {
            Locations = locations;
            CableIds = cableIds;
        }

        public List<Location> Locations { get; }

        public List<Guid> CableIds { get; }

        public CableRoute Then(Guid cableId, Location location)
        {
            // Builds new lists rather than appending, so routes that branch from a shared prefix
            // in Walk never change each other's lists.
            return new CableRoute(Locations.Concat(new[] { location }).ToList(), CableIds.Concat(new[] { cableId }).ToList());
        }

        public OpticalCableRoute ToOpticalCableRoute(Dictionary<Guid, Cable> cables)
        {
            // Every cable id must be a key of cables, or the indexer throws KeyNotFoundException.
            return new OpticalCableRoute(CableIds.Select(x => cables[x]).ToList());
        }

        // The route to show: locations and cables in turn.
        public IEnumerable<object> ToView(Dictionary<Guid, Cable> cables)
        {
            // For a route A, c1, B, c2, C this yields exactly that order. Locations always holds
            // one more item than CableIds: the constructor starts with one location and no cables,
            // and Then adds one of each.
            yield return Locations[0];
            for (var i = 0; i < CableIds.Count; i++)
            {
                yield return cables[CableIds[i]];
                yield return Locations[i + 1];
            }
        }

        // The cable ids of a route as a NetRoute keeps them.
        public static string[] ToStringArray(IEnumerable<object> view)
        {
            // Keeps only the Cable items of a ToView sequence, in order, so it gives the same ids
            // as the CableRoute overload.
            return view.OfType<Cable>().Select(x => x.Id.ToString()).ToArray();
        }

        public static string[] ToStringArray(CableRoute route)
        {
            return route.CableIds.Select(x => x.ToString()).ToArray();
        }
    }

    // A route as its cables; its text is the key NetRoute.ToString gives.
    public class OpticalCableRoute
    {
        public OpticalCableRoute(List<Cable> cables)
        {
            Cables = cables;
        }

        public List<Cable> Cables { get; }

        public override string ToString()
        {
            return NetRoute.ToString(Cables.Select(x => x.Id.ToString()).ToArray());
        }
    }
}
