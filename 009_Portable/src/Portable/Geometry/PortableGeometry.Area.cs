namespace Brasazo.PortableGeometry
{
    using Extensions;

    /// <summary>
    /// A region and the transform that brings source coordinates into the region's space.
    /// Each operation appends a transform to <see cref="Transformation"/> and moves <see cref="Bounds"/> with it.
    /// </summary>
    public class Area
    {
        public Area(Rect bounds)
            : this(bounds, Matrix.Identity)
        { }

        public Area(Rect bounds, Matrix transformation)
        {
            Bounds = bounds;
            Transformation = transformation;
        }

        public Rect Bounds { get; set; }
        public Matrix Transformation { get; set; }

        public Area Copy()
        {
            return new Area(Bounds, Transformation);
        }

        public void Transform(Matrix m)
        {
            Transformation *= m;
            Bounds = m.Transform(Bounds);
        }

        /// <summary>Flips y around the midline of <see cref="Bounds"/>.</summary>
        public void FlipVertical()
        {
            Transform(Matrix.Identity.FlipVertical(Bounds));
        }

        /// <summary>Flips x around the midline of <see cref="Bounds"/>.</summary>
        public void FlipHorizontal()
        {
            FlipHorizontal(Bounds.Left + Bounds.Right);
        }

        /// <summary>x -> around - x (a B→A trace laid over an A→B trace of length <paramref name="around"/>).</summary>
        public void FlipHorizontal(double around)
        {
            Transform(new Matrix(-1, 0, 0, 1, around, 0));
        }

        public void To(Rect r)
        {
            Transform(Matrix.Identity.RectToRect(Bounds, r));
        }

        public void ToNorm()
        {
            To(new Rect(0, 0, 1, 1));
        }

        public void FromRectToNorm(Rect r)
        {
            Transform(Matrix.Identity.RectToNorm(r));
        }
    }
}
