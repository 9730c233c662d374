/*
 * Packs a byte array as a single entry named "content" in an in-memory zip archive, compressed at
 * level 9, and unpacks such archives by reading back their first entry.
 * FileCopierBetweenDatastores zips file bodies this way before uploading them.
 */
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace FiberizerWeb.Utils
{
    public static class ZipUtility
    {
        private const string ZipEntryName = "content";
        public static byte[] Zip(byte[] content)
        {
            using (var outputStream = new MemoryStream())
            {
                using (var zipOutput = new ZipOutputStream(outputStream))
                {
                    zipOutput.SetLevel(9);
                    zipOutput.PutNextEntry(new ZipEntry(ZipEntryName));
                    zipOutput.Write(content, 0, content.Length);
                    zipOutput.Finish();
                }

                return outputStream.ToArray();
            }
        }

        /// <summary>
        /// Returns only the first entry's bytes, copied through a 4096-byte buffer; any later
        /// entries are ignored.
        /// </summary>
        public static byte[] Unzip(byte[] zippedContent)
        {
            using (var inputStream = new MemoryStream(zippedContent))
            {
                using (var zipInput = new ZipInputStream(inputStream))
                {
                    var entryName = zipInput.GetNextEntry().Name;
                    var buffer = new byte[4096];
                    using (var outputStream = new MemoryStream())
                    {
                        StreamUtils.Copy(zipInput, outputStream, buffer);
                        return outputStream.ToArray();
                    }
                }
            }
        }
    }
}
