/*
 * Named route holding a list of path strings and a list of location ids.
 */
using System;
using System.Collections.Generic;

namespace FiberizerApi.Shared.Models
{
    public class ApiNetRoute
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public List<string> Path { get; set; }

        public List<Guid> Locations { get; set; }
    }

}
