/*
 * A tag in a tree of route tags of an account: ParentTag and ParentTagId point up (null when there
 * is none), Tags holds its children and Routes its routes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Fiberizer.Dal;

namespace FiberizerApi.DAL.Entities.UserNetwork2
{
    [PlatformAwareTable("rt.RouteTags")]
    public class RouteTag
    {
        [Key]
        public Guid Id { get; set; }

        [Required]
        [MaxLength(255)]
        public string Name { get; set; }

        public Guid AccountId { get; set; }

        public RouteTag ParentTag { get; set; }

        public Guid? ParentTagId { get; set; }

        public List<RouteTag> Tags { get; set; }

        public List<Route> Routes { get; set; }
    }
}
