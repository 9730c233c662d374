/*
 * TL1 server address and port.
 */
namespace FiberizerApi.Shared.Models
{
    public class ApiTl1Server
    {
        public string Address { get; set; }
        public int Port { get; set; }
    }
}
