using System.Collections.Generic;
using System.Xml.Serialization;

namespace SchemeEditorShared.V1
{
    /// <summary>
    /// Optical time-domain reflectometer element
    /// </summary>
    public class Otdr : SchemeElement
    {
        /// <summary>
        /// Id of active wavelength. Expected only if OTDR has all active wavelengths (more than 1)
        /// </summary>
        public double? ActiveWavelength { get; set; }

        /// <summary>
        /// Pulse width, ns
        /// </summary>
        public int PulseWidth { get; set; }

        /// <summary>
        /// Distance range, m
        /// </summary>
        public double DistanceRange { get; set; }

        /// <summary>
        /// Sampling resultion, m
        /// </summary>
        public double SamplingResolution { get; set; }

        /// <summary>
        /// Averaging time, seconds
        /// </summary>
        public SerializableTimeSpan AveragingTime { get; set; }

        /// <summary>
        /// Max count of sampling points
        /// </summary>
        public int MaxNumberOfSamplingPoints { get; set; }

        /// <summary>
        /// Users can change max count of sampling points (settings)
        /// </summary>
        public bool MaxNumberOfSamplingPointsIsEnabled { get; set; }

        /// <summary>
        /// Users can change trace measurement parameters (settings)
        /// </summary>
        public bool MeasurementParametersAreEnabled { get; set; }

        /// <summary>
        /// Name of supplier
        /// </summary>
        public string SupplierName { get; set; }

        /// <summary>
        /// OTDR serial number
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Mainframe id
        /// </summary>
        public string MainfraimId { get; set; }

        /// <summary>
        /// Available wavelengths values
        /// </summary>
        [XmlArrayItem]
        public List<OtdrWavelength> OtdrWavelengths { get; set; }
    }
}
