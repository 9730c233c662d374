/*
 * A named file taken from a PDF, kept as raw bytes.
 */
namespace FiberizerShared.ReportGenerator
{
    public class PdfFileData
    {
        public string Name { get; set; }

        public byte[] Data { get; set; }
    }
}
