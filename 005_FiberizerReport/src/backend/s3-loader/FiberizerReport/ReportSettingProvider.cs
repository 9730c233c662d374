/*
 * Opens a template's bytes in memory as a FlexCel workbook and returns the dynamic field settings
 * that ReadReportSettings reads from its "#dynamic" sheet.
 */
using FiberizerShared.Abstract;
using FiberizerShared.ReportGenerator;
using FlexCel.XlsAdapter;
using System.IO;

namespace FiberizerReport
{
    public class ReportSettingProvider : IReportSettingProvider
    {
        public ReportSettings Get(byte[] template)
        {
            XlsFile xlsFile = new XlsFile();
            using (var stream = new MemoryStream(template))
            {
                xlsFile.Open(stream);
                return xlsFile.ReadReportSettings();
            }
        }
    }
}
