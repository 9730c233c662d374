/*
 * Rebuilds block objects from a shared binary reader by walking the field metadata that
 * StructCompiler compiles for a block type. For each field in the chosen revision it reads a raw
 * value by serialized type, then passes it through a fixed chain of processors that check expected
 * values, detect running out of data, record array sizes, pair scaled fields with their factors,
 * and finally store the value on the block. Nested blocks and block arrays recurse into the same
 * reader and revision, so every read advances one stream position. A block comes back as null when
 * its data ends before any field was stored.
 */
namespace Brasazo.SharedCommons.SorSerialization
{
    using System;
    using System.Collections.Generic;

    public sealed class LorvarelDeserializer
    {
        /// <summary>
        /// The revision picks which fields each block contains and also feeds the size calculation
        /// for auto-sized arrays.
        /// </summary>
        public LorvarelDeserializer(BinaryReader reader, int revision)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            _reader = reader;
            _revision = revision;
        }

        public object Deserialize<T>()
        {
            return Deserialize(StructCompiler.CompileBlock(typeof(T)));
        }

        public object Deserialize(Type blockType)
        {
            if (blockType == null)
                throw new ArgumentNullException("blockType");

            return Deserialize(StructCompiler.CompileBlock(blockType));
        }

        /// <summary>
        /// Starts from a shallow copy of the block's default object, so any field that is skipped
        /// or never reached keeps its default. The on-deserialized callbacks run only when field
        /// reading succeeds; a failed block returns null without them.
        /// </summary>
        private object Deserialize(IMetaBlock metaBlock)
        {
            if (metaBlock == null)
                throw new ArgumentNullException("metaBlock");

            object block = metaBlock.GetDefaultObjectShallowCopy();

            if (!ReadFields(block, metaBlock))
                return null;

            metaBlock.CallOnDeserializedCallbacks(block);

            return block;
        }

