/*
 * A scheme element with a direction flag; the sampling-point constant is not serialized.
 */
using System.Runtime.Serialization;

namespace SchemeEditorShared.V2
{
    [DataContract(Namespace = Serialization.Serializer.Namespace)]
    public class Otdr : SchemeElement
    {
        public const int MaxPossibleNumberOfSamplingPoints = 300000;

        [DataMember]
        public bool IsInvertedDirection { get; set; }
    }
}
