/*
 * Links an RTU port to a route. The fiber number is optional, and a flag marks the inverse
 * direction.
 */
using System;

namespace FiberizerApi.Shared.Models
{
    public class ApiRtuRouteConnection
    {
        public Guid RtuId { get; set; }
        public Guid RouteId { get; set; }
        public int PortNumber { get; set; }
        public int? FiberNumber { get; set; }
        public bool InverseDirection { get; set; }
    }
}
