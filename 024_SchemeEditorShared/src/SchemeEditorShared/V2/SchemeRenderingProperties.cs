/*
 * Three optional sizing values for drawing a scheme; a member missing from the XML deserializes as
 * zero, since no constructor defaults exist.
 */
using System.Runtime.Serialization;

namespace SchemeEditorShared.V2
{
    [DataContract(Namespace = Serialization.Serializer.Namespace)]
    public class SchemeRenderingProperties
    {
        [DataMember]
        public double EquipmentWidth { get; set; }

        [DataMember]
        public double EquipmentMinHeight { get; set; }

        [DataMember]
        public double ConnectionWidth { get; set; }
    }
}
