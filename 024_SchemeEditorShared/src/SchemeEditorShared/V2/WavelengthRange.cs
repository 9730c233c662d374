/*
 * A dictionary key for per-range parameters: a Min/Max pair with value equality, so two separately
 * built ranges with the same bounds find the same entry. Min greater than Max is rejected by the
 * constructor and, because DataContractSerializer does not call the constructor, checked again
 * after deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace SchemeEditorShared.V2
{
    [DataContract(Namespace = Serialization.Serializer.Namespace)]
    public struct WavelengthRange
    {
        [DataMember]
        public double Min { get; internal set; }

        [DataMember]
        public double Max { get; internal set; }

        public WavelengthRange(double min, double max)
            : this()
        {
            // Equal bounds are allowed; NewExact builds such a single-point range.
            if (min > max)
                throw new ArgumentException("Min cannot be greater than Max");
            Min = min;
            Max = max;
        }

        public static WavelengthRange NewExact(double value)
        {
            return new WavelengthRange(value, value);
        }

        public static WavelengthRange NewInfinite()
        {
            return new WavelengthRange(double.NegativeInfinity, double.PositiveInfinity);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is WavelengthRange))
                return false;
            var other = (WavelengthRange)obj;
            // double.Equals treats NaN as equal to NaN, unlike ==, which keeps Equals consistent
            // with GetHashCode for such keys.
            return Min.Equals(other.Min) && Max.Equals(other.Max);
        }

        public override int GetHashCode()
        {
            return Min.GetHashCode()*17 + Max.GetHashCode();
        }

        #region Serialization

        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            // This is the only check applied to deserialized values.
            if (Min > Max)
                throw new InvalidOperationException("Min cannot be greater than Max");
        }

        #endregion
    }
}
