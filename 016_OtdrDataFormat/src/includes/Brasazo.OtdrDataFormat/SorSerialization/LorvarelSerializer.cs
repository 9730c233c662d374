/*
 * Writes objects described by compiled block metadata to a binary writer, field by field, in the
 * order the metadata gives for a revision. Serialize resolves each field's value from an array
 * length, a fixed expected value or the object itself, then passes it through the injected fixer
 * and the scaling rules. It then hands the value to WriteValue, which dispatches on the field's
 * shape: array, string, nested block or one of the numeric encodings. Nested blocks and block
 * arrays recurse into Serialize with the same revision and writer.
 */
using System;
using System.Collections;

namespace Brasazo.SharedCommons.SorSerialization
{
    public sealed class LorvarelSerializer
    {
        private readonly BinaryWriter _writer;
        /// <summary>
        /// Rewrites the value of any field that carries a FixType, before scaling and encoding.
        /// </summary>
        private readonly IFixer _fixer;

        public LorvarelSerializer(BinaryWriter writer, IFixer fixer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (fixer == null)
            {
                throw new ArgumentNullException("fixer");
            }

            this._writer = writer;
            this._fixer = fixer;
        }

        /// <summary>
        /// A revision of -1 is accepted along with every non-negative value; other negatives are
        /// rejected. The default int.MaxValue goes to GetFields unchanged, and the same revision is
        /// used for all nested blocks.
        /// </summary>
        public void Serialize(object block, int revision = int.MaxValue)
        {
            if (block == null)
            {
                throw new ArgumentNullException("block");
            }

            if (revision != -1 && revision < 0)
            {
                throw new ArgumentOutOfRangeException("revision");
            }

            var metaBlock = StructCompiler.CompileBlock(block.GetType());

            foreach (IMetaField field in metaBlock.GetFields(revision))
            {
                // Writes the writer's current Checksum value in place of a field value; nothing is
                // read from the block for this field.
                if (field.IsChecksum)
                {
                    _writer.Write(_writer.Checksum);
                    continue;
                }

                object value;

                // Priority order: a length field takes the size of the array it describes, an
                // Expected field always writes its fixed value whatever the object holds, and only
                // otherwise is the object's own member read.
                if (field.SizeOf != null)
                {
                    value = field.SizeOf.GetArraySize(block);
                }
                else if (field.Expected != null)
                {
                    value = field.Expected.Value;
                }
                else
                {
                    value = field.GetValue(block);
                }

                // Fixing happens before scaling, so the fixer sees the unscaled value.
                if (field.FixType != null)
                {
                    value = _fixer.FixWrite(field.FixType, value);
                }

                // A field that other fields scale by is written as its DefaultValue when zero,
                // matching the zero-factor fallback in the next branch. Nonzero factors pass
                // through unchanged.
                if (field.ScaleOf != null && Convert.ToInt64(value) == 0)
                {
                    value = field.DefaultValue;
                }
                else if (field.Scale != null && field.Scale.FactorField != null)
                {
                    // Example: a value of 1.5 with a factor field holding 1000 becomes 1500.0
                    // before encoding, and a factor of 0 falls back to the factor field's default.
                    // The value is unboxed directly, so it must be a boxed double.
                    var factor = Convert.ToInt64(field.Scale.FactorField.GetValue(block));
                    if (factor == 0)
                    {
                        factor = Convert.ToInt64(field.Scale.FactorField.DefaultValue);
                    }
                    value = (double)value * factor;
                }

                WriteValue(field, value, revision);
            }
        }