        /// <summary>
        /// Fields are read in the order the metadata gives for this revision. Each raw value goes
        /// through the processors in order until one of them ends its handling; Continue hands it
        /// to the next processor. Stop ends the block early but keeps it, while Fault discards the
        /// whole block.
        /// </summary>
        private bool ReadFields(object block, IMetaBlock metaBlock)
        {
            var ctx = new ReadingContext(block);

            foreach (var metaField in metaBlock.GetFields(_revision))
            {
                // Saved so that a field whose value does not match its expected constant can be
                // un-read, leaving those bytes for the next field.
                long position = _reader.Position;

                object value = ReadField(ctx, metaField);

                foreach (var processor in Processors)
                {
                    var pr = processor(ctx, metaField, value);

                    if (pr == ProcessorResult.SkipTheFieldAndContinueFromSavePoint)
                    {
                        _reader.Position = position;
                        break;
                    }

                    if (pr == ProcessorResult.Fault)
                        return false;

                    if (pr == ProcessorResult.Stop)
                        return true;

                    if (pr == ProcessorResult.SkipTheField)
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Per-block state shared by the processors for the length of one ReadFields call.
        /// </summary>
        private class ReadingContext
        {
            public ReadingContext(object block)
            {
                if (block == null)
                    throw new ArgumentNullException("block");

                Block = block;
                LocalValues = new Dictionary<IMetaField, object>();
            }
            
            public object Block { get; private set; }

            /// <summary>
            /// Becomes true once any processor stores a value on the block. It decides whether a
            /// later shortage of data is a Fault (nothing stored yet) or a Stop (keep the partial
            /// block).
            /// </summary>
            public bool SomeFieldsAreOk { get; set;  }

            /// <summary>
            /// Holds values that later fields depend on: array counts written by SizeOf, and the
            /// raw half of a scale pair whose other half has not been read yet.
            /// </summary>
            public Dictionary<IMetaField, object> LocalValues { get; private set; }
        }

        private enum ProcessorResult
        {
            Continue,
            SkipTheField,
            SkipTheFieldAndContinueFromSavePoint,
            Stop,
            Fault,
        }

        /// <summary>
        /// The order matters: ExpectedValue runs before the null check, and SetValue must come last
        /// because SizeOf, ScaleOf and Scale return SkipTheField to stop a raw value from also
        /// being stored directly.
        /// </summary>
        private static readonly Func<ReadingContext, IMetaField, object, ProcessorResult>[] Processors =
        {
            ExpectedValue,
            CheckValue,
            SizeOf,
            ScaleOf,
            Scale,
            SetValue,
        };

        /// <summary>
        /// A null value means a reader returned null, usually because too few bytes were left. Enum
        /// fields are skipped and keep their default; any other field ends the block, as a Fault if
        /// nothing has been stored yet.
        /// </summary>
        private static ProcessorResult CheckValue(ReadingContext ctx, IMetaField field, object value)
        {
            if (value == null)
            {
                if (field.EnumInfo != null)
                    return ProcessorResult.SkipTheField;

                if (!ctx.SomeFieldsAreOk)
                    return ProcessorResult.Fault;
                
                return ProcessorResult.Stop;
            }
            
            return ProcessorResult.Continue;
        }

        /// <summary>
        /// A mismatch does not fail the block. The reader is rewound and the field stays at its
        /// default, so an optional constant can be missing from the data.
        /// </summary>
        private static ProcessorResult ExpectedValue(ReadingContext ctx, IMetaField field, object value)
        {
            if (field.Expected != null && !Object.Equals(value, field.Expected.Value))
                return ProcessorResult.SkipTheFieldAndContinueFromSavePoint;

            return ProcessorResult.Continue;
        }

        /// <summary>
        /// Turns the raw value into an item count for a later FieldRef array. With IsSizePlusOne a
        /// stored 5 becomes 4 items. The count goes into LocalValues, while the block receives the
        /// raw, unadjusted value.
        /// </summary>
        private static ProcessorResult SizeOf(ReadingContext ctx, IMetaField field, object value)
        {
            if (field.SizeOf == null)
                return ProcessorResult.Continue;

            int size = Convert.ToInt32(value);

            if (field.SizeOf.IsSizePlusOne)
                --size;

            // A stored 0 with IsSizePlusOne gives -1, which is handled like running out of data.
            if (size < 0)
            {
                if (!ctx.SomeFieldsAreOk)
                    return ProcessorResult.Fault;

                return ProcessorResult.Stop;
            }

            ctx.LocalValues[field] = size;
            field.SetValue(ctx.Block, value);

            return ProcessorResult.SkipTheField;
        }

        /// <summary>
        /// Handles a factor field, one whose value divides another field. If the scaled field was
        /// read first, its stashed raw value is divided now: raw 1500 with factor 100 stores 15.0
        /// on the scaled field. Otherwise the factor is stashed and Scale completes the pair later.
        /// The stashed raw value is unboxed as double, so the scaled field must have been read as a
        /// double.
        /// </summary>
        private static ProcessorResult ScaleOf(ReadingContext ctx, IMetaField field, object value)
        {
            if (field.ScaleOf == null)
                return ProcessorResult.Continue;
            
            object factorValue;

            if (ctx.LocalValues.TryGetValue(field.ScaleOf, out factorValue))
            {
                ctx.SomeFieldsAreOk = true;
                field.SetValue(ctx.Block, value);
                double factor = Convert.ToDouble(value);

                // A zero factor falls back to the factor field's declared default, and then to
                // 1.0, so the division never uses zero.
                if (factor == 0)
                    factor = Convert.ToInt64(field.ScaleOf.Scale.FactorField.DefaultValue);

                if(factor == 0)
                    factor = 1.0;

                field.ScaleOf.SetValue(ctx.Block, (double)factorValue / factor);
            }
            else
                ctx.LocalValues[field] = value;

            return ProcessorResult.SkipTheField;
        }

        /// <summary>
        /// Mirror of ScaleOf for the scaled field itself, so the pair completes in whichever order
        /// the two fields appear. When the factor arrives first, this sets both the factor field
        /// and the scaled value. A zero factor becomes 1.0 directly, with no default lookup. If the
        /// partner field is never read, neither field is written and both keep their defaults.
        /// </summary>
        private static ProcessorResult Scale(ReadingContext ctx, IMetaField field, object value)
        {
            if (field.Scale == null || field.Scale.FactorField == null)
                return ProcessorResult.Continue;

            object factor;

            if (ctx.LocalValues.TryGetValue(field.Scale.FactorField, out factor))
            {
                ctx.SomeFieldsAreOk = true;
                field.Scale.FactorField.SetValue(ctx.Block, factor);
                double factorVal = Convert.ToDouble(factor);

                if (factorVal == 0)
                    factorVal = 1.0;

                field.SetValue(ctx.Block, (double)value / factorVal);
            }
            else
                ctx.LocalValues[field] = value;

            return ProcessorResult.SkipTheField;
        }

        private static ProcessorResult SetValue(ReadingContext ctx, IMetaField field, object value)
        {
            ctx.SomeFieldsAreOk = true;
            field.SetValue(ctx.Block, value);
            return ProcessorResult.Continue;
        }

        /// <summary>
        /// Checks in a set order: array, nested block, string, then the primitive type the field is
        /// serialized as. The first match decides how the field is read.
        /// </summary>
        private object ReadField(ReadingContext ctx, IMetaField metaField)
        {
            if (metaField.Array != null)
            {
                int size = GetArraySize(ctx, metaField);
                return ReadArray(metaField, size);
            }
            
            if (metaField.Block != null)
                return Deserialize(metaField.Block);

            if (metaField.StringInfo != null)
            {
                return ConvertString(metaField, ReadString(metaField));
            }

            if (metaField.SerializeAsType == typeof(short))
                return ReadInt16Field(metaField);

            if (metaField.SerializeAsType == typeof(int))
                return ReadInt32Field(metaField);

            if (metaField.SerializeAsType == typeof(uint))
                return ReadUInt32Field(metaField);

            if (metaField.SerializeAsType == typeof(ushort))
                return ReadUInt16Field(metaField);

            if (metaField.SerializeAsType == typeof(byte))
                return ReadByteField(metaField);

            if (metaField.SerializeAsType == typeof(double))
                return ReadDoubleField(metaField);

            throw new NotSupportedException();
        }

        /// <summary>
        /// Block-item arrays are checked before the primitive item types.
        /// </summary>
        private object ReadArray(IMetaField metaField, int size)
        {
            if (metaField.Array.BlockItem != null)
                return ReadBlocksArray(metaField.Array.BlockItem, size);

            if (metaField.Array.ItemType == typeof(int))
                return ReadInt32Array(metaField, size);

            if (metaField.Array.ItemType == typeof(short))
                return ReadInt16Array(metaField, size);

            if (metaField.Array.ItemType == typeof(ushort))
                return ReadUInt16Array(metaField, size);

            if (metaField.Array.ItemType == typeof(byte))
                return ReadByteArray(metaField, size);

            if (metaField.Array.ItemType == typeof(string))
                return ReadVarStringArray(metaField, size);

            throw new NotSupportedException();
        }

        /// <summary>
        /// Each primitive reader returns null without reading when the stream has fewer bytes left
        /// than the serialized size; CheckValue treats that null as running out of data.
        /// </summary>
        private object ReadDoubleField(IMetaField metaField)
        {
            if (_reader.BytesLeft < 8)
                return null;

            if (metaField.ClrFieldType == typeof(double))
                    return _reader.ReadDouble();

            throw new NotSupportedException();
        }

        private object ReadByteField(IMetaField metaField)
        {
            if (_reader.BytesLeft < 1)
                return null;

            if (metaField.ClrFieldType == typeof(byte))
                    return _reader.ReadByte();

            throw new NotSupportedException();
        }

        /// <summary>
        /// Reading into a short reinterprets the bits without a check, so 65535 becomes -1. An enum
        /// is looked up by the unsigned value widened to int.
        /// </summary>
        private object ReadUInt16Field(IMetaField metaField)
        {
            if (_reader.BytesLeft < 2)
                return null;

            if (metaField.ClrFieldType == typeof(ushort))
                    return _reader.ReadUInt16();

            if (metaField.ClrFieldType == typeof(short))
                    return (short)_reader.ReadUInt16();

            if (metaField.ClrFieldType == typeof(int))
                    return (int)_reader.ReadUInt16();

            if (metaField.ClrFieldType == typeof(double))
            {
                if (metaField.Scale == null)
                    return (double)_reader.ReadUInt16();
                else
                    return (_reader.ReadUInt16() / metaField.Scale.FixedFactor);
            }

            if (metaField.ClrFieldType.IsEnum)
                    return metaField.EnumInfo.GetValue((int)_reader.ReadUInt16());

            if (metaField.ClrFieldType == typeof(bool))
                    return _reader.ReadUInt16() != 0;

            throw new NotSupportedException();
        }

        /// <summary>
        /// The short, int and enum conversions here are checked, so an unsigned value outside the
        /// target range throws OverflowException instead of wrapping.
        /// </summary>
        private object ReadUInt32Field(IMetaField metaField)
        {
            if (_reader.BytesLeft < 4)
                return null;

            if (metaField.ClrFieldType == typeof(short))
                    return checked((short)_reader.ReadUInt32());

            if (metaField.ClrFieldType == typeof(int))
                    return checked((int)_reader.ReadUInt32());

            if (metaField.ClrFieldType == typeof(long))
                    return (long)_reader.ReadUInt32();

            if (metaField.ClrFieldType == typeof(double))
            {
                if (metaField.Scale == null)
                    return (double)_reader.ReadUInt32();
                else
                    return (_reader.ReadUInt32() / metaField.Scale.FixedFactor);
            }
            if (metaField.ClrFieldType.IsEnum)
                    return metaField.EnumInfo.GetValue(checked((int)_reader.ReadUInt32()));

            if (metaField.ClrFieldType == typeof(bool))
                    return _reader.ReadUInt32() != 0;

            throw new NotSupportedException();
        }

        /// <summary>
        /// Reading into a short keeps only the low 16 bits, without a check.
        /// </summary>
        private object ReadInt32Field(IMetaField metaField)
        {
            if (_reader.BytesLeft < 4)
                return null;

            if (metaField.ClrFieldType == typeof(short))
                    return (short)_reader.ReadInt32();

            if (metaField.ClrFieldType == typeof(int))
                    return _reader.ReadInt32();

            if (metaField.ClrFieldType == typeof(double))
            {
                if (metaField.Scale == null)
                    return (double)_reader.ReadInt32();
                else
                    return (_reader.ReadInt32() / metaField.Scale.FixedFactor);
            }

            if (metaField.ClrFieldType.IsEnum)
                    return metaField.EnumInfo.GetValue(_reader.ReadInt32());

            if (metaField.ClrFieldType == typeof(bool))
                    return _reader.ReadInt32() != 0;

            throw new NotSupportedException();
        }

        private object ReadInt16Field(IMetaField metaField)
        {
            if (_reader.BytesLeft < 2)
                return null;

            if (metaField.ClrFieldType == typeof(short))
                    return _reader.ReadInt16();

            if (metaField.ClrFieldType == typeof(int))
                    return (int)_reader.ReadInt16();

            if (metaField.ClrFieldType == typeof(double))
            {
                if (metaField.Scale == null)
                    return (double)_reader.ReadInt16();
                else
                    return (_reader.ReadInt16() / metaField.Scale.FixedFactor);
            }

            if (metaField.ClrFieldType.IsEnum)
                    return metaField.EnumInfo.GetValue((int)_reader.ReadInt16());

            if (metaField.ClrFieldType == typeof(bool))
                    return _reader.ReadInt16() != 0;

            throw new NotSupportedException();
        }

        private static object ConvertString(IMetaField metaField, string str)
        {
            if (metaField.ClrFieldType == typeof(string))
                return str;

            if (metaField.EnumInfo != null)
                return metaField.EnumInfo.GetValue(str);

            throw new NotSupportedException();
        }

        /// <summary>
        /// A FixedSize of zero marks a variable-length string. Only the fixed-size path compares
        /// its length with the bytes left and returns null when the data is too short.
        /// </summary>
        private string ReadString(IMetaField metaField)
        {
            if (metaField.StringInfo.FixedSize == 0)
            {
                return _reader.ReadVarString(metaField.StringsEncoding);
            }
            else
            {
                int size = metaField.StringInfo.FixedSize;

                if (size > _reader.BytesLeft)
                    return null;

                return _reader.ReadFixedString(size);
            }
        }

        /// <summary>
        /// May return fewer than size items: the loop ends when no bytes remain or when an item
        /// block fails and comes back null. A partial array therefore counts as a successful field.
        /// </summary>
        private Array ReadBlocksArray(IMetaBlock metaItem, int size)
        {
            var list = ListActivator.CreateList(metaItem.ClrBlockType, size);

            for (int i = 0; i < size && _reader.BytesLeft > 0; ++i)
            {
                object block = Deserialize(metaItem);

                if (block == null)
                    break;

                list.Add(block);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Each string is counted as taking at least one code unit, 1 byte in UTF-8 and 2
        /// otherwise. With 10 bytes left in a 2-byte encoding, more than 5 strings is rejected
        /// before any read.
        /// </summary>
        private Array ReadVarStringArray(IMetaField metaField, int size)
        {
            OtdrEncoding encoding = metaField.StringsEncoding;
            int stringSize = encoding == OtdrEncoding.UTF8 ? 1 : 2;
            
            if (size > _reader.BytesLeft / stringSize)
                return null;
            
            if (metaField.ClrFieldType == typeof(string[]))
                    return _reader.ReadVarStringArray(size, encoding);

            throw new NotSupportedException();
        }
        
        /// <summary>
        /// The same element count can be widened into int, short or ushort arrays; the checks
        /// before it compare the count against bytes left, one byte per item.
        /// </summary>
        private Array ReadByteArray(IMetaField metaField, int size)
        {
            if (_reader.BytesLeft < size)
                return null;

            if (metaField.ClrFieldType == typeof(byte[]))
                return _reader.ReadBytes(size);

            if (metaField.ClrFieldType == typeof(int[]))
                return _reader.ReadBytesAsInt32Array(size);

            if (metaField.ClrFieldType == typeof(short[]))
                return _reader.ReadBytesAsInt16Array(size);

            if (metaField.ClrFieldType == typeof(ushort[]))
                return _reader.ReadBytesAsUInt16Array(size);

            throw new NotSupportedException();
        }

        /// <summary>
        /// The count is compared with BytesLeft / 2 using integer division, so a trailing odd byte
        /// is ignored. With 7 bytes left, 3 items pass and 4 return null.
        /// </summary>
        private Array ReadUInt16Array(IMetaField metaField, int size)
        {
            if (_reader.BytesLeft / 2 < size)
                return null;

            if (metaField.ClrFieldType == typeof(int[]))
                return _reader.ReadUInt16AsInt32Array(size);

            if (metaField.ClrFieldType == typeof(ushort[]))
                return _reader.ReadUInt16Array(size);

            throw new NotSupportedException();
        }

        private Array ReadInt16Array(IMetaField metaField, int size)
        {
            if (_reader.BytesLeft / 2 < size)
                return null;

            if (metaField.ClrFieldType == typeof(int[]))
                    return _reader.ReadInt16AsInt32Array(size);

            if (metaField.ClrFieldType == typeof(short[]))
                return _reader.ReadInt16Array(size);

            if (metaField.ClrFieldType == typeof(double[]))
            {
                if (metaField.Scale != null)
                    return _reader.ReadInt16AsDoubleArray(size, metaField.Scale.FixedFactor);
                else
                    return _reader.ReadInt16AsDoubleArray(size);
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// With 7 bytes left, 7 / 4 = 1, so an array of 2 items returns null.
        /// </summary>
        private Array ReadInt32Array(IMetaField metaField, int size)
        {
            if (_reader.BytesLeft / 4 < size)
                return null;

            if (metaField.ClrFieldType == typeof(int[]))
                return _reader.ReadInt32Array(size);

            if (metaField.ClrFieldType == typeof(double[]))
            {
                if (metaField.Scale != null)
                    return _reader.ReadInt32AsDoubleArray(size, metaField.Scale.FixedFactor);
                else
                    return _reader.ReadInt32AsDoubleArray(size);
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// FieldRef needs the count stored by SizeOf for an earlier field in the same block; if
        /// that field has not been read, the dictionary lookup throws.
        /// </summary>
        private int GetArraySize(ReadingContext ctx, IMetaField metaField)
        {
            switch(metaField.Array.SizeType)
            {
                case SizeType.Fixed:
                    return metaField.Array.FixedSize;

                case SizeType.FieldRef:
                    return (int)ctx.LocalValues[metaField.Array.SizeField];

                // Whatever remains, minus the fixed size of the fields that follow the array in
                // this revision, is divided among the items. For example, 110 bytes left, 10 after
                // and 2-byte items give 50 items.
                case SizeType.Auto:
                    int fixedSize = metaField.Array.FixedSizeOfBlockAfter(_revision);
                    return (int)((_reader.BytesLeft - fixedSize) / StructUtils.SizeOf(metaField.Array.ItemType));
            }
            
            throw new NotSupportedException();
        }

        /// <summary>
        /// Shared by this block and every nested block it reads, so all reads advance a single
        /// position.
        /// </summary>
        private readonly BinaryReader _reader;
        private readonly int _revision;
    }
}
