namespace SchemeEditorShared.V1
{
    /// <summary>
    /// OTDR wavelength utilized in scheme
    /// </summary>
    public class KnownWavelength
    {
        /// <summary>
        /// Wavelength, nm
        /// </summary>
        public double? Wavelength { get; set; }

        /// <summary>
        /// Wavelength is active
        /// </summary>
        public bool IsActive { get; set; }
    }
}
