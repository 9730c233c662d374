using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Fiberizer.Tests
{
    // Small files made by hand for the tests
    public static class TestFiles
    {
        // SOI, a JFIF APP0 block, a 640x240 frame header, a start of scan with two bytes of data, EOI
        public static byte[] MinimalJpeg() => new byte[]
        {
            0xFF, 0xD8,
            0xFF, 0xE0, 0x00, 0x10, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0,
            0xFF, 0xC0, 0x00, 0x0B, 8, 0x00, 0xF0, 0x02, 0x80, 1, 1, 0x11, 0,
            0xFF, 0xDA, 0x00, 0x08, 1, 1, 0, 0, 0x3F, 0, 0x12, 0x34,
            0xFF, 0xD9
        };

        // Catalog, pages, a page, the file specification and its uncompressed embedded-file stream; xref and trailer.
        public static byte[] PdfWithAttachment(string name, byte[] data)
        {
            // Latin-1 turns each char into one byte, so text.Length is the byte count Write
            // passes, and Position stays a true byte offset.
            var latin1 = Encoding.GetEncoding("ISO-8859-1");
            var pdf = new MemoryStream();
            var offsets = new List<long>();
            void Write(string text) => pdf.Write(latin1.GetBytes(text), 0, text.Length);
            void Object(string body, byte[] stream = null)
            {
                // Objects are numbered 1, 2, 3... in call order. The "n 0 R" references below rely
                // on this order.
                offsets.Add(pdf.Position);
                Write($"{offsets.Count} 0 obj\n{body}\n");
                if (stream != null)
                {
                    Write("stream\n");
                    pdf.Write(stream, 0, stream.Length);
                    Write("\nendstream\n");
                }
                Write("endobj\n");
            }

            Write("%PDF-1.4\n");
            // Object 1 points to the pages (2) and to the file specification (4).
            Object($"<< /Type /Catalog /Pages 2 0 R /Names << /EmbeddedFiles << /Names [({name}) 4 0 R] >> >> >>");
            Object("<< /Type /Pages /Kids [3 0 R] /Count 1 >>");
            Object("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 200] >>");
            Object($"<< /Type /Filespec /F ({name}) /EF << /F 5 0 R >> >>");
            Object($"<< /Type /EmbeddedFile /Length {data.Length} >>", data);
            // startxref must hold the byte offset where "xref" begins.
            var xref = pdf.Position;
            // Entry 0 is the head of the free list, so the count and /Size are objects + 1. Each
            // entry is 20 bytes, ending in \r\n.
            Write($"xref\n0 {offsets.Count + 1}\n0000000000 65535 f\r\n");
            offsets.ForEach(o => Write($"{o:D10} 00000 n\r\n"));
            Write($"trailer\n<< /Size {offsets.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return pdf.ToArray();
        }
    }
}
