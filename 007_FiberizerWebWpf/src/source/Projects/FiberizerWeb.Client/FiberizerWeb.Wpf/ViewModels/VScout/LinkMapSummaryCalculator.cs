/*
 * Describes a span of link-map events whose ends can be inclusive or exclusive, and gives a
 * default fiber attenuation for each wavelength.
 */
using FiberizerShared.Entities;

namespace FiberizerWeb.ViewModels.VScout
{
    public class LinkMapSpan
    {
        public int BeginIndex { get; set; }
        public int EndIndex { get; set; }
        public bool IncludeBeginEvent { get; set; }
        public bool IncludeEndEvent { get; set; }
        public double BeginCompensatedLoss { get; set; }
        public double EndCompensatedLoss { get; set; }
        public bool HasElement(int index)
        {
            // An index matches when it is strictly inside the span, or at an end whose Include
            // flag is set. For example, with Begin 2, End 5 and only IncludeEndEvent set, indices
            // 3, 4 and 5 match.
            return (index > BeginIndex || (IncludeBeginEvent && index == BeginIndex))
                   && (index < EndIndex || (IncludeEndEvent && index == EndIndex));
        }

        public bool HasFiber(int eventOnTheLeftIndex)
        {
            // A fiber section is keyed by the event on its left, so a span from 2 to 5 covers
            // sections 2, 3 and 4.
            return eventOnTheLeftIndex >= BeginIndex && eventOnTheLeftIndex < EndIndex;
        }
    }

    public class LinkMapSummaryCalculator
    {
        public static double GetDefaultAttenuation(int wavelen, bool dwdm = false)
        {
            // The DWDM flag overrides the wavelength and always yields 0.2.
            if (dwdm)
            {
                return 0.2;
            }
            switch (wavelen)
            {
                case 850:
                case 1270:
                case 1300:
                    return 1;
                case 1310:
                    return 0.3;
                case 1490:
                    return 0.25;
                case 1550:
                case 1577:
                case 1625:
                case 1650:
                    return 0.2;
                default:
                    return 0.2;
            }
        }
    }
}
