/*
 * Uses ExifLib to read JPEG bytes, either returning fiberscope data parsed from the image
 * description or rejecting images whose size is not one of three accepted pairs. The two methods
 * parse the bytes independently and share no state.
 */
using ExifLib;
using Fiberizer.Common;
using Fiberizer.Common.Fiberscope;

namespace Fiberizer.Dal
{
	public static class FscopeInfoReader
	{
		public static FiberscopeData Get(byte[] data)
		{
			var jpegInfo = ExifReader.ReadJpeg(data, string.Empty);
			// A missing description and one that does not parse both throw the same message.
			if (jpegInfo.Description.IsNullOrEmpty())
				throw new System.Exception("no info is present");

			var inf = FiberscopeDataHelpers.ParseFiberscopeData(jpegInfo.Description);
			if (inf == null)
				throw new System.Exception("no info is present");

			return inf;
		}

		public static void ThrowIfNotFiberscopeFile(byte[] data)
		{
			var jpegInfo = ExifReader.ReadJpeg(data, string.Empty);
			const int supportedWidth1 = 640, supportedHeight1 = 240,
				supportedWidth2 = 1280, supportedHeight2 = 480,
				supportedWidth3 = 2560, supportedHeight3 = 960;
			// Each accepted size doubles the one before, all at 8:3, for example 640x240 to
			// 1280x480.
			if (jpegInfo.Width == supportedWidth1 && jpegInfo.Height == supportedHeight1)
				return;

			if (jpegInfo.Width == supportedWidth2 && jpegInfo.Height == supportedHeight2)
				return;

			if (jpegInfo.Width == supportedWidth3 && jpegInfo.Height == supportedHeight3)
				return;

			throw new System.Exception($"Wrong dimensions ({jpegInfo.Width},{jpegInfo.Height}) - not a fiberscope file!");
		}
	}
}
