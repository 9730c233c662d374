/*
 * Wraps an automatc2 handle so that a using block frees it with automatc2_FreeObject, skipping the
 * call when the handle is zero.
 */
using System;

namespace NativeFeatures
{
    public class HandleDisposer : IDisposable
    {
        public IntPtr Handle { get; }

        public void Dispose()
        {
            if (Handle != IntPtr.Zero)
            {
                Native.automatc2_FreeObject(Handle);
            }
        }

        public HandleDisposer(IntPtr handle)
        {
            Handle = handle;
        }
    }
}
