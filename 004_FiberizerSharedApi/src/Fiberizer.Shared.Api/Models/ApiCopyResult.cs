/*
 * Files and collections produced by a copy.
 */
using System.Collections.Generic;

namespace FiberizerApi.Shared.Models
{
    public class ApiCopyResult
    {
        public List<ApiFile> Files { get; set; }

        public List<ApiCollection> Collections { get; set; }
    }
}
