/*
 * Holds lists of collections, reports, routes, Otdrs and Rtus, plus one route collection root,
 * together in a single settable object.
 */
using System.Collections.Generic;
using FiberizerApi.Shared.Models;

namespace FiberizerWeb.ServiceClients.WebApi
{
    public class LoadProjectBatch
    {
        public List<ApiCollection> RootCollections { get; set; }
        public List<ApiReport> ReportCollections { get; set; }

        public List<ApiRoute> Routes { get; set; }
        public ApiRouteCollectionRoot RouteRoot { get; set; }

        public List<ApiOtdr> Otdrs { get; set; }
        public List<ApiRtu> Rtus { get; set; }
    }
}
