/*
 * Converts between the portable-geometry types and SharpDX vectors and matrices, narrowing doubles
 * to float on the way into SharpDX. Both Point and Size map to a Vector2.
 */
namespace Brasazo.PortableGeometry.Extensions
{
	using SharpDX;
	using Matrix = SharpDX.Matrix;

    public static class XnaConversion
    {
        public static Matrix To4X4(this Brasazo.PortableGeometry.Matrix traceToNorm)
        {
            // Starting from identity keeps the Z axis and M44 at 1, so the 2D affine transform
            // fits into a 4x4 matrix. The offsets go in row four, where SharpDX keeps translation.
            var xm = Matrix.Identity;
            xm.M11 = (float)traceToNorm.M11;
            xm.M12 = (float)traceToNorm.M12;
            xm.M21 = (float)traceToNorm.M21;
            xm.M22 = (float)traceToNorm.M22;
            xm.M41 = (float)traceToNorm.OffsetX;
            xm.M42 = (float)traceToNorm.OffsetY;
            return xm;
        }

        public static Brasazo.PortableGeometry.Point ToPoint(this SharpDX.Vector2 v)
        {
            return new Brasazo.PortableGeometry.Point(v.X, v.Y);
        }

		public static SharpDX.Vector2 ToVector2(this Brasazo.PortableGeometry.Point pos)
		{
			return new Vector2((float)pos.X, (float)pos.Y);
		}

		public static SharpDX.Vector2 ToVector2(this Brasazo.PortableGeometry.Size v)
		{
			return new Vector2((float)v.Width, (float)v.Height);
		}

		public static Brasazo.PortableGeometry.Size ToSize(this SharpDX.Vector2 v)
		{
			return new Brasazo.PortableGeometry.Size(v.X, v.Y);
		}
    }
}
