/*
 * Gzip-compresses a byte array in memory at the highest level, 9.
 */
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Zip;

namespace FiberizerWeb.Utils
{
    public static class GzipUtility
    {
        public static byte[] Gzip(byte[] content)
        {
            using (var outputStream = new MemoryStream())
            {
                using (var gzipOutput = new GZipOutputStream(outputStream))
                {
                    gzipOutput.SetLevel(9);
                    gzipOutput.Write(content, 0, content.Length);
                    // Finish writes the gzip trailer. The array is read only after the gzip stream
                    // has been disposed, so all compressed bytes are in the memory stream.
                    gzipOutput.Finish();
                }

                return outputStream.ToArray();
            }
        }
    }
}
