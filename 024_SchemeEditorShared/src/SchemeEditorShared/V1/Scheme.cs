using System.Collections.Generic;
using System.Xml.Serialization;

namespace SchemeEditorShared.V1
{
    /// <summary>
    /// Fiber topology scheme
    /// </summary>
    [XmlRoot("Scheme")]
    public class Scheme
    {
        /// <summary>
        /// Name of scheme
        /// </summary>
        public string SchemeName { get; set; }

        /// <summary>
        /// Desccription of scheme
        /// </summary>
        public string SchemeDescription { get; set; }

        /// <summary>
        /// Id of start element
        /// </summary>
        public int GraphTopologyRoot { get; set; }
        
        /// <summary>
        /// Scheme graph
        /// </summary>
        public SerializableDictionary<int, List<ElementOnPort>> GraphTopology { get; set; }

        /// <summary>
        /// Fiber and other used elemnets
        /// </summary>
        public List<SchemeElement> Elements { get; set; }

        /// <summary>
        /// Scheme wavelengths
        /// </summary>
        [XmlArrayItem]
        public List<KnownWavelength> KnownWavelengths { get; set; }       
    }
}
