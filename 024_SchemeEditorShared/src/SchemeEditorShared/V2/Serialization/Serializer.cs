/*
 * Reads and writes V2 objects with DataContractSerializer. The static Serializer forwards to
 * Serializer<T>, which keeps one DataContractSerializer per closed type T. Bytes come straight
 * from WriteObject into a memory stream, and the string forms are only UTF-8 decoding and encoding
 * of those bytes, so both paths share one format.
 */
using System.IO;
using System.Text;
using System.Runtime.Serialization;

namespace SchemeEditorShared.V2.Serialization
{
    /// <summary>
    /// Serializer that generates Fiber Scheme with WDM XML
    /// </summary>
    public class Serializer
    {
        /// <summary>
        /// The namespace of every V2 data contract; VersionDetector looks for it in the root start
        /// tag to tell V2 from V1.
        /// </summary>
        public const string Namespace = "http://valvidor.example/SchemeEditor";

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
    }

    /// <summary>
    /// Serializer of generic type
    /// </summary>
    public class Serializer<T>
    {
        /// <summary>
        /// The field is static per closed generic type, so each T builds its serializer once.
        /// </summary>
        private static readonly DataContractSerializer SerializerOfT = new DataContractSerializer(typeof(T));

        public static byte[] ToXmlBytes(T obj)
        {
            using (var stream = new MemoryStream())
            {
                SerializerOfT.WriteObject(stream, obj);
                return stream.ToArray();
            }
        }

        public static T FromXmlBytes(byte[] bytes)
        {
            // ReadObject enforces IsRequired members and runs the OnDeserialized callbacks, so
            // missing data or inconsistent connector port counts surface as exceptions here.
            using (var stream = new MemoryStream(bytes, false))
                return (T)SerializerOfT.ReadObject(stream);
        }

        public static string ToXmlString(T obj)
        {
            var bytes = ToXmlBytes(obj);
            return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }

        public static T FromXmlString(string str)
        {
            return FromXmlBytes(Encoding.UTF8.GetBytes(str));
        }
    }
}
