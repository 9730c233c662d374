/*
 * Browser and Fiberizer user-agent strings.
 */
namespace FiberizerApi.Shared.Models
{
    public class ApiUserAgents
    {
        public string Browser { get; set; }
        public string Fiberizer { get; set; }
    }
}
