/*
 * Plain pairing of a WPF Geometry with a Brush, with no change notification.
 */
using System.Windows.Media;

namespace Fiberizer.Common
{
    public class ShapeViewModel
    {
        public Geometry Shape { get; set; }

        public Brush Color { get; set; }
    }
}
