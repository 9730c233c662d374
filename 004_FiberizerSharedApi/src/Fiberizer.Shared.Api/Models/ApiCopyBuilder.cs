/*
 * Factory methods for ApiCopy requests. The file overloads fill only FromFiles, and FromCollection
 * fills only FromCollections; the other list is left null. ToCollection is always left null for
 * callers to set.
 */
using System;
using System.Collections.Generic;

namespace FiberizerApi.Shared.Models
{
    public static class ApiCopyBuilder
    {
        public static ApiCopy FromFile(Guid projectId, Guid fileId)
        {
            // A single id is wrapped in a one-element list.
            return FromFile(projectId, new List<Guid> {fileId});
        }

        public static ApiCopy FromFile(Guid projectId, List<Guid> files)
        {
            return new ApiCopy
            {
                FromFiles = files,
                FromProjectId = projectId
            };
        }

        public static ApiCopy FromCollection(Guid projectId, Guid collectionId)
        {
            return new ApiCopy
            {
                FromCollections = new List<Guid> {collectionId},
                FromProjectId = projectId
            };
        }
    }

}
