/*
 * Connects a port of a remote unit to a route, optionally naming a fiber number and marking
 * whether the direction is reversed. The key is the unit Id plus the port number, so a port has at
 * most one route connection.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using FiberizerApi.DAL.Entities.UserNetwork2;
using Fiberizer.Dal;

namespace FiberizerWeb.Site.DataAccessLayer.Entities
{
    [DataContract]
    [PlatformAwareTable("RtuRouteConnections")]
    public class RtuRouteConnection
    {
        [DataMember]
        [Key]
        [Column(Order = 0)]
        [ForeignKey("Rtu")]
        public Guid RtuId { get; set; }

        public Rtu Rtu { get; set; }

        /// <summary>
        /// A non-nullable foreign key, so every connection must name a route; it is not part of the
        /// key.
        /// </summary>
        [DataMember]
        [ForeignKey("Route")]
        public Guid RouteId { get; set; }

        public Route Route { get; set; }

        [DataMember]
        [Key]
        [Column(Order = 1)]
        public int PortNumber { get; set; }

        [DataMember]
        public int? FiberNumber { get; set; }

        [DataMember]
        public bool InverseDirection { get; set; }
    }
}
