/*
 * Holds XML-serializable footer options; BeginTag and EndTag are literal root tags, and because
 * they are static, XmlSerializer ignores them.
 */
using System.Xml.Serialization;

namespace FiberizerReport
{
    [XmlRoot]
    public class FooterSettings
    {
        public static readonly string BeginTag = "<FooterSettings>";
        public static readonly string EndTag = "</FooterSettings>";

        [XmlElement]
        public int MaxSymbolsInRow { get; set; }

        [XmlElement]
        public string Separator { get; set; }
    }
}
