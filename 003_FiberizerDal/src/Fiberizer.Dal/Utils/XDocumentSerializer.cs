/*
 * Converts objects to and from XDocument with XmlSerializer, using the document's own writer and
 * reader instead of a string.
 */
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Fiberizer.Dal.Utils
{
    public class XDocumentSerializer
    {
        public static XDocument SerializeToXml<T>(T obj)
        {
            var xDocument = new XDocument();
            var serializer = new XmlSerializer(typeof(T));
            var ns = new XmlSerializerNamespaces();
            // An empty prefix and namespace pair stops the serializer from adding the default xsi
            // and xsd declarations to the root.
            ns.Add("", "");
            using (var xmlWriter = xDocument.CreateWriter())
            {
                serializer.Serialize(xmlWriter, obj, ns);
                xmlWriter.Close();
                return xDocument;
            }
        }

        public static T DeserializeFromXml<T>(XDocument xml)
        {
            using (XmlReader xmlReader = xml.CreateReader())
            {
                var xmlSerializer = new XmlSerializer(typeof(T));
                return (T) xmlSerializer.Deserialize(xmlReader);
            }
        }
    }
}
