// Stands in for ExifLib (JPEG Exif reader): ExifReader.ReadJpeg and the JpegInfo members 003 FscopeInfoReader
// and 007 read (Description = Exif ImageDescription, Width/Height of the frame), read through MetadataExtractor.
using System.IO;
using System.Linq;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using MetadataExtractor.Formats.Jpeg;

namespace ExifLib
{
    public static class ExifReader
    {
        // Data that is not a JPEG gives an empty JpegInfo.
        public static JpegInfo ReadJpeg(byte[] fileContents, string fileName)
        {
            var info = new JpegInfo();
            try
            {
                var directories = JpegMetadataReader.ReadMetadata(new MemoryStream(fileContents));
                var frame = directories.OfType<JpegDirectory>().FirstOrDefault();
                info.Width = frame?.GetImageWidth() ?? 0;
                info.Height = frame?.GetImageHeight() ?? 0;
                info.Description = directories.OfType<ExifIfd0Directory>().FirstOrDefault()?.GetString(ExifDirectoryBase.TagImageDescription);
            }
            catch (ImageProcessingException)
            {
            }
            return info;
        }
    }

    public class JpegInfo
    {
        public string Description { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
