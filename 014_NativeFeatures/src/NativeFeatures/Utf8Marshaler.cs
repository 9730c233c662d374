/*
 * Converts strings to and from zero-terminated UTF-8 buffers in unmanaged memory through the
 * ICustomMarshaler contract. Managed-to-native allocates an HGlobal buffer, which
 * CleanUpNativeData frees. Native-to-managed scans for the terminator and decodes the bytes before
 * it. GetInstance hands out one shared instance.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace NativeFeatures
{
    class Utf8Marshaler : ICustomMarshaler
    {
        static Utf8Marshaler static_instance;

        public IntPtr MarshalManagedToNative(object managedObj)
        {
            // A null string becomes a null pointer, which MarshalNativeToManaged turns back into
            // null.
            if (managedObj == null)
                return IntPtr.Zero;

            var asString = managedObj as string;
            if (asString == null)
                throw new MarshalDirectiveException("UTF8Marshaler must be used on a string.");

            var bytes = Encoding.UTF8.GetBytes(asString);
            // One extra byte holds the zero terminator, so "é", which encodes to 2 bytes, gets 3.
            IntPtr natveUtf8 = Marshal.AllocHGlobal(bytes.Length + 1);
            Marshal.Copy(bytes, 0, natveUtf8, bytes.Length);
            Marshal.WriteByte(natveUtf8 + bytes.Length, 0);
            return natveUtf8;
        }

        public unsafe object MarshalNativeToManaged(IntPtr pNativeData)
        {
            if (pNativeData == IntPtr.Zero)
                return null;

            // Walks the bytes until it reaches the zero, so the pointer difference is the length
            // without the terminator.
            var ptr = (byte*)pNativeData;
            while (*ptr != 0) ++ptr;
            int len = (int)((ptr) - ((byte*)pNativeData));

            var bytes = new byte[len];
            Marshal.Copy(pNativeData, bytes, 0, len);

            return Encoding.UTF8.GetString(bytes);
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            Marshal.FreeHGlobal(pNativeData);
        }

        public void CleanUpManagedData(object managedObj)
        {
        }

        public int GetNativeDataSize()
        {
            return -1;
        }

        public static ICustomMarshaler GetInstance(string cookie)
        {
            if (static_instance == null)
            {
                return static_instance = new Utf8Marshaler();
            }
            return static_instance;
        }

        public static string PrtToString(IntPtr ptr)
            => (string) GetInstance(null).MarshalNativeToManaged(ptr);
    }
}
