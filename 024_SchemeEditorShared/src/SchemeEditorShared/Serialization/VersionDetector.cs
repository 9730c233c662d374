/*
 * Classifies scheme XML, given as a string or as UTF-8 bytes, as V1 or not, by looking only at the
 * first characters instead of parsing. A leading UTF-8 byte order mark means V1. Input that starts
 * with an XML declaration is judged by whether its root start tag mentions the V2 namespace.
 * Otherwise the character at index 7 decides. The byte overload makes the BOM and short-prefix
 * checks itself and decodes to text only when a declaration has to be searched.
 */
using System;
using System.Linq;
using System.Text;

namespace SchemeEditorShared.Serialization
{
    /// <summary>
    /// Scheme XML version detector
    /// </summary>
    internal static class VersionDetector
    {       
        private static readonly byte[] Utf8BomBytes = Encoding.UTF8.GetPreamble();

        private static readonly string Utf8BomChar = Encoding.UTF8.
                                        GetString(Utf8BomBytes, 0, Utf8BomBytes.Length);

        #region API

        /// <summary>
        /// Throws ArgumentNullException for null, and ArgumentException when the text is shorter
        /// than the check it reaches needs: 2 characters, or 8 when there is no declaration.
        /// </summary>
        public static bool IsV1(string xmlString)
        {
            if (xmlString == null)
                throw new ArgumentNullException();
            if (StartsWithBom(xmlString))
                return true;
            if (xmlString.Length < 2)
                throw new ArgumentException("XML string is too short to detect it's version");
            // A '?' at index 1 means the text opens with "<?", an XML declaration.
            if (xmlString[1] == '?')
            {
                // After the XML declaration: V2 roots carry the V2 namespace, V1 roots (XmlSerializer) don't
                var root = xmlString.Substring(xmlString.IndexOf("?>", StringComparison.Ordinal) + 2).TrimStart();
                return !root.Substring(0, root.IndexOf('>') + 1).Contains(V2.Serialization.Serializer.Namespace);
            }
            if (xmlString.Length < 8)
                throw new ArgumentException("XML string is too short to detect it's version");
            // Without a declaration, a root start tag with no attributes such as `<Scheme>` has
            // '>' at index 7, while a tag carrying namespace attributes has a space there, so true
            // means V1.
            return xmlString[7] == '>';
        }

        public static bool IsV1(byte[] xmlBytes)
        {
            if (xmlBytes == null)
                throw new ArgumentNullException();
            if (StartsWithBom(xmlBytes))
                return true;
            // The length guard keeps index 1 valid; searching a declaration needs text, so the
            // whole buffer is decoded and handed to the string overload.
            if (xmlBytes.Length > 1 && xmlBytes[1] == '?')
                return IsV1(Encoding.UTF8.GetString(xmlBytes));
            if (xmlBytes.Length < 8)
                throw new ArgumentException("XML bytes buffer is too short to detect it's version");
            return xmlBytes[7] == '>';
        }

        #endregion

        #region Heleprs

        private static bool StartsWithBom(byte[] bytes)
        {
            if (bytes.Length < Utf8BomBytes.Length)
                return false;
            // Only the first Utf8BomBytes.Length bytes take part in the comparison; the guard
            // above ensures that prefix is complete.
            return bytes.
                    Where((_, i) => i < Utf8BomBytes.Length).
                    SequenceEqual(Utf8BomBytes);
        }

        private static bool StartsWithBom(string s)
        {
            return s.StartsWith(Utf8BomChar, StringComparison.Ordinal);
        }

        #endregion
    }
}
