// Stands in for WriteableBitmapEx (WPF): BitmapFactory.New/ConvertToPbgra32Format, BitmapContext (locked back buffer,
// 32-bit premultiplied pixels) and the WriteableBitmapExtensions members 001 and 007 call, all drawn into those pixels:
// Clear, FillRectangle, ConvertColor; DrawLine (Bresenham, the segment clipped to the bitmap first), Draw/FillEllipseCentered
// (per row, outline or filled) and Blit (source rectangle to destination rectangle, source pixels over the destination
// by their alpha).
using System.Runtime.InteropServices;

namespace System.Windows.Media.Imaging
{
    public static class BitmapFactory
    {
        public static WriteableBitmap New(int pixelWidth, int pixelHeight)
        {
            return new WriteableBitmap(pixelWidth, pixelHeight, 96, 96, PixelFormats.Pbgra32, null);
        }

        public static WriteableBitmap ConvertToPbgra32Format(BitmapSource source)
        {
            return new WriteableBitmap(source.Format == PixelFormats.Pbgra32 ? source : new FormatConvertedBitmap(source, PixelFormats.Pbgra32, null, 0));
        }
    }

    // Locks the bitmap while it lives; the pixels are read and written in its back buffer.
    public class BitmapContext : IDisposable
    {
        public BitmapContext(WriteableBitmap writeableBitmap)
        {
            WriteableBitmap = writeableBitmap;
            writeableBitmap.Lock();
            Pixels = new BitmapPixels(writeableBitmap.BackBuffer);
        }

        public WriteableBitmap WriteableBitmap { get; }

        public int Width => WriteableBitmap.PixelWidth;

        public int Height => WriteableBitmap.PixelHeight;

        public BitmapPixels Pixels { get; }

        public void Dispose()
        {
            WriteableBitmap.AddDirtyRect(new Int32Rect(0, 0, Width, Height));
            WriteableBitmap.Unlock();
        }
    }

    // Pixel i is at (i % Width, i / Width).
    public class BitmapPixels
    {
        private readonly IntPtr _backBuffer;

        public BitmapPixels(IntPtr backBuffer)
        {
            _backBuffer = backBuffer;
        }

        public int this[int index]
        {
            get { return Marshal.ReadInt32(_backBuffer, index * 4); }
            set { Marshal.WriteInt32(_backBuffer, index * 4, value); }
        }
    }

    public static class WriteableBitmapExtensions
    {
        public static BitmapContext GetBitmapContext(this WriteableBitmap bmp)
        {
            return new BitmapContext(bmp);
        }

        // Premultiplied ARGB, the pixel format of the bitmaps BitmapFactory makes.
        public static int ConvertColor(Color color)
        {
            return (color.A << 24) | (color.R * color.A / 255 << 16) | (color.G * color.A / 255 << 8) | color.B * color.A / 255;
        }

        public static void Clear(this WriteableBitmap bmp)
        {
            bmp.FillRectangle(0, 0, bmp.PixelWidth, bmp.PixelHeight, 0);
        }

        // Right and bottom edges excluded; clipped to the bitmap.
        public static void FillRectangle(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, int color)
        {
            x1 = Math.Max(x1, 0);
            y1 = Math.Max(y1, 0);
            x2 = Math.Min(x2, bmp.PixelWidth);
            y2 = Math.Min(y2, bmp.PixelHeight);
            if (x2 <= x1 || y2 <= y1)
                return;
            using (var context = bmp.GetBitmapContext())
                for (var y = y1; y < y2; y++)
                    for (var x = x1; x < x2; x++)
                        context.Pixels[y * context.Width + x] = color;
        }

