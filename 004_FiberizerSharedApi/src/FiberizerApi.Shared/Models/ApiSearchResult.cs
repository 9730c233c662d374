/*
 * Search hits, split into files and collections.
 */
using System.Collections.Generic;

namespace FiberizerApi.Shared.Models
{
    public class ApiSearchResult
    {
        public List<ApiFileSearch> Files { get; set; }
        public List<ApiCollectionSearch> Collections { get; set; }
    }
}
