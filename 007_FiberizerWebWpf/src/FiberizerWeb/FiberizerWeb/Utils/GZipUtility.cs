/*
 * Compresses and decompresses byte arrays in gzip format, entirely in memory, and tests whether
 * data starts with the gzip signature.
 */
using System.IO;
using System.IO.Compression;

namespace FiberizerWeb.Utils
{
    public static class GZipUtility
    {
        public static byte[] GZip(byte[] content)
        {
            using (var memoryStream = new MemoryStream())
            {
                // The gzip stream must be disposed before ToArray is called, so that its final
                // block and trailer are written into memoryStream.
                using (var gzipStream = new GZipStream(memoryStream, CompressionMode.Compress))
                using (var inputStream = new MemoryStream(content))
                {
                    inputStream.CopyTo(gzipStream);
                }

                return memoryStream.ToArray();
            }
        }

        public static byte[] Gunzip(byte[] compressed)
        {
            using (var inputStream = new MemoryStream(compressed))
            using (var gzipStream = new GZipStream(inputStream, CompressionMode.Decompress))
            using (var outputStream = new MemoryStream())
            {
                gzipStream.CopyTo(outputStream);
                return outputStream.ToArray();
            }
        }

        public static bool IsGZip(byte[] data)
        {
            // A gzip stream begins with the two bytes 0x1f and 0x8b; anything shorter than two
            // bytes returns false.
            return data.Length >= 2 && data[0] == 0x1f && data[1] == 0x8b;
        }
    }
}
