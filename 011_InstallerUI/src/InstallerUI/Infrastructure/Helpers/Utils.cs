using System;
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace InstallerUI.Infrastructure.Helpers
{
    public static class Utils
    {
        static private JsonSerializerSettings JsonSerializerSettings { get; } =
            new JsonSerializerSettings
            {
                Converters = new JsonConverter[] {new StringEnumConverter()},
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };

        /// <summary>
        /// Serializes the object to indented JSON, writing enums as strings.
        /// </summary>
        public static string ToJson(this object obj)
        {
            return JsonConvert.SerializeObject(obj, Formatting.Indented, JsonSerializerSettings);
        }

        /// <summary>
        /// Returns the directory information for the specified path string.
        /// </summary>
        public static string GetParentDirectory(this string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                return null;
            }
            return Directory.GetParent(path).FullName;
        }

        public static bool IsCppRuntimeInstalled()
        {
            const string upgradeCode = "6E815EB96CCE9A53884E7857C57002F0";
            using (var key = Registry.LocalMachine.OpenSubKey(
                $@"SOFTWARE\Classes\Installer\Products\{upgradeCode}"))
            {
                return key != null;
            }
        }

        public static void ExtractZipFile(string archiveFilenameIn, string outFolder)
        {
            ZipFile zf = null;
            try
            {
                var fs = File.OpenRead(archiveFilenameIn);
                zf = new ZipFile(fs);
                foreach (ZipEntry zipEntry in zf)
                {
                    if (!zipEntry.IsFile)
                    {
                        continue; // Ignore directories
                    }
                    var entryFileName = zipEntry.Name;

                    // 4K is optimum
                    var buffer = new byte[4096];
                    var zipStream = zf.GetInputStream(zipEntry);

                    var fullZipToPath = Path.Combine(outFolder, entryFileName);
                    if (!IsPathInsideFolder(fullZipToPath, outFolder))
                    {
                        throw new InvalidDataException($"Zip entry '{entryFileName}' resolves outside of the target folder");
                    }
                    var directoryName = Path.GetDirectoryName(fullZipToPath);
                    if (directoryName.Length > 0)
                        Directory.CreateDirectory(directoryName);

                    // Unzip file in buffered chunks. This is just as fast as unpacking to a buffer the full size
                    // of the file, but does not waste memory.
                    // The "using" will close the stream even if an exception occurs.
                    using (var streamWriter = File.Create(fullZipToPath))
                    {
                        StreamUtils.Copy(zipStream, streamWriter, buffer);
                    }
                }
            }
            finally
            {
                if (zf != null)
                {
                    zf.IsStreamOwner = true; // Makes close also shut the underlying stream
                    zf.Close(); // Ensure we release resources
                }
            }
        }

        private static bool IsPathInsideFolder(string path, string folder)
        {
            var folderFullPath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!folderFullPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                folderFullPath += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(folderFullPath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Creates random directory in TEMP directory
        /// </summary>
        /// <returns>path to created directory</returns>
        public static string CreateTempDirectory()
        {
            var tempDirBase = Path.GetTempPath();
            var tempDirName = Path.GetRandomFileName();
            var uniqueTempDir = Path.Combine(tempDirBase, tempDirName);

            Directory.CreateDirectory(uniqueTempDir);
            return uniqueTempDir;
        }
    }
}
