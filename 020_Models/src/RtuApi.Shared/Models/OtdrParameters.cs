namespace RtuApi.Shared.Models
{
    /// <summary>
    /// OTDR measurement parameters.
    /// </summary>
    public class OtdrParameters
    {
        /// <summary>
        /// Gets or sets backscatter coefficient.
        /// </summary>
        public double BackscatterCoefficient { get; set; }

        /// <summary>
        /// Gets or sets refractive Index.
        /// </summary>
        public double RefractiveIndex { get; set; }

        /// <summary>
        /// Gets or sets measurement type.
        /// </summary>
        public ApiMeasurementType MeasurementType { get; set; }

        /// <summary>
        /// Gets or sets laser unit model name.
        /// </summary>
        public string LaserUnit { get; set; }

        /// <summary>
        /// Gets or sets distance range.
        /// </summary>
        public string DistanceRange { get; set; }

        /// <summary>
        /// Gets or sets pulse duration.
        /// </summary>
        public double PulseDuration { get; set; }

        /// <summary>
        /// Gets or sets resolution.
        /// </summary>
        public string Resolution { get; set; }

        /// <summary>
        /// Gets or sets averaging time.
        /// </summary>
        public string AveragingTime { get; set; }
    }
}
