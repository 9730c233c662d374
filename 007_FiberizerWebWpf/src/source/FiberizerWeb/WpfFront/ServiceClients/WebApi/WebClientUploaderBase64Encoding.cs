/*
 * Reverses the usual text encoding: GetBytes and GetByteCount decode Base64 characters into raw
 * bytes, and GetString encodes raw bytes as Base64 text. The char-decoding and max-count members
 * throw NotImplementedException.
 */
using System;
using System.Text;

namespace FiberizerWeb.ServiceClients.WebApi
{
    public class WebClientUploaderBase64Encoding : Encoding
    {
        public override int GetMaxCharCount(int byteCount)
        {
            throw new NotImplementedException();
        }

        public override int GetMaxByteCount(int charCount)
        {
            throw new NotImplementedException();
        }

        public override int GetCharCount(byte[] bytes, int index, int count)
        {
            throw new NotImplementedException();
        }

        public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Decodes the whole range just to count the bytes, so four characters "YTpi" give 3. Input
        /// that is not valid Base64 throws FormatException.
        /// </summary>
        public override int GetByteCount(char[] chars, int index, int count)
        {
            return System.Convert.FromBase64CharArray(chars, index, count).Length;
        }

        /// <summary>
        /// The caller's array must have room for the decoded length starting at byteIndex; the
        /// return value is the number of bytes written.
        /// </summary>
        public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
        {
            byte[] encoded = System.Convert.FromBase64CharArray(chars, charIndex, charCount);

            for (int i = 0; i < encoded.Length; i++)
            {
                bytes[byteIndex + i] = encoded[i];
            }

            return encoded.Length;
        }

        /// <summary>
        /// Bytes 0x61 0x3A 0x62 come back as "YTpi".
        /// </summary>
        public override string GetString(byte[] bytes, int start, int length)
        {
            return System.Convert.ToBase64String(bytes, start, length);
        }
    }
}
