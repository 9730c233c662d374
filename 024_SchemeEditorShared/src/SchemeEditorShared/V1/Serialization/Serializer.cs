/*
 * Reads and writes V1 objects with XmlSerializer. The static Serializer forwards to Serializer<T>,
 * which keeps one XmlSerializer per closed type T and routes everything through an XDocument.
 * Strings are the document's ToString text, and bytes are that text encoded as UTF-8. Byte input
 * is decoded, and a leading byte order mark character is removed, before it is parsed.
 */
using System;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace SchemeEditorShared.V1.Serialization
{
    /// <summary>
    /// Serializer that generates Fiber Scheme XML
    /// </summary>
    public class Serializer
    {
        public static byte[] ToXmlBytes<T>(T obj)
        {
            return Serializer<T>.ToXmlBytes(obj);
        }

        public static T FromXmlBytes<T>(byte[] bytes)
        {
            return Serializer<T>.FromXmlBytes(bytes);
        }

        public static string ToXmlString<T>(T obj)
        {
            return Serializer<T>.ToXmlString(obj);
        }

        public static T FromXmlString<T>(string str)
        {
            return Serializer<T>.FromXmlString(str);
        }

        /// <summary>
        /// The UTF-8 preamble decoded to text; Remove(0, 1) in FromXmlBytes relies on it being a
        /// single character.
        /// </summary>
        internal static readonly string Utf8BomChar = Encoding.UTF8.
                GetString(Encoding.UTF8.GetPreamble(), 0, Encoding.UTF8.GetPreamble().Length);
    }

    /// <summary>
    /// Serializer of generic type
    /// </summary>
    public class Serializer<T>
    {
        /// <summary>
        /// The field is static per closed generic type, so each T builds its XmlSerializer once and
        /// then reuses it.
        /// </summary>
        private static readonly XmlSerializer SerializerOfT = new XmlSerializer(typeof(T));
        
        public static byte[] ToXmlBytes(T obj)
        {
            var str = ToXmlString(obj);
            return Encoding.UTF8.GetBytes(str);
        }

        public static T FromXmlBytes(byte[] bytes)
        {
            var str = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            if (str.StartsWith(Serializer.Utf8BomChar, StringComparison.Ordinal))
                str = str.Remove(0, 1);
            return FromXmlString(str);
        }

        public static string ToXmlString(T obj)
        {
            var xml = ToXDocument(obj);
            // XDocument.ToString omits the XML declaration, so the returned text begins directly
            // with the root start tag.
            return xml.ToString();
        }

        public static T FromXmlString(string str)
        {
            var xml = XDocument.Parse(str);
            return FromXDocument(xml);
        }

        public static XDocument ToXDocument(T obj)
        {
            var xDocument = new XDocument();
            var namespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding xsi
            // and xsd namespace declarations to the root element.
            namespaces.Add("", "");
            using (var writer = xDocument.CreateWriter())
            {
                SerializerOfT.Serialize(writer, obj, namespaces);
                // Returning inside the using disposes the writer before control leaves, which
                // flushes all written nodes into xDocument.
                return xDocument;
            }
        }

        public static T FromXDocument(XDocument xml)
        {
            using (var reader = xml.CreateReader())
                return (T)SerializerOfT.Deserialize(reader);
        }
    }
}
