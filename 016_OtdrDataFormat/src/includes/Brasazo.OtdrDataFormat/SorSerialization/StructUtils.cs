/*
 * Computes the serialized byte size of blocks from the same compiled metadata the serializer
 * walks, and looks up their revisions. Instance sizes read actual values such as array lengths,
 * string contents, enum labels and nested objects. Type-only sizes instead treat variable-length
 * arrays as empty and variable strings as holding only their terminator. String sizes include one
 * terminating character, encoded with either the caller's default encoding or Unicode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Brasazo.SharedCommons.SorSerialization
{
    public static class StructUtils
    {
        /// <summary>
        /// Width in bytes of a primitive wire type; a string item counts as 1 byte, and any other
        /// type throws NotSupportedException.
        /// </summary>
        public static int SizeOf(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (type == typeof(string))
            {
                return 1;
            }

            if (type == typeof(int))
            {
                return 4;
            }

            if (type == typeof(short))
            {
                return 2;
            }

            if (type == typeof(ushort))
            {
                return 2;
            }

            if (type == typeof(double))
            {
                return 8;
            }

            if (type == typeof(byte))
            {
                return 1;
            }

            if (type == typeof(uint))
            {
                return 4;
            }

            throw new NotSupportedException();
        }

        public static int SizeOf(object block, int revision, Brasazo.OtdrDataFormat.SorSerialization.Encoding defaultEncoding)
        {
            if (block == null)
            {
                throw new ArgumentNullException("block");
            }

            // Sums the instance size of every field present in the given revision.
            var fields = StructCompiler.CompileBlock(block.GetType()).GetFields(revision);
            return fields.Sum(field => SizeOf(block, field, revision, defaultEncoding));
        }

        internal static int SizeOf(object block, IMetaField field, int revision, Brasazo.OtdrDataFormat.SorSerialization.Encoding defaultEncoding)
        {
            if (block == null)
            {
                throw new ArgumentNullException("block");
            }
            
            if (field == null)
            {
                throw new ArgumentNullException("field");
            }
            
            // Expected fields are sized from their fixed value, matching what the serializer
            // writes.
            var value = field.Expected == null ? field.GetValue(block) : field.Expected.Value;

            if (field.Array != null)
            {
                // For fixed arrays the declared count decides the size, not the instance. A block
                // array uses the type-only block size times the count, so a fixed array of 3
                // blocks of 10 bytes counts 30.
                if (field.Array.FixedSize != 0)
                {
                    if (field.Array.BlockItem == null)
                    {
                        return SizeOfSimpleArray((Array)value, field.Array.ItemType, field.StringsEncoding, field.Array.FixedSize, defaultEncoding);
                    }
                    else
                    {
                        return SizeOf(field.Array.BlockItem, revision, defaultEncoding) * field.Array.FixedSize;
                    }
                }

                // A null variable-length array counts 0, since the serializer writes nothing for
                // it.
                if (value == null)
                {
                    return 0;
                }

                if (field.Array.BlockItem != null)
                {
                    return SizeOf((IEnumerable)(Array)value, revision, defaultEncoding);
                }

                return SizeOfSimpleArray((Array)value, field.Array.ItemType, field.StringsEncoding, field.Array == null ? 0 : field.Array.FixedSize, defaultEncoding);
            }

            // Fixed strings always take FixedSize bytes. Variable strings are measured from the
            // enum label or the string itself, plus the terminator.
            if (field.SerializeAsType == typeof(string))
            {
                if (field.StringInfo.FixedSize != 0)
                {
                    return field.StringInfo.FixedSize;
                }

                if (field.EnumInfo != null)
                {
                    var label = field.EnumInfo.GetLabel(value);
                    return GetStrSize(field.StringsEncoding, label, defaultEncoding);
                }

                return GetStrSize(field.StringsEncoding, (string)value, defaultEncoding);
            }

            // A nested block is measured from its own instance value.
            if (field.Block != null)
            {
                return SizeOf(value, revision, defaultEncoding);
            }

            return SizeOf(field.SerializeAsType);
        }

        internal static int SizeOf(IMetaBlock block, int revision, Brasazo.OtdrDataFormat.SorSerialization.Encoding defaultEncoding)
        {
            if (block == null)
            {
                throw new ArgumentNullException("block");
            }

            return block.GetFields(revision).Sum(f => SizeOf(f, revision, defaultEncoding));
        }

        public static int SizeOf(Type type, int revision, Brasazo.OtdrDataFormat.SorSerialization.Encoding defaultEncoding)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            var block = StructCompiler.CompileBlock(type);
            return SizeOf(block, revision, defaultEncoding);
        }

        /// <summary>
        /// Type-only size: variable-length arrays count 0 and a variable string counts just its
        /// terminator, so the result reflects only the fixed parts of the layout for the revision.
        /// </summary>
        internal static int SizeOf(IMetaField field, int revision, Brasazo.OtdrDataFormat.SorSerialization.Encoding defaultEncoding)
        {
            if (field == null)
            {
                throw new ArgumentNullException("field");
            }

            if (field.Array != null)
            {
                if (field.Array.SizeType != SizeType.Fixed)
                {
                    return 0;
                }

                var fixedSize = field.Array.FixedSize;

                if (field.Array.BlockItem != null)
                {
                    return SizeOf(field.Array.BlockItem, revision, defaultEncoding) * fixedSize;
                }

                return SizeOf(field.Array.ItemType) * fixedSize;
            }

            if (field.StringInfo != null)
            {
                var size = field.StringInfo.FixedSize;
                if (size == 0)
                {
                    return GetStrSize(field.StringsEncoding, string.Empty, defaultEncoding);
                }
                return size;
            }

            if (field.Block != null)
            {
                // Nested blocks are sized by compiling the member's CLR type.
                return SizeOf((Type)field.ClrFieldType, revision, defaultEncoding);
            }

            return SizeOf(field.SerializeAsType);
        }

        /// <summary>
        /// Appends a NUL before encoding so the count includes the terminator, and a null value
        /// counts the terminator only. Example: with a one-byte-per-character default encoding,
        /// "AB" counts 3. Any encoding other than OtdrEncoding.Default uses Unicode.
        /// </summary>
        static int GetStrSize(OtdrEncoding encoding, string value, Brasazo.OtdrDataFormat.SorSerialization.Encoding defaultEncoding)
        {
            return (encoding == OtdrEncoding.Default ? defaultEncoding : Brasazo.OtdrDataFormat.SorSerialization.Encoding.Unicode).GetBytes(value + '\x0').Length;
        }

        /// <summary>
        /// String arrays are summed string by string, and with a fixed count they must be non-null
        /// with exactly that many elements. Other item types multiply the item width by the fixed
        /// count when one is set, so a null value is never touched then; otherwise they use the
        /// actual length, so 5 ints count 20.
        /// </summary>
        static int SizeOfSimpleArray(Array value, Type realItemType, OtdrEncoding encoding, int fixedSize, Brasazo.OtdrDataFormat.SorSerialization.Encoding defaultEncoding)
        {
            if (realItemType == typeof(string))
            {
                var strings = (string[])value;
            
                if (fixedSize != 0 && (strings == null || strings.Length != fixedSize))
                {
                    throw new LorvarelSerializationException("You have fixed size array with wrong elements count");
                }

                return strings.Sum(s => GetStrSize(encoding, s, defaultEncoding));
            }

            return fixedSize != 0 ? SizeOf(realItemType) * fixedSize : SizeOf(realItemType) * value.Length;
        }

        /// <summary>
        /// Sums the instance size of each element, each compiled from its own runtime type.
        /// </summary>
        static int SizeOf(IEnumerable array, int revision, Brasazo.OtdrDataFormat.SorSerialization.Encoding defaultEncoding)
        {
            return array.Cast<object>().Sum(i => SizeOf(i, revision, defaultEncoding));
        }

        public static int GetRevision(object block)
        {
            if (block == null)
            {
                throw new ArgumentNullException("block");
            }

            // Asks the compiled metadata of the block's runtime type for its transitive revision.
            return StructCompiler.CompileBlock(block.GetType()).GetTransitiveRevision();
        }

        public static int GetRevision(object block, int revision)
        {
            if (block == null)
            {
                throw new ArgumentNullException("block");
            }

            return StructCompiler.CompileBlock(block.GetType()).GetTransitiveRevision(revision);
        }

        /// <summary>
        /// Highest revision among the blocks; an empty sequence makes Max throw
        /// InvalidOperationException.
        /// </summary>
        public static int GetRevision(IEnumerable<object> blocks)
        {
            if (blocks == null)
            {
                throw new ArgumentNullException("blocks");
            }

            return blocks.Max(b => GetRevision(b));
        }
    }
}
