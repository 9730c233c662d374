/*
 * An immutable point that can be moved back by a vector or reinterpreted as one.
 */
namespace Brasazo.PortableGeometry
{
    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }

        /// <summary>
        /// Subtracting a vector gives a point; (3, 4) - (1, 1) is (2, 3).
        /// </summary>
        public static Point operator -(Point point, Vector vector) { return new Point(point.X - vector.X, point.Y - vector.Y); }
        public static explicit operator Vector(Point point) { return new Vector(point.X, point.Y); }
    }
}
