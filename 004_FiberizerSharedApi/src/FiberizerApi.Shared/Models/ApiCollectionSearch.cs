/*
 * A collection found by a search: its id, name, parent id and path text.
 */
using System;

namespace FiberizerApi.Shared.Models
{
    public class ApiCollectionSearch
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public Guid? ParentId { get; set; }

        public string Path { get; set; }
    }
}
