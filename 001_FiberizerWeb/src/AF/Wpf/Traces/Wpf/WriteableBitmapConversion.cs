/*
 * Converts a WPF WriteableBitmap to BMP-encoded bytes and back. Both directions decode through a
 * BitmapImage with OnLoad caching, which reads every pixel during EndInit, so the memory streams
 * can be disposed right afterwards.
 */
namespace AbstractUi.Wpf.Traces.Wpf
{
    using System.IO;
    using System.Windows.Media.Imaging;

    public static class WriteableBitmapConverters
    {
        public static byte[] ConvertWriteableBitmapToByteArray(this WriteableBitmap wb)
        {
            var bi = new BitmapImage();
            byte[] pngArray;

            // First pass: encode the source as BMP, then decode a copy from a fresh array.
            // Freezing the copy makes it immutable and usable from other threads.
            using (var ms = new MemoryStream())
            {
                var encoder = new BmpBitmapEncoder { Frames = { BitmapFrame.Create((BitmapSource)wb) } };
                encoder.Save(ms);
                bi.BeginInit();
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                bi.StreamSource = new MemoryStream(ms.ToArray());
                bi.EndInit();
                bi.Freeze();
            }

            // Second pass re-encodes the frozen copy as BMP, so the returned bytes are BMP data.
            using (var stream = new MemoryStream())
            {
                var encoder = new BmpBitmapEncoder { Frames = { BitmapFrame.Create(bi) } };
                encoder.Save(stream);
                pngArray = stream.ToArray();
            }

            return pngArray;
        }

        public static WriteableBitmap ConvertByteArrayToWriteableBitmap(byte[] byteArray)
        {
            BitmapImage resultBitmap;
            using (var memoryStream = new MemoryStream(byteArray))
            {
                resultBitmap = new BitmapImage();
                resultBitmap.BeginInit();
                resultBitmap.CacheOption = BitmapCacheOption.OnLoad;
                resultBitmap.StreamSource = memoryStream;
                resultBitmap.EndInit();
            }

            // The decoded image is converted to premultiplied BGRA32 before it is wrapped as a
            // writable bitmap.
            return new WriteableBitmap(BitmapFactory.ConvertToPbgra32Format(resultBitmap));
        }
    }
}
