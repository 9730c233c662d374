/*
 * Contract for the measured values of one link map event; Loss and SectionLoss are nullable, so
 * either can be absent.
 */
namespace FiberizerApi.Shared.Models.LinkMap
{
    public interface IApiLinkMapEvent
    {
        double? Loss { set; get; }

        double Reflectance { set; get; }

        ApiLinkMapReflectanceType ReflectanceType { set; get; }

        double SectionLength { set; get; }

        double? SectionLoss { set; get; }

        ApiLinkMapThresholdsCheckResult ThresholdsCheckResult { set; get; }
    }
}
