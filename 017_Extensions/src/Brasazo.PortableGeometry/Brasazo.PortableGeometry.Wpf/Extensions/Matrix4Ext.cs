using System;
using System.Windows;
using SharpDX;

namespace Brasazo.PortableGeometry.Extensions
{
    using Matrix = SharpDX.Matrix;

    public static class Matrix4Ext
    {
        /// <summary>
        /// Does transform m have a negative scale on the x axis?
        /// Ignore possible rotation.
        /// </summary>
        public static bool IsReversingXAxis(this Matrix m)
        {
            // A huge offset makes the translation row negligible in float, so only the sign of M11
            // decides. If M11 is zero, both X values are equal and the result is false.
            var a1 = 1.0e20;
            var v1 = m.Transform(new Point(-a1, 0.0));
            var v0 = m.Transform(new Point(a1, 0.0));
            return v1.X > v0.X;
        }

        /// <summary>
        /// Invert <paramref name="m"/>.
        /// </summary>
        public static Matrix DoInvert(this Matrix m)
        {
            return Matrix.Invert(m);
        }

        /// <summary>
        /// Add a vertical flip to <see cref="m"/>
        /// This flips the vertical around the midline of <see cref="r"/>
        /// </summary>
        public static Matrix FlipVertical(this Matrix m, System.Windows.Rect r)
        {
            // With SharpDX row vectors, m is applied first and the flip after it. y maps to 2*Top
            // + Height - y, mirroring about Top + Height/2; for Top 10 and Height 20, y 10 goes to
            // 30 and y 20 stays at 20.
            return m * CreateScale(1f, -1f, 1f) * CreateTranslation(0f, (float)(2.0 * r.Top + r.Height), 0f);
        }

        public static Matrix FlipVertical(this Matrix m, Brasazo.PortableGeometry.Rect r)
        {
            return m * CreateScale(1f, -1f, 1f) * CreateTranslation(0f, (float)(2.0 * r.Top + r.Height), 0f);
        }

        /// <summary>
        /// Add a transform <see cref="m"/> that transforms from the rect <see cref="r"/> to the unit square (and vice-versa with the inverted matrix).
        /// </summary>
        public static Matrix RectToNorm(this Matrix m, System.Windows.Rect r)
        {
            if (r.Width <= 0) { throw new ArgumentOutOfRangeException("r"); }
            if (r.Height <= 0) { throw new ArgumentOutOfRangeException("r"); }
            var t = Matrix.Translation((float)-r.Left, (float)-r.Top, 0);
            var s = Matrix.Scaling((float)(1.0 / r.Width), (float)(1.0 / r.Height), 1);
            // The translation must come before the scaling so that Left and Top land on 0. For
            // Left 10 and Width 50, x 10 goes to 0 and x 60 goes to 1.
            return m * t * s;
        }

        /// <summary>
        /// Add a transform that transforms from the unit square to the rect <see cref="r"/>  (and vice-versa with the inverted matrix).
        /// </summary>
        public static Matrix NormToRect(this Matrix m, System.Windows.Rect r)
        {
            if (r.Width <= 0) { throw new ArgumentOutOfRangeException("r"); }
            if (r.Height <= 0) { throw new ArgumentOutOfRangeException("r"); }
            var s = Matrix.Scaling((float)r.Width, (float)r.Height, 1);
            var t = Matrix.Translation((float)r.Left, (float)r.Top, 0);
            // The scaling comes before the translation; the other order would also scale the
            // offset. x 1 goes to Left + Width.
            return m * s * t;
        }

        /// <summary>
        /// Add a transform that transforms from the rect <see cref="a"/> to the rect <see cref="b"/>  (and vice-versa with the inverted matrix).
        /// </summary>
        public static Matrix RectToRect(this Matrix m, System.Windows.Rect a, System.Windows.Rect b)
        {
            if (a.Width <= 0) { throw new ArgumentOutOfRangeException("a"); }
            if (a.Height <= 0) { throw new ArgumentOutOfRangeException("a"); }
            var t1 = Matrix.Translation((float)-a.Left, (float)-a.Top, 0);
            // Only a is checked. A zero size in b collapses that axis, and a negative size mirrors
            // it.
            var s = Matrix.Scaling((float)(b.Width / a.Width), (float)(b.Height / a.Height), 1);
            var t2 = Matrix.Translation((float)b.Left, (float)b.Top, 0);
            // For a at (0,0) with width 10, and b at Left 100 with width 20, x 10 goes to 10 * 2 +
            // 100 = 120.
            return m * t1 * s * t2;
        }

        /// <summary>
        /// Add a transform that transforms from the rect <see cref="a"/> to the rect <see cref="b"/>  (and vice-versa with the inverted matrix).
        /// </summary>
        public static Matrix RectToRect(this Matrix m, Brasazo.PortableGeometry.Rect a, Brasazo.PortableGeometry.Rect b)
        {
            if (a.Width <= 0) { throw new ArgumentOutOfRangeException("a"); }
            if (a.Height <= 0) { throw new ArgumentOutOfRangeException("a"); }
            var t1 = Matrix.Translation((float)-a.Left, (float)-a.Top, 0);
            var s = Matrix.Scaling((float)(b.Width / a.Width), (float)(b.Height / a.Height), 1);
            var t2 = Matrix.Translation((float)b.Left, (float)b.Top, 0);
            return m * t1 * s * t2;
        }

