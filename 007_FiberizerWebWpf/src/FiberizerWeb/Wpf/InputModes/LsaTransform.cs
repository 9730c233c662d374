using Brasazo.PortableGeometry;

namespace FiberizerWeb.AbstractUi.Markers
{
    public static class LsaTransform
    {
        // The line y = Kx + L carried into another space by an affine transform (through the images of two of its points).
        public static Lsa Transform(this Matrix m, Lsa lsa)
        {
            return new Lsa(m.Transform(new Point(0, lsa.L)), m.Transform(new Point(1, lsa.K + lsa.L)));
        }
    }
}
