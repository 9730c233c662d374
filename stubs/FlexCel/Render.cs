// Stands in for FlexCel's PDF and HTML renderers (FlexCel.Render), plainly: the text of the visible sheets, row by row,
// as a one-page PDF (Helvetica) or as one HTML page of tables. No layout, formats or images.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using FlexCel.XlsAdapter;

namespace FlexCel.Render
{
    public enum THtmlImageFormat
    {
        NonIE
    }

    public class THtmlExtraInfo
    {
        public string[] Meta { get; set; }
    }

    public class FlexCelPdfExport
    {
        private Stream _stream;
        private readonly List<string> _lines = new List<string>();

        public XlsFile Workbook { get; set; }

        public void BeginExport(Stream stream) => _stream = stream;

        /// <summary>
        /// Both arguments are ignored in this stub; FlexCel uses them to restart page numbers on
        /// each sheet and to add bookmarks.
        /// </summary>
        public void ExportAllVisibleSheets(bool resetPageNumberOnEachSheet, string bookmarkName) =>
            _lines.AddRange(Workbook.VisibleSheets().SelectMany(s => s.RowsUsed()).Select(r => string.Join("  ", r.CellsUsed().Select(c => c.GetFormattedString()))));

        public void EndExport()
        {
            // Characters above 126 become '?' here, while FlexCel embeds fonts that draw them.
            var text = string.Concat(_lines.Select(l => "(" + new string(l.Select(ch => ch > 126 ? '?' : ch).ToArray())
                                                                  .Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") '\n"));
            var content = "BT /F1 9 Tf 11 TL 36 806 Td\n" + text + "ET";
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            var xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            offsets.ForEach(o => pdf.Append(o.ToString("D10")).Append(" 00000 n \n"));
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            var bytes = Encoding.ASCII.GetBytes(pdf.ToString());
            _stream.Write(bytes, 0, bytes.Length);
        }
    }

    public class FlexCelHtmlExport
    {
        private readonly XlsFile _workbook;

        public FlexCelHtmlExport(XlsFile workbook, bool allowOverwritingFiles)
        {
            _workbook = workbook;
        }

        public THtmlImageFormat SavedImagesFormat { get; set; }
        public bool EmbedImages { get; set; }
        public THtmlExtraInfo ExtraInfo { get; } = new THtmlExtraInfo();

        /// <summary>
        /// The image, file name and css arguments, SavedImagesFormat and EmbedImages are all
        /// ignored in this stub; FlexCel uses them to write or embed images and styles.
        /// </summary>
        public void ExportAllVisibleSheetsAsOneHtmlFile(TextWriter html, string relativeImagePath, string imagesFolder, string htmlFileName, string css)
        {
            html.Write("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\" />" + string.Concat(ExtraInfo.Meta ?? new string[0]) + "</head><body>\n");
            foreach (var sheet in _workbook.VisibleSheets())
            {
                html.Write("<table>\n");
                foreach (var row in sheet.RowsUsed())
                    html.Write("<tr>" + string.Concat(row.CellsUsed().Select(c => "<td>" + WebUtility.HtmlEncode(c.GetFormattedString()) + "</td>")) + "</tr>\n");
                html.Write("</table>\n");
            }
            html.Write("</body></html>\n");
        }
    }
}
