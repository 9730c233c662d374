/*
 * Pre-reads the DLL files in the application's base folder so that later loads are served from
 * memory. Each file is opened read-only and mapped into memory, and one byte is read at every 4 KB
 * step of the mapped view, which makes the operating system fetch those pages from disk. Files
 * that cannot be opened or mapped are skipped.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace FiberizerWeb.Infrastructure
{
    class DiskCacheWarmer
    {
        private const uint GenericRead = 0x80000000;
        public const uint FileShareRead = 0x00000001;
        public const uint FileShareWrite = 0x00000002;
        public const uint FileAttributeNormal = 0x00000080;
        public const uint OpenExisting = 3;

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto, ThrowOnUnmappableChar = true)]
        internal static extern IntPtr CreateFile(string fileName,
            uint desiredAccess, uint shareMode, uint securityAttributes, uint creationDisposition,
            uint flagsAndAttributes, int hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern IntPtr CreateFileMapping(IntPtr hFile, IntPtr lpAttributes, FileMapProtection flProtect,
            int dwMaxSizeHi, int dwMaxSizeLow,
            string lpName);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern IntPtr OpenFileMapping(FileMapAccess desiredAccess, bool bInheritHandle, string lpName);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern IntPtr MapViewOfFile(IntPtr hFileMapping, FileMapAccess dwDesiredAccess,
            int dwFileOffsetHigh, int dwFileOffsetLow,
            int dwNumberOfBytesToMap);

        [DllImport("Kernel32.dll")]
        internal static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        internal static unsafe extern bool ReadFile(IntPtr hFile, void* pBuffer, int numberOfBytesToRead, int* pNumberOfBytesRead, int overlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr hFile);

        internal static unsafe void Run()
        {
            var buffer = new byte[10000000];
            var pinnedArray = GCHandle.Alloc(buffer, GCHandleType.Pinned);

            var files = Directory.EnumerateFiles(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "*.dll",
                SearchOption.TopDirectoryOnly);
            foreach (var file in files)
            {
                // Sharing both read and write lets files that other processes hold open still be
                // opened.
                var hFile = CreateFile(file, GenericRead, FileShareRead | FileShareWrite, 0, OpenExisting, FileAttributeNormal, 0);
                if (hFile == IntPtr.Zero) continue;

                // Zero maximum sizes map the whole file at its current length.
                var hMapFile = CreateFileMapping(hFile, IntPtr.Zero, FileMapProtection.PageReadonly, 0, 0, null);
                if (hMapFile != IntPtr.Zero)
                {
                    // A zero byte count maps from offset 0 to the end of the file.
                    var view = MapViewOfFile(hMapFile, FileMapAccess.FileMapRead, 0, 0, 0);
                    if (view != IntPtr.Zero)
                    {
                        // The view carries no length of its own, so the file size bounds the
                        // stream.
                        var length = (int)new FileInfo(file).Length;
                        var pointer = (byte*) view.ToPointer();
                        using (var memory = new UnmanagedMemoryStream(pointer, length, length, FileAccess.Read))
                        {
                            // Example: a 10,000-byte file is touched at offsets 0, 4096 and 8192,
                            // which is three reads in all.
                            for (var i = 0; i < length; i += 1024 * 4)
                            {
                                memory.Position = i;
                                memory.Read(buffer, 0, 1);
                            }
                        }
                        // The view is unmapped before its mapping handle is closed, and the
                        // mapping is closed before the file handle.
                        UnmapViewOfFile(view);
                    }

                    CloseHandle(hMapFile);
                }
                CloseHandle(hFile);
            }

            pinnedArray.Free();
        }
    }
}
