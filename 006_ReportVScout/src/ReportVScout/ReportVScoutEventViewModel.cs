/*
 * Holds one report event's measured values at a single wavelength for IVScoutEvent, with any
 * events merged into it kept in Merged.
 */
using FiberizerApi.Shared.Models.LinkMap;
using FiberizerWeb.DocumentManagement.Documents.VScout;

namespace FiberizerReport.VScout.ViewModels
{
    public class ReportVScoutEventViewModel : IVScoutEvent
    {
        public int Wavelength { get; set; }
        public double PreciseWavelength { get; set; }
        public double Position { get; set; }
        public double? Loss { get; set; }
        public bool LossIsValid { get; set; }
        public ApiLinkMapReflectanceType ReflectanceType { get; set; }
        /// <summary>
        /// Any reflectance type other than NoReflectance counts as reflective, whatever the
        /// Reflectance value is.
        /// </summary>
        public bool IsReflective => ReflectanceType != ApiLinkMapReflectanceType.NoReflectance;
        public double Reflectance { get; set; }
        public double? SectionLoss { get; set; }
        public bool Dwdm { get; set; }
        public bool ReflectanceIsValid { get; set; }
        public ReportVScoutMergedEventViewModel[] Merged { get; set; }
    }
}
