namespace SchemeEditorShared.V1
{
    /// <summary>
    /// Wavelength of fiber
    /// </summary>
    public class FiberWavelength
    {
        /// <summary>
        /// Wavelength, nm
        /// </summary>
        public double? Wavelength { get; set; }

        /// <summary>
        /// Attenuation, dB/km
        /// </summary>
        public double? Attenuation { get; set; }

        /// <summary>
        /// Backscatter coefficient, dB
        /// </summary>
        public double? BackscatterCoefficient { get; set; }

        /// <summary>
        /// Refraction index
        /// </summary>
        public double? RefractionIndex { get; set; }
    }
}
