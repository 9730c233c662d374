/*
 * Holds the id, name, path and optional parent id of one collection search result.
 */
using System;
using Fiberizer.Common;

namespace Fiberizer.Dal.Entities
{
    public class CollectionSearch
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public Guid? ParentId { get; set; }
    }
}
