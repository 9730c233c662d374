/*
 * Describes a fiber type by its identifier, its name and its list of fiber parameters.
 */
using System;
using System.Collections.Generic;

namespace FiberizerApi.Shared.Models
{
    public class ApiFiberType
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public List<ApiFiberParam> Parameters { get; set; }
    }
}
