/*
 * Data-contract catalogue of templates: fiber types keyed by Guid, two Guid-keyed ProtoCable maps
 * for modules and cables, and a list of ODF types, all serialized as data members.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using FiberizerApi.DAL.Entities.UserNetwork;
using FiberizerApi.Shared.Models;

namespace FiberizerWeb.Site.Services
{
    [DataContract]
    public class Prototypes
    {
        [DataMember]
        public Dictionary<Guid, ApiFiberType> FiberTypes { get; set; }
        [DataMember]
        public List<ApiOdfType> ApiOdfTypes { get; set; }
        [DataMember]
        public Dictionary<Guid, ProtoCable> ProtoModules { get; set; }
        [DataMember]
        public Dictionary<Guid, ProtoCable> ProtoCables { get; set; }
    }
}
