/*
 * Models a scheme element with a configurable number of output ports, kept in step with the
 * coupling-ratio arrays of its per-wavelength-range parameters. Changing NumberOfOutputPorts
 * resizes every WavelengthParameters entry. AddSupportedWavelengthRange creates entries sized to
 * the current count. After DataContractSerializer fills an instance, OnDeserialized rejects any
 * entry whose array length differs from the count. Coupling ratios left null share equally
 * whatever fraction the explicit ratios leave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace SchemeEditorShared.V2
{
    [DataContract(Namespace = Serialization.Serializer.Namespace)]
    public class Connector : SchemeElement
    {
        public const string DefaultType = "Custom";

        #region Properties

        [DataMember(IsRequired = true)]
        public int NumberOfOutputPorts
        {
            get { return _numberOfOutputPorts; }
            set
            {
                if (value <= 0)
                    throw new ArgumentException("Number of output ports must be a positive integer");
                if (value == _numberOfOutputPorts)
                    return;
                // DataContractSerializer skips the constructor and reads members in alphabetical
                // order, so during deserialization this setter runs while Parameters is still
                // null; the check avoids propagating then.
                if (Parameters != null)
                    foreach (var item in Parameters)
                        item.Value.NumberOfOutputPorts = value;
                _numberOfOutputPorts = value;
            }
        }

        [DataMember(IsRequired = false)]
        public string SelectedType { get; set; }

        [DataMember]
        public Dictionary<WavelengthRange, WavelengthParameters> Parameters { get; internal set; }

        #endregion

        #region Filelds

        private int _numberOfOutputPorts = 1;

        #endregion

        public Connector()
        {
            Parameters = new Dictionary<WavelengthRange, WavelengthParameters>();
            SelectedType = DefaultType;
        }

        #region API

        /// <summary>
        /// Stores under the range key, so a range already present gets a fresh entry with every
        /// ratio unset, replacing the old one.
        /// </summary>
        public WavelengthParameters AddSupportedWavelengthRange(WavelengthRange wavelengthRange)
        {
            var params_ = new WavelengthParameters(NumberOfOutputPorts);
            Parameters[wavelengthRange] = params_;
            return params_;
        }

        #endregion

        #region Serialization

        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            // Example: with NumberOfOutputPorts 2, an entry holding three ratios throws with the
            // message ending "(must be 2)!".
            if (Parameters.Any(wavelengthParameters =>
                wavelengthParameters.Value.NumberOfOutputPorts != NumberOfOutputPorts))
            {
                var builder = new StringBuilder("At least one WavelengthParameters has an incorrect NumberOfOutputPorts (must be ");
                builder.Append(NumberOfOutputPorts);
                builder.Append(")!");
                throw new InvalidOperationException(builder.ToString());
            }
        }

        #endregion

        [DataContract(Namespace = Serialization.Serializer.Namespace)]
        public class WavelengthParameters
        {
            /// <summary>
            /// Starts with every ratio null, so each output port takes the default share; throws
            /// ArgumentException for a port count of zero or less.
            /// </summary>
            public WavelengthParameters(int outputPorts)
            {
                ReturnLoss = double.PositiveInfinity;
                ExcessLoss = 0;
                NumberOfOutputPorts = outputPorts;
            }

            /// <summary>
            /// This property is not a data member; it is derived from the array length, and the
            /// setter also handles the first call, when CouplingRatios is still null.
            /// </summary>
            internal int NumberOfOutputPorts
            {
                get { return CouplingRatios.Length; }
                set
                {
                    if (value <= 0)
                        throw new ArgumentException("Number of output ports must be a positive number");
                    if (CouplingRatios != null && value == CouplingRatios.Length)
                        return;
                    // The new array starts all-null, meaning every port falls back to
                    // DefaultCouplingRatio.
                    CouplingRatios = new double?[value];
                }
            }

            [DataMember(IsRequired = true)]
            public double ReturnLoss { get; set; }

            [DataMember(IsRequired = true)]
            public double ExcessLoss { get; set; }

            [DataMember(IsRequired = true)]
            public double?[] CouplingRatios { get; internal set; }

            public double DefaultCouplingRatio
            {
                get
                {
                    // Example: for ratios [0.5, null, null], two are undefined, the sum of the
                    // defined ones is 0.5, and each undefined port gets (1 - 0.5) / 2 = 0.25.
                    var undefinedCouplingRatiosNumber =
                            CouplingRatios.Count(r => r == null);

                    // With every ratio set there is no remainder to share, and 0 is returned.
                    if (undefinedCouplingRatiosNumber == 0)
                        return 0;

                    var sumOfCouplingRatios = CouplingRatios.Sum(r => r.GetValueOrDefault());

                    return (1 - sumOfCouplingRatios) / undefinedCouplingRatiosNumber;
                }
            }

            /// <summary>
            /// Returns the explicit ratio when one is set, otherwise the shared default; an index
            /// outside the array throws IndexOutOfRangeException.
            /// </summary>
            public double GetCouplingRatio(int i)
            {
                return CouplingRatios[i] == null
                        ? DefaultCouplingRatio
                        : CouplingRatios[i].GetValueOrDefault();
            }

            #region Serialization

            [OnDeserialized]
            internal void OnDeserialized(StreamingContext context)
            {
                if (CouplingRatios.Length != NumberOfOutputPorts)
                    throw new InvalidOperationException("CouplingRatios.Length and NumberOfOutputPorts do not match!");
            }

            #endregion
        }
    }
}
