/*
 * Reads dynamic report fields from a sheet named "#dynamic" in a FlexCel workbook. From row 2 on,
 * each row defines one field by its name, type and description in columns 1 to 3. Each column from
 * 4 on that has a name in row 1 is a set holding one value per field. GetReportSettings layers
 * type-based defaults, then the chosen set, then caller values, and a later layer only overwrites
 * keys that already exist. The other helpers delete the "#dynamic" sheet before saving and read
 * version, locale and distance units from a "<#CONFIG>" sheet.
 */
using FiberizerShared.ReportGenerator;
using FlexCel.Core;
using FlexCel.XlsAdapter;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FiberizerReport
{
    public static class ReportSettingEx
    {
        public static ReportSettings ReadReportSettings(this XlsFile xlsFile)
        {
            var result = new ReportSettings
                         {
                             Fields = new List<DynamicField>(),
                             Sets = new List<DynamicFieldSet>()
                         };
            // Holds one list per accepted field row, in the same order as result.Fields, so the
            // second loop can pair field index row with settings[row].
            var settings = new List<List<object>>();
            int configSheetIndex = xlsFile.GetSheetIndex("#dynamic", false);
            if (configSheetIndex == -1)
            {
                return result;
            }

            int rows = xlsFile.GetRowCount(configSheetIndex);
            int cols = xlsFile.GetColCount(configSheetIndex);

            // Row 1 holds the set names, so field rows start at 2. A row whose name or type is not
            // a non-empty string is left out of both Fields and settings, which keeps the two
            // aligned.
            for (int row = 2; row <= rows; row++)
            {
                int xf = 0;
                var name = xlsFile.GetCellValue(configSheetIndex, row, 1, ref xf);
                if (name == null || !(name is string) || String.IsNullOrEmpty(name.ToString()))
                    continue;
                var type = xlsFile.GetCellValue(configSheetIndex, row, 2, ref xf);
                if (type == null || !(type is string) || String.IsNullOrEmpty(type.ToString()))
                    continue;
                var description = xlsFile.GetCellValue(configSheetIndex, row, 3, ref xf);
                result.Fields.Add(new DynamicField
                                  {
                                      Name = (string) name,
                                      Type = (string) type,
                                      Description =
                                          description != null && (description is string) ? (string) description : null
                                  });

                var rowSettings = new List<object>();
                // Column 4 is stored at index 0, which is why the set loop reads settings[row][col
                // - 4].
                for (int col = 4; col <= cols; col++)
                {
                    var cellValue = xlsFile.GetCellValue(configSheetIndex, row, col, ref xf);
                    rowSettings.Add(cellValue);
                }
                settings.Add(rowSettings);
            }

            // A column with no string header in row 1 is skipped, but Id is still col - 4, so Ids
            // can have gaps. For example, column 6 gives Id 2 even if column 5 was skipped.
            for (int col = 4; col <= cols; col++)
            {
                int xf = 0;
                var name = xlsFile.GetCellValue(configSheetIndex, 1, col, ref xf);
                if(name == null || !(name is string) || String.IsNullOrEmpty(name.ToString()))
                    continue;

                Dictionary<string, object> fields = new Dictionary<string, object>();
                for (int row = 0; row < settings.Count; row++)
                {
                    // This dictionary uses the default, case-sensitive comparer, and Add throws if
                    // two field rows share a name.
                    fields.Add(result.Fields[row].Name, settings[row][col - 4]);
                }

                result.Sets.Add(new DynamicFieldSet 
                {
                    Id = col - 4, 
                    Name = (string) name, 
                    Values = fields
                });
            }

            return result;
        }

        public static Dictionary<string, object> GetReportSettings(this XlsFile xlsFile, int? setId, Dictionary<string, object> values)
        {
            // The sheet is read again on every call.
            var settings = xlsFile.ReadReportSettings();
            Dictionary<string, object> valuesDefault = settings.GetDefaultFieldValues();
            if(setId != null)
            {
                // A setId that matches no set is ignored, and the defaults stay in place.
                var fromSet = settings.Sets.FirstOrDefault(x => x.Id == setId.Value);
                if(fromSet != null)
                    valuesDefault.Override((Dictionary<string, object>) fromSet.Values);
            }
            if(values != null)
            {
                valuesDefault.Override(values);
            }
            return valuesDefault;
        }

        private static Dictionary<string, object> GetDefaultFieldValues(this ReportSettings reportSettings)
        {
            // Keys ignore case, so override keys match field names in any casing. Two fields whose
            // names differ only in case make Add throw.
            Dictionary<string, object> defaultValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var x in reportSettings.Fields)
            {
                var defaultValue = GetDefaultValue(x.Type);
                defaultValues.Add(x.Name, defaultValue);
            }
            return defaultValues;
        }

        /// <summary>
        /// Only keys already in source are replaced, so values for unknown fields are dropped. A
        /// null on either side changes nothing.
        /// </summary>
        private static void Override(this Dictionary<string, object> source, Dictionary<string, object> values)
        {
            if(source == null)
                return;
            if (values == null)
                return;

            foreach (var value in values)
            {
                if (source.ContainsKey(value.Key))
                    source[value.Key] = value.Value;
            }
        }

        /// <summary>
        /// Exact type names are checked first, so "string" gives an empty string before the prefix
        /// checks run. Note that "date" gives the current local time.
        /// </summary>
        private static object GetDefaultValue(string type)
        {
            if (type.Equals("string", StringComparison.OrdinalIgnoreCase))
            {
                return String.Empty;
            }
            if (type.Equals("number", StringComparison.OrdinalIgnoreCase))
            {
                return 0d;
            }
            if (type.Equals("date", StringComparison.OrdinalIgnoreCase))
            {
                return DateTime.Now;
            }
            if (type.Equals("distance", StringComparison.OrdinalIgnoreCase))
            {
                return String.Empty;
            }
            //restrictions
            if (type.StartsWith("string", StringComparison.OrdinalIgnoreCase))
            {
                // A restricted type defaults to its first listed option. For example, "string(red,
                // blue)" gives "red", and "number(5, 10)" in the next branch gives 5.0.
                return type.Replace("string", "").Trim().TrimStart('(').TrimEnd(')').Split(',').Select(x => x.Trim()).FirstOrDefault();
            }
            if (type.StartsWith("number", StringComparison.OrdinalIgnoreCase))
            {
                return type.Replace("number", "").Trim().TrimStart('(').TrimEnd(')').Split(',').Select(x => Convert.ToDouble(x.Trim())).FirstOrDefault();
            }
            if (type.StartsWith("editable", StringComparison.OrdinalIgnoreCase))
            {
                return type.Replace("editable", "").Trim().TrimStart('(').TrimEnd(')').Split(',').Select(x => x.Trim()).FirstOrDefault();
            }
            // Any other type throws, which also makes GetReportSettings throw for that template.
            throw new ArgumentException("unknown dynamic field type");
        }
        
        public static byte[] RemoveDynamicSettingSheet(this XlsFile xlsFile)
        {
            int settingSheetIndex = xlsFile.GetSheetIndex("#dynamic", false);
            if (settingSheetIndex != -1)
            {
                // DeleteSheet removes sheets starting at the active one, so the "#dynamic" sheet
                // is made active first and then a count of 1 is deleted.
                xlsFile.ActiveSheet = settingSheetIndex;
                xlsFile.DeleteSheet(1);
            }

            // The workbook is saved whether or not the sheet existed.
            using (MemoryStream ms = new MemoryStream())
            {
                xlsFile.Save(ms);
                return ms.ToArray();
            }
        }

        public static string[] ReadVersionLocaleAndDistanceUnits(this XlsFile xlsFile)
        {
            int configSheetIndex = xlsFile.GetSheetIndex("<#CONFIG>", false);

            if (configSheetIndex == -1)
                return new[] {"1.0", "en", "0"}; //default

            int xf = 0;
            // Each cell name is turned into a row and a column: the digit minus 48 gives the row,
            // and the letter minus 65 plus 1 gives the column. For example, "B3" becomes row 3,
            // column 2. Only names with one letter and one digit convert this way, and cells that
            // are not strings become null.
            string[] configCol = new[] {"A3", "B3", "A4"}.Select(key => xlsFile.GetCellValue(configSheetIndex, key[1] - 48, key[0] - 65 + 1, ref xf) as string).ToArray();
            // A version such as "v2.1" becomes "2.1". The units cell is expected to read
            // "name=value", and the text after '=' is returned, so "units=1" gives "1".
            return new[]
            {
                IsIncorrect(configCol[0]) ? "1.0" : configCol[0].Trim(new[] {'v', 'V'}),
                IsIncorrect(configCol[1]) ? "en" : configCol[1],
                IsIncorrect(configCol[2]) ? "0" : configCol[2].Split(new[] {'='})[1]
            }; 
        }

        private static bool IsIncorrect(string s)
        {
            // Text that is empty or longer than 16 characters counts as missing and falls back to
            // its default.
            return String.IsNullOrEmpty(s) || 16 < s.Length;
        }
    }
}
