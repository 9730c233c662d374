using Brasazo.PortableGeometry;
using Brasazo.PortableGeometry.Extensions;
using Brasazo.SorExaminer.DomainModel.Sor;

namespace Brasazo.FiberizerModel.Utils
{
    // The trace drawing's spaces: distance (km, dB) bounds map onto the unit square, dB upwards.
    public static class OwtUtils
    {
        public static Matrix GetDistanceToNorm(Rect distanceBounds)
        {
            return Matrix.Identity.FlipVertical(distanceBounds).RectToNorm(distanceBounds);
        }

        public static Matrix GetOwtToNorm(this SorData sorData)
        {
            return GetOwtToNorm(sorData, sorData.GetEnvelope(Space.Distance));
        }

        public static Matrix GetOwtToNorm(this ISpaceTrasnformationProvider sorData, Rect distanceBounds)
        {
            return sorData.GetTransform(Space.Owt, Space.Distance) * GetDistanceToNorm(distanceBounds);
        }

        // The zoom area (distance space) as a part of the unit square of the bounds; all of it without a zoom area.
        public static Rect GetViewPortFromDistanceZoomArea(Rect? distanceZoomArea, Rect distanceBounds)
        {
            return distanceZoomArea == null ? new Rect(0, 0, 1, 1) : GetDistanceToNorm(distanceBounds).Transform(distanceZoomArea.Value);
        }

        // The trace's level at the start of the fibre (owt 0), where traces drawn together are lined up.
        public static double GetOwtSyncronizationPinLevel(this SorData sorData)
        {
            var rawOwt = sorData.GetTransform(Space.Owt, Space.RawOwt).TransformX(0);
            return sorData.DataPoints[(Owt)rawOwt, ApproximationMode.Linear].Y.Value;
        }
    }
}
