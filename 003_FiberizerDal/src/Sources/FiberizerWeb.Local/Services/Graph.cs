/*
 * Serializable network graph: cables and locations, each keyed by Guid, plus a list of net routes,
 * all exposed as data members for data-contract serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using FiberizerApi.DAL.Entities.UserNetwork;
using Cable = FiberizerApi.DAL.Entities.UserNetwork.Cable;

namespace FiberizerWeb.Site.Services
{
    [DataContract]
    public class Graph
    {
        [DataMember]
        public Dictionary<Guid, Cable> Cables { get; set; }
        [DataMember]
        public Dictionary<Guid, Location> Locations { get; set; }
        [DataMember]
        public List<NetRoute> NetRoutes { get; set; }
    }
}
