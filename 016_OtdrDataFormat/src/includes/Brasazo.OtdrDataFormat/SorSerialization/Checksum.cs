/*
 * Computes a 16-bit CRC that shifts the most significant bit first, uses the CCITT polynomial
 * 0x1021, starts from 0xFFFF and applies no final XOR. Calc gets it in one pass over a reader's
 * stream. A fresh instance can also build it up step by step: every Apply overload splits its
 * argument into bytes and sends each through Apply(byte), so the same bytes in the same order give
 * the same Value either way. The multi-byte overloads take bytes in BitConverter order, which
 * follows the machine's endianness.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Brasazo.SharedCommons.SorSerialization
{
    [SuppressMessage("", "CA1051")]
    public sealed class Checksum
    {
        /// <summary>
        /// Initial register value, so an instance that has seen no bytes reports 0xFFFF.
        /// </summary>
        const UInt16 StartValue = UInt16.MaxValue;

        public Checksum()
        {
            Value = StartValue;
        }

        Checksum(UInt16 value)
        {
            Value = value;
        }

        [CLSCompliant(false)]
        public UInt16 Value { get; private set; }

        /// <summary>
        /// Rewinds the stream and folds in every byte except the last two, leaving the position
        /// just before them. A stream of 2 bytes or fewer processes nothing and yields 0xFFFF. A
        /// 10-byte stream processes bytes 0 to 7.
        /// </summary>
        public static Checksum Calc(System.IO.BinaryReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            const int crcPoly = 0x1021;
            UInt16 bitXorValue = UInt16.MaxValue;

            reader.BaseStream.Seek(0, SeekOrigin.Begin);
            long length = reader.BaseStream.Length - 2;

            while (--length >= 0)
            {
                // Same per-byte step as Apply(byte), written inline.
                bitXorValue ^= (UInt16)(reader.ReadByte() << 8);
                for (int j = 0; j < 8; j++)
                {
                    if ((bitXorValue & 0x8000) == 0)
                    {
                        bitXorValue <<= 1;
                    }
                    else
                    {
                        bitXorValue = (UInt16)((bitXorValue << 1) ^ crcPoly);
                    }
                }
            }

            return new Checksum(bitXorValue);
        }

        /// <summary>
        /// Unlike ToUInt16, this conversion does no null check of its own.
        /// </summary>
        [CLSCompliant(false)]
        public static implicit operator UInt16(Checksum value)
        {
            return value.Value;
        }

        [CLSCompliant(false)]
        public static UInt16 ToUInt16(Checksum value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            return value.Value;
        }

        /// <summary>
        /// Advances the register by one byte. Example: from 0xFFFF, applying 0xFF XORs the high
        /// half to give 0x00FF. Bit 15 then stays clear through all eight shifts, so the result is
        /// 0xFF00 with no polynomial XOR.
        /// </summary>
        public void Apply(byte value)
        {
            const int crcPoly = 0x1021;

            UInt16 bitXorValue = Value;

            // The byte enters the high half of the register. The eight shifts below consume it bit
            // by bit and XOR in the polynomial whenever a 1 is about to be shifted out of bit 15.
            bitXorValue ^= (UInt16)(value << 8);
            for (int i = 0; i < 8; i++)
            {
                if ((bitXorValue & 0x8000) == 0)
                {
                    bitXorValue <<= 1;
                }
                else
                {
                    bitXorValue = (UInt16)((bitXorValue << 1) ^ crcPoly);
                }
            }

            Value = bitXorValue;
        }

        /// <summary>
        /// Feeds the 8 bytes of the double's IEEE 754 representation in BitConverter order.
        /// </summary>
        public void Apply(Double value)
        {
            var values = BitConverter.GetBytes(value);

            foreach (var _value in values)
            {
                Apply(_value);
            }
        }

        public void Apply(Int32 value)
        {
            var values = BitConverter.GetBytes(value);

            foreach (var _value in values)
            {
                Apply(_value);
            }
        }

        [CLSCompliant(false)]
        public void Apply(UInt32 value)
        {
            var values = BitConverter.GetBytes(value);

            foreach (var _value in values)
            {
                Apply(_value);
            }
        }

        public void Apply(Int16 value)
        {
            var values = BitConverter.GetBytes(value);

            foreach (var _value in values)
            {
                Apply(_value);
            }
        }

        [CLSCompliant(false)]
        public void Apply(UInt16 value)
        {
            var values = BitConverter.GetBytes(value);

            foreach (var _value in values)
            {
                Apply(_value);
            }
        }

        public void Apply(byte[] value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            foreach (var _v in value)
            {
                Apply(_v);
            }
        }

        /// <summary>
        /// Feeds the same byte count times; a count of zero or less leaves Value unchanged.
        /// </summary>
        public void Apply(byte value, int count)
        {
            for (int i = 0; i < count; i++)
            {
                Apply(value);
            }
        }    
    }
}
