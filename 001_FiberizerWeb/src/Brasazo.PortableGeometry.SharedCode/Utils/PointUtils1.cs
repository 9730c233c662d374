/*
 * Maps data points into screen space and appends them to dest as a polyline, thinning dense data
 * to at most two points per pixel column. If the first two transformed points are more than one
 * pixel apart horizontally, every point is copied as is. Otherwise points are binned by integer X
 * into a min/max table held in the caller's histo list, which is reused between calls, and each
 * filled column emits one or two points. Points already in dest are kept.
 */
namespace Brasazo.PortableGeometry.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using Extensions;

    public static class PointUtils1
    {
        public static void FilterAndFill(this IEnumerable<Point> source, List<Point> dest, Matrix screenMatrix, double verticalOffset, double last, ref List<double> histo)
        {
            if (dest == null)
                throw new ArgumentNullException("dest");


            // Y is shifted by verticalOffset before the matrix is applied. The query is lazy, so
            // each later enumeration runs the transform again.
            var sce = source.Select(p => screenMatrix.Transform(new PortableGeometry.Point(p.X, p.Y - verticalOffset)));

            // With fewer than two points, nothing is added.
            if (!sce.Skip(1).Any())
                return;

            var first = sce.ElementAt(0);
            var last1 = sce.ElementAt(1);

            if (Math.Abs(first.X - last1.X) > 1)
            {
                foreach (var point in sce)
                {
                    dest.Add(new System.Windows.Point(point.X, point.Y));
                }
            }
            else
            {
                // Only columns 0 to (int)last - 1 are kept. histo holds two slots per column: the
                // minimum at 2x and the maximum at 2x+1, with NaN meaning the column is empty.
                var rightEdge = (int)last;
                if (histo == null)
                {
                    histo = new List<double>(rightEdge << 1);
                }
                else
                {
                    histo.Clear();
                }

                for (int i = 0; i < rightEdge; i++)
                {
                    histo.Add(double.NaN);
                    histo.Add(double.NaN);
                }

                foreach (var point in sce)
                {
                    // X is truncated, so 3.7 falls in column 3, which uses slots 6 and 7.
                    var x = (int)point.X;
                    if (x < 0 || x >= rightEdge)
                        continue;

                    var idx = x << 1;
                    if (double.IsNaN(histo[idx]))
                    {
                        histo[idx] = point.Y;
                        histo[idx + 1] = point.Y;
                    }
                    else
                    {
                        histo[idx] = Math.Min(histo[idx], point.Y);
                        histo[idx + 1] = Math.Max(histo[idx + 1], point.Y);
                    }
                }

                {
                    var lastY = 0.0;
                    for (int i = 0; i < rightEdge; i++)
                    {
                        var idx = i << 1;
                        var valMin = histo[idx];
                        var valMax = histo[idx + 1];
                        if (double.IsNaN(valMin))
                            continue;

                        // A spread under half a pixel becomes a single point at the midpoint.
                        if (Math.Abs(valMin - valMax) < 0.5)
                        {
                            lastY = (valMin + valMax) / 2;
                            dest.Add(new System.Windows.Point(i, lastY));
                        }
                        else
                        {
                            // Otherwise a vertical stroke is drawn, starting at the end nearer the
                            // previous column's last Y. For example, with lastY 10, min 4 and max
                            // 12, the code emits 12 then 4 and sets lastY to 4.
                            if (Math.Abs(lastY - valMin) < Math.Abs(lastY - valMax))
                            {
                                dest.Add(new System.Windows.Point(i, (int)valMin));
                                dest.Add(new System.Windows.Point(i, (int)valMax));
                                lastY = valMax;
                            }
                            else
                            {
                                dest.Add(new System.Windows.Point(i, (int)valMax));
                                dest.Add(new System.Windows.Point(i, (int)valMin));
                                lastY = valMin;
                            }
                        }
                    }
                }
            }
        }
    }
}
