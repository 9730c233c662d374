using System.Xml.Serialization;

namespace SchemeEditorShared.V1
{
    /// <summary>
    /// Fiber topology scheme element
    /// </summary>
    [XmlInclude(typeof(Fiber))]
    [XmlInclude(typeof(Connector))]
    [XmlInclude(typeof(Otdr))]
    public class SchemeElement
    {
        /// <summary>
        /// Id of element
        /// </summary>
        public int Id { get; set; }
    }
}
