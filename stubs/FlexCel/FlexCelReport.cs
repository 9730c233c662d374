// Stands in for FlexCel's report engine (FlexCel.Report), through ClosedXML: Run copies the template to the output
// without its <#CONFIG> sheet and fills it. A band (a range named __name__ over a table given with AddTable) has its
// rows repeated once for each row of the table, in order (no row: its rows go); a band inside it named after a list
// member of the outer row is repeated for that row's list. A tag <#name.member.member> in a band gets the member of
// its row, <#name> a value given with SetValue; a cell that is one tag gets the value itself (numbers and dates typed,
// a byte[] as a picture at the cell), other text the values' text. Formats, expressions and user functions are kept
// as written, not evaluated; column bands are not filled.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using ClosedXML.Excel;

namespace FlexCel.Report
{
    public abstract class TFlexCelUserFunction
    {
        public abstract object Evaluate(object[] parameters);
    }

    public class FlexCelReport
    {
        private static readonly Regex Tag = new Regex(@"<#([^<>]+)>");
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, IEnumerable> _tables = new Dictionary<string, IEnumerable>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, TFlexCelUserFunction> _functions = new Dictionary<string, TFlexCelUserFunction>();

        public void AddTable(string tableName, IEnumerable tableData) => _tables[tableName] = tableData;

        public void SetValue(string name, object value) => _values[name] = value;

        public void SetUserFunction(string name, TFlexCelUserFunction function) => _functions[name] = function;

        public void Run(Stream template, Stream outStream)
        {
            using (var workbook = new XLWorkbook(template))
            {
                if (workbook.TryGetWorksheet("<#CONFIG>", out var config))
                    config.Delete();
                foreach (var sheet in workbook.Worksheets)
                {
                    var bands = workbook.DefinedNames.Concat(sheet.DefinedNames)
                        .Where(n => n.Name.Length > 4 && n.Name.StartsWith("__") && n.Name.EndsWith("__"))
                        .Select(n => (Name: n.Name.Substring(2, n.Name.Length - 4), Range: n.Ranges.FirstOrDefault()))
                        .Where(b => b.Range?.Worksheet.Name == sheet.Name)
                        .Select(b => new Band(b.Name, b.Range.FirstRow().RowNumber(), b.Range.LastRow().RowNumber()))
                        .ToList();
                    Fill(sheet, null, bands, 0, _values);
                }
                workbook.SaveAs(outStream);
            }
        }

        private class Band
        {
            public Band(string name, int top, int bottom)
            {
                Name = name;
                Top = top;
                Bottom = bottom;
            }

            public string Name { get; }
            public int Top { get; }
            public int Bottom { get; }

            public bool IsIn(Band outer) => this != outer && (outer == null || outer.Top <= Top && Bottom <= outer.Bottom);
        }

        // Fills the rows of band (null: the whole sheet), moved down by shift, with the names in scope (the values and
        // the rows of the outer bands); returns the number of rows added.
        private int Fill(IXLWorksheet sheet, Band band, List<Band> bands, int shift, Dictionary<string, object> scope)
        {
            var added = 0;
            var inner = bands.Where(b => b.IsIn(band)).ToList();
            foreach (var b in inner.Where(b => !inner.Any(b.IsIn)).OrderByDescending(b => b.Top))
            {
                var table = band != null && TryMember(scope[band.Name], b.Name, out var list) ? list as IEnumerable : _tables.TryGetValue(b.Name, out var t) ? t : null;
                if (table == null)
                    continue;
                var rows = table.Cast<object>().ToList();
                int top = b.Top + shift, height = b.Bottom - b.Top + 1;
                if (rows.Count == 0)
                {
                    sheet.Rows(top, top + height - 1).Delete();
                    // Its name refers to no cell any more (ClosedXML would move it onto the rows above).
                    if (sheet.Workbook.DefinedNames.Contains("__" + b.Name + "__"))
                        sheet.Workbook.DefinedNames.Delete("__" + b.Name + "__");
                }
                else if (rows.Count > 1)
                {
                    sheet.Row(top + height - 1).InsertRowsBelow(height * (rows.Count - 1));
                    var source = sheet.Range(top, 1, top + height - 1, sheet.LastColumnUsed()?.ColumnNumber() ?? 1);
                    for (var i = 1; i < rows.Count; i++)
                        source.CopyTo(sheet.Cell(top + i * height, 1));
                }
                // From the last row up, so that the rows a row's inner bands add don't move the rows still to fill.
                for (var i = rows.Count - 1; i >= 0; i--)
                    added += Fill(sheet, b, bands, shift + i * height, new Dictionary<string, object>(scope, StringComparer.OrdinalIgnoreCase) { [b.Name] = rows[i] });
                added += height * (rows.Count - 1);
            }

            var cells = band == null ? sheet.CellsUsed() : sheet.Rows(band.Top + shift, band.Bottom + shift + added).CellsUsed();
            foreach (var cell in cells.Where(c => c.Value.IsText).ToList())
            {
                var text = cell.GetText();
                var whole = Tag.Match(text);
                if (whole.Length == text.Length && TryValue(whole.Groups[1].Value, scope, out var value))
                {
                    cell.Value = value is byte[] || value == null ? Blank.Value : value is IConvertible ? CellValue(value) : value.ToString();
                    if (value is byte[] picture)
                        sheet.AddPicture(new MemoryStream(picture)).MoveTo(cell);
                }
                else if (whole.Success)
                    cell.Value = Tag.Replace(text, m => TryValue(m.Groups[1].Value, scope, out var v) ? Convert.ToString(v, CultureInfo.InvariantCulture) : m.Value);
            }
            return added;
        }

        // A name in scope, or a member path (dots) from one; false if there is none.
        private static bool TryValue(string tag, Dictionary<string, object> scope, out object value)
        {
            if (scope.TryGetValue(tag, out value))
                return true;
            var path = tag.Split('.');
            if (!scope.TryGetValue(path[0], out value))
                return false;
            foreach (var member in path.Skip(1))
                if (!TryMember(value, member, out value))
                    return false;
            return true;
        }

        private static bool TryMember(object row, string name, out object value)
        {
            var property = row?.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            value = property?.GetValue(row);
            return property != null;
        }

        private static XLCellValue CellValue(object value)
        {
            switch (value)
            {
                case string s: return s;
                case DateTime d: return d;
                case bool b: return b;
                case Enum _:
                case char _: return value.ToString();
                default: return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
        }
    }
}
