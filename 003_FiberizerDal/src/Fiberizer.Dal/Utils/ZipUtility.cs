/*
 * Packs bytes into a zip archive with a single entry, unpacks the first entry of such an archive,
 * and extracts each file entry of any archive as name and content pairs, all in memory with
 * SharpZipLib.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace Fiberizer.Dal.Utils
{
    public static class ZipUtility
    {
        const string ZipEntryName = "content";

        public static byte[] Zip(byte[] content)
        {
            using (var memoryStream = new MemoryStream())
            {
                using (var zipOutputStream = new ZipOutputStream(memoryStream))
                {
                    // Level 9 is the strongest compression, and Finish writes the archive's
                    // central directory before the stream is read.
                    zipOutputStream.SetLevel(9);
                    zipOutputStream.PutNextEntry(new ZipEntry(ZipEntryName));
                    zipOutputStream.Write(content, 0, content.Length);
                    zipOutputStream.Finish();
                }
                return memoryStream.ToArray();
            }
        }

        public static byte[] Unzip(byte[] zippedContent)
        {
            using (var inputStreamFromMemory = new MemoryStream(zippedContent))
            {
                using (var zipInputStream = new ZipInputStream(inputStreamFromMemory))
                {
                    // ReSharper disable once UnusedVariable
                    var entryName = zipInputStream.GetNextEntry().Name;
                    // Only the first entry is read; its name is fetched but not used, and the
                    // content is copied in 4 KB chunks.
                    var buffer = new byte[4096]; //4K
                    using (var ms = new MemoryStream())
                    {
                        StreamUtils.Copy(zipInputStream, ms, buffer);
                        return ms.ToArray();
                    }
                }
            }
        }

        public static List<Tuple<string, byte[]>> ExtractArchive(byte[] archive)
        {
            var returnList = new List<Tuple<string, byte[]>>();
            // zipFile is declared outside the try so that the finally block can close it even when
            // reading an entry fails.
            ZipFile zipFile = null;
            try
            {
                using (var tempMemoryStream = new MemoryStream(archive))
                {
                    zipFile = new ZipFile(tempMemoryStream);
                    // Directory entries are skipped; files come back in archive order with their
                    // full entry names, each buffered in memory.
                    foreach (ZipEntry zipEntry in zipFile.OfType<ZipEntry>().Where(zipEntry => zipEntry.IsFile))
                    {
                        var inputStream = zipFile.GetInputStream(zipEntry);
                        using (var sourceMemoryStream = new MemoryStream())
                        {
                            inputStream.CopyTo(sourceMemoryStream);
                            var sourceOtdrFileInBytes = sourceMemoryStream.ToArray();
                            returnList.Add(new Tuple<string, byte[]>(zipEntry.Name, sourceOtdrFileInBytes));
                        }
                    }
                    return returnList;
                }
            }
            finally
            {
                if (zipFile != null)
                {
                    // Setting IsStreamOwner before Close makes the ZipFile close the underlying
                    // stream as well.
                    zipFile.IsStreamOwner = true;
                    zipFile.Close();
                }
            }
        }
    }
}
