namespace Brasazo.SharedCommons.SorSerialization
{
    using System;
    using System.IO;
    using Brasazo.OtdrDataFormat.SorSerialization;

    public sealed class BinaryWriter
    {
        public BinaryWriter(System.IO.BinaryWriter writer, Encoding defaultEncoding = null)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            _checksum = new Checksum();
            _writer = writer;
            _defaultEncoding = defaultEncoding ?? Encoding.UTF8;
        }

        private readonly System.IO.BinaryWriter _writer;
        private readonly Encoding _defaultEncoding;
        private readonly Checksum _checksum;
        private readonly PositionCatcher _catcher = new PositionCatcher();

        [CLSCompliant(false)]
        public ushort Checksum
        {
            get { return _checksum.Value; }
        }

        /// <exception cref="IOException">An I/O error occurred.</exception>
        /// <exception cref="ObjectDisposedException">The stream is closed.</exception>
        [CLSCompliant(false)]
        public void Write(ushort value)
        {
            _writer.Write(value);
            _checksum.Apply(value);
        }

        /// <exception cref="IOException">An I/O error occurred.</exception>
        /// <exception cref="ObjectDisposedException">The stream is closed.</exception>
        public void Write(short value)
        {
            _writer.Write(value);
            _checksum.Apply(value);
        }

        /// <exception cref="IOException">An I/O error occurred.</exception>
        /// <exception cref="ObjectDisposedException">The stream is closed.</exception>
        public void Write(int value)
        {
            _writer.Write(value);
            _checksum.Apply(value);
        }

        /// <exception cref="IOException">An I/O error occurred.</exception>
        /// <exception cref="ObjectDisposedException">The stream is closed.</exception>
        [CLSCompliant(false)]
        public void Write(uint value)
        {
            _writer.Write(value);
            _checksum.Apply(value);
        }

        /// <exception cref="IOException">An I/O error occurred.</exception>
        /// <exception cref="ObjectDisposedException">The stream is closed.</exception>
        public void Write(double value)
        {
            _writer.Write(value);
            _checksum.Apply(value);
        }

        /// <exception cref="IOException">An I/O error occurred.</exception>
        /// <exception cref="ObjectDisposedException">The stream is closed.</exception>
        public void Write(byte value)
        {
            _writer.Write(value);
            _checksum.Apply(value);
        }

        /// <exception cref="IOException">An I/O error occurred.</exception>
        /// <exception cref="ObjectDisposedException">The stream is closed.</exception>
        public void WriteVarString(string value, OtdrEncoding encoding)
        {
            Encoding enc = _defaultEncoding;

            if (encoding != OtdrEncoding.UTF8)
                enc = Brasazo.OtdrDataFormat.SorSerialization.Encoding.Unicode;

            byte[] bytes;

            if (value != null)
            {
                bytes = enc.GetBytes(value);
            }
            else
            {
                bytes = new byte[0];
            }

            _writer.Write(bytes);
            _checksum.Apply(bytes);

            byte[] nullCharBytes = enc.GetBytes(new char[1]);
            
            _writer.Write(nullCharBytes);
            _checksum.Apply(nullCharBytes);
        }

        /// <exception cref="IOException">An I/O error occurred.</exception>
        /// <exception cref="ObjectDisposedException">The stream is closed.</exception>
        public void WriteFixedString(string value, int fixedSize, OtdrEncoding encoding)
        {
            if(fixedSize < 0)
                throw new ArgumentOutOfRangeException("fixedSize");

            Encoding enc = _defaultEncoding;

            if (encoding != OtdrEncoding.UTF8)
                enc = Brasazo.OtdrDataFormat.SorSerialization.Encoding.Unicode;

            if (value == null || value.Length < fixedSize)
            {
                value = (value ?? string.Empty).PadRight(fixedSize, '\0');
            }

            byte[] bytes = enc.GetBytes(value.Substring(0, fixedSize));

            _writer.Write(bytes);
            _checksum.Apply(bytes);
        }

        /// <exception cref="IOException">An I/O error occurred.</exception>
        /// <exception cref="ObjectDisposedException">The stream is closed.</exception>
        public void Write(byte[] array)
        {
            if(array == null)
                throw new ArgumentNullException("array");

            _writer.Write(array);
            _checksum.Apply(array);
        }
        
        /// <exception cref="IOException">An I/O error occurred.</exception>
        /// <exception cref="ObjectDisposedException">The stream is closed.</exception>
        public void Write(short[] array)
        {
            if (array == null)
                throw new ArgumentNullException("array");

            for (int i = 0; i < array.Length; ++i)
            {
                short value = array[i];
                _writer.Write(value);
                _checksum.Apply(value);
            }
        }

        /// <exception cref="IOException">An I/O error occurred.</exception>
        /// <exception cref="ObjectDisposedException">The stream is closed.</exception>
        [CLSCompliant(false)]
        public void Write(ushort[] array)
        {
            if (array == null)
                throw new ArgumentNullException("array");

            for (int i = 0; i < array.Length; ++i)
            {
                ushort value = array[i];
                _writer.Write(value);
                _checksum.Apply(value);
            }
        }

        /// <exception cref="IOException">An I/O error occurred.</exception>
        /// <exception cref="ObjectDisposedException">The stream is closed.</exception>
        public void Write(int[] array)
        {
            if (array == null)
                throw new ArgumentNullException("array");

            for (int i = 0; i < array.Length; ++i)
            {
                int value = array[i];
                _writer.Write(value);
                _checksum.Apply(value);
            }
        }
        
