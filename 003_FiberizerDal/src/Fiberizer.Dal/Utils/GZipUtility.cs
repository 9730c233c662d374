/*
 * Compresses and decompresses whole byte arrays in memory using the gzip format.
 */
using System.IO;
using System.IO.Compression;

namespace Fiberizer.Dal.Utils
{
    public static class GZipUtility
    {
        public static byte[] GZip(byte[] content)
        {
            using (var memoryStream = new MemoryStream())
            {
                using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Compress))
                {
                    using (var tempMemoryStream = new MemoryStream(content))
                    {
                        tempMemoryStream.CopyTo(gZipStream);
                    }
                }
                // ToArray runs after the GZipStream is disposed, so the compressed tail and gzip
                // footer are already written; reading earlier would give a truncated stream.
                // ToArray still works after the MemoryStream is closed.
                return memoryStream.ToArray();
            }
        }

        public static byte[] Gunzip(byte[] compressed)
        {
            using (var inputStream = new MemoryStream(compressed))
            using (var stream = new GZipStream(inputStream, CompressionMode.Decompress))
            using (var outputStream = new MemoryStream())
            {
                stream.CopyTo(outputStream);

                return outputStream.ToArray();
            }
        }
    }
}
