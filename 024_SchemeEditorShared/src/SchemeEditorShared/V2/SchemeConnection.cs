/*
 * Links two elements through integer references; OutputPort is optional, while both element
 * references must appear in the XML.
 */
using System.Runtime.Serialization;

namespace SchemeEditorShared.V2
{
    [DataContract(Namespace = Serialization.Serializer.Namespace)]
    public class SchemeConnection
    {
        [DataMember(IsRequired = true)]
        public int FromElement { get; set; }

        [DataMember]
        public int? OutputPort { get; set; }

        [DataMember(IsRequired = true)]
        public int ToElement { get; set; }
    }
}
