/*
 * Share link whose shared entity is a file.
 */
namespace FiberizerApi.Shared.Models
{
    public class ApiFileShareLink : ApiShareLink
    {
        public ApiFile Entity { get; set; }
    }
}
