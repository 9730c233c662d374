/*
 * Converts distance and attenuation values in parsed OTDR blocks, using the refraction index and
 * distance unit taken from a FixedParametersBlock. The static constructor scans the class's public
 * methods once and indexes those tagged ConvertRead or ConvertWrite by their FixType. FixRead
 * visits each block that has a body and gets its field metadata from StructCompiler for the
 * block's revision. It recurses into nested blocks and arrays of blocks, and overwrites each field
 * that names a FixType with the matching read converter's result. FixWrite applies the write
 * converter to a single value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Brasazo.OtdrDataFormat.OtdrDataFormat;
using Brasazo.OtdrDataFormat.SorSerialization;
using Brasazo.SharedCommons.SorSerialization;
using Brasazo.SorExaminer.OtdrDataFormat.Structures;

namespace Brasazo.SorExaminer.OtdrDataFormat.IO
{
    public class FixDistancesContext : IFixer
    {
        /// <summary>
        /// Gets or sets the refractive index.
        /// </summary>
        ///
        /// <value> The refractive index. </value>
        public double RefractionIndex { get; set; }
        //------------------------------------------------------------------
        public UnitOfDistance DistanceUnits { get; set; }
        //------------------------------------------------------------------
        public FixDistancesContext(FixedParametersBlock parameters)
        {
            // Both values are copied here, so later edits to the parameters block do not reach
            // this context.
            RefractionIndex = parameters.RefractionIndex;
            DistanceUnits = parameters.DistanceUnits;
        }

        #region simple and good solution

        public void FixDistance(ref double distance)
        {
            distance = ToLen(distance);
        }

        /// <summary>
        /// Normalizes distance to kilometres, then fills whichever of the pair is zero from the
        /// other. If both are zero or both are set, nothing else changes. Example: distance 0 and
        /// owt 5000 give distance = OwtToLen(5000).
        /// </summary>
        public void FixDuplication(ref double owt, ref double distance)
        {
            FixDistance(ref distance);
            bool d = distance != 0, o = owt != 0;
            if (d == o) return;

            if (d)
                owt = (int)LenToOwt(distance);
            else
                distance = OwtToLen(owt);
        }

        public double ToLen(double distance)
        {
            // Kilometres pass through unchanged and metres are divided by 1000, so 2500 becomes
            // 2.5. Any other unit throws, which also makes FixDistance and FixDuplication throw.
            switch (DistanceUnits)
            {
                case UnitOfDistance.Kilometers:
                    return distance;

                case UnitOfDistance.Meters:
                    return distance / 1000;

                default:
                    throw new NotSupportedException();
            }
        }

        public double LenToOwt(double value)
        {
            return SorMath.LenToOwt(value, RefractionIndex);
        }

        public double OwtToLen(double value)
        {
            return SorMath.OwtToLen(value, RefractionIndex);
        }

        [ConvertRead(typeof(FixAttenuationAttribute))]
        public double DbByKmToDbByOwt(double value)
        {
            return SorMath.DbByKmToDbByOwt(value, RefractionIndex);
        }

        [ConvertWrite(typeof(FixAttenuationAttribute))]
        public double DbByOwtToDbByKm(double value)
        {
            return SorMath.DbByOwtToDbByKm(value, RefractionIndex);
        }
        #endregion

        /// <summary>
        /// Filled once by the static constructor and only read afterwards. If two methods carry the
        /// same FixType, the later assignment replaces the earlier one.
        /// </summary>
        static private readonly Dictionary<Type, MethodInfo> Readers = new Dictionary<Type, MethodInfo>();
        static private readonly Dictionary<Type, MethodInfo> Writers = new Dictionary<Type, MethodInfo>();

        static FixDistancesContext()
        {
            foreach (var m in typeof(FixDistancesContext).GetMethods())
            {
                foreach (var o in m.GetCustomAttributes<ConvertRead>())
                {
                    Readers[o.FixType] = m;
                }
            }

            foreach (var m in typeof(FixDistancesContext).GetMethods())
            {
                foreach (var o in m.GetCustomAttributes<ConvertWrite>())
                {
                    Writers[o.FixType] = m;
                }
            }

        }

        public void FixRead(List<OtdrBlock> blocks)
        {
            foreach (var block in blocks)
            {
                var body = block.Body;
                if (body != null)
                {
                    var bt = StructCompiler.CompileBlock(block.BlockType);

                    // A block without a header is treated as the map block, so its body must be a
                    // MapBlock or the cast throws.
                    var rev = block.Header == null ?
                        ((MapBlock)block.Body).RevisionNumber :
                        block.Header.BlockRevisionNumber;

                    Sub(bt, rev, body);
                }
            }
        }

        void Sub(IMetaBlock bt, int rev, object body)
        {
            foreach (var field in bt.GetFields(rev))
            {
                object v = field.GetValue(body);
                if (field.Block != null)
                {
                    Sub(field.Block, rev, v);
                }
                else if (field.Array != null && field.Array.BlockItem != null)
                {
                    if (v != null)
                    {
                        foreach (var item in (IEnumerable)v)
                        {
                            Sub(field.Array.BlockItem, rev, item);
                        }
                    }
                }
                else if (field.FixType != null)
                {
                    // Throws KeyNotFoundException when no public method is tagged ConvertRead for
                    // this FixType. The converted value is written back into the same body object.
                    var val = Readers[field.FixType].Invoke(this, new[] { v });
                    field.SetValue(body, val);
                }
            }
        }

        public object FixWrite(Type fixType, object value)
        {
            // Throws KeyNotFoundException for a fixType that no public method is tagged
            // ConvertWrite with.
            return Writers[fixType].Invoke(this, new[] { value });
        }
    }

    public sealed class FixAttenuationAttribute : FixAttribute
    { }
}
