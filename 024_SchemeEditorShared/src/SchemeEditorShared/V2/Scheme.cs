/*
 * The root object that the serializers read and write. The element and connection lists are
 * required members, so XML missing either one fails to deserialize, while name, description,
 * measurement and rendering settings may be absent.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SchemeEditorShared.V2
{
    [DataContract(Namespace = Serialization.Serializer.Namespace)]
    public class Scheme
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember(IsRequired = true)]
        public List<SchemeElement> Elements { get; set; }

        [DataMember(IsRequired = true)]
        public List<SchemeConnection> Connections { get; set; }

        [DataMember]
        public MeasurementParameters MeasurementParameters { get; set; }

        [DataMember(IsRequired = false)]
        public SchemeRenderingProperties SchemeRenderingProperties { get; set; }
    }
}
