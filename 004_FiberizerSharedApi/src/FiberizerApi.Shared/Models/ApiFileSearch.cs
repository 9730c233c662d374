/*
 * A file found by a search: its id, name, parent id, type and path as text.
 */
using System;

namespace FiberizerApi.Shared.Models
{
    public class ApiFileSearch
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public Guid? ParentId { get; set; }

        public string Type { get; set; }

        public string Path { get; set; }
    }
}
