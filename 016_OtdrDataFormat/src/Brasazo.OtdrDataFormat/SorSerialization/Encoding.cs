/*
 * Wraps a System.Text.Encoding behind a private constructor, so only three kinds can be made:
 * UTF-8, UTF-16 or a numbered code page. Every method passes straight to the wrapped encoding.
 */
namespace Brasazo.OtdrDataFormat.SorSerialization
{
	// The text encoding of SOR strings (a code page, UTF-8 or UTF-16).
	public sealed class Encoding
	{
		private readonly System.Text.Encoding _encoding;

		private Encoding(System.Text.Encoding encoding)
		{
			_encoding = encoding;
		}

		public static Encoding UTF8 { get; } = new Encoding(System.Text.Encoding.UTF8);

		/// <summary>
		/// System.Text.Encoding.Unicode is UTF-16 little-endian.
		/// </summary>
		public static Encoding Unicode { get; } = new Encoding(System.Text.Encoding.Unicode);

		/// <summary>
		/// Builds a new wrapper on each call, unlike the two shared instances above.
		/// </summary>
		public static Encoding GetEncoding(int codepage)
		{
			return new Encoding(System.Text.Encoding.GetEncoding(codepage));
		}

		public byte[] GetBytes(string value)
		{
			return _encoding.GetBytes(value);
		}

		public byte[] GetBytes(char[] chars)
		{
			return _encoding.GetBytes(chars);
		}

		public string GetString(byte[] bytes)
		{
			return _encoding.GetString(bytes);
		}

		public string GetString(byte[] bytes, int index, int count)
		{
			return _encoding.GetString(bytes, index, count);
		}
	}
}
