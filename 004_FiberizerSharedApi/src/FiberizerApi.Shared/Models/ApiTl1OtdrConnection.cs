/*
 * Device connection: connection type plus host-or-port-name and speed-or-port-number text.
 */
using Fiberizer.Common;

namespace FiberizerApi.Shared.Models
{
    public class ApiTl1OtdrConnection
    {
        public RealOtdrTl1ServiceParameters.ConnTypes ConnectionType { get; set; }
        public string PortNameOrHost { get; set; }
        public string PortSpeedOrPortNumber { get; set; }
    }
}
