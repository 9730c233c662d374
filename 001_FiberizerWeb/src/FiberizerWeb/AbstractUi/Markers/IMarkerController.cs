/*
 * Lets callers ask a marker controller to bring a given geometry point into view.
 */
using Brasazo.PortableGeometry;

namespace FiberizerWeb.AbstractUi.Markers
{
    public interface IMarkerController
    {
        void BringToView(Point p);
    }
}
