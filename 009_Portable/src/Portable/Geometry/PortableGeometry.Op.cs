/*
 * Small helpers: a component-wise maximum of two sizes and a clamp for doubles.
 */
namespace Brasazo.PortableGeometry
{
    using System;

    public static class Op
    {
        public static Size Max(Size a, Size b)
        {
            return new Size(Math.Max(a.Width, b.Width), Math.Max(a.Height, b.Height));
        }

        /// <summary>
        /// When min exceeds max, the outer Max wins and min is returned; Clamp(5, 0, 3) gives 3.
        /// </summary>
        public static double Clamp(this double value, double min, double max)
        {
            return Math.Max(min, Math.Min(max, value));
        }
    }
}