        // One-pixel line from (x1, y1) to (x2, y2), both ends drawn.
        public static void DrawLine(BitmapContext context, int pixelWidth, int pixelHeight, int x1, int y1, int x2, int y2, int color)
        {
            double t0 = 0, t1 = 1, dx = (double)x2 - x1, dy = (double)y2 - y1;
            double[] p = { -dx, dx, -dy, dy }, q = { x1, pixelWidth - 1.0 - x1, y1, pixelHeight - 1.0 - y1 };
            for (var i = 0; i < 4; i++)
            {
                if (p[i] == 0 && q[i] < 0)
                    return;
                if (p[i] < 0)
                    t0 = Math.Max(t0, q[i] / p[i]);
                else if (p[i] > 0)
                    t1 = Math.Min(t1, q[i] / p[i]);
            }
            if (t0 > t1)
                return;
            int x = (int)Math.Round(x1 + t0 * dx), y = (int)Math.Round(y1 + t0 * dy), xEnd = (int)Math.Round(x1 + t1 * dx), yEnd = (int)Math.Round(y1 + t1 * dy);
            int stepX = Math.Sign(xEnd - x), stepY = Math.Sign(yEnd - y), ex = Math.Abs(xEnd - x), ey = -Math.Abs(yEnd - y), error = ex + ey;
            while (true)
            {
                SetPixel(context, x, y, color);
                if (x == xEnd && y == yEnd)
                    return;
                var e2 = 2 * error;
                if (e2 >= ey)
                {
                    error += ey;
                    x += stepX;
                }
                if (e2 <= ex)
                {
                    error += ex;
                    y += stepY;
                }
            }
        }

        public static void DrawEllipseCentered(this WriteableBitmap bmp, int xc, int yc, int xr, int yr, int color)
        {
            Ellipse(bmp, xc, yc, xr, yr, color, false);
        }

        public static void FillEllipseCentered(this WriteableBitmap bmp, int xc, int yc, int xr, int yr, int color)
        {
            Ellipse(bmp, xc, yc, xr, yr, color, true);
        }

        // Rows yc - yr to yc + yr; each row from xc - half to xc + half, or for the outline only its ends down to where the
        // next row out reaches.
        private static void Ellipse(WriteableBitmap bmp, int xc, int yc, int xr, int yr, int color, bool fill)
        {
            using (var context = bmp.GetBitmapContext())
                for (var y = -yr; y <= yr; y++)
                {
                    int half = HalfRow(xr, yr, y), inner = fill ? -1 : Math.Min(HalfRow(xr, yr, Math.Abs(y) + 1), half - 1);
                    for (var x = inner + 1; x <= half; x++)
                    {
                        SetPixel(context, xc + x, yc + y, color);
                        SetPixel(context, xc - x, yc + y, color);
                    }
                }
        }

        private static int HalfRow(int xr, int yr, int y)
        {
            return y > yr ? -1 : (int)Math.Round(xr * Math.Sqrt(1 - y * y / ((yr + 0.5) * (yr + 0.5))));
        }

        // Destination pixel (x, y) takes source pixel sourceRect.X + (x - destRect.X) * sourceRect.Width / destRect.Width
        // (and so for y), premultiplied: result = source + destination * (255 - source alpha) / 255 per channel.
        public static void Blit(this WriteableBitmap bmp, Rect destRect, WriteableBitmap source, Rect sourceRect)
        {
            int dx = (int)destRect.X, dy = (int)destRect.Y, dw = (int)destRect.Width, dh = (int)destRect.Height;
            int sx = (int)sourceRect.X, sy = (int)sourceRect.Y, sw = (int)sourceRect.Width, sh = (int)sourceRect.Height;
            using (var context = bmp.GetBitmapContext())
            using (var sourceContext = source.GetBitmapContext())
                for (var y = Math.Max(dy, 0); y < Math.Min(dy + dh, context.Height); y++)
                    for (var x = Math.Max(dx, 0); x < Math.Min(dx + dw, context.Width); x++)
                    {
                        int fromX = sx + (x - dx) * sw / dw, fromY = sy + (y - dy) * sh / dh;
                        if (fromX < 0 || fromY < 0 || fromX >= sourceContext.Width || fromY >= sourceContext.Height)
                            continue;
                        int from = sourceContext.Pixels[fromY * sourceContext.Width + fromX], to = context.Pixels[y * context.Width + x], over = 0;
                        for (var shift = 0; shift < 32; shift += 8)
                            over |= Math.Min(255, (from >> shift & 255) + (to >> shift & 255) * (255 - (from >> 24 & 255)) / 255) << shift;
                        context.Pixels[y * context.Width + x] = over;
                    }
        }

        private static void SetPixel(BitmapContext context, int x, int y, int color)
        {
            if (x >= 0 && y >= 0 && x < context.Width && y < context.Height)
                context.Pixels[y * context.Width + x] = color;
        }
    }
}
