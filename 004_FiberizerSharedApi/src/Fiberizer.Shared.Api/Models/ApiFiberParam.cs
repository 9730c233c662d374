/*
 * Wavelength with attenuation, backscatter coefficient and refractive index values.
 */
namespace FiberizerApi.Shared.Models
{
    public class ApiFiberParam
    {
        public double Wavelength { get; set; }
        public double Attenuation { get; set; }
        public double BackscatterCoeff { get; set; }
        public double RefractiveIndex { get; set; }
    }
}
