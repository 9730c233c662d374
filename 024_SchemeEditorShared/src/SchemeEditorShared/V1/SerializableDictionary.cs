/*
 * A Dictionary that XmlSerializer can round-trip. Each entry is stored as an Item element with a
 * Key and a Value child, and each of those holds the key or value as written by a separate
 * XmlSerializer for its type. The enclosing element is written by whoever serializes the
 * dictionary, so WriteXml emits only Item elements, while ReadXml also consumes the wrapper's
 * start and end tags.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace SchemeEditorShared.V1
{
    public class SerializableDictionary<TKey, TValue>
        : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public XmlSchema GetSchema() {
            return null;
        }
    
        public void ReadXml(XmlReader reader)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));
            
            // IsEmptyElement must be read before Read moves past the wrapper's start tag; an empty
            // wrapper has no end tag, so returning here leaves the dictionary unchanged.
            var wasEmpty = reader.IsEmptyElement;
            reader.Read();
            
            if (wasEmpty)
                return;
    
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                // ReadStartElement and ReadEndElement throw when the next element is not the
                // expected one, so the Item/Key/Value layout must match exactly.
                reader.ReadStartElement("Item");
                
                reader.ReadStartElement("Key");
                var key = (TKey) keySerializer.Deserialize(reader);
                reader.ReadEndElement();
                    
                reader.ReadStartElement("Value");
                var value = (TValue) valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                // Add throws if the key is already present, so a duplicate Key in the XML makes
                // reading fail.
                Add(key, value);

                reader.ReadEndElement();
                // MoveToContent skips whitespace between items, so the loop condition sees either
                // the next Item or the wrapper's end tag.
                reader.MoveToContent();
            }

            reader.ReadEndElement();
        }
    
        public void WriteXml(XmlWriter writer)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));

            foreach (var key in Keys)
            {
                writer.WriteStartElement("Item");
                
                writer.WriteStartElement("Key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();
                    
                writer.WriteStartElement("Value");
                var value = this[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }
    }
}
