/*
 * Converts a DataPointsCollection into a lazy sequence of WPF points. It can take the whole
 * collection or only the points that fall inside the viewport. When traceToNorm reverses the X
 * axis, the order is reversed to match.
 */
using System.Collections.Generic;
using System.Linq;
using SharpDX;
using Brasazo.PortableGeometry;
using Brasazo.PortableGeometry.Extensions;
using Brasazo.SharedCommons.Lists;
using Brasazo.SorExaminer.DomainModel.Sor;

namespace Brasazo.PortableGeometry.Utils
{
  using System.Windows;

  internal static class PointUtils2
  {
    public static IEnumerable<Point> NormalizePoints(DataPointsCollection dataPoints, Brasazo.PortableGeometry.Rect viewPort, SharpDX.Matrix pointsToNorm, Brasazo.PortableGeometry.Matrix traceToNorm)
    {
        // The viewport's Left and Right are compared against each point's X after mapping through
        // pointsToNorm, not against raw X.
        var res = dataPoints.InRange(viewPort.Left, viewPort.Right, true, p => pointsToNorm.TransformX(p.X.Value)).Select(p => p.AsPoint());
        if (traceToNorm.IsReversingXAxis())
            res = res.Reverse();
        return res;
    }

    public static IEnumerable<Point> ConvertDataPointsCollectionToListPoints(DataPointsCollection dataPoints, Brasazo.PortableGeometry.Matrix traceToNorm)
    {
      var res = dataPoints.Select(p => p.AsPoint());
      if (traceToNorm.IsReversingXAxis())
        res = res.Reverse();
      return res;
    }

    /// <summary>
    /// Extension used by both methods above; it reads the X and Y values of the data point through
    /// Value.
    /// </summary>
    public static Point AsPoint(this DataPoint p)
    {
      return new Point(p.X.Value, p.Y.Value);
    }
  }
}
