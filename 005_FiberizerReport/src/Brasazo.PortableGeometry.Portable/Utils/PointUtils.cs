/*
 * Maps each source point into screen space by subtracting verticalOffset from Y and applying
 * screenMatrix, then appends the results to dest. If the first two mapped points lie more than one
 * pixel apart horizontally, every point is copied as is. Otherwise the points are binned per
 * integer screen column into a min/max histogram, and each column is drawn as one or two points,
 * ordered to join on from the previous column. The caller's histo list is cleared and refilled
 * when given, or created when null, and is handed back through ref.
 */
using FiberizerReport;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brasazo.PortableGeometry.Utils
{
  public static class PointUtils1 {
    public static void FilterAndFill(IEnumerable<System.Windows.Point> source, List<System.Windows.Point> dest, Matrix screenMatrix, double verticalOffset, double last, ref List<double> histo) {
      if (dest == null) {
        throw new ArgumentNullException(nameof(dest));
      }

      // The projection is lazy, so Skip/Any, ElementAt and the foreach loops below each re-run the
      // transform over source.
      IEnumerable<Point> traceOnScreen = source.Select(p => screenMatrix.Transform(new Point(p.X, p.Y - verticalOffset)));

      // With fewer than two points nothing is added to dest.
      if (!traceOnScreen.Skip(1).Any()) {
        return;
      }

      if (Math.Abs(traceOnScreen.ElementAt(0).X - traceOnScreen.ElementAt(1).X) > 1) {
        foreach (var p in traceOnScreen) {
          dest.Add(new System.Windows.Point(p.X, p.Y));
        }
      } else {
        // The last argument is truncated to a column count; histo holds two slots per column, the
        // minimum at 2x and the maximum at 2x+1. NaN marks a column that no point has hit.
        int screenWidth = (int) last;
        if (histo == null) {
          histo = new List<double>(screenWidth << 1);
        } else {
          histo.Clear();
        }

        for (int i = 0; i < screenWidth; i++) {
          histo.Add(double.NaN);
          histo.Add(double.NaN);
        }

        foreach (var p in traceOnScreen) {
          int x = (int) p.X;
          // Points whose column falls outside 0 to screenWidth-1 are dropped.
          if (x >= 0 && x < screenWidth) {
            int ind = x << 1;
            if (double.IsNaN(histo[ind])) {
              histo[ind] = p.Y;
              histo[ind + 1] = p.Y;
            } else {
              histo[ind] = Math.Min(histo[ind], p.Y);
              histo[ind + 1] = Math.Max(histo[ind + 1], p.Y);
            }
          }
        }

        double lastY = 0;
        for (int x = 0; x < screenWidth; x++) {
          int ind = x << 1;
          double min = histo[ind];
          double max = histo[ind + 1];
          if (double.IsNaN(min)) {
            continue;
          }

          // A column whose spread is under half a pixel becomes one midpoint, e.g. min 10.2 and
          // max 10.6 give Y 10.4. Otherwise the end nearer lastY comes first. With lastY 5, min 8
          // and max 20, it emits (x,8) then (x,20) and sets lastY to 20.
          if (Math.Abs(min - max) < 0.5) {
            lastY = (min + max) / 2;
            dest.Add(new System.Windows.Point(x, lastY));
          } else if (Math.Abs(lastY - min) < Math.Abs(lastY - max)) {
            dest.Add(new System.Windows.Point(x, (int) min));
            dest.Add(new System.Windows.Point(x, (int) max));
            lastY = max;
          } else {
            dest.Add(new System.Windows.Point(x, (int) max));
            dest.Add(new System.Windows.Point(x, (int) min));
            lastY = min;
          }
        }
      }
    }
  }
}
