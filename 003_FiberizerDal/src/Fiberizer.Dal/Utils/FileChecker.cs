/*
 * Checks raw file bytes: whether they start with one of two fixed headers and whether they match a
 * suspected corrupted layout, and trims everything before the first occurrence of the map header.
 * StartingIndex and IsSubArrayEqual form the simple byte search that RemoveAllUntilMapBlock uses.
 */
using System.Linq;

namespace Fiberizer.Dal.Utils
{
    public class FileChecker
    {
        public static byte[] ExfoSorFormatHeader = { 0x41, 0x70, 0x70, 0x52, 0x65, 0x67 }; // 'AppReg'
        public static byte[] MapIdHeader = { 0x4D, 0x61, 0x70, 0x00 }; // 'Map\x00'

        public static bool IsExfoSorFormat(byte[] bytes)
        {
            // The data must be longer than the header; an array of exactly the header's length is
            // rejected.
            if (bytes.Length <= ExfoSorFormatHeader.Length)
            {
                return false;
            }
            // Each header byte is compared with the byte at the same position, and any mismatch
            // fails the check.
            var headerDoesntMatch = ExfoSorFormatHeader.Where((t, i) => bytes[i] != t).Any();
            return !headerDoesntMatch;
        }

        public static bool IsStartWithMapId(byte[] bytes)
        {
            if (bytes.Length <= MapIdHeader.Length)
            {
                return false;
            }

            for (var i = 0; i < MapIdHeader.Length; i++)
            {
                if (bytes[i] != MapIdHeader[i])
                {
                    return false;
                }
            }
            return true;
        }

        public static bool SuspectJdsuCorrupted(byte[] bytes)
        {
            if (IsStartWithMapId(bytes))
            {
                return false;
            }

            // Data that does not start with the map header is suspected when bytes 2 to 5 are 1,
            // 0, 2, 0.
            if (bytes[2] == 1 && bytes[3] == 0 && bytes[4] == 2 && bytes[5] == 0)
            {
                return true;
            }
            return false;
        }

        public static byte[] RemoveAllUntilMapBlock(byte[] bytes)
        {
            var sourceMapIndex = StartingIndex(bytes, MapIdHeader);
            if (sourceMapIndex == -1)
            {
                // Without a match the input array itself is returned, not a copy.
                return bytes;
            }

            return bytes.Skip(sourceMapIndex).ToArray();
        }

        public static int StartingIndex(byte[] x, byte[] y)
        {
            // end is the number of start positions where the pattern fits; for 10 bytes and a
            // 4-byte pattern, positions 0 to 6 are tried.
            var end = 1 + x.Length - y.Length;
            for (var idx = 0; idx < end; idx++)
            {
                if (IsSubArrayEqual(x, y, idx))
                {
                    return idx;
                }
            }
            return -1;
        }

        static bool IsSubArrayEqual(byte[] x, byte[] y, int start)
        {
            for (var i = 0; i < y.Length; i++)
            {
                if (x[start++] != y[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
