/*
 * File model that adds an MpoIndex to ApiFile.
 */
namespace FiberizerApi.Shared.Models
{
    public class ApiFiberscopeFile : ApiFile
    {
        public int MpoIndex { get; set; }
    }
}
