/*
 * Per-wavelength OTDR parameters: dynamic range, minimum attenuation dead zone and connector type.
 */
namespace FiberizerApi.Shared.Models
{
    public class ApiOtdrParameters
    {
        public double Wavelength { get; set; }
        public double DynamicRange { get; set; }
        public double MinAttenuationDeadZone { get; set; }
        public string OpticalConnectorType { get; set; }
    }
}
