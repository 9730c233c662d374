/*
 * Owns the native result of AutomatC's filter call. Filter runs the filter on serialized sor bytes
 * and wraps the returned handle, GetData copies the filtered bytes out through CopyPtrBytes, and
 * Dispose releases the handle with FreeSorHandle. A zero handle never reaches an instance, because
 * both Filter and the private constructor reject it.
 */
using System;

namespace NativeFeatures
{
    internal class SorHandle : IDisposable
    {
        private readonly IntPtr _handle;

        public static SorHandle Filter(byte[] data)
        {
            var handle = Native.ApplyFilter(data, (uint)data.Length);
            if (handle == IntPtr.Zero)
            {
                throw new ArgumentException("Cannot perform automatic filter: sor data is probably invalid.");
            }

            return new SorHandle(handle);
        }

        public byte[] GetData()
        {
            var ptr = Native.GetSorHandleDataPointer(_handle);
            var length = Native.GetSorHandleDataLen(_handle);
            return SorAutoAnalyser.CopyPtrBytes(ptr, length);
        }

        public void Dispose()
        {
            Native.FreeSorHandle(_handle);
        }

        private SorHandle(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                throw new ArgumentException("Sor handle cannot be null");
            }

            _handle = handle;
        }
    }
}
