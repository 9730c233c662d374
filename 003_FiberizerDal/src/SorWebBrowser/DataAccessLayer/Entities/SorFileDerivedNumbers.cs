/*
 * A serializable set of values computed from a measurement file, with no table attribute.
 * SpanDistance and Attenuation are nullable, while their Ok flags are plain booleans that default
 * to false whenever the value is null.
 */
using System.Runtime.Serialization;

namespace FiberizerWeb.Site.DataAccessLayer.Entities
{
    
    [DataContract]
    public class SorFileDerivedNumbers
    {
        [DataMember]
        public double FirstKeyEventLossLimit { get; set; }

        [DataMember]
        public bool IsGoodQualityConnection { get; set; }
        
        [DataMember]
        public double? SpanDistance { get; set; }

        [DataMember]
        public bool IsSpanDistanceOk { get; set; }

        [DataMember]
        public double? Attenuation { get; set; }

        [DataMember]
        public bool IsAttenuationOk { get; set; }

        [DataMember]
        public bool IsEventsCountGreaterThenTwo { get; set; }
    }
}
