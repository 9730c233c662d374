// Stands in for FlexCel's report engine (FlexCel.Report), plainly: Run copies the template to the output and fills
// the tags <#name> of the values given with SetValue (a cell that is one tag gets the value itself, numbers and dates
// typed). Tables, bands over named ranges, expressions and user functions are kept but not evaluated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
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
        private readonly Dictionary<string, IEnumerable> _tables = new Dictionary<string, IEnumerable>();
        private readonly Dictionary<string, TFlexCelUserFunction> _functions = new Dictionary<string, TFlexCelUserFunction>();

        public void AddTable(string tableName, IEnumerable tableData) => _tables[tableName] = tableData;

        public void SetValue(string name, object value) => _values[name] = value;

        public void SetUserFunction(string name, TFlexCelUserFunction function) => _functions[name] = function;

        public void Run(Stream template, Stream outStream)
        {
            using (var workbook = new XLWorkbook(template))
            {
                foreach (var cell in workbook.Worksheets.SelectMany(s => s.CellsUsed()).Where(c => c.Value.IsText))
                {
                    var text = cell.GetText();
                    var whole = Tag.Match(text);
                    if (whole.Length == text.Length && _values.TryGetValue(whole.Groups[1].Value, out var value) && value is IConvertible)
                        cell.Value = CellValue(value);
                    else if (whole.Success)
                        cell.Value = Tag.Replace(text, m => _values.TryGetValue(m.Groups[1].Value, out var v) && v is IConvertible
                                                            ? Convert.ToString(v, CultureInfo.InvariantCulture) : m.Value);
                }
                workbook.SaveAs(outStream);
            }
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
