/*
 * Loads native libraries through kernel32 and turns each failed call into an exception that
 * carries the Win32 error code. LoadDllWithSatellites sets an extra DLL search directory with
 * SetDllDirectory, so the library's own dependencies can be found there. It then loads the library
 * and restores the default search order afterwards.
 */
using System;
using System.Runtime.InteropServices;

namespace NativeFeatures
{
    class DllLoader
    {
        private static class Native
        {
            [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            internal static extern IntPtr LoadLibrary(string libname);

            [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            internal static extern bool SetDllDirectory(string lpPathName);
        }

        public static void LoadDll(string dllPath)
        {
            // LoadLibrary returns a module handle, or IntPtr.Zero on failure. The handle is
            // dropped here, so the library stays loaded in the process.
            var res = Native.LoadLibrary(dllPath);
            if (res == IntPtr.Zero)
            {
                // SetLastError = true on the import keeps the Win32 error of the LoadLibrary call,
                // and it is read at once before other calls can overwrite it.
                var code = Marshal.GetLastWin32Error();
                throw new Exception(string.Format("Failed to load library {0} (code: {1})", dllPath, code));
            }
        }

        public static void LoadDllWithSatellites(string satellitesDir, string dllPath)
        {
            AddDllSearchPath(satellitesDir);
            try
            {
                LoadDll(dllPath);
            }
            finally
            {
                // The finally block restores the default order even when loading throws, so the
                // added directory does not affect later loads in the process.
                ResetDllSearchOrder();
            }
        }

        public static void AddDllSearchPath(string path)
        {
            bool res = Native.SetDllDirectory(path);
            if (!res)
            {
                int code = Marshal.GetLastWin32Error();
                throw new Exception(string.Format("Failed to add DLL search path {0} (code: {1})", path, code));
            }
        }

        public static void ResetDllSearchOrder()
        {
            // Passing null restores the default search order. SetDllDirectory holds one directory
            // per process, so AddDllSearchPath replaces any earlier directory rather than adding
            // to it.
            bool res = Native.SetDllDirectory(null);
            if (!res)
            {
                int code = Marshal.GetLastWin32Error();
                throw new Exception(string.Format("Failed to reset default DLL search order (code: {0})", code));
            }
        }
    }
}
