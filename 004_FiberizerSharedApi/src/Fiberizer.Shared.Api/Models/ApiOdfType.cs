/*
 * Named type with a port count and connector text.
 */
using System;

namespace FiberizerApi.Shared.Models
{
    public class ApiOdfType
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int PortCount { get; set; }
        public string Connector { get; set; }
    }
}
