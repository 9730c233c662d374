/*
 * Supplies a default attenuation limit for a wavelength, or a single value for DWDM.
 */
using FiberizerWeb.DocumentManagement.Documents.VScout;
using FiberizerWeb.Infrastructure;

namespace FiberizerWeb.ViewModels.VScout
{
    public class LinkMapSummaryCalculator
    {
        public static double GetDefaultAttenuation(int wavelen, bool dwdm = false)
        {
            // DWDM ignores the wavelength and returns 0.2.
            if (dwdm)
                return 0.2;
            switch (wavelen)
            {
                case 850:
                case 1270:
                case 1300:
                    return 1.0;
                case 1310:
                    return 0.3;

                case 1490:
                    return 0.25;

                case 1550:
                case 1577:
                case 1625:
                case 1650:
                    return 0.2;

                // Any wavelength not listed, e.g. 1600, falls back to 0.2, the same value as the
                // 1550 group.
                default:
                    return 0.2;
            }
        }

    }
}
