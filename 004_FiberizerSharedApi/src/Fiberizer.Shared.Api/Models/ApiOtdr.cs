/*
 * Describes one OTDR. It holds identity strings, optional sampling and purchase data, and
 * per-wavelength parameters. It also holds lists of numeric options, TL1 service parameters and
 * software and inner-fiber values. FullName() builds a display key from two identifiers.
 */
using System;
using System.Collections.Generic;

namespace FiberizerApi.Shared.Models
{
    public class ApiOtdr
    {
        public Guid Id { get; set; }
        public string SupplierName { get; set; }
        public string OpticalModuleSerialNumber { get; set; }
        public string MainframeId { get; set; }
        public int? MaxNumberOfSamplingPoints { get; set; }
        public List<ApiOtdrParameters> Parameters { get; set; }
        public List<double> Lmaxs { get; set; }
        public List<double> Lress { get; set; }
        public List<int> Tps { get; set; }
        public DateTime? DateOfPurchase { get; set; }
        public bool IsReal { get; set; }
        public ApiTl1ServiceParameters Tl1ServiceParameters { get; set; }
        public byte CheckPeriodInMonths { get; set; }
        public string SoftwareVersion { get; set; }
        public double InnerFiberLengthInMeters { get; set; }

        /// <summary>
        /// Joins MainframeId and OpticalModuleSerialNumber with "#", so "M1" and "S7" give "M1#S7".
        /// A null part becomes empty.
        /// </summary>
        public string FullName()
        {
            return MainframeId + "#" + OpticalModuleSerialNumber;
        }
    }
}
