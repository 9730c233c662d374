/*
 * Renders fiber-test pictures off screen with WPF and returns each as image bytes.
 * DrawMpoPortsImage paints a gray 1200x300 connector face with one colored, numbered ellipse per
 * fiber. DrawMpoTilesImage lays image tiles on a 4800x800 white sheet. CutSomePixelsOnTheRight
 * rescales an image and crops a fixed 470x470 window from it. All three methods draw into a
 * DrawingVisual, close the context, render it into a 96 DPI Pbgra32 RenderTargetBitmap, copy its
 * pixels into a writeable bitmap and pass that to WriteableBitmapConverters; the brushes, pen,
 * typeface and converter built in the constructor are shared by every call on an instance.
 */
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AbstractUi.Wpf.Traces.Wpf;

namespace AbstractUi.Wpf.Fiberscope
{
    public class MpoViewDrawer
    {
        /// <summary>
        /// One instance decodes the raw bytes of every tile in DrawTiles.
        /// </summary>
        readonly ImageSourceConverter _imageSourceConverter;
        readonly SolidColorBrush _unknownBrush;
        readonly SolidColorBrush _successBrush;
        readonly SolidColorBrush _failBrush;
        readonly SolidColorBrush _whiteBrush;
        /// <summary>
        /// White 2-pixel outline drawn around every fiber ellipse, over the fill chosen by
        /// StatusToBrush.
        /// </summary>
        readonly Pen _pen;
        readonly Typeface _typeface;
        /// <summary>
        /// The circle layouts below are hard-coded against this size: end ellipses at x 50 and
        /// 1150, fiber rows between x 100 and 1100.
        /// </summary>
        const int MpoPortsImageWidth = 1200;
        const int MpoPortsImageHeight = 300;
        const int MpoTilesImageWidth = 4800;
        const int MpoTilesImageHeight = 800;

        public MpoViewDrawer()
        {
            _imageSourceConverter = new ImageSourceConverter();
            _unknownBrush = new SolidColorBrush(Colors.LightGray);
            _successBrush = new SolidColorBrush(Colors.LightGreen);
            _failBrush = new SolidColorBrush(Colors.Red);
            _whiteBrush = new SolidColorBrush(Colors.White);
            _pen = new Pen(_whiteBrush, 2);
            _typeface = new Typeface(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Normal, new FontStretch());
        }

        /// <summary>
        /// Statuses true, false and null become green, red and light gray fills, and element i is
        /// labeled i+1; up to 48 fibers fit, in one to four rows of 12.
        /// </summary>
        public byte[] DrawMpoPortsImage(bool?[] fiberStatus)
        {
            var imageSize = new Size(MpoPortsImageWidth, MpoPortsImageHeight);
            var wb = BitmapFactory.New((int) imageSize.Width, (int) imageSize.Height);
            var drawingVisual = new DrawingVisual();
            using (var dc = drawingVisual.RenderOpen())
            {
                var renderTarget = new RenderTargetBitmap((int) imageSize.Width, (int) imageSize.Height, 96, 96,
                    PixelFormats.Pbgra32);

                // серый полигон всего рисунка
                var rect = new Rect(imageSize);
                dc.DrawRectangle(new SolidColorBrush(Colors.Gray), null, rect);

                // черные кружочки по краям
                DrawTwoExtremeCircles(dc);

                // зеленые, серые и красные кружочки для каждого волокна
                DrawCirclesWithNumbers(dc, fiberStatus);
                // The visual's content is only committed when the context closes, so this must
                // precede Render or the bitmap would miss the drawing.
                dc.Close();
                renderTarget.Render(drawingVisual);

                // The buffer size passed is stride times height of the writeable bitmap, so both
                // bitmaps must share dimensions and 32-bit pixel layout.
                var convertedPoints = new Int32Rect(0, 0, renderTarget.PixelWidth, renderTarget.PixelHeight);
                renderTarget.CopyPixels(convertedPoints, wb.BackBuffer, wb.BackBufferStride * wb.PixelHeight,
                    wb.BackBufferStride);
            }

            return WriteableBitmapConverters.ConvertWriteableBitmapToByteArray(wb);
        }

