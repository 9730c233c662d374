using System.Collections.Generic;
using System.Xml.Serialization;

namespace SchemeEditorShared.V1
{
    /// <summary>
    /// Fiber
    /// </summary>
    public class Fiber : SchemeElement
    {
        /// <summary>
        /// Length of fiber, mm
        /// </summary>
        public double Length { get; set; }

        /// <summary>
        /// Wavelength attenuation, dB/km
        /// </summary>
        public double? Attenuation { get; set; }

        /// <summary>
        /// Wavelength parameters
        /// </summary>
        [XmlArrayItem]
        public List<FiberWavelength> FiberWavelengths { get; set; }
    }
}
