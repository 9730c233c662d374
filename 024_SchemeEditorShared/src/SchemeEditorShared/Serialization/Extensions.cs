using System.Xml.Serialization;
using SchemeEditorShared.V2;

namespace SchemeEditorShared.Serialization.Extensions
{
    public static class Extensions
    {
        #region Sting

        /// <summary>
        /// Serialize a scheme from xml string
        /// </summary>
        public static string ToXmlString(this Scheme scheme)
        {
            return Serializer.ToXmlString(scheme);
        }

        /// <summary>
        /// Create the scheme from xml string
        /// </summary>
        public static Scheme ToScheme(this string xmlString)
        {
            return Serializer.FromXmlString(xmlString);
        }

        #endregion

        #region Bytes array

        /// <summary>
        /// Serialize a scheme from bytes array
        /// </summary>
        public static byte[] ToXmlBytes(this Scheme scheme)
        {
            return Serializer.ToXmlBytes(scheme);
        }

        /// <summary>
        /// Create the scheme from bytes array
        /// </summary>
        public static Scheme ToScheme(this byte[] xmlBytes)
        {
            return Serializer.FromXmlBytes(xmlBytes);
        }

        #endregion
    }
}
