/*
 * TL1 server, OTDR connection and an LMAX-to-resolutions map.
 */
using System.Collections.Generic;

namespace FiberizerApi.Shared.Models
{
    public class ApiTl1ServiceParameters
    {
        public ApiTl1Server Server { get; set; }
        public ApiTl1OtdrConnection OtdrConnection { get; set; }
        public Dictionary<string, string[]> LmaxToResolutions { get; set; }
    }
}
