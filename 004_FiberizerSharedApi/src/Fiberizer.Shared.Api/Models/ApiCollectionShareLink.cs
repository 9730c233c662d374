/*
 * Share link whose shared entity is a collection.
 */
namespace FiberizerApi.Shared.Models
{
    public class ApiCollectionShareLink : ApiShareLink
    {
        public ApiCollection Entity { get; set; }
    }
}
