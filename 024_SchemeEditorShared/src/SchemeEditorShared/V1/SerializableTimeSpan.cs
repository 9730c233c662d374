/*
 * Wraps a TimeSpan so that XmlSerializer stores it as element text. WriteXml writes the
 * TimeSpan.ToString output, and ReadXml parses the element content back with TimeSpan.Parse, which
 * throws on malformed text.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SchemeEditorShared.V1
{
    public class SerializableTimeSpan : IXmlSerializable
    {
        public TimeSpan Value { get; set; }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            Value = TimeSpan.Parse(reader.ReadElementContentAsString());
        }
    
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteValue(Value.ToString());
        }
    }
}
