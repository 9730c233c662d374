namespace Brasazo.PortableGeometry.Extensions
{
    using System;

    /// <summary>
    /// <see cref="Matrix4Ext"/> for <see cref="Matrix"/>.
    /// </summary>
    public static class MatrixExt
    {
        /// <summary>
        /// Does transform m have a negative scale on the x axis?
        /// Ignore possible rotation.
        /// </summary>
        public static bool IsReversingXAxis(this Matrix m)
        {
            return m.M11 < 0;
        }

        /// <summary>
        /// Invert <paramref name="m"/>.
        /// </summary>
        public static Matrix DoInvert(this Matrix m)
        {
            m.Invert();
            return m;
        }

        /// <summary>
        /// Add a vertical flip to <see cref="m"/>
        /// This flips the vertical around the midline of <see cref="r"/>
        /// </summary>
        public static Matrix FlipVertical(this Matrix m, Rect r)
        {
            return m * new Matrix(1, 0, 0, -1, 0, 2.0 * r.Top + r.Height);
        }

        /// <summary>
        /// Add a transform <see cref="m"/> that transforms from the rect <see cref="r"/> to the unit square (and vice-versa with the inverted matrix).
        /// </summary>
        public static Matrix RectToNorm(this Matrix m, Rect r)
        {
            if (r.Width <= 0) { throw new ArgumentOutOfRangeException("r"); }
            if (r.Height <= 0) { throw new ArgumentOutOfRangeException("r"); }
            var t = new Matrix(1, 0, 0, 1, -r.Left, -r.Top);
            var s = new Matrix(1.0 / r.Width, 0, 0, 1.0 / r.Height, 0, 0);
            return m * t * s;
        }

        /// <summary>
        /// Add a transform that transforms from the unit square to the rect <see cref="r"/>  (and vice-versa with the inverted matrix).
        /// </summary>
        public static Matrix NormToRect(this Matrix m, Rect r)
        {
            if (r.Width <= 0) { throw new ArgumentOutOfRangeException("r"); }
            if (r.Height <= 0) { throw new ArgumentOutOfRangeException("r"); }
            var s = new Matrix(r.Width, 0, 0, r.Height, 0, 0);
            var t = new Matrix(1, 0, 0, 1, r.Left, r.Top);
            return m * s * t;
        }

        /// <summary>
        /// Add a transform that transforms from the rect <see cref="a"/> to the rect <see cref="b"/>  (and vice-versa with the inverted matrix).
        /// </summary>
        public static Matrix RectToRect(this Matrix m, Rect a, Rect b)
        {
            if (a.Width <= 0) { throw new ArgumentOutOfRangeException("a"); }
            if (a.Height <= 0) { throw new ArgumentOutOfRangeException("a"); }
            var t1 = new Matrix(1, 0, 0, 1, -a.Left, -a.Top);
            var s = new Matrix(b.Width / a.Width, 0, 0, b.Height / a.Height, 0, 0);
            var t2 = new Matrix(1, 0, 0, 1, b.Left, b.Top);
            return m * t1 * s * t2;
        }

        /// <summary>
        /// The coordinate transform of a rect
        /// </summary>
        public static Rect Transform(this Matrix m, Rect r)
        {
            r.Transform(m);
            return r;
        }

        /// <summary>
        /// The lengths of a display size when <see cref="m"/> is applied.
        /// </summary>
        public static Size Transform(this Matrix m, Size size)
        {
            return new Size(Math.Abs(m.TransformWidth(size.Width)), Math.Abs(m.TransformHeight(size.Height)));
        }

        /// <summary>
        /// The coordinate transfrom of a display value along the X axis.
        /// </summary>
        public static double TransformX(this Matrix m, double x)
        {
            return m.Transform(new Point(x, 0)).X;
        }

        /// <summary>
        /// The coordinate transfrom of a display value along the Y axis.
        /// </summary>
        public static double TransformY(this Matrix m, double y)
        {
            return m.Transform(new Point(0, y)).Y;
        }

        /// <summary>
        /// The length of a display size along the Y axis when <see cref="m"/> is applied.
        /// </summary>
        public static double TransformHeight(this Matrix m, double height)
        {
            return m.Transform(new Vector(0, height)).Y;
        }

        /// <summary>
        /// The length of a display size along the X axis when <see cref="m"/> is applied.
        /// </summary>
        public static double TransformWidth(this Matrix m, double width)
        {
            return m.Transform(new Vector(width, 0)).X;
        }
    }
}
