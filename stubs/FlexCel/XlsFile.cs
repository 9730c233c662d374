// Stands in for FlexCel's XlsFile (FlexCel.XlsAdapter): the workbook members 003 and 005 call (open and save .xlsx,
// sheets, cells, named ranges, find, page footer), handed on to ClosedXML. Sheets, rows and columns count from 1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using FlexCel.Core;

namespace FlexCel.XlsAdapter
{
    public class XlsFile
    {
        private XLWorkbook _workbook = new XLWorkbook();
        private readonly List<TFlxFormat> _formats = new List<TFlxFormat>();

        public XlsFile()
        {
        }

        public XlsFile(Stream stream, bool allowOverwritingFiles)
        {
            Open(stream);
        }

        public void Open(Stream stream)
        {
            _workbook = new XLWorkbook(stream);
            ActiveSheet = 1;
        }

        public void Save(Stream stream) => _workbook.SaveAs(stream);

        public int SheetCount => _workbook.Worksheets.Count;

        public int ActiveSheet { get; set; } = 1;

        public string SheetName
        {
            get => Sheet(ActiveSheet).Name;
            set => Sheet(ActiveSheet).Name = value;
        }

        public string GetSheetName(int sheetIndex) => Sheet(sheetIndex).Name;

        public int GetSheetIndex(string sheetName, bool throwIfNotFound = true)
        {
            if (_workbook.TryGetWorksheet(sheetName, out var sheet))
                return sheet.Position;
            if (throwIfNotFound)
                throw new ArgumentException("No sheet named " + sheetName);
            return -1;
        }

        public TXlsSheetVisible GetSheetVisible(int sheetIndex) => (TXlsSheetVisible)Sheet(sheetIndex).Visibility;

        public void AddSheet() => _workbook.AddWorksheet();

        // Deletes sheetCount sheets from the active one on.
        public void DeleteSheet(int sheetCount)
        {
            for (var i = 0; i < sheetCount; i++)
                Sheet(ActiveSheet).Delete();
            ActiveSheet = Math.Max(1, Math.Min(ActiveSheet, SheetCount));
        }

        // Copies sheets of another workbook in at destSheet; a name already taken gets a number.
        public void InsertAndCopySheets(int sourceSheet, int destSheet, int sheetCount, XlsFile sourceWorkbook)
        {
            for (var i = 0; i < sheetCount; i++)
            {
                var source = sourceWorkbook.Sheet(sourceSheet + i);
                var name = source.Name;
                for (var n = 1; _workbook.Worksheets.Contains(name); n++)
                    name = "Sheet" + n;
                source.CopyTo(_workbook, name, destSheet + i);
            }
        }

        public int GetRowCount(int sheetIndex) => Sheet(sheetIndex).LastRowUsed()?.RowNumber() ?? 0;

        public int GetColCount(int sheetIndex) => Sheet(sheetIndex).LastColumnUsed()?.ColumnNumber() ?? 0;

        public object GetCellValue(int sheetIndex, int row, int col, ref int xf) => ToObject(Sheet(sheetIndex).Cell(row, col).Value);

        public object GetCellValue(int row, int col) => ToObject(Sheet(ActiveSheet).Cell(row, col).Value);

        // xf: an index from AddFormat, or -1 for none.
        public void SetCellValue(int sheetIndex, int row, int col, object value, int xf)
        {
            var cell = Sheet(sheetIndex).Cell(row, col);
            cell.Value = XLCellValue.FromObject(value);
            if (xf >= 0 && (_formats[xf].Font.Style & TFlxFontStyles.Bold) != 0)
                cell.Style.Font.Bold = true;
        }

        public int AddFormat(TFlxFormat format)
        {
            _formats.Add(format);
            return _formats.Count - 1;
        }

        // The first cell of the active sheet whose text holds value (or is value, with wholeCell).
        public TCellAddress Find(object value, TXlsCellRange range, TCellAddress start, bool byRows, bool matchCase, bool searchInFormulas, bool wholeCell)
        {
            var text = value.ToString();
            var comparison = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            foreach (var cell in Sheet(ActiveSheet).CellsUsed())
            {
                var cellText = cell.Value.ToString();
                if (wholeCell ? string.Equals(cellText, text, comparison) : cellText.IndexOf(text, comparison) >= 0)
                    return new TCellAddress(cell.Address.RowNumber, cell.Address.ColumnNumber);
            }
            return null;
        }

        // Workbook names first, then each sheet's own.
        public int NamedRangeCount => Names().Count;

        public TXlsNamedRange GetNamedRange(int index)
        {
            var name = Names()[index - 1];
            return new TXlsNamedRange(name.Name, name.RefersTo);
        }

        // Names are looked up in the whole workbook; -1 if none.
        public int FindNamedRange(string name, int sheetIndex)
        {
            var index = Names().FindIndex(n => string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase));
            return index < 0 ? -1 : index + 1;
        }

        // FlexCel's footer codes (&L, &C, &R) as Excel writes them: the text after &L goes to the left part.
        public string PageFooter
        {
            set => Sheet(ActiveSheet).PageSetup.Footer.Left.AddText(value.StartsWith("&L") ? value.Substring(2) : value);
        }

        internal IEnumerable<IXLWorksheet> VisibleSheets() => _workbook.Worksheets.Where(s => s.Visibility == XLWorksheetVisibility.Visible);

        private IXLWorksheet Sheet(int sheetIndex) => _workbook.Worksheet(sheetIndex);

        private List<IXLDefinedName> Names() => _workbook.DefinedNames.Concat(_workbook.Worksheets.SelectMany(s => s.DefinedNames)).ToList();

        private static object ToObject(XLCellValue value)
        {
            switch (value.Type)
            {
                case XLDataType.Blank: return null;
                case XLDataType.Boolean: return value.GetBoolean();
                case XLDataType.Number: return value.GetNumber();
                case XLDataType.DateTime: return value.GetDateTime();
                case XLDataType.TimeSpan: return value.GetTimeSpan();
                default: return value.ToString();
            }
        }
    }
}
