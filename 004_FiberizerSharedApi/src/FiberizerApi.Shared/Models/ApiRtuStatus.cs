/*
 * RTU identity strings with the status of each port.
 */
using System.Collections.Generic;

namespace FiberizerApi.Shared.Models
{
    public class ApiRtuStatus
    {
        public string OpticalModuleSerialNumber { get; set; }
        public string MainframeId { get; set; }
        public List<ApiRtuPortStatus> Ports { get; set; }
    }
}
