/*
 * Describes a fiber element: its length, an optional type name, and optical parameters per
 * wavelength range. The constructors supply defaults for a freshly created fiber.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SchemeEditorShared.V2
{
    [DataContract(Namespace = Serialization.Serializer.Namespace)]
    public class Fiber : SchemeElement
    {
        public const string DefaultType = "Custom";

        #region Properties

        [DataMember(IsRequired = false)]
        public string SelectedType { get; set; }

        [DataMember(IsRequired = true)]
        public double Length { get; set; }

        [DataMember]
        public Dictionary<WavelengthRange, WavelengthParameters> Parameters { get; internal set; }

        #endregion

        public Fiber()
        {
            Length = 10;
            Parameters = new Dictionary<WavelengthRange, WavelengthParameters>();
            SelectedType = DefaultType;
        }

        #region API

        /// <summary>
        /// Copies entries by key, so ranges already present are overwritten and other existing
        /// ranges are kept; returns this to allow chaining.
        /// </summary>
        public Fiber AddParameters(Dictionary<WavelengthRange, WavelengthParameters> parameters)
        {
            foreach (var item in parameters)
                Parameters[item.Key] = item.Value;
            return this;
        }

        #endregion

        [DataContract(Namespace = Serialization.Serializer.Namespace)]
        public class WavelengthParameters
        {
            /// <summary>
            /// DataContractSerializer does not call this constructor, so deserialized values come
            /// only from the XML, where IsRequired makes all three members mandatory.
            /// </summary>
            public WavelengthParameters()
            {
                Attenuation = 0.183;
                BackscatterCoefficient = -80;
                RefractiveIndex = 1.475;
            }

            [DataMember(IsRequired = true)]
            public double Attenuation { get; set; }

            [DataMember(IsRequired = true)]
            public double BackscatterCoefficient { get; set; }

            [DataMember(IsRequired = true)]
            public double RefractiveIndex { get; set; }
        }
    }
}
