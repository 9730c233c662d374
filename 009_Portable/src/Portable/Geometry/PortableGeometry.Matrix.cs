/*
 * Affine 2D geometry for the portable code. Matrix multiplies row vectors and keeps a type flag,
 * so a matrix built as the identity, or left at default, reports identity values whatever its
 * stored fields hold. Points are moved with the offset and vectors without it, and Invert, Scale
 * and Translate replace the struct in place.
 */
namespace Brasazo.PortableGeometry
{
    using System;

    /// <summary>
    /// 2D affine transform as System.Windows.Media.Matrix: row vectors (p' = p * M), so a * b applies a first;
    /// default(Matrix) is the identity.
    /// </summary>
    public struct Matrix
    {
        private double _m11;
        private double _m12;
        private double _m21;
        private double _m22;
        private double _offsetX;
        private double _offsetY;
        /// <summary>
        /// Derived only in the six-value constructor: identity when the values are exactly those of
        /// the identity, scaling and/or translation bits otherwise, and unknown once either
        /// off-diagonal term is nonzero.
        /// </summary>
        private MatrixTypes _type;

        public Matrix(double m11, double m12, double m21, double m22, double offsetX, double offsetY)
        {
            _m11 = m11;
            _m12 = m12;
            _m21 = m21;
            _m22 = m22;
            _offsetX = offsetX;
            _offsetY = offsetY;
            _type = MatrixTypes.TRANSFORM_IS_IDENTITY;
            if (m12 != 0 || m21 != 0)
            {
                _type = MatrixTypes.TRANSFORM_IS_UNKNOWN;
                return;
            }
            if (m11 != 1 || m22 != 1)
            {
                _type = MatrixTypes.TRANSFORM_IS_SCALING;
            }
            if (offsetX != 0 || offsetY != 0)
            {
                _type |= MatrixTypes.TRANSFORM_IS_TRANSLATION;
            }
        }

        public static Matrix Identity { get { return new Matrix(); } }

        /// <summary>
        /// While this is true, the six getters below return 1, 0, 0, 1, 0, 0 instead of the stored
        /// fields, and every other member reads through those getters.
        /// </summary>
        private bool IsDistinguishedIdentity { get { return _type == MatrixTypes.TRANSFORM_IS_IDENTITY; } }

        public double M11 { get { return IsDistinguishedIdentity ? 1.0 : _m11; } }
        public double M12 { get { return IsDistinguishedIdentity ? 0.0 : _m12; } }
        public double M21 { get { return IsDistinguishedIdentity ? 0.0 : _m21; } }
        public double M22 { get { return IsDistinguishedIdentity ? 1.0 : _m22; } }
        public double OffsetX { get { return IsDistinguishedIdentity ? 0.0 : _offsetX; } }
        public double OffsetY { get { return IsDistinguishedIdentity ? 0.0 : _offsetY; } }

        /// <summary>
        /// The result applies trans1 and then trans2. For example, a translation by (5, 0) times a
        /// scale by (2, 1) gives offset 5 * 2 = 10, so the origin lands at (10, 0); the reverse
        /// order leaves it at (5, 0).
        /// </summary>
        public static Matrix operator *(Matrix trans1, Matrix trans2)
        {
            return new Matrix(
                trans1.M11 * trans2.M11 + trans1.M12 * trans2.M21,
                trans1.M11 * trans2.M12 + trans1.M12 * trans2.M22,
                trans1.M21 * trans2.M11 + trans1.M22 * trans2.M21,
                trans1.M21 * trans2.M12 + trans1.M22 * trans2.M22,
                trans1.OffsetX * trans2.M11 + trans1.OffsetY * trans2.M21 + trans2.OffsetX,
                trans1.OffsetX * trans2.M12 + trans1.OffsetY * trans2.M22 + trans2.OffsetY);
        }

        /// <summary>Appends a scale about the origin.</summary>
        public void Scale(double scaleX, double scaleY)
        {
            // Because Matrix is a struct, calling Scale or Translate on a copy, such as one read
            // from a property, changes only that copy.
            this *= new Matrix(scaleX, 0, 0, scaleY, 0, 0);
        }

        /// <summary>Appends a translation.</summary>
        public void Translate(double offsetX, double offsetY)
        {
            this *= new Matrix(1, 0, 0, 1, offsetX, offsetY);
        }

        public Point Transform(Point point)
        {
            return new Point(point.X * M11 + point.Y * M21 + OffsetX, point.X * M12 + point.Y * M22 + OffsetY);
        }

        public Vector Transform(Vector vector)
        {
            return new Vector(vector.X * M11 + vector.Y * M21, vector.X * M12 + vector.Y * M22);
        }

        public void Invert()
        {
            double det = M11 * M22 - M12 * M21;
            // The matrix counts as singular when the determinant is within ten machine epsilons of
            // zero. For example, a scale of (2, 4) with offset (6, 8) has det 8 and inverts to
            // scale (0.5, 0.25) with offset (-3, -2), which sends (8, 12) back to (1, 1).
            if (Math.Abs(det) < 10.0 * 2.2204460492503131e-016)
            {
                throw new InvalidOperationException("Transform is not invertible.");
            }
            this = new Matrix(
                M22 / det,
                -M12 / det,
                -M21 / det,
                M11 / det,
                (M21 * OffsetY - OffsetX * M22) / det,
                (OffsetX * M12 - M11 * OffsetY) / det);
        }

        /// <summary>
        /// Compares effective values, so a default matrix equals new Matrix(1, 0, 0, 1, 0, 0).
        /// </summary>
        public bool Equals(Matrix value)
        {
            return M11 == value.M11 && M12 == value.M12 && M21 == value.M21 && M22 == value.M22
                && OffsetX == value.OffsetX && OffsetY == value.OffsetY;
        }
    }
}
