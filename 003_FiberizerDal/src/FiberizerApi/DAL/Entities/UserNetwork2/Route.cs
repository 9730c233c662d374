/*
 * A route of an account between two named ends, NameA and NameB, both required and at most 255
 * characters, with its tags and its RTU connections.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Fiberizer.Dal;
using FiberizerWeb.Site.DataAccessLayer.Entities;

namespace FiberizerApi.DAL.Entities.UserNetwork2
{
    [PlatformAwareTable("rt.Routes")]
    public class Route
    {
        [Key]
        public Guid Id { get; set; }

        [Required]
        [MaxLength(255)]
        public string NameA { get; set; }

        [Required]
        [MaxLength(255)]
        public string NameB { get; set; }

        public Guid AccountId { get; set; }

        public List<RouteTag> Tags { get; set; }

        /// <summary>
        /// Connection reads the first of these, so it is null when this list is null or empty.
        /// </summary>
        public List<RtuRouteConnection> Connections { get; set; }

        /// <summary>
        /// The RTU port the route is connected to (a route has one connection at most: IX_RtuRouteConnection_RouteId).
        /// </summary>
        [NotMapped]
        public RtuRouteConnection Connection => Connections?.FirstOrDefault();
    }
}
