/*
 * Settable contract for one event: wavelength, position, reflectance type and value, a Dwdm flag,
 * and Loss and SectionLoss, which may be null.
 */
using FiberizerApi.Shared.Models.LinkMap;

namespace FiberizerWeb.DocumentManagement.Documents.VScout
{
    public interface IVScoutEvent
    {
        int Wavelength { get; set; }
        double Position { get; set; }
        double? Loss { get; set; }
        ApiLinkMapReflectanceType ReflectanceType { get; set; }
        double Reflectance { get; set; }
        double? SectionLoss { get; set; }
        bool Dwdm { get; set; }
    }
}
