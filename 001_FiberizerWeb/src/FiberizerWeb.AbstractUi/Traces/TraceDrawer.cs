/*
 * Renders polyline traces into a WriteableBitmap. DrawScene reuses the given bitmap when its pixel
 * size matches, otherwise it creates a new one, and it clears a reused bitmap unless told not to.
 * It then draws every trace through DrawOnBitmapContext inside one bitmap context.
 * DrawOnBitmapContext joins consecutive points with lines and can grey the segments that lie
 * before a span start.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AbstractUi.Traces;

namespace FiberizerWeb.AbstractUi.Traces
{
    public class TraceDrawer
    {
        public WriteableBitmap DrawScene(WriteableBitmap bitmap, Size size, IEnumerable<ITraceDrawData> tracesData, bool showTraceFull = true, bool doNotClear = false)
        {
            // Create a fresh image
            if (bitmap == null || bitmap.PixelWidth != size.Width || bitmap.PixelHeight != size.Height)
            {
                // A null bitmap or a pixel-size mismatch gets a new bitmap, so clearing only ever
                // applies to a reused one.
                bitmap = CreateBitmap(size);
            }
            else // Or clear existing bitmap
            {
                // With doNotClear set, the traces are layered over whatever the bitmap already
                // holds.
                if (!doNotClear)
                {
                    bitmap.Clear();
                }
            }

            // A single context is opened for all traces and released by the using block before the
            // bitmap is returned.
            using (var bitmapContext = bitmap.GetBitmapContext())
            {
                foreach (var traceDrawData in tracesData)
                    DrawOnBitmapContext(traceDrawData, bitmapContext, (int)size.Width, (int) size.Height, showTraceFull);
            }
            return bitmap;
        }

        public WriteableBitmap CreateBitmap(Size size)
        {
            return BitmapFactory.New((int) size.Width, (int) size.Height);
        }

        /// <summary>
        /// drawThicker repeats each segment one pixel higher.
        /// </summary>
        public static void DrawOnBitmapContext(ITraceDrawData traceData, BitmapContext bitmapContext, int pixelWidth, int pixelHeight, bool showTraceFull = true, bool drawThicker = false)
        {
            if (traceData == null)
            {
                return;
            }
            var points = traceData.Points;
            var color = traceData.Color;
            // A null or empty point list draws nothing, and a single point also draws nothing
            // because the loop starts at index 1.
            if (points == null || points.Count <= 0)
            {
                return;
            }

            int complementaryColor = Colors.Gray.ConvertColor();
            int? spanBegin = (int?)traceData.SpanBegin;
            int traceDataColor = color.ConvertColor();
            int count = points.Count;
            int x0 = (int)(points[0].X), y0 = (int)(points[0].Y);

            // Example with SpanBegin 100: a forward trace whose first X is 100 counts as in span
            // and is drawn entirely in its own colour. If its first X is 40, the greying below
            // applies.
            var isInSpan = !(traceData.SpanBegin != null &&
                    ((!traceData.IsReverse && x0 != spanBegin) ||
                     (traceData.IsReverse && (int)points[(count - 1)].X != spanBegin)));
            for (int i = 1; i < count; ++i)
            {
                int x1 = (int)points[i].X;
                int y1 = (int)points[i].Y;
                // Forward example with span 100: the segment from X 90 to 100 is grey because its
                // end is at most 100, while 100 to 110 keeps the trace colour. Reverse example:
                // 100 to 110 is grey because its end exceeds 100, while 90 to 100 keeps the
                // colour.
                var drawColor = showTraceFull || isInSpan ? traceDataColor :
                        traceData.IsReverse
                            ? (points[i - 1].X >= spanBegin || points[i].X > spanBegin ? complementaryColor : traceDataColor)
                            : (points[i - 1].X < spanBegin || points[i].X <= spanBegin ? complementaryColor : traceDataColor);
                bitmapContext.DrawLine(pixelWidth, pixelHeight, x0, y0, x1, y1, drawColor);
                if (drawThicker)
                {
                    bitmapContext.DrawLine(pixelWidth, pixelHeight, x0, y0 - 1, x1, y1 - 1, drawColor);
                }

                // The end of this segment becomes the start of the next one.
                x0 = x1;
                y0 = y1;
            }
        }
    }
}
