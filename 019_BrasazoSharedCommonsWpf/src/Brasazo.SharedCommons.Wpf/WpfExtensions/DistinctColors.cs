using System.Windows.Media;

namespace Brasazo.SharedCommons.ColorsTable
{
    /// <summary>
    ///     Utility class to create distinct colors for the given series
    /// </summary>
    public static class DistinctColors
    {
        public static Color GetColor(int number)
        {
            var h = 17 * number % 100;
            var s = 19 * number % 100;
            var l = 23 * number % 100;

            return new Hsl(h / (double) 100, (s / (double) 100) * 0.8 + 0.2, (l / (double) 100) * 0.6 + 0.2).Color;
        }
    }
}