        public byte[] DrawMpoTilesImage(byte[][] tiles)
        {
            var imageSize = new Size(MpoTilesImageWidth, MpoTilesImageHeight);
            var wb = BitmapFactory.New((int) imageSize.Width, (int) imageSize.Height);
            var drawingVisual = new DrawingVisual();
            using (var dc = drawingVisual.RenderOpen())
            {
                var renderTarget = new RenderTargetBitmap((int) imageSize.Width, (int) imageSize.Height, 96, 96,
                    PixelFormats.Pbgra32);

                // белый полигон всего рисунка
                var rect = new Rect(imageSize);
                dc.DrawRectangle(new SolidColorBrush(Colors.White), null, rect);

                // тайлы
                DrawTiles(dc, tiles);
                dc.Close();
                renderTarget.Render(drawingVisual);

                var convertedPoints = new Int32Rect(0, 0, renderTarget.PixelWidth, renderTarget.PixelHeight);
                renderTarget.CopyPixels(convertedPoints, wb.BackBuffer, wb.BackBufferStride * wb.PixelHeight,
                    wb.BackBufferStride);
            }

            return WriteableBitmapConverters.ConvertWriteableBitmapToByteArray(wb);
        }

        private void DrawTiles(DrawingContext drawingContext, byte[][] tiles)
        {
            // Width leaves 11 gaps of 10 between 12 columns, height 3 gaps of 5 between 4 rows:
            // (4800 - 110) / 12 ≈ 390.83 and (800 - 15) / 4 = 196.25.
            var tileSize = new Size((MpoTilesImageWidth - 11 * 10d) / 12, (MpoTilesImageHeight - 3 * 5d) / 4);
            for (var i = 0; i < tiles.Length; i++)
            {
                var x = i % 12;
                var y = i / 12;
                // Tile i goes to column i % 12, row i / 12; tile 13 is column 1, row 1 at about
                // (400.83, 201.25). From index 48 the origin is 805 or lower, below the 800-pixel
                // sheet, so those tiles are not visible.
                var origin = new Point((tileSize.Width + 10) * x, (tileSize.Height + 5) * y);
                // Each tile is stretched to its cell whatever its own size or aspect.
                var bitmapImage = (BitmapSource) _imageSourceConverter.ConvertFrom(tiles[i]);
                drawingContext.DrawImage(bitmapImage, new Rect(origin, tileSize));
            }
        }

        public byte[] CutSomePixelsOnTheRight(byte[] imageBytes)
        {
            // The fixed crop offsets below are only meaningful for this 800x600 size.
            var bmp = RescaleBitmap(imageBytes, 800, 600);
            var imageSize = new Size(470, 470);
            var wb = BitmapFactory.New((int) imageSize.Width, (int) imageSize.Height);
            var drawingVisual = new DrawingVisual();

            using (var memoryStream = new MemoryStream())
            {
                using (var dc = drawingVisual.RenderOpen())
                {
                    // Saving as BMP and reloading as a BitmapImage moves the picture from GDI+
                    // into WPF.
                    bmp.Save(memoryStream, ImageFormat.Bmp);
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    // Save leaves the stream at its end; rewinding lets the BitmapImage read from
                    // the start, and the stream stays open until rendering is done.
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    bitmap.StreamSource = memoryStream;
                    bitmap.EndInit();

                    var renderTarget =
                        new RenderTargetBitmap(470, 470, 96, 96,
                            PixelFormats.Pbgra32);

                    // белый полигон всего рисунка
                    var rect = new Rect(imageSize);
                    dc.DrawRectangle(new SolidColorBrush(Colors.White), null, rect);
                    // Shifting by (-185, -85) makes the canvas show source pixels x 185..655 and y
                    // 85..555, dropping 185 columns on the left, 145 on the right, 85 rows on top
                    // and 45 at the bottom.
                    var origin = new Point(-180 - 5, -180 + 95);
                    dc.DrawImage(bitmap, new Rect(origin, new Size(800, 600)));
                    dc.Close();
                    renderTarget.Render(drawingVisual);

                    var convertedPoints = new Int32Rect(0, 0, renderTarget.PixelWidth, renderTarget.PixelHeight);
                    renderTarget.CopyPixels(convertedPoints, wb.BackBuffer,
                        wb.BackBufferStride * wb.PixelHeight, wb.BackBufferStride);
                }
            }

            return WriteableBitmapConverters.ConvertWriteableBitmapToByteArray(wb);
        }

