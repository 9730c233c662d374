using System.Drawing;
using BruTile;

namespace FiberizerReport
{
    // A map picture of width x height pixels centred on a point of the spherical Mercator world (metres),
    // resolution metres per pixel.
    internal class GeoViewport
    {
        private readonly float _resolution;

        /// <summary>
        /// The extent spans width*resolution by height*resolution around center: center (1000,
        /// 2000), resolution 2 and 100x50 pixels give X 900..1100, Y 1950..2050.
        /// </summary>
        public GeoViewport(PointF center, float resolution, int width, int height)
        {
            _resolution = resolution;
            Extent = new Extent(center.X - width * resolution / 2, center.Y - height * resolution / 2,
                                center.X + width * resolution / 2, center.Y + height * resolution / 2);
        }

        public Extent Extent { get; }

        public PointF WorldToScreen(double x, double y)
        {
            // Screen y grows downward, so it is measured from MaxY; (900, 2050) maps to pixel (0,
            // 0).
            return new PointF((float)((x - Extent.MinX) / _resolution), (float)((Extent.MaxY - y) / _resolution));
        }

        public Rectangle WorldToScreen(Extent extent)
        {
            var topLeft = WorldToScreen(extent.MinX, extent.MaxY);
            var bottomRight = WorldToScreen(extent.MaxX, extent.MinY);
            // Corners are rounded to whole pixels.
            return Rectangle.Round(RectangleF.FromLTRB(topLeft.X, topLeft.Y, bottomRight.X, bottomRight.Y));
        }
    }
}
