namespace SchemeEditorShared.V2.Serialization.Extensions
{
    public static class Extensions
    {
        /// <summary>
        /// Serialize a scheme from xml bytes array
        /// </summary>
        public static string ToXmlString(this Scheme scheme)
        {
            return Serializer.ToXmlString(scheme);
        }

        /// <summary>
        /// Create the scheme from xml bytes array
        /// </summary>
        public static Scheme ToScheme(this string xmlString)
        {
            return Serializer.FromXmlString<Scheme>(xmlString);
        }

        /// <summary>
        /// Serialize a scheme from xml bytes array
        /// </summary>
        public static byte[] ToXmlBytes(this Scheme scheme)
        {
            return Serializer.ToXmlBytes(scheme);
        }

        /// <summary>
        /// Create the scheme from xml bytes array
        /// </summary>
        public static Scheme ToScheme(this byte[] xmlBytes)
        {
            return Serializer.FromXmlBytes<Scheme>(xmlBytes);
        }
    }
}