        /// <summary>
        /// Redraws the decoded image at exactly newWidth by newHeight, ignoring its aspect ratio,
        /// with high-quality bicubic interpolation.
        /// </summary>
        private static System.Drawing.Bitmap RescaleBitmap(byte[] imageBytes, int newWidth, int newHeight)
        {
            System.Drawing.Image image;
            using (var ms = new MemoryStream(imageBytes))
            using (var decoded = System.Drawing.Image.FromStream(ms))
            {
                // GDI+ needs the source stream for the lifetime of an image read from it; the copy
                // lets the stream and decoded image be disposed here.
                image = new System.Drawing.Bitmap(decoded); // a copy that needs the stream no more
            }

            var newImage = new System.Drawing.Bitmap(newWidth, newHeight);
            using (var gr = System.Drawing.Graphics.FromImage(newImage))
            {
                gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                gr.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                gr.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                gr.DrawImage(image, new System.Drawing.Rectangle(0, 0, newWidth, newHeight));
            }

            return newImage;
        }

        private void DrawTwoExtremeCircles(DrawingContext dc)
        {
            var brush = new SolidColorBrush(Colors.Black);
            var blackPen = new Pen(brush, 1);

            // Both ellipses sit on the picture's vertical middle, y 150, outside the fiber area.
            dc.DrawEllipse(brush, blackPen, new Point(50, 150), 22, 40);
            dc.DrawEllipse(brush, blackPen, new Point(1150, 150), 22, 40);
        }

        /// <summary>
        /// Up to 12 fibers get one row, up to 24 two, up to 36 three, up to 48 four; each layout
        /// fills earlier rows with 12 before the last row takes the rest.
        /// </summary>
        private void DrawCirclesWithNumbers(DrawingContext dc, bool?[] fiberStatus)
        {
            if (fiberStatus.Length <= 12)
            {
                OneRow(dc, fiberStatus);
                return;
            }

            if (fiberStatus.Length <= 24)
            {
                TwoRows(dc, fiberStatus);
                return;
            }

            if (fiberStatus.Length <= 36)
            {
                ThreeRows(dc, fiberStatus);
                return;
            }

            // Arrays longer than 48 pass every test and no fiber ellipses are drawn.
            if (fiberStatus.Length <= 48)
            {
                FourRows(dc, fiberStatus);
            }
        }

        private Brush StatusToBrush(bool? status)
        {
            if (status == true) return _successBrush;
            if (status == false) return _failBrush;
            return _unknownBrush;
        }

        private FormattedText NumberToFormattedText(int number, int fontSize)
        {
            return new FormattedText($"{number + 1}", System.Globalization.CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight, _typeface, fontSize, _whiteBrush);
        }

        private void OneRow(DrawingContext dc, bool?[] fiberStatus)
        {
            // Integer division spreads fibers over 1000 pixels from x 100: 8 fibers give cells of
            // 125 and centers 162, 287, ... 1037; 12 give 83 and centers 141 to 1054.
            var cellSize = 1000 / fiberStatus.Length;
            var fontSize = 40;
            for (var i = 0; i < fiberStatus.Length; i++)
            {
                var x = 100 + cellSize / 2 + i * cellSize;
                const int y = 150;
                var origin = new Point(x, y);
                // One-digit labels (indices 0..8 print 1..9) shift left by 10, two-digit ones by
                // 18; y 180 puts text just below the ellipse, whose vertical radius is 20.
                var originText = new Point(x - (i < 9 ? 10 : 18), y + 20 + 10);
                dc.DrawEllipse(StatusToBrush(fiberStatus[i]), _pen, origin, 11.5, 20);
                dc.DrawText(NumberToFormattedText(i, fontSize), originText);
            }
        }

        /// <summary>
        /// Fibers 1..12 go at y 75 and the rest at y 205, both on the 83-pixel grid starting at x
        /// 141.
        /// </summary>
        private void TwoRows(DrawingContext dc, bool?[] fiberStatus)
        {
            int i;
            for (i = 0; i < 12; i++)
            {
                var x = 100 + 83 / 2 + i * 83;
                const int y = 75;
                var origin = new Point(x, y);
                var originText = new Point(x - (i < 9 ? 10 : 18), y + 20 + 10);
                dc.DrawEllipse(StatusToBrush(fiberStatus[i]), _pen, origin, 11.5, 20);
                dc.DrawText(NumberToFormattedText(i, 36), originText);
            }

            for (; i < fiberStatus.Length; i++)
            {
                var x = 100 + 83 / 2 + (i - 12) * 83;
                const int y = 205;
                var origin = new Point(x, y);
                // Every label in this row has two digits, so the fixed 18 offset is used.
                var originText = new Point(x - 18, y + 20 + 10);
                dc.DrawEllipse(StatusToBrush(fiberStatus[i]), _pen, origin, 11.5, 20);
                dc.DrawText(NumberToFormattedText(i, 36), originText);
            }
        }

