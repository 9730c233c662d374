/*
 * RTU with identity, address, monitoring flag, route connections and ports. PortsCount is nullable
 * and set separately from the Ports list.
 */
using System;
using System.Collections.Generic;

namespace FiberizerApi.Shared.Models
{
    public class ApiRtu
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string OpticalModuleSerialNumber { get; set; }
        public string MainframeId { get; set; }
        public bool IsMonitoringEnabled { get; set; }
        /// <summary>
        /// Laser unit settings nested under two levels of string keys.
        /// </summary>
        public Dictionary<string, Dictionary<string, ApiRtuLaserUnitSetting>> LaserUnits { get; set; }
        public List<ApiRtuRouteConnection> Connections { get; set; }
        public int? PortsCount { get; set; }
        public List<ApiRtuPort> Ports { get; set; }
    }
}
