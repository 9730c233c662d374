/*
 * The SOR files embedded in a PDF, and the PDF's own bytes.
 */
using System.Collections.Generic;

namespace FiberizerShared.ReportGenerator
{
    public class PdfOutput
    {
        public IEnumerable<PdfFileData> EmbededSors { get; set; }

        public byte[] PdfData { get; set; }
    }
}
