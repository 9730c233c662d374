/*
 * Reads little-endian values, arrays and strings from a System.IO.BinaryReader while keeping its
 * own copy of the stream position, so each read can be checked against the current frame. A frame
 * is a byte range starting at the current position. Frames nest on a stack: StartFrame opens one,
 * and disposing the object it returns closes it. Every read throws EndOfStreamException, or
 * returns null for unterminated strings, when the innermost frame has too few bytes left. Closing
 * a frame seeks to its end, so unread bytes inside it are skipped. A root frame covering the rest
 * of the stream is opened in the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Brasazo.OtdrDataFormat.SorSerialization;
using Brasazo.SharedCommons.Miscellanea;

namespace Brasazo.SharedCommons.SorSerialization
{
	/// <summary>
	/// The wrapped reader must not be read or seeked by other code while this wrapper is used,
	/// because _position is advanced by hand after each read rather than read back from the stream.
	/// </summary>
	public sealed class BinaryReader
	{
		/// <summary>
		/// A bounded byte range of the input; only its absolute end offset is kept, since the start
		/// is only needed to compute that end.
		/// </summary>
		private struct Frame
		{
			public readonly long EndPosition;

			public Frame(long startPosition, long length)
			{
				EndPosition = startPosition + length;
			}
		}

		/// <summary>
		/// Absolute stream offset of the next byte to read, kept equal to the base stream's
		/// position by adding each read's size.
		/// </summary>
		private long _position;

		public BinaryReader(System.IO.BinaryReader input, Encoding defaultEncoding = null)
		{
			if (input == null)
				throw new ArgumentNullException("input");

			_reader = input;
			// With no encoding given, the code page 1251 encoding is used for fixed strings and
			// BASIC variable strings.
			_defaultEncoding = defaultEncoding ?? Encoding.GetEncoding(1251);
			_position = input.BaseStream.Position;
			// Opens the root frame from the starting position to the end of the stream; its
			// disposer is dropped, so this frame is never popped.
			StartFrameInternal(input.BaseStream.Length - _position);
		}

		public long Position
		{
			get { return _position; }
			// Setting the same value skips the seek; any other value seeks the base stream
			// absolutely, and this is how closing a frame jumps to the frame's end.
			set
			{
				if (_position == value)
					return;

				_position = value;
				_reader.BaseStream.Seek(_position, SeekOrigin.Begin);
			}
		}

		/// <summary>
		/// Counts only to the end of the innermost frame, not the stream; for a frame opened at
		/// offset 100 with size 20 and Position 110, it is 10.
		/// </summary>
		public long BytesLeft { get { return _currentFrame.EndPosition - Position; } }

		private readonly Stack<Frame> _frames = new Stack<Frame>();

		/// <summary>
		/// The new frame must fit inside the current one; a size of 0 is allowed and gives a frame
		/// in which every read fails.
		/// </summary>
		public IDisposable StartFrame(long size)
		{
			if(size > BytesLeft)
				throw new EndOfStreamException();

			return StartFrameInternal(size);
		}

		/// <summary>
		/// Frames must be disposed in reverse order of creation, since the disposer pops whatever
		/// frame is on top rather than the one it was made for.
		/// </summary>
		private IDisposable StartFrameInternal(long size)
		{
			_currentFrame = new Frame(_position, size);
			_frames.Push(_currentFrame);
			// On dispose: pop the top frame, seek to its end (skipping anything not read inside
			// it), and make the enclosing frame current again.
			return Disposable.GetDisposable(() =>
			                          	{
			                          		var last = _frames.Pop();
			                          		Position = last.EndPosition;
			                          		_currentFrame = _frames.Peek();
			                          	});
		}

		/// <summary>
		/// Each scalar read checks the frame first, then reads from the wrapped reader, then moves
		/// _position by the value's size.
		/// </summary>
		public byte ReadByte()
		{
			if (BytesLeft < sizeof(byte))
				throw new EndOfStreamException();

			var result = _reader.ReadByte();
			_position += sizeof(byte);
			return result;
		}

		public short ReadInt16()
		{
			if (BytesLeft < sizeof(short))
				throw new EndOfStreamException();

			var result = _reader.ReadInt16();
			_position += sizeof(short);
			return result;
		}

		[CLSCompliant(false)]
		public ushort ReadUInt16()
		{
			if (BytesLeft < sizeof(ushort))
				throw new EndOfStreamException();

			var result = _reader.ReadUInt16();
			_position += sizeof(ushort);
			return result;
		}

		public int ReadInt32()
		{
			if (BytesLeft < sizeof(int))
				throw new EndOfStreamException();

			var result = _reader.ReadInt32();
			_position += sizeof(int);
			return result;
		}

		[CLSCompliant(false)]
		public uint ReadUInt32()
		{
			if (BytesLeft < sizeof(uint))
				throw new EndOfStreamException();

			var result = _reader.ReadUInt32();
			_position += sizeof(uint);
			return result;
		}

		/// <summary>
		/// The double comes back boxed as object, so callers must unbox or cast it.
		/// </summary>
		public object ReadDouble()
		{
			if (BytesLeft < sizeof(double))
				throw new EndOfStreamException();

			var result = _reader.ReadDouble();
			_position += sizeof(double);
			return result;
		}

		/// <summary>
		/// Decodes exactly length bytes with the default encoding, whatever the bytes contain.
		/// </summary>
		public string ReadFixedString(int length)
		{
			if (length < 0)
				throw new ArgumentOutOfRangeException("length");
			if (length > BytesLeft)
				throw new EndOfStreamException();
			// A zero length returns an empty string without touching the stream.
			if (length == 0)
				return "";

			var bytes = _reader.ReadBytes(length);
			var result = _defaultEncoding.GetString(bytes, 0, bytes.Length);
			_position += length;
			return result;
		}

		/// <summary>
		/// Reads code units until one equals the encoded terminator character, which is not part of
		/// the result; BASIC uses the default encoding, any other value uses Encoding.Unicode.
		/// </summary>
		public string ReadVarString(OtdrEncoding encoding)
		{
			var enc = encoding == OtdrEncoding.BASIC ? _defaultEncoding : Encoding.Unicode;
			// The terminator's encoded length sets the code-unit width used for every read in the
			// loop.
			byte[] trailChar = enc.GetBytes(new[] {'\0'});
			var charValue = new byte[trailChar.Length];

			using(var sb = new MemoryStream())
			{
				while (true)
				{
					// If the frame ends before a terminator is found, the method returns null, and
					// the bytes already read stay consumed.
					if (!ReadChar(charValue))
						return null;

					if (AreEqual(charValue, trailChar))
						break;

					sb.Write(charValue, 0, charValue.Length);
				}

				var bytes = sb.ToArray();
				return enc.GetString(bytes, 0, bytes.Length);
			}
		}

		/// <summary>
		/// Array reads check count against whole elements left, read each element, then advance
		/// _position once by count times the element size.
		/// </summary>
		public byte[] ReadBytes(int count)
		{
			if (count < 0)
				throw new ArgumentOutOfRangeException("count");
			if (count > (BytesLeft/sizeof(byte)))
				throw new EndOfStreamException();

			var result = _reader.ReadBytes(count);
			_position += count;
			return result;
		}

		public short[] ReadInt16Array(int count)
		{
			if (count < 0)
				throw new ArgumentOutOfRangeException("count");
			// Integer division ignores a partial trailing element: with 7 bytes left, at most 3
			// Int16 values can be read.
			if (count > (BytesLeft / sizeof(short)))
				throw new EndOfStreamException();

			var result = new short[count];
			for (int i = 0; i < count; i++)
				result[i] = _reader.ReadInt16(); 
			
			_position += count * sizeof(short);
			return result;
		}

		[CLSCompliant(false)]
		public ushort[] ReadUInt16Array(int count)
		{
			if (count < 0)
				throw new ArgumentOutOfRangeException("count");
			if (count > (BytesLeft / sizeof(ushort)))
				throw new EndOfStreamException();

			var result = new ushort[count];
			for (int i = 0; i < count; i++)
				result[i] = _reader.ReadUInt16();

			_position += count * sizeof(ushort);
			return result;
		}

		public int[] ReadInt32Array(int count)
		{
			if (count < 0)
				throw new ArgumentOutOfRangeException("count");
			if (count > (BytesLeft / sizeof(int)))
				throw new EndOfStreamException();

			var result = new int[count];
			for (int i = 0; i < count; i++)
				result[i] = _reader.ReadInt32();

			_position += count * sizeof(int);
			return result;
		}

		/// <summary>
		/// These variants read one byte per element and widen it into a larger element type, so the
		/// frame check divides by one byte.
		/// </summary>
		public int[] ReadBytesAsInt32Array(int count)
		{
			if (count < 0)
				throw new ArgumentOutOfRangeException("count");
			if (count > (BytesLeft / sizeof(byte)))
				throw new EndOfStreamException();

			var result = new int[count];
			for (int i = 0; i < count; i++)
				result[i] = _reader.ReadByte();

			_position += count * sizeof(byte);
			return result;
		}

		[CLSCompliant(false)]
		public ushort[] ReadBytesAsUInt16Array(int count)
		{
			if (count < 0)
				throw new ArgumentOutOfRangeException("count");
			if (count > (BytesLeft / sizeof(byte)))
				throw new EndOfStreamException();

			var result = new ushort[count];
			for (int i = 0; i < count; i++)
				result[i] = _reader.ReadByte();

			_position += count * sizeof(byte);
			return result;
		}

		public short[] ReadBytesAsInt16Array(int count)
		{
			if (count < 0)
				throw new ArgumentOutOfRangeException("count");
			if (count > (BytesLeft / sizeof(byte)))
				throw new EndOfStreamException();

			var result = new short[count];
			for (int i = 0; i < count; i++)
				result[i] = _reader.ReadByte();

			_position += count * sizeof(byte);
			return result;
		}

		public int[] ReadUInt16AsInt32Array(int count)
		{
			if (count < 0)
				throw new ArgumentOutOfRangeException("count");
			if (count > (BytesLeft / sizeof(ushort)))
				throw new EndOfStreamException();

			var result = new int[count];
			for (int i = 0; i < count; i++)
				result[i] = _reader.ReadUInt16();

			_position += count * sizeof(ushort);
			return result;
		}

		public int[] ReadInt16AsInt32Array(int count)
		{
			if (count < 0)
				throw new ArgumentOutOfRangeException("count");
			if (count > (BytesLeft / sizeof(short)))
				throw new EndOfStreamException();

			var result = new int[count];
			for (int i = 0; i < count; i++)
				result[i] = _reader.ReadInt16();

			_position += count * sizeof(short);
			return result;
		}

		public double[] ReadInt16AsDoubleArray(int count)
		{
			if (count < 0)
				throw new ArgumentOutOfRangeException("count");
			if (count > (BytesLeft / sizeof(short)))
				throw new EndOfStreamException();

			var result = new double[count];
			for (int i = 0; i < count; i++)
				result[i] = _reader.ReadInt16();

			_position += count * sizeof(short);
			return result;
		}

		/// <summary>
		/// Each raw value is divided by scale: raw 1500 with scale 1000 gives 1.5. A scale of 0
		/// gives infinities or NaN, following double division.
		/// </summary>
		public double[] ReadInt16AsDoubleArray(int count, double scale)
		{
			if (count < 0)
				throw new ArgumentOutOfRangeException("count");
			if (count > (BytesLeft / sizeof(short)))
				throw new EndOfStreamException();

			var result = new double[count];
			for (int i = 0; i < count; i++)
				result[i] = _reader.ReadInt16() / scale;

			_position += count * sizeof(short);
			return result;
		}
		
		public double[] ReadInt32AsDoubleArray(int count)
		{
			if (count < 0)
				throw new ArgumentOutOfRangeException("count");
			if (count > (BytesLeft / sizeof(int)))
				throw new EndOfStreamException();

			var result = new double[count];
			for (int i = 0; i < count; i++)
				result[i] = _reader.ReadInt32();

			_position += count * sizeof(int);
			return result;
		}

		public double[] ReadInt32AsDoubleArray(int count, double scale)
		{
			if (count < 0)
				throw new ArgumentOutOfRangeException("count");
			if (count > (BytesLeft / sizeof(int)))
				throw new EndOfStreamException();

			var result = new double[count];
			for (int i = 0; i < count; i++)
				result[i] = _reader.ReadInt32() / scale;

			_position += count * sizeof(int);
			return result;
		}

		public string[] ReadVarStringArray(int count, OtdrEncoding encoding)
		{
			if (count < 0)
				throw new ArgumentOutOfRangeException("count");
			// This is only a lower bound: each string needs at least one terminator unit, which is
			// 1 byte for BASIC or sizeof(char) otherwise.
			if (count > (BytesLeft / (encoding == OtdrEncoding.BASIC ? sizeof(byte) : sizeof(char))))
				throw new EndOfStreamException();

			// Capacity is capped at 100, so a large count does not allocate a large list before
			// any string has been read.
			var result = new List<string>(Math.Min(100, count));
			for (int i = 0; i < count; i++)
			{
				var next = ReadVarString(encoding);
				// One unterminated string makes the whole result null, and the strings read before
				// it are dropped.
				if (next == null)
					return null;
				result.Add(next);
			}

			return result.ToArray();
		}

		/// <summary>
		/// Returns false without reading when the frame has fewer bytes than one code unit;
		/// otherwise it fills the buffer and advances by the bytes actually read.
		/// </summary>
		private bool ReadChar(byte[] charValue)
		{
			if (charValue == null)
				throw new ArgumentNullException("charValue");

			if (BytesLeft < charValue.Length)
				return false;

			var read = _reader.Read(charValue, 0, charValue.Length);
			_position += read;
			return true;
		}

		/// <summary>
		/// Compares over the length of buffer1 only; here both arguments always have the
		/// terminator's width.
		/// </summary>
		private static bool AreEqual(byte[] buffer1, byte[] buffer2)
		{
			if (buffer1 == null)
				throw new ArgumentNullException("buffer1");
			if (buffer2 == null)
				throw new ArgumentNullException("buffer2");

			for (int i = 0; i < buffer1.Length; i++)
				if (buffer1[i] != buffer2[i])
					return false;
			return true;
		}

		private readonly System.IO.BinaryReader _reader;
		/// <summary>
		/// Used by ReadFixedString and by ReadVarString for the BASIC encoding.
		/// </summary>
		private readonly Encoding _defaultEncoding;
		/// <summary>
		/// Always the top of _frames; a cached copy so BytesLeft does not need to peek at the
		/// stack.
		/// </summary>
		private Frame _currentFrame;
	}
}
