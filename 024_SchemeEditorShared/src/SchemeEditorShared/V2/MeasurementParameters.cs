/*
 * Holds the measurement settings of a scheme. Only Wavelength is required in the XML. Every other
 * setting is nullable, and a value omitted from the XML stays null after deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace SchemeEditorShared.V2
{
    [DataContract(Namespace = Serialization.Serializer.Namespace)]
    public class MeasurementParameters
    {
        [DataMember(IsRequired = true)]
        public double Wavelength { get; set; }

        [DataMember]
        public int? PulseWidth { get; set; }

        [DataMember]
        public double? DistanceRange { get; set; }

        [DataMember]
        public double? SamplingResolution { get; set; }

        [DataMember]
        public double? RefractiveIndex { get; set; }

        [DataMember]
        public double? BackscatterCoefficient { get; set; }

        [DataMember]
        public TimeSpan? AveragingTime { get; set; }
    }
}