        /// <summary>
        /// The coordinate transform of a point
        /// </summary>
        public static Point Transform(this Matrix m, Point p)
        {
            // Coordinates are narrowed to float, keeping about 7 significant digits.
            var v = Vector2.Transform(new Vector2((float)p.X, (float)p.Y), m);
            return new Point(v.X, v.Y);
        }

        /// <summary>
        /// The coordinate transform of a rect
        /// </summary>
        public static Rect Transform(this Matrix m, Rect r)
        {
            // Only two corners are mapped, so under rotation or shear the result is not the
            // bounding box of all four corners.
            var v1 = m.Transform(r.TopLeft);
            var v2 = m.Transform(r.BottomRight);
            return new Rect(v1, v2);
        }

        /// <summary>
        /// The coordinate transform of a point
        /// </summary>
        public static System.Windows.Point Transform(this Matrix m, System.Windows.Point p)
        {
            var v = Vector2.Transform(new Vector2((float)p.X, (float)p.Y), m);
            return new System.Windows.Point(v.X, v.Y);
        }

        /// <summary>
        /// The coordinate transfrom of a display value along the X axis.
        /// </summary>
        public static double TransformX(this Matrix m, double x)
        {
            // y is taken as 0, so with rotation or shear the result ignores the point's real y.
            var v = Vector2.Transform(new Vector2((float)x, 0), m);
            return v.X;
        }

        /// <summary>
        /// The coordinate transfrom of a display value along the Y axis.
        /// </summary>
        public static double TransformY(this Matrix m, double y)
        {
            var v = Vector2.Transform(new Vector2(0, (float)y), m);
            return v.Y;
        }

        /// <summary>
        /// The length of a display size along the Y axis when <see cref="m"/> is applied.
        /// </summary>
        public static double TransformHeight(this Matrix m, double height)
        {
            var h1 = Vector2.Transform(new Vector2(0, (float)height), m);
            var h0 = Vector2.Transform(new Vector2(0, 0), m);
            // Subtracting the image of the origin cancels the translation. The sign is kept, so
            // after a vertical flip a height of 5 gives -5.
            return (h1 - h0).Y;
        }

        /// <summary>
        /// The length of a display size along the X axis when <see cref="m"/> is applied.
        /// </summary>
        public static double TransformWidth(this Matrix m, double width)
        {
            var h1 = Vector2.Transform(new Vector2((float)width, 0), m);
            var h0 = Vector2.Transform(new Vector2(0, 0), m);
            return (h1 - h0).X;
        }

        /// <summary>
        /// Creates a scale transform with the specified scale factors.
        /// </summary>
        /// <returns>The new scale transform.</returns>
        /// <param name="xScale">Scale factor for the X axis.</param>
        /// <param name="yScale">Scale factor for the Y axis.</param>
        /// <param name="zScale">Scale factor for the Z axis.</param>
        public static Matrix CreateScale(float xScale, float yScale, float zScale)
        {
            float num1 = xScale;
            float num2 = yScale;
            float num3 = zScale;
            // A struct local made without new must have all 16 fields assigned before it is
            // returned.
            Matrix matrix;
            matrix.M11 = num1;
            matrix.M12 = 0.0f;
            matrix.M13 = 0.0f;
            matrix.M14 = 0.0f;
            matrix.M21 = 0.0f;
            matrix.M22 = num2;
            matrix.M23 = 0.0f;
            matrix.M24 = 0.0f;
            matrix.M31 = 0.0f;
            matrix.M32 = 0.0f;
            matrix.M33 = num3;
            matrix.M34 = 0.0f;
            matrix.M41 = 0.0f;
            matrix.M42 = 0.0f;
            matrix.M43 = 0.0f;
            matrix.M44 = 1f;
            return matrix;
        }

        /// <summary>
        /// Creates a translation with the specified position vector.
        /// </summary>
        public static Matrix CreateTranslation(float xPosition, float yPosition, float zPosition)
        {
            Matrix matrix;
            matrix.M11 = 1f;
            matrix.M12 = 0.0f;
            matrix.M13 = 0.0f;
            matrix.M14 = 0.0f;
            matrix.M21 = 0.0f;
            matrix.M22 = 1f;
            matrix.M23 = 0.0f;
            matrix.M24 = 0.0f;
            matrix.M31 = 0.0f;
            matrix.M32 = 0.0f;
            matrix.M33 = 1f;
            matrix.M34 = 0.0f;
            // The translation sits in the last row because SharpDX multiplies row vectors on the
            // left.
            matrix.M41 = xPosition;
            matrix.M42 = yPosition;
            matrix.M43 = zPosition;
            matrix.M44 = 1f;
            return matrix;
        }

    }
}