        /// <exception cref="IOException">An I/O error occurred.</exception>
        /// <exception cref="ObjectDisposedException">The stream is closed.</exception>
        public void Write(string[] array, OtdrEncoding encoding)
        {
            if (array == null)
                throw new ArgumentNullException("array");

            for (int i = 0; i < array.Length; ++i)
            {
                WriteVarString(array[i], encoding);
            }
        }

        /// <exception cref="IOException">An I/O error occurred.</exception>
        /// <exception cref="ObjectDisposedException">The stream is closed.</exception>
        /// <exception cref="OverflowException">Array contains lower or higher than <see cref="UInt16.MaxValue"/> value.</exception>
        public void WriteUShortArray(int[] array)
        {
            if (array == null)
                throw new ArgumentNullException("array");

            for (int i = 0; i < array.Length; ++i)
            {
                ushort value = checked((ushort)array[i]);
                _writer.Write(value);
                _checksum.Apply(value);
            }
        }

        /// <exception cref="IOException">An I/O error occurred.</exception>
        /// <exception cref="ObjectDisposedException">The stream is closed.</exception>
        public void WriteUShortArray(double[] array)
        {
            if (array == null)
                throw new ArgumentNullException("array");

            for (int i = 0; i < array.Length; ++i)
            {
                ushort value = (ushort)array[i];
                _writer.Write(value);
                _checksum.Apply(value);
            }
        }

        /// <exception cref="IOException">An I/O error occurred.</exception>
        /// <exception cref="ObjectDisposedException">The stream is closed.</exception>
        /// <exception cref="OverflowException">Array contains lower or higher than <see cref="UInt16.MaxValue"/> value.</exception>
        public void WriteUShortArray(double[] array, double scale, RoundingMethod rounding)
        {
            if (array == null)
                throw new ArgumentNullException("array");

            for (int i = 0; i < array.Length; ++i)
            {
                ushort value = checked((ushort)(U.Round(rounding, array[i] * scale)));
                _writer.Write(value);
                _checksum.Apply(value);
            }
        }
  
        /// <exception cref="IOException">An I/O error occurred.</exception>
        /// <exception cref="ObjectDisposedException">The stream is closed.</exception>
        /// <exception cref="OverflowException">Array contains lower or higher than <see cref="Int16.MaxValue"/> value.</exception>
        public void WriteShortArray(int[] array)
        {
            if (array == null)
                throw new ArgumentNullException("array");

            for (int i = 0; i < array.Length; ++i)
            {
                short value = checked((short)(array[i]));
                _writer.Write(value);
                _checksum.Apply(value);
            }
        }

        /// <exception cref="IOException">An I/O error occurred.</exception>
        /// <exception cref="ObjectDisposedException">The stream is closed.</exception>
        /// <exception cref="OverflowException">Array contains lower or higher than <see cref="Int16.MaxValue"/> value.</exception>
        public void WriteShortArray(double[] array)
        {
            if (array == null)
                throw new ArgumentNullException("array");

            for (int i = 0; i < array.Length; ++i)
            {
                short value = checked((short)(array[i]));
                _writer.Write(value);
                _checksum.Apply(value);
            }
        }

        /// <exception cref="IOException">An I/O error occurred.</exception>
        /// <exception cref="ObjectDisposedException">The stream is closed.</exception>
        /// <exception cref="OverflowException">Array contains lower or higher than <see cref="Int16.MaxValue"/> value.</exception>
        public void WriteShortArray(double[] array, double scale, RoundingMethod rounding)
        {
            if (array == null)
                throw new ArgumentNullException("array");

            for (int i = 0; i < array.Length; ++i)
            {
                short value = checked((short)(U.Round(rounding, array[i] * scale)));
                _writer.Write(value);
                _checksum.Apply(value);
            }
        }

        /// <exception cref="IOException">An I/O error occurred.</exception>
        /// <exception cref="ObjectDisposedException">The stream is closed.</exception>
        /// <exception cref="OverflowException">Array contains lower or higher than <see cref="Int32.MaxValue"/> value.</exception>
        public void WriteIntArray(double[] array)
        {
            if (array == null)
                throw new ArgumentNullException("array");

            for (int i = 0; i < array.Length; ++i)
            {
                int value = checked((int)array[i]);
                _writer.Write(value);
                _checksum.Apply(value);
            }
        }
        
        /// <exception cref="IOException">An I/O error occurred.</exception>
        /// <exception cref="ObjectDisposedException">The stream is closed.</exception>
        /// <exception cref="OverflowException">Array contains lower or higher than <see cref="Int32.MaxValue"/> value.</exception>
        public void WriteIntArray(double[] array, double scale, RoundingMethod rounding)
        {
            if (array == null)
                throw new ArgumentNullException("array");

            for (int i = 0; i < array.Length; ++i)
            {
                int value = checked((int)(U.Round(rounding, array[i] * scale)));
                _writer.Write(value);
                _checksum.Apply(value);
            }
        }

        /// <exception cref="IOException">An I/O error occurred.</exception>
        /// <exception cref="ObjectDisposedException">The stream is closed.</exception>
        /// <exception cref="OverflowException">Array contains lower or higher than <see cref="Byte.MaxValue"/> value.</exception>
        public void WriteBytesArray(int[] array)
        {
            if (array == null)
                throw new ArgumentNullException("array");

            for (int i = 0; i < array.Length; ++i)
            {
                byte value = checked((byte)(array[i]));
                _writer.Write(value);
                _checksum.Apply(value);
            }
        }

        /// <exception cref="IOException">An I/O error occurred.</exception>
        /// <exception cref="ObjectDisposedException">The stream is closed.</exception>
        public void Write(byte value, int bytesCount)
        {
            for (int i = 0; i < bytesCount; ++i)
            {
                _writer.Write(value);
            }

            _checksum.Apply(value, bytesCount);
        }
    }
}
