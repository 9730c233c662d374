/*
 * Helpers that turn a trace's data points into WPF points for drawing. The points keep their data
 * coordinates and are put in ascending normalized-X order when the trace-to-normalized matrix
 * flips the X axis.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Brasazo.PortableGeometry;
using Brasazo.PortableGeometry.Extensions;
using Brasazo.SharedCommons.Lists;
using Brasazo.SorExaminer.DomainModel.Sor;
using SharpDX;
using d3 = System.Windows.Media.Media3D;

namespace Brasazo.PortableGeometry.Utils
{
    internal static class PointUtils2
    {
        public static IEnumerable<Point> NormalizePoints(DataPointsCollection dataPoints, Rect viewPort, SharpDX.Matrix pointsToNorm, Brasazo.PortableGeometry.Matrix traceToNorm)
        {
            // The filter compares each point's X after pointsToNorm maps it into normalized space,
            // keeping those from the viewport's left to right edge inclusive. The returned points
            // themselves are still in raw data coordinates.
            var result =
                dataPoints.InRange(viewPort.Left, viewPort.Right, inclusive: true, c: p => pointsToNorm.TransformX(p.X.Value)).Select(p => p.AsPoint());

            // A reversing matrix turns ascending data X into descending normalized X, so the order
            // is reversed to keep the output left to right on screen.
            return traceToNorm.IsReversingXAxis() ? result.Reverse() : result;
        }

        public static IEnumerable<Point> ConvertDataPointsCollectionToListPoints(DataPointsCollection dataPoints, Brasazo.PortableGeometry.Matrix traceToNorm)
        {
            var result =
                dataPoints.Select(p => p.AsPoint());
            return traceToNorm.IsReversingXAxis() ? result.Reverse() : result;
        }
        public static Point AsPoint(this DataPoint p)
        {
            return new Point((double)p.X, (double)p.Y);
        }
    }
}