        /// <summary>
        /// Order matters: array and string metadata are checked before the nested-block and
        /// primitive cases, so a field with Array set is always written as an array whatever its
        /// SerializeAsType. Byte and double values are written directly; the integer encodings go
        /// to helpers that convert from the member's CLR type.
        /// </summary>
        void WriteValue(IMetaField metaField, object value, int revision)
        {
            if (metaField.Array != null)
            {
                WriteArray(value, metaField, revision);
            }
            else if (metaField.StringInfo != null)
            {
                WriteString(metaField, value);
            }
            else if (metaField.Block != null)
            {
                Serialize(value, revision);
            }
            else if (metaField.SerializeAsType == typeof(byte))
            {
                // Unboxing requires the value to be exactly a byte; a boxed int here throws
                // InvalidCastException.
                _writer.Write((byte)value);
            }
            else if (metaField.SerializeAsType == typeof(double))
            {
                _writer.Write((double)value);
            }
            else if (metaField.SerializeAsType == typeof(int))
            {
                WriteInt32(value, metaField);
            }
            else if (metaField.SerializeAsType == typeof(short))
            {
                WriteInt16(value, metaField);
            }
            else if (metaField.SerializeAsType == typeof(ushort))
            {
                WriteUInt16(value, metaField);
            }
            else if (metaField.SerializeAsType == typeof(uint))
            {
                WriteUInt32(value, metaField);
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Encodes as a 4-byte unsigned value, converting according to the member's CLR type. Each
        /// ClrFieldType branch unboxes directly, so the boxed value must match that type exactly.
        /// </summary>
        void WriteUInt32(object value, IMetaField metaField)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (metaField == null)
            {
                throw new ArgumentNullException("metaField");
            }

            // Length values come from GetArraySize as a boxed int, so they are cast through int
            // whatever the member type.
            if (metaField.SizeOf != null)
            {
                _writer.Write((uint)((int)value));
                return;
            }

            // Enums go through Convert rather than unboxing, so any underlying enum type is
            // accepted.
            if (metaField.EnumInfo != null)
            {
                _writer.Write(Convert.ToUInt32(value));
            }
            else if (metaField.ClrFieldType == typeof(long))
            {
                _writer.Write((uint)((long)value));
            }
            else if (metaField.ClrFieldType == typeof(int))
            {
                _writer.Write((uint)((int)value));
            }
            else if (metaField.ClrFieldType == typeof(ushort))
            {
                _writer.Write((uint)(ushort)value);
            }
            else if (metaField.ClrFieldType == typeof(bool))
            {
                _writer.Write((uint)((bool)value ? 1 : 0));
            }
            else if (metaField.ClrFieldType == typeof(double))
            {
                // Without Scale, the cast truncates the double. With Scale, the double is
                // multiplied by FixedFactor and passed with Scale.Rounding to U.Round before the
                // cast. Example: 2.5 with a FixedFactor of 100 passes 250.0.
                if (metaField.Scale == null)
                {
                    _writer.Write((uint)(double)value);
                }
                else
                {
                    _writer.Write((uint)U.Round(metaField.Scale.Rounding, (double)value * metaField.Scale.FixedFactor));
                }
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Same conversions as WriteUInt32, narrowed to 2 bytes and without a long branch; bool
        /// writes 1 or 0.
        /// </summary>
        void WriteUInt16(object value, IMetaField metaField)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (metaField == null)
            {
                throw new ArgumentNullException("metaField");
            }

            if (metaField.SizeOf != null)
            {
                _writer.Write((ushort)((int)value));
                return;
            }

            if (metaField.EnumInfo != null)
            {
                _writer.Write(Convert.ToUInt16(value));
            }
            else if (metaField.ClrFieldType == typeof(int))
            {
                _writer.Write((ushort)((int)value));
            }
            else if (metaField.ClrFieldType == typeof(ushort))
            {
                _writer.Write((ushort)value);
            }
            else if (metaField.ClrFieldType == typeof(bool))
            {
                _writer.Write((ushort)((bool)value ? 1 : 0));
            }
            else if (metaField.ClrFieldType == typeof(double))
            {
                if (metaField.Scale == null)
                {
                    _writer.Write((ushort)(double)value);
                }
                else
                {
                    _writer.Write((ushort)U.Round(metaField.Scale.Rounding, (double)value * metaField.Scale.FixedFactor));
                }
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Signed 2-byte variant. Here enums are detected from ClrFieldType.IsEnum rather than
        /// EnumInfo, and the short branch is checked before int.
        /// </summary>
        void WriteInt16(object value, IMetaField metaField)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (metaField == null)
            {
                throw new ArgumentNullException("metaField");
            }

            if (metaField.SizeOf != null)
            {
                _writer.Write((short)((int)value));
                return;
            }

            if (metaField.ClrFieldType == typeof(short))
            {
                _writer.Write((short)value);
            }
            else if (metaField.ClrFieldType == typeof(int))
            {
                _writer.Write((short)((int)value));
            }
            else if (metaField.ClrFieldType.IsEnum)
            {
                _writer.Write(Convert.ToInt16(value));
            }
            else if (metaField.ClrFieldType == typeof(bool))
            {
                _writer.Write((short)((bool)value ? 1 : 0));
            }
            else if (metaField.ClrFieldType == typeof(double))
            {
                if (metaField.Scale == null)
                {
                    _writer.Write((short)(double)value);
                }
                else
                {
                    _writer.Write((short)U.Round(metaField.Scale.Rounding, (double)value * metaField.Scale.FixedFactor));
                }
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Signed 4-byte variant. Unlike the other integer writers it has no SizeOf shortcut, so
        /// the value is converted by the member's CLR type alone.
        /// </summary>
        void WriteInt32(object value, IMetaField metaField)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (metaField == null)
            {
                throw new ArgumentNullException("metaField");
            }

            if (metaField.ClrFieldType == typeof(int))
            {
                _writer.Write((int)value);
            }
            else if (metaField.ClrFieldType.IsEnum)
            {
                _writer.Write(Convert.ToInt32(value));
            }
            else if (metaField.ClrFieldType == typeof(bool))
            {
                _writer.Write((bool)value ? 1 : 0);
            }
            else if (metaField.ClrFieldType == typeof(double))
            {
                if (metaField.Scale == null)
                {
                    _writer.Write((int)(double)value);
                }
                else
                {
                    _writer.Write((int)U.Round(metaField.Scale.Rounding, (double)value * metaField.Scale.FixedFactor));
                }
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Fixed-size arrays always go through WriteFixedArray, even when null. A null
        /// variable-size array writes no bytes at all, which StructUtils also counts as 0.
        /// </summary>
        void WriteArray(object value, IMetaField metaField, int revision)
        {
            if (metaField == null)
            {
                throw new ArgumentNullException("metaField");
            }

            if (metaField.Array.SizeType == SizeType.Fixed)
            {
                WriteFixedArray(metaField, (Array)value, revision);
                return;
            }

            if (value != null)
            {
                WriteArray(metaField, (Array)value, revision);
            }
        }

        /// <summary>
        /// Enum-backed string fields write the enum's label rather than the value, and for
        /// fixed-size fields the label's character count is checked against FixedSize before
        /// writing. A null plain string in a variable-size field is written as an empty string.
        /// </summary>
        void WriteString(IMetaField metaField, object value)
        {
            if (metaField == null)
            {
                throw new ArgumentNullException("metaField");
            }

            if (metaField.EnumInfo != null)
            {
                var label = metaField.EnumInfo.GetLabel(value);

                if (metaField.StringInfo.FixedSize > 0)
                {
                    if (label.Length > metaField.StringInfo.FixedSize)
                    {
                        throw new LorvarelSerializationException(
                            string.Format(
                                "You are trying to save string \"{0}\" into the field '{1}' of fixed size {2}",
                                label, metaField.FieldName,
                                metaField.StringInfo.FixedSize));
                    }

                    _writer.WriteFixedString(label, metaField.StringInfo.FixedSize, metaField.StringsEncoding);
                }
                else
                {
                    _writer.WriteVarString(label, metaField.StringsEncoding);
                }
            }
            else
            {
                if (metaField.StringInfo.FixedSize > 0)
                {
                    _writer.WriteFixedString((string)value, metaField.StringInfo.FixedSize, metaField.StringsEncoding);
                }
                else
                {
                    _writer.WriteVarString((string)value ?? string.Empty, metaField.StringsEncoding);
                }
            }
        }

        /// <summary>
        /// A null array of a simple type is replaced by zero bytes covering the whole fixed extent;
        /// for example, a fixed array of 4 shorts writes 8 zero bytes. A null block array has no
        /// such fallback and throws, and a non-null array must have exactly FixedSize elements.
        /// </summary>
        void WriteFixedArray(IMetaField metaField, Array array, int revision)
        {
            if (metaField == null)
            {
                throw new ArgumentNullException("metaField");
            }

            if (array == null)
            {
                if (metaField.Array.BlockItem != null)
                {
                    throw new LorvarelSerializationException(
                        "Fixed size block arrays are mandatory and cannot be null");
                }

                var itemSize = StructUtils.SizeOf(metaField.Array.ItemType);
                var fixedSize = metaField.Array.FixedSize;
                _writer.Write((byte)0, itemSize * fixedSize);
                return;
            }

            if (array.Length != metaField.Array.FixedSize)
            {
                throw new LorvarelSerializationException(
                    string.Format(
                        "Trying to serialize fixed-size array: {0} {1}.{2} \nExpected fixed size of array {3} doesn't match actual size {4}",
                        metaField.ClrFieldType.Name, metaField.DeclaringMetaBlock.ClrBlockType.Name,
                        metaField.FieldName, metaField.Array.FixedSize, array.Length));
            }

            WriteArray(metaField, array, revision);
        }

        /// <summary>
        /// Dispatches on the serialized item type. Each item-type writer then checks the member's
        /// CLR array type, so the in-memory array can differ from the wire type, such as a double[]
        /// member written as 16-bit values.
        /// </summary>
        void WriteArray(IMetaField metaField, Array array, int revision)
        {
            if (metaField == null)
            {
                throw new ArgumentNullException("metaField");
            }

            if (array == null)
            {
                throw new ArgumentNullException("array");
            }

            if (metaField.Array.BlockItem != null)
            {
                WriteBlockArray(array, revision);
            }
            else if (metaField.Array.ItemType == typeof(short))
            {
                WriteInt16Array(metaField, array);
            }
            else if (metaField.Array.ItemType == typeof(ushort))
            {
                WriteUInt16Array(metaField, array);
            }
            else if (metaField.Array.ItemType == typeof(int))
            {
                WriteInt32Array(metaField, array);
            }
            else if (metaField.Array.ItemType == typeof(byte))
            {
                WriteByteArray(metaField, array);
            }
            else if (metaField.Array.ItemType == typeof(string))
            {
                WriteStringArray(metaField, array);
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Each element is serialized as a standalone block compiled from its own runtime type; a
        /// null element makes Serialize throw ArgumentNullException.
        /// </summary>
        void WriteBlockArray(IEnumerable array, int revision)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }

            foreach (var item in array)
            {
                Serialize(item, revision);
            }
        }

        /// <summary>
        /// Only a string[] member is supported, written with the field's StringsEncoding.
        /// </summary>
        void WriteStringArray(IMetaField metaField, Array array)
        {
            if (metaField == null)
            {
                throw new ArgumentNullException("metaField");
            }

            if (array == null)
            {
                throw new ArgumentNullException("array");
            }

            if (metaField.ClrFieldType == typeof(string[]))
            {
                _writer.Write((string[])array, metaField.StringsEncoding);
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Byte-wide items can come from a byte[] or an int[] member; any other member type is
        /// rejected.
        /// </summary>
        void WriteByteArray(IMetaField metaField, Array array)
        {
            if (metaField == null)
            {
                throw new ArgumentNullException("metaField");
            }

            if (array == null)
            {
                throw new ArgumentNullException("array");
            }

            if (metaField.ClrFieldType == typeof(byte[]))
            {
                _writer.Write((byte[])array);
            }
            else if (metaField.ClrFieldType == typeof(int[]))
            {
                _writer.WriteBytesArray((int[])array);
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// 32-bit items come from int[] directly or from double[] converted by the writer, with
        /// FixedFactor and Rounding passed along when the field has a Scale.
        /// </summary>
        void WriteInt32Array(IMetaField metaField, Array array)
        {
            if (metaField == null)
            {
                throw new ArgumentNullException("metaField");
            }

            if (array == null)
            {
                throw new ArgumentNullException("array");
            }

            if (metaField.ClrFieldType == typeof(int[]))
            {
                _writer.Write((int[])array);
            }
            else if (metaField.ClrFieldType == typeof(double[]))
            {
                if (metaField.Scale == null)
                {
                    _writer.WriteIntArray((double[])array);
                }
                else
                {
                    _writer.WriteIntArray((double[])array, metaField.Scale.FixedFactor, metaField.Scale.Rounding);
                }
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// 16-bit unsigned items accept ushort[], int[] or double[] members, and the double path is
        /// optionally scaled as in WriteInt32Array.
        /// </summary>
        void WriteUInt16Array(IMetaField metaField, Array array)
        {
            if (metaField == null)
            {
                throw new ArgumentNullException("metaField");
            }

            if (array == null)
            {
                throw new ArgumentNullException("array");
            }

            if (metaField.ClrFieldType == typeof(ushort[]))
            {
                _writer.Write((ushort[])array);
            }
            else if (metaField.ClrFieldType == typeof(int[]))
            {
                _writer.WriteUShortArray((int[])array);
            }
            else if (metaField.ClrFieldType == typeof(double[]))
            {
                if (metaField.Scale == null)
                {
                    _writer.WriteUShortArray((double[])array);
                }
                else
                {
                    _writer.WriteUShortArray((double[])array, metaField.Scale.FixedFactor, metaField.Scale.Rounding);
                }
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Signed 16-bit counterpart of WriteUInt16Array, accepting the same three member types.
        /// </summary>
        void WriteInt16Array(IMetaField metaField, Array array)
        {
            if (metaField == null)
            {
                throw new ArgumentNullException("metaField");
            }

            if (array == null)
            {
                throw new ArgumentNullException("array");
            }

            if (metaField.ClrFieldType == typeof(short[]))
            {
                _writer.Write((short[])array);
            }
            else if (metaField.ClrFieldType == typeof(int[]))
            {
                _writer.WriteShortArray((int[])array);
            }
            else if (metaField.ClrFieldType == typeof(double[]))
            {
                if (metaField.Scale == null)
                {
                    _writer.WriteShortArray((double[])array);
                }
                else
                {
                    _writer.WriteShortArray((double[])array, metaField.Scale.FixedFactor, metaField.Scale.Rounding);
                }
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        #region Invariant

        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        void ObjectInvariant()
        {
        }

        #endregion
    }
}
