/*
 * Holds one optical tester report for JSON transfer with Newtonsoft.Json: identifiers for job,
 * cable, fiber and port, device and calibration details, and two kinds of results, keyed tables
 * and indexed sweep tables.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace FiberizerApi.Shared.Models.OpticalTester
{
    /// <summary>
    /// Optical return loss tester report.
    /// </summary>
    public class ApiOpticalTester
    {
        public string CableId { set; get; }

        public string CalibrationDate { set; get; }

        /// <summary>
        /// Serialized under the JSON name DeviceID instead of the property name.
        /// </summary>
        [JsonProperty("DeviceID")]
        public string DeviceId { set; get; }

        public string DeviceModel { set; get; }

        public string DeviceSerialNumber { set; get; }

        public string FiberId { set; get; }

        public string JobId { set; get; }

        public double? LengthKm { get; set; }

        public string PortId { set; get; }

        public List<ApiOpticalTesterTable> Tables { set; get; }
        public List<ApiOpticalTesterSweepTable> SweepTables { get; set; }

        public string Technician { get; set; }
    }
}
