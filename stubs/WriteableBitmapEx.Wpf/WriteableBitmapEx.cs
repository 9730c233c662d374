// Stands in for WriteableBitmapEx (WPF): BitmapFactory.New/ConvertToPbgra32Format, BitmapContext (locked back buffer,
// 32-bit premultiplied pixels) and the WriteableBitmapExtensions members 001 and 007 call. Clear, FillRectangle and
// ConvertColor do their work; the shape drawing and Blit are a renderer's and draw nothing here.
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

        public static void DrawLine(BitmapContext context, int pixelWidth, int pixelHeight, int x1, int y1, int x2, int y2, int color)
        {
        }

        public static void DrawEllipseCentered(this WriteableBitmap bmp, int xc, int yc, int xr, int yr, int color)
        {
        }

        public static void FillEllipseCentered(this WriteableBitmap bmp, int xc, int yc, int xr, int yr, int color)
        {
        }

        public static void Blit(this WriteableBitmap bmp, Rect destRect, WriteableBitmap source, Rect sourceRect)
        {
        }
    }
}
