/*
 * Turns a workbook whose field sets sit on sheets named with "##" into one "#dynamic" sheet that
 * shows the sets side by side. Convert loads the bytes with FlexCel and stops if "#dynamic"
 * already exists. It then adds that sheet, reads each "##" sheet's key/value rows and deletes
 * those sheets. Next it checks that every set has the same number of values, writes the table and
 * saves the workbook into Result. Result is only filled on Ok or NoSets.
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
    public class ReportTemplateConverter
    {
        public enum ConvertStatus
        {
            Fail,
            Ok,
            DynamicSheetExist,
            NoSets,
            WrongSetsSize
        }

        public byte[] Result { get; set; }

        readonly byte[] _data;

        public ReportTemplateConverter(byte[] data)
        {
            _data = data;
        }

        public ConvertStatus Convert()
        {
            try
            {
                // Cleared first so that an early return or an exception leaves null rather than
                // bytes from an earlier call.
                Result = null;

                var file = new XlsFile();
                using (MemoryStream stream = new MemoryStream(_data))
                {
                    file.Open(stream);
                    if (IsDynamicSheetExist(file))
                        return ConvertStatus.DynamicSheetExist;

                    if (CreateDynamicSheet(file) == -1)
                        return ConvertStatus.Fail;

                    // "#dynamic" contains no "##", so the sheet just added is never read as a set.
                    var oldDynamicSets = ReadOldSettings(file);
                    if (oldDynamicSets.Count == 0)
                    {
                        file.ActiveSheet = 1;
                        // The saved workbook still gains the new, empty "#dynamic" sheet.
                        Result= CreateResult(file);
                        return ConvertStatus.NoSets;
                    }

                    RemoveOldSettings(file);

                    // Only counts are compared, not keys: counts 3, 3, 2 give WrongSetsSize, and
                    // Result stays null.
                    bool anyDiff = oldDynamicSets.Any(x => x.Values.Count!=oldDynamicSets.First().Values.Count);
                    if (anyDiff)
                        return ConvertStatus.WrongSetsSize;

                    // Looked up again because deleting the "##" sheets shifts the sheet indexes.
                    var dynamicSheetNr = file.GetSheetIndex("#dynamic");
                    WriteDynamics(file, dynamicSheetNr, oldDynamicSets);

                    file.ActiveSheet = 1;
                    Result = CreateResult(file);
                    return ConvertStatus.Ok;
                }
            }
            catch (Exception)
            {
                return ConvertStatus.Fail;
            }
        }

        byte[] CreateResult(XlsFile file)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                file.Save(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Row 1 holds the headers, and each set fills its own column from column 4 onward. Rows
        /// from row 2 follow the first set's keys in enumeration order, and the Description column
        /// is left blank.
        /// </summary>
        void WriteDynamics(XlsFile file, int dynamicSheetIndex, List<DynamicFieldSet> sets)
        {
            var format = TFlxFormat.CreateStandard2007();
            format.Font.Style |= TFlxFontStyles.Bold;
            int titleFormatIndex = file.AddFormat(format);

            file.SetCellValue(dynamicSheetIndex, 1, 1, "Name", titleFormatIndex);
            file.SetCellValue(dynamicSheetIndex, 1, 2, "Type", titleFormatIndex);
            file.SetCellValue(dynamicSheetIndex, 1, 3, "Description", titleFormatIndex);

            var set = sets[0];
            int row = 1;
            foreach (var value in set.Values)
            {
                row++;
                file.SetCellValue(dynamicSheetIndex, row, 1, value.Key, -1);

                // The type comes from the first set's value alone. Any value that is not a string,
                // including null, is labelled number.
                string valueType = value.Value is string ? "string" : "number";
                file.SetCellValue(dynamicSheetIndex, row, 1, value.Key, -1);
                file.SetCellValue(dynamicSheetIndex, row, 2, valueType, -1);
            }

            int col = 3;
            foreach (var dynSet in sets)
            {
                col++;
                file.SetCellValue(dynamicSheetIndex, 1, col, dynSet.Name, titleFormatIndex);
                row = 1;
                // Each set is read through the first set's keys so that its rows line up. A key
                // missing from another set leaves that cell empty.
                foreach (var value in set.Values)
                {
                    row++;
                    object cellValue;
                    if (dynSet.Values.TryGetValue(value.Key, out cellValue))
                        file.SetCellValue(dynamicSheetIndex, row, col, cellValue, -1);
                }
            }
        }

        void RemoveOldSettings(XlsFile file)
        {
            // The loop runs from the last sheet down so that each deletion cannot shift the
            // indexes still to be visited.
            for (int i = file.SheetCount; i > 0; i--)
            {
                var name = file.GetSheetName(i);
                if (!name.Contains("##"))
                    continue;

                file.ActiveSheet = i;
                file.DeleteSheet(1);
            }
        }

        List<DynamicFieldSet> ReadOldSettings(XlsFile file)
        {
            var list = new List<DynamicFieldSet>();
            for (int i = 1; i <= file.SheetCount; i++)
            {
                var sheetName = file.GetSheetName(i);
                if (!sheetName.Contains("##"))
                    continue;

                // Id is the sheet index at read time, and the name drops the marker, so "##Set A"
                // becomes "Set A".
                DynamicFieldSet set = new DynamicFieldSet {Id=i,Name = sheetName.Replace("##", string.Empty),Values=ReadOldValues(file,i)};
                list.Add(set);
            }

            return list;
        }

        /// <summary>
        /// Column 1 holds the key and column 2 the value, and rows with an empty key are skipped. A
        /// repeated key makes Add throw, which Convert reports as Fail.
        /// </summary>
        Dictionary<string, object> ReadOldValues(XlsFile file,int sheetIndex)
        {
            var result = new Dictionary<string, object>();

            int rowCount = file.GetRowCount(sheetIndex);
            for (int i = 1; i <= rowCount; i++)
            {
                int formatIndex = 0;
                var keyValue = file.GetCellValue(sheetIndex, i, 1, ref formatIndex);
                if (keyValue == null || string.IsNullOrEmpty(keyValue.ToString()))
                    continue;

                var value = file.GetCellValue(sheetIndex, i, 2, ref formatIndex);
                result.Add(keyValue.ToString(), value);
            }

            return result;
        }

        public bool IsDynamicSheetExist(XlsFile file)
        {
            // With false, a missing sheet returns -1 instead of raising an error.
            return file.GetSheetIndex("#dynamic", false) != -1;
        }

        public int CreateDynamicSheet(XlsFile file)
        {
            // The new sheet is appended last, so selecting SheetCount makes it the one that gets
            // renamed.
            file.AddSheet();
            file.ActiveSheet = file.SheetCount;
            file.SheetName = "#dynamic";

            return file.GetSheetIndex("#dynamic", false);
        }
    }
}
