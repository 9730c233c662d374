/*
 * Computes the MD5 hash of a byte array, returning its 16 bytes.
 */
namespace Brasazo.SorExaminer.OtdrDataFormat
{
    internal static class MD5
    {
        public static byte[] GetHash(byte[] data)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return md5.ComputeHash(data);
        }
    }
}
