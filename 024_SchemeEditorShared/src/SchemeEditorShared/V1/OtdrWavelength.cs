namespace SchemeEditorShared.V1
{
    /// <summary>
    /// Available OTDR wavelength value
    /// </summary>
    public class OtdrWavelength
    {
        /// <summary>
        /// Wavelength, nm
        /// </summary>
        public double? Wavelength { get; set; }

        /// <summary>
        /// Default state of unit. Wavelength is active
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Dynamic Range, dB
        /// </summary>
        public double? DynamicRange { get; set; }

        /// <summary>
        /// MinAttenuationDeadZone, dB
        /// </summary>
        public double? MinAttenuationDeadZone { get; set; }
    }
}
