/*
 * Compares doubles within a tolerance and rounds values to multiples of a positive step r.
 */
using System;

namespace Brasazo.SharedCommons.Miscellanea
{
    public static class DoubleUtils
    {
        public static bool AlmostEqual(double x, double y, double delta)
        {
            // The comparison is strict, so a difference exactly equal to delta counts as not
            // equal: AlmostEqual(1.0, 1.5, 0.5) is false.
            return Math.Abs(x - y) < delta;
        }

        public static bool LessOrEquals(double x, double y, double delta)
        {
            return x < y || AlmostEqual(x, y, delta);
        }

        public static bool GreaterOrEquals(double x, double y, double delta)
        {
            return x > y || AlmostEqual(x, y, delta);
        }

        public static double Ceiling(double x, double r)
        {
            if (r <= 0) throw new ArgumentOutOfRangeException("r");
            // Example: Ceiling(7, 5) gives 7 / 5 = 1.4, then 2, then 10.
            return Math.Ceiling(x / r) * r;
        }

        public static double Floor(double x, double r)
        {
            if (r <= 0) throw new ArgumentOutOfRangeException("r");
            return Math.Floor(x / r) * r;
        }

        public static double Round(double x, double r)
        {
            if (r <= 0) throw new ArgumentOutOfRangeException("r");
            // Math.Round rounds midpoints to even: Round(12.5, 5) gives 2.5, then 2, then 10,
            // while Round(7.5, 5) gives 1.5, then 2, then 10.
            return Math.Round(x / r) * r;
        }
    }
}
