/*
 * Holds one event merged into a parent report event at a wavelength: position, optional loss,
 * reflectance type and value, and its validity flag.
 */
using FiberizerApi.Shared.Models.LinkMap;

namespace FiberizerReport.VScout.ViewModels
{
    public class ReportVScoutMergedEventViewModel
    {
        public int Wavelength { get; set; }
        public double Position { get; set; }
        public double? Loss { get; set; }
        public ApiLinkMapReflectanceType ReflectanceType { get; set; }
        public double Reflectance { get; set; }
        public bool ReflectanceIsValid { get; set; }
    }
}
