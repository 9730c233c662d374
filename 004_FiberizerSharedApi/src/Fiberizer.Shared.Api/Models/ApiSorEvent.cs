/*
 * One trace event. Reflectance is nullable, and the other values are always present.
 */
namespace FiberizerApi.Shared.Models
{
    public class ApiSorEvent
    {
        public double Distance { get; set; }
        public double Loss { get; set; }
        public double CumulativeLoss { get; set; }
        public double? Reflectance { get; set; }
        public double LeadInFiberAttenuationCoeff { get; set; }
    }
}
