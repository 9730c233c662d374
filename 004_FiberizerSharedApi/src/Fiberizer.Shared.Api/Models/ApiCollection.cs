/*
 * A collection with its parent id and lists of child and parent collections of the same type.
 */
using System;
using System.Collections.Generic;

namespace FiberizerApi.Shared.Models
{
    public class ApiCollection
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public Guid? ParentId { get; set; }

        public List<ApiCollection> Children { get; set; }

        public List<ApiCollection> Parents { get; set; }
    }
}