        /// <summary>
        /// Rows sit at y 30, 130 and 230 with ellipse radii 9 by 15 and 28-point labels; the second
        /// loop runs straight to 24 because the caller only comes here with more than 24 fibers.
        /// </summary>
        private void ThreeRows(DrawingContext dc, bool?[] fiberStatus)
        {
            int i;
            for (i = 0; i < 12; i++)
            {
                var x = 100 + 83 / 2 + i * 83;
                const int y = 30;
                var origin = new Point(x, y);
                var originText = new Point(x - (i < 9 ? 10 : 15), y + 15 + 10);
                dc.DrawEllipse(StatusToBrush(fiberStatus[i]), _pen, origin, 9, 15);
                dc.DrawText(NumberToFormattedText(i, 28), originText);
            }

            for (; i < 24; i++)
            {
                var x = 100 + 83 / 2 + (i - 12) * 83;
                const int y = 130;
                var origin = new Point(x, y);
                var originText = new Point(x - 15, y + 15 + 10);
                dc.DrawEllipse(StatusToBrush(fiberStatus[i]), _pen, origin, 9, 15);
                dc.DrawText(NumberToFormattedText(i, 28), originText);
            }

            for (; i < fiberStatus.Length; i++)
            {
                var x = 100 + 83 / 2 + (i - 24) * 83;
                const int y = 230;
                var origin = new Point(x, y);
                var originText = new Point(x - 15, y + 15 + 10);
                dc.DrawEllipse(StatusToBrush(fiberStatus[i]), _pen, origin, 9, 15);
                dc.DrawText(NumberToFormattedText(i, 28), originText);
            }
        }

        /// <summary>
        /// Ellipses shrink to radii 8 by 13 with 20-point labels; the first three loops rely on the
        /// caller choosing this layout only above 36 fibers.
        /// </summary>
        private void FourRows(DrawingContext dc, bool?[] fiberStatus)
        {
            int i;
            for (i = 0; i < 12; i++)
            {
                var x = 100 + 83 / 2 + i * 83;
                // Row centers 27.6 times 1.25, 3.75, 6.25 and 8.75 give 34.5, 103.5, 172.5 and
                // 241.5, an even 69-pixel spacing.
                const double y = 27.6 * 1.25;
                var origin = new Point(x, y);
                // With the smaller font, offsets become 5 for one-digit and 10 for two-digit
                // labels, and the text starts 18 below the center.
                var originText = new Point(x - (i < 9 ? 5 : 10), y + 13 + 5);
                dc.DrawEllipse(StatusToBrush(fiberStatus[i]), _pen, origin, 8, 13);
                dc.DrawText(NumberToFormattedText(i, 20), originText);
            }

            for (; i < 24; i++)
            {
                var x = 100 + 83 / 2 + (i - 12) * 83;
                const double y = 27.6 * 3.75;
                var origin = new Point(x, y);
                var originText = new Point(x - 10, y + 13 + 5);
                dc.DrawEllipse(StatusToBrush(fiberStatus[i]), _pen, origin, 8, 13);
                dc.DrawText(NumberToFormattedText(i, 20), originText);
            }

            for (; i < 36; i++)
            {
                var x = 100 + 83 / 2 + (i - 24) * 83;
                const double y = 27.6 * 6.25;
                var origin = new Point(x, y);
                var originText = new Point(x - 10, y + 13 + 5);
                dc.DrawEllipse(StatusToBrush(fiberStatus[i]), _pen, origin, 8, 13);
                dc.DrawText(NumberToFormattedText(i, 20), originText);
            }

            for (; i < fiberStatus.Length; i++)
            {
                var x = 100 + 83 / 2 + (i - 36) * 83;
                const double y = 27.6 * 8.75;
                var origin = new Point(x, y);
                var originText = new Point(x - 10, y + 13 + 5);
                dc.DrawEllipse(StatusToBrush(fiberStatus[i]), _pen, origin, 8, 13);
                dc.DrawText(NumberToFormattedText(i, 20), originText);
            }
        }
    }
}
