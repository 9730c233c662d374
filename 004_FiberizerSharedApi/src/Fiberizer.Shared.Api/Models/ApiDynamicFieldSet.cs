/*
 * Named, numbered set of dynamic field values keyed by string.
 */
using System.Collections.Generic;

namespace FiberizerApi.Shared.Models
{
    public class ApiDynamicFieldSet
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public Dictionary<string, object> Values { get; set; }
    }
}
