/*
 * Copy request with source project, file ids, collection ids and an optional target collection.
 */
using System;
using System.Collections.Generic;

namespace FiberizerApi.Shared.Models
{
    public class ApiCopy
    {
        public Guid FromProjectId { get; set; }

        public List<Guid> FromFiles { get; set; }

        public List<Guid> FromCollections { get; set; }

        public Guid? ToCollection { get; set; }
    }
}
