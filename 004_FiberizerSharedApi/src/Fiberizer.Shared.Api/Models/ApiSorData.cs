/*
 * Content read from a SOR trace: instrument identification, acquisition values, cable and fiber
 * labels, span totals and the list of events.
 */
using System.Collections.Generic;

namespace FiberizerApi.Shared.Models
{
    public class ApiSorData
    {
        /// <summary>
        /// The timestamp is kept as a string, so JsonSettings' date format is not applied to it.
        /// </summary>
        public string DateTime { get; set; }
        public string Supplier { get; set; }
        public string OpticalModuleId { get; set; }

        public string OpticalModuleSerialNumber { get; set; }
        public string OtdrMainframeId { get; set; }
        public string OtdrMainframeSerialNumber { get; set; }

        /// <summary>
        /// Wavelength is an int, while the other acquisition values are doubles.
        /// </summary>
        public int Wavelength { get; set; }

        public double PulseWidth { get; set; }

        public double AveragingTime { get; set; }

        public double RefractiveIndex { get; set; }

        public double BackscatterCoeff { get; set; }

        public string CableId { get; set; }
        public string FiberId { get; set; }
        public string OriginatingLocation { get; set; }
        public string TerminatingLocation { get; set; }
        public string FiberStatus { get; set; }
        public string CableCode { get; set; }
        public string Operator { get; set; }
        public string Comment { get; set; }

        public ApiSpanInfo Span { get; set; }
        public List<ApiSorEvent> Events { get; set; }
    }

}
