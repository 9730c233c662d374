/*
 * Converts WPF Point and Size values to their PortableGeometry counterparts.
 */
namespace Brasazo.PortableGeometry.Extensions
{
    public static class WpfConversion
    {
        public static Brasazo.PortableGeometry.Point ToPoint(this System.Windows.Point p)
        {
            return new Brasazo.PortableGeometry.Point(p.X, p.Y);
        }

        public static Brasazo.PortableGeometry.Size ToSize(this System.Windows.Size s)
        {
            // WPF's empty Size has negative-infinity dimensions, so it maps to Size.Empty instead
            // of being copied.
            return s.IsEmpty ? Brasazo.PortableGeometry.Size.Empty : new Brasazo.PortableGeometry.Size(s.Width, s.Height);
        }
    }
}
