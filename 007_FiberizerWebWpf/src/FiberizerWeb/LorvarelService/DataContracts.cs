// The data contracts of the LorvarelService WCF client (Reference.cs): cable-instance parameters and measurements
// (the shapes of the site's entities), the parameters of a measurement to simulate.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FiberizerWeb.LorvarelService
{
    [DataContract]
    public class CableInstanceParameters
    {
        [DataMember]
        public CreationParameters CreationParameters { get; set; }

        /// <summary>
        /// The per-fibre measurements, looked up by a string key.
        /// </summary>
        [DataMember]
        public Dictionary<string, FiberMeasurement> FiberMeasurements { get; set; }
    }

    [DataContract]
    public class CreationParameters
    {
        [DataMember]
        public string ContractId { get; set; }

        [DataMember]
        public string ContainerId { get; set; }

        [DataMember]
        public string Customer { get; set; }

        [DataMember]
        public string SerialNumber { get; set; }

        [DataMember]
        public double Length { get; set; }

        [DataMember]
        public double EventLossThreshold { get; set; }

        [DataMember]
        public string AdditionalInformation { get; set; }

        [DataMember]
        public DateTime CreationDateTime { get; set; }

        [DataMember]
        public string Creator { get; set; }

        /// <summary>
        /// Nullable, so a message can carry no selected report; a plain Guid would default to
        /// Guid.Empty instead.
        /// </summary>
        [DataMember]
        public Guid? SelectedReportId { get; set; }
    }

    [DataContract]
    public class FiberMeasurement
    {
        [DataMember]
        public Guid ProtoFiberId { get; set; }

        [DataMember]
        public string Operator { get; set; }

        /// <summary>
        /// Keyed by wavelength as a double, so a lookup finds a measurement only with exactly the
        /// same double value, not one that merely prints the same.
        /// </summary>
        [DataMember]
        public Dictionary<double, WavelengthMeasurement> WavelengthMeasurements { get; set; }
    }

    [DataContract]
    public class WavelengthMeasurement
    {
        [DataMember]
        public Guid SorFileId { get; set; }

        [DataMember]
        public SorFileDerivedNumbers SorFileDerivedNumbers { get; set; }
    }

    [DataContract]
    public class SorFileDerivedNumbers
    {
        [DataMember]
        public double FirstKeyEventLossLimit { get; set; }

        [DataMember]
        public bool IsGoodQualityConnection { get; set; }

        /// <summary>
        /// Nullable, so the distance can be absent; IsSpanDistanceOk is carried separately rather
        /// than derived here.
        /// </summary>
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

    [DataContract]
    public class MeasurementParameters : IExtensibleDataObject
    {
        /// <summary>
        /// Holds elements of an incoming message that this contract does not declare, so the
        /// serializer writes them back when the object is sent again.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public double Wavelength { get; set; }

        /// <summary>
        /// The optional settings are nullable; the data contract serializer writes a null member as
        /// a nil element rather than leaving it out, since EmitDefaultValue is not set to false.
        /// </summary>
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

        /// <summary>
        /// The data contract serializer writes a TimeSpan as an XML duration.
        /// </summary>
        [DataMember]
        public TimeSpan? AveragingTime { get; set; }
    }
}
