/*
 * Paints the annotation layers of a trace plot. DrawGrid draws a white background with dotted,
 * labelled grid lines into a RenderTargetBitmap and copies every pixel into the target bitmap. It
 * also stores the trace-to-screen matrix that the grid helpers read, and because it overwrites the
 * whole image it has to run before DrawMeta. DrawMeta then draws on top: key events when there is
 * exactly one trace, span markers and summaries depending on the marker mode, and the two unit
 * labels. Each text label is rendered by GetBox into its own small bitmap and blitted into place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AbstractUi.Traces;
using FiberizerWeb.AbstractUi.Ruler;
using FiberizerWeb.AbstractUi.Utils;
using Brasazo.PortableGeometry.Extensions;
using PortableMatrix = Brasazo.PortableGeometry.Matrix;
using PortablePoint = Brasazo.PortableGeometry.Point;
using PortableRect = Brasazo.PortableGeometry.Rect;
using PortableSize = Brasazo.PortableGeometry.Size;

namespace FiberizerWeb.AbstractUi.Traces.Wpf
{
    public class TraceMetaDataDrawer
    {
        private static readonly Color ColorGrid = Colors.DarkGray;
        private static readonly Color ColorString = Colors.Black;
        /// <summary>
        /// Shared by span lines, key-event ticks and the background of span letter boxes.
        /// </summary>
        private static readonly Color ColorSpan = Color.FromRgb(255, 99, 71);
        private static readonly Color ColorCircle = Colors.Yellow;

        /// <summary>
        /// Dotted grid lines alternate 5 pixels drawn with 5 pixels skipped.
        /// </summary>
        private static readonly int DashLength = 5;
        private static readonly int FontSize = 16;
        private static readonly double GridThickness = 1.0;
        private static readonly FontFamily FontFamily = new FontFamily("Arial");

        /// <summary>
        /// Grid lines within 20 pixels of either edge are skipped, and labels within 20 pixels of
        /// the top or left edge are skipped.
        /// </summary>
        private const double EmptySquareSide = 20.0;
        private const double StrokeThickness = 1.0;

        /// <summary>
        /// The render width or height divided by this value goes to CalcRuler; for example, 600
        /// pixels passes 10.
        /// </summary>
        public const int CellSize = 60;

        /// <summary>
        /// Assigned by DrawGrid before the line and label helpers run, and it stays the identity
        /// until then.
        /// </summary>
        private PortableMatrix _traceToScreen = PortableMatrix.Identity; // trace coordinates -> screen coordinates

        public void DrawMeta(Size size, WriteableBitmap bitmap, List<ITraceDrawMetaData> traceDrawDataList, PortableRect viewPort, bool biDir, string showMarkersMode = null, string units = "km")
        {
            // Only the text before the first ';' is parsed, using the invariant culture, so "2;x"
            // gives mode 2. Null or empty text means mode 1, and text that is not numeric makes
            // int.Parse throw.
            int showMarkersModeValue = string.IsNullOrEmpty(showMarkersMode) ? 1 : int.Parse(showMarkersMode.Split(';')[0], System.Globalization.CultureInfo.InvariantCulture);

            using (var bitmapContext = bitmap.GetBitmapContext())
            {
                if (!biDir)
                {
                    // Key events are drawn only for a single trace, and neither they nor spans are
                    // drawn when biDir is set.
                    if (traceDrawDataList.Count == 1)
                    {
                        DrawKeyEvents(viewPort, bitmapContext, traceDrawDataList[0].KeyEvents, (int)size.Width, (int)size.Height);
                    }
                    foreach (var traceDrawData in traceDrawDataList)
                    {
                        // Mode 1 draws lines with dots and letter boxes, mode 2 draws lines only,
                        // and mode 3 draws bars and ticks. Modes 2 and 3 also add the summary box,
                        // and any other value draws neither spans nor summaries.
                        if (showMarkersModeValue == 1 || showMarkersModeValue == 2 || showMarkersModeValue == 3)
                        {
                            DrawSpans(viewPort, bitmapContext, traceDrawData.Spans, (int)size.Width, (int)size.Height, showMarkersModeValue);
                        }
                        if (showMarkersModeValue == 2 || showMarkersModeValue == 3)
                        {
                            if (!string.IsNullOrEmpty(traceDrawData.Summary))
                            {
                                DrawSummary(viewPort, bitmapContext, traceDrawData.Summary);
                            }
                        }
                    }
                }

                // Runs whatever biDir and the mode are.
                DrawEg(viewPort, bitmapContext, units);
            }
        }

        /// <summary>
        /// For each ruler value the label is drawn first and the line second, so the line lies over
        /// its label.
        /// </summary>
        private static void CreatePoint(Size size, DrawingContext drawingContext, IEnumerable<double> points, Action<Size, double, DrawingContext> line, Action<Size, double, DrawingContext> label)
        {
            foreach (var p in points)
            {
                label(size, p, drawingContext);
                line(size, p, drawingContext);
            } 
        }
        /// <summary>
        /// Maps value p through _traceToScreen to a screen X, shifted half a pixel left, and draws
        /// a full-height dotted vertical line there.
        /// </summary>
        private void CreateHorizontalLineBar(Size size, double p, DrawingContext drawingContext)
        {
            var x = _traceToScreen.Transform(new PortablePoint(p, 0)).X - .5;
            if (x <= EmptySquareSide)
            {
                return;
            }
            if (x >= size.Width - EmptySquareSide)
            {
                return;
            }
            // Dotted line
            for (var y = 0; y < size.Height; y += DashLength)
            {
                // Example: y 0 draws 0 to 5, y 5 is skipped, and y 10 draws 10 to 15.
                if ((y / DashLength) % 2 == 0)
                {
                    drawingContext.DrawLine(new Pen(new SolidColorBrush(ColorGrid), GridThickness),
                                            new Point(x, y), new Point(x, y + DashLength));
                }
            }

        }
        /// <summary>
        /// Uses the unshifted X and checks only the left margin. The text is placed at the top edge
        /// and formatted with the current culture.
        /// </summary>
        private void CreateHorizontalBarLabel(Size size, double p, DrawingContext drawingContext)
        {
            var x = _traceToScreen.Transform(new PortablePoint(p, 0)).X;
            if (x <= EmptySquareSide)
            {
                return;
            }
            DrawString(new Point(x, 0), p.ToString(), drawingContext);
        }
        /// <summary>
        /// Same as the X case, but draws a full-width dotted horizontal line at the screen Y of p.
        /// </summary>
        private void CreateVerticalLineBar(Size size, double p, DrawingContext drawingContext)
        {
            var y = _traceToScreen.Transform(new PortablePoint(0, p)).Y - .5;
            if (y <= EmptySquareSide)
            {
                return;
            }
            if (y >= size.Height - EmptySquareSide)
            {
                return;
            }
            // Dotted line
            for (var x = 0; x < size.Width; x += DashLength)
            {
                if ((x / DashLength) % 2 == 0)
                {
                    drawingContext.DrawLine(new Pen(new SolidColorBrush(ColorGrid), GridThickness),
                                            new Point(x, y), new Point(x + DashLength, y));
                }
            }
        }
        /// <summary>
        /// Places the text at the left edge and skips only values near the top.
        /// </summary>
        private void CreateVerticalBarLabel(Size size, double p, DrawingContext drawingContext)
        {
            var y = _traceToScreen.Transform(new PortablePoint(0, p)).Y;
            if (y <= EmptySquareSide)
            {
                return;
            }
            DrawString(new Point(0, y), p.ToString(), drawingContext);
        }

        /// <summary>
        /// Formats with the en-us culture in 16-point Arial, in black, with its top-left corner at
        /// the point.
        /// </summary>
        private void DrawString(Point point, string title, DrawingContext drawingContext)
        {
            var text = new FormattedText(title, System.Globalization.CultureInfo.CreateSpecificCulture("en-us"),
                                         FlowDirection.LeftToRight, new Typeface(FontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), FontSize,
                                         new SolidColorBrush(ColorString));
            drawingContext.DrawText(text, point);
        }

        /// <summary>
        /// The inverse of normToDistance combined with the view-port-to-screen matrix gives
        /// _traceToScreen. The view port mapped through normToDistance gives the visible range
        /// whose edges feed CalcRuler.
        /// </summary>
        public void DrawGrid(PortableMatrix normToDistance, Size size, WriteableBitmap bitmap, PortableRect viewPort)
        {
            var drawingVisual = new DrawingVisual();

            using (var drawingContext = drawingVisual.RenderOpen())
            {
                // At 96 DPI one device-independent unit equals one pixel, so drawing coordinates
                // match bitmap pixels.
                var renderTargetBitmap = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96, 96, PixelFormats.Pbgra32);
                // The opaque white fill covers the whole area, which replaces everything the
                // target bitmap held.
                drawingContext.DrawRectangle(new SolidColorBrush(Colors.White), null, new Rect(new Size(size.Width, size.Height)));

                var viewPortAndRenderSize = new ViewPortAndRenderSize();
                viewPortAndRenderSize.Update(viewPort, new PortableSize(size.Width, size.Height));

                _traceToScreen = normToDistance.DoInvert() * viewPortAndRenderSize.ViewPortToScreen;


                var localRect = normToDistance.Transform(viewPort);

                CreatePoint(size, drawingContext, localRect.Left.CalcRuler(localRect.Right, size.Width / CellSize), CreateHorizontalLineBar, CreateHorizontalBarLabel);
                CreatePoint(size, drawingContext, localRect.Top.CalcRuler(localRect.Bottom, size.Height / CellSize), CreateVerticalLineBar, CreateVerticalBarLabel);

                // The visual's content is committed only when the context closes, so Close has to
                // come before Render.
                drawingContext.Close();
                renderTargetBitmap.Render(drawingVisual);

                // Copies straight into the back buffer. The target needs at least the rendered
                // pixel size and 4 bytes per pixel for the buffer size to cover the copy.
                renderTargetBitmap.CopyPixels(
                    new Int32Rect(0, 0, renderTargetBitmap.PixelWidth, renderTargetBitmap.PixelHeight),
                    bitmap.BackBuffer,
                    bitmap.BackBufferStride * bitmap.PixelHeight,
                    bitmap.BackBufferStride);
            }
        }

        /// <summary>
        /// Span points are already in screen pixels and are used as they are.
        /// </summary>
        private void DrawSpans(PortableRect viewPort, BitmapContext bitmapContext, PortablePoint[] spans, int pixelWidth, int pixelHeight, int mode)
        {

            var rgba = ColorSpan.ConvertColor();
            var rgbaBlack = Colors.Black.ConvertColor();
            var rgbaYellow = ColorCircle.ConvertColor();
            // Outline radius for the span dot, with the yellow fill one pixel smaller.
            var r = 3;
            for (int i = 0; i < spans.Length; i++)
            {
                if (mode == 1 || mode == 2)
                {
                    bitmapContext.DrawLine(pixelWidth, pixelHeight, (int) spans[i].X, 0, (int) spans[i].X, pixelHeight, rgba);
                }
                if (mode == 1)
                {
                    bitmapContext.WriteableBitmap.DrawEllipseCentered((int)spans[i].X, (int)spans[i].Y, r, r, rgbaBlack);
                    bitmapContext.WriteableBitmap.FillEllipseCentered((int)spans[i].X, (int)spans[i].Y, r - 1, r - 1, rgbaYellow);

                    // The letter follows the index, so 0 gives A and 2 gives C. The box is centred
                    // on the span X and sits on the bottom edge.
                    var box = GetBox(viewPort, ((char) ('A' + i)) + "", ColorSpan, Colors.Black);
                    bitmapContext.WriteableBitmap.Blit(new Rect(spans[i].X - box.Width/2, pixelHeight - box.Height, box.Width, box.Height),
                        box, new Rect(0, 0, box.Width, box.Height));
                }
                if (mode == 3)
                {
                    if (i == 2)
                    {
                        // Example: X 100 fills a bar from 99 to 101 over the full height, marking
                        // the third span as wider than the others.
                        bitmapContext.WriteableBitmap.FillRectangle((int)(spans[i].X - 1), 0, (int)(spans[i].X + 1), pixelHeight, rgba);
                    }
                    else
                    {
                        // Every span other than the third gets an 80-pixel tick centred on its Y.
                        bitmapContext.DrawLine(pixelWidth, pixelHeight, (int) spans[i].X, (int) spans[i].Y - 40, (int) spans[i].X, (int) spans[i].Y + 40, rgba);
                    }
                }
            }
        }

        /// <summary>
        /// Draws a 40-pixel tick centred on each event. The event's index, in a thin font on a
        /// transparent box, is placed just below the tick.
        /// </summary>
        private static void DrawKeyEvents(PortableRect viewPort, BitmapContext bitmapContext, PortablePoint[] keyEvents, int pixelWidth, int pixelHeight)
        {

            var rgba = ColorSpan.ConvertColor();
            for (var i = 0; i < keyEvents.Length; i++)
            {
                var keyEventPoint = keyEvents[i];
                bitmapContext.DrawLine(pixelWidth, pixelHeight,
                                       (int) keyEventPoint.X, (int) keyEventPoint.Y - 20, (int) keyEventPoint.X, (int) keyEventPoint.Y + 20,
                                       rgba);
                var box = GetBox(viewPort, i.ToString(System.Globalization.CultureInfo.InvariantCulture), Colors.Transparent, Colors.Black, false);
                bitmapContext.WriteableBitmap.Blit(new Rect(keyEventPoint.X - box.Width/2, (int) keyEventPoint.Y + 20, box.Width, box.Height),
                    box, new Rect(0, 0, box.Width, box.Height));
                
            }
        }

        /// <summary>
        /// Measures the text, creates a bitmap that size plus 2 pixels each side, fills it with the
        /// background and draws the text at x 2. Sizing uses normal weight, so thin text gets a box
        /// sized for normal text.
        /// </summary>
        private static WriteableBitmap GetBox(PortableRect viewPort, string title, Color colorBackground, Color colorText, bool isNormalFontWeight = true)
        {
            var size = GetTextSize(title);

            var xMargin = 2;
            // Example: a text width of 23.7 truncates to 23, plus 4 gives 27.
            var writableBitmap = new WriteableBitmap((int) size.Width + xMargin*2, (int) size.Height, 96, 96, PixelFormats.Bgra32, null);

            var drawingVisual = new DrawingVisual();
            using (var drawingContext = drawingVisual.RenderOpen())
            {
                // Rendered at the box's own size and 96 DPI so that the copy below matches pixel
                // for pixel.
                var renderTargetBitmap = new RenderTargetBitmap((int)writableBitmap.Width, (int)writableBitmap.Height, 96, 96, PixelFormats.Pbgra32);
                drawingContext.DrawRectangle(new SolidColorBrush(colorBackground), null, new Rect(new Size(writableBitmap.Width, writableBitmap.Height)));

                var text = new FormattedText(title, System.Globalization.CultureInfo.CreateSpecificCulture("en-us"),
                                 FlowDirection.LeftToRight, new Typeface(FontFamily, FontStyles.Normal, isNormalFontWeight ? FontWeights.Normal : FontWeights.Thin, FontStretches.Normal), FontSize,
                                 new SolidColorBrush(colorText));
                drawingContext.DrawText(text, new Point(xMargin, 0));

                var viewPortAndRenderSize = new ViewPortAndRenderSize();
                viewPortAndRenderSize.Update(viewPort, new PortableSize(writableBitmap.Width, writableBitmap.Height));

                drawingContext.Close();
                renderTargetBitmap.Render(drawingVisual);

                // Fills the box bitmap's back buffer with the rendered pixels before it is
                // returned for blitting.
                renderTargetBitmap.CopyPixels(
                    new Int32Rect(0, 0, renderTargetBitmap.PixelWidth, renderTargetBitmap.PixelHeight),
                    writableBitmap.BackBuffer,
                    writableBitmap.BackBufferStride * writableBitmap.PixelHeight,
                    writableBitmap.BackBufferStride);
            }
            return writableBitmap;
        }

        /// <summary>
        /// Uses the same font, size and culture as the labels, so the measured size matches
        /// rendered normal-weight text.
        /// </summary>
        public static Size GetTextSize(string title)
        {
            var text = new FormattedText(
                title,
                System.Globalization.CultureInfo.CreateSpecificCulture("en-us"),
                FlowDirection.LeftToRight,
                new Typeface(FontFamily,
                             FontStyles.Normal,
                             FontWeights.Normal,
                             FontStretches.Normal),
                FontSize,
                new SolidColorBrush(ColorString));

            return new Size(text.Width, text.Height);
        }

        /// <summary>
        /// Puts the units label in white on black at the top-right corner and "dB" at the
        /// bottom-left corner.
        /// </summary>
        private void DrawEg(PortableRect viewPort, BitmapContext bitmapContext, string units)
        {
            var wb = GetBox(viewPort, units, Colors.Black, Colors.White);
            bitmapContext.WriteableBitmap.Blit(new Rect(bitmapContext.Width - wb.Width, 0, wb.Width, wb.Height),
                wb, new Rect(0, 0, wb.Width, wb.Height));

            var wb1 = GetBox(viewPort, "dB", Colors.Black, Colors.White);
            bitmapContext.WriteableBitmap.Blit(new Rect(0, bitmapContext.Height - wb1.Height, wb1.Width, wb1.Height),
                wb1, new Rect(0, 0, wb1.Width, wb1.Height));
        }

        /// <summary>
        /// Right-aligned and 80 pixels from the top, in black on white.
        /// </summary>
        private void DrawSummary(PortableRect viewPort, BitmapContext bitmapContext, string traceDataSummary)
        {
            var wb = GetBox(viewPort, traceDataSummary, Colors.White, Colors.Black);
            bitmapContext.WriteableBitmap.Blit(new Rect(bitmapContext.Width - wb.Width, 80, wb.Width, wb.Height),
                wb, new Rect(0, 0, wb.Width, wb.Height));
        }
    }
}
