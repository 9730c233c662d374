/*
 * Route between two named ends, with its collections and one RTU connection. FullName and
 * InvertFullName build the name in either direction.
 */
using System;
using System.Collections.Generic;

namespace FiberizerApi.Shared.Models
{
    public class ApiRoute
    {
        public Guid Id { get; set; }

        public string NameA { get; set; }

        public string NameB { get; set; }

        public List<ApiRouteCollection> Collections { get; set; }

        public ApiRtuRouteConnection Connection { get; set; }

        public string FullName()
        {
            // NameA "X" and NameB "Y" give "X-Y".
            return string.Format("{0}-{1}", NameA, NameB);
        }

        public string InvertFullName()
        {
            // Same ends swapped, so the example above gives "Y-X".
            return string.Format("{0}-{1}", NameB, NameA);
        }

    }
}
