using Brasazo.SharedCommons.SorSerialization;

namespace Brasazo.OtdrDataFormat.OtdrDataFormat
{
    /// <summary>   SR-4731 units: one-way time (owt) in 100 ps, length in km. </summary>
    public static class SorMath
    {
        private const double LightSpeed = 299792458; // m/s

        public static double OwtToLen(double owt, double refractionIndex)
        {
            return owt * 1e-10 * LightSpeed / refractionIndex / 1000;
        }

        public static double LenToOwt(double len, double refractionIndex)
        {
            return len * 1000 * refractionIndex / LightSpeed / 1e-10;
        }

        public static double DbByKmToDbByOwt(double value, double refractionIndex)
        {
            return value * OwtToLen(1, refractionIndex);
        }

        public static double DbByOwtToDbByKm(double value, double refractionIndex)
        {
            return value / OwtToLen(1, refractionIndex);
        }
    }

    /// <summary>   Units of distance of the Fixed Parameters block. </summary>
    public enum UnitOfDistance
    {
        [Label("km")] Kilometers,
        [Label("mt")] Meters,
        [Label("ft")] Feet,
        [Label("kf")] Kilofeet,
        [Label("mi")] Miles
    }
}
