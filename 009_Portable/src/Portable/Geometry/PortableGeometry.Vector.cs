/*
 * An immutable displacement with addition and division by a scalar.
 */
namespace Brasazo.PortableGeometry
{
    public struct Vector
    {
        public Vector(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }

        public static Vector operator +(Vector vector1, Vector vector2) { return new Vector(vector1.X + vector2.X, vector1.Y + vector2.Y); }
        /// <summary>
        /// Division follows double arithmetic, so a zero scalar yields infinities or NaN rather
        /// than an exception.
        /// </summary>
        public static Vector operator /(Vector vector, double scalar) { return new Vector(vector.X / scalar, vector.Y / scalar); }
    }
}
