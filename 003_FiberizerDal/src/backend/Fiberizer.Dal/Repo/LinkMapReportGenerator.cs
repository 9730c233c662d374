/*
 * Builds a PDF from a link map and the traces it came from. Init creates a one-sheet workbook, and
 * Generate fills it row by row, then exports it. Init must run before Generate, since Write and
 * the export both use the workbook it creates. The first file is read as the link map, and the
 * others add only their names after the event rows.
 */
using System.IO;
using Brasazo.SorExaminer.DomainModel.Sor;
using Fiberizer.Common;
using FiberizerWeb.Shared.MarkupExt;
using FiberizerWeb.Site.Tools;
using FlexCel.Render;
using FlexCel.XlsAdapter;

namespace Fiberizer.Dal
{
    /// <summary>
    /// The PDF report of a link map: its nodes with the events of each wavelength (position in the report's distance unit,
    /// loss, reflectance), then the names of the traces it was built from.
    /// </summary>
    public class LinkMapReportGenerator
    {
        private readonly IApplicationLogger _logger;
        private readonly UnitOfDistance _distanceUnit;
        private XlsFile _workbook;

        public class FileMetadata
        {
            public string FileNameWithoutExtension { get; set; }

            public byte[] FileBody { get; set; }
        }

        public LinkMapReportGenerator(IApplicationLogger logger, int distanceUnit)
        {
            _logger = logger;
            // The int is cast to UnitOfDistance as it is; it sets the position column's header and
            // the factor positions are scaled by.
            _distanceUnit = (UnitOfDistance)distanceUnit;
        }

        public LinkMapReportGenerator Init()
        {
            _workbook = new XlsFile();
            _workbook.AddSheet();
            return this;
        }

        /// <param name="files">The link map, then its traces.</param>
        public byte[] Generate(FileMetadata[] files)
        {
            _logger.Information("Link map report of {FileName}", files[0].FileNameWithoutExtension);
            var linkMap = files[0].FileBody.ToApiLinkMap();
            // The precise mode decides the unit text, the factor from km and the number of
            // decimals alike.
            var mode = DistanceUnitSettings.DistanceUnitMode.PreciseDistance;
            var row = 1;
            Write(row++, files[0].FileNameWithoutExtension);
            Write(row++, "Position (" + DistanceUnitSettings.GetText(_distanceUnit, mode) + ")", "Type", "Wavelength (nm)", "Loss (dB)", "Reflectance (dB)");
            foreach (var node in linkMap.Nodes)
            {
                foreach (var e in node.Events)
                {
                    // Positions are in km, scaled to the report unit and printed with the mode's
                    // decimals; a missing loss gives a null value for its cell.
                    Write(row++, (e.Position * DistanceUnitSettings.GetFromKmCoeff(_distanceUnit, mode)).ToString("F" + DistanceUnitSettings.GetAccuracy(_distanceUnit, mode)),
                        node.Type, e.Wavelength, e.Loss?.ToString("F3"), e.Reflectance.ToString("F3"));
                }
            }
            // Starts at 1 because files[0] is the link map itself.
            for (var i = 1; i < files.Length; i++)
            {
                Write(row++, files[i].FileNameWithoutExtension);
            }

            using (var stream = new MemoryStream())
            {
                var pdf = new FlexCelPdfExport { Workbook = _workbook };
                pdf.BeginExport(stream);
                pdf.ExportAllVisibleSheets(false, null);
                pdf.EndExport();
                return stream.ToArray();
            }
        }

        private void Write(int row, params object[] values)
        {
            for (var col = 0; col < values.Length; col++)
            {
                // Writes the values left to right in one row of the first sheet, starting at
                // column 1.
                _workbook.SetCellValue(1, row, col + 1, values[col], -1);
            }
        }
    }
}
