/*
 * Describes one batch request by its method and URL.
 */
namespace FiberizerApi.Shared.Batch
{
    public class JsonRequestMessage
    {
        public string Method { get; set; }

        public string Url { get; set; }
    }
}
