/*
 * Gives callers one way to save and load a scheme. Writing always produces the V2 data-contract
 * format. Reading first asks VersionDetector which format the input is in; V1 input is read with
 * the XmlSerializer-based V1 serializer and passed through V1ToV2.Convert, so a V2 Scheme comes
 * back either way.
 */
using System;
using SchemeEditorShared.Conversion;
using SchemeEditorShared.V1.Serialization;
using SchemeEditorShared.V2;

namespace SchemeEditorShared.Serialization
{
    /// <summary>
    /// Serializer that generates Fiber Scheme XML or converts an old XML to new one
    /// </summary>
    public class Serializer
    {
        #region API

        public static byte[] ToXmlBytes(Scheme scheme)
        {
            return V2.Serialization.Serializer.ToXmlBytes<Scheme>(scheme);
        }
        
        public static Scheme FromXmlBytes(byte[] bytes)
        {
            // Exceptions from VersionDetector for null or too-short input propagate before any
            // deserialization is attempted.
            return VersionDetector.IsV1(bytes)
                    ? V1ToV2.Convert(V1.Serialization.Serializer.FromXmlBytes<V1.Scheme>(bytes))
                    : V2.Serialization.Serializer.FromXmlBytes<Scheme>(bytes);
        }

        public static string ToXmlString(Scheme scheme)
        {
            return V2.Serialization.Serializer.ToXmlString<Scheme>(scheme);
        }

        public static Scheme FromXmlString(string str)
        {
            return VersionDetector.IsV1(str) 
                    ? V1ToV2.Convert(V1.Serialization.Serializer.FromXmlString<V1.Scheme>(str)) 
                    : V2.Serialization.Serializer.FromXmlString<Scheme>(str);
        }

        #endregion
    }
}
