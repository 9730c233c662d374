/*
 * Wraps a list of PortParameter items so that XmlSerializer writes them as an array.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SchemeEditorShared.V1
{
    public sealed class PortParametersCollection
    {
        /// <summary>
        /// Items of collections
        /// </summary>
        [XmlArrayItem]
        public List<PortParameter> Items { get; set; }
    }
}
