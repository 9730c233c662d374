/*
 * Finds the .xlsx report templates in a samples folder beneath a root directory, loads each file's
 * bytes and reads a version and locale from the workbook through ReportSettingEx.
 * GetAndParseReportTemplateFilesFrom drives this: it gets the file list from
 * GetReportTemplateSampleFiles and GetReportTemplateFilesFrom, then parses each file with
 * ReadVersionAndLocale into a ReportTemplateOnDisk.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using FlexCel.XlsAdapter;
using FiberizerReport;

namespace Fiberizer.Dal.Infrastructure.Tools
{
    public static class DefaultReportTemplatesReader
    {
        public const string RelativeReportTemplateSamples = @"Samples\ReportTemplates";

        public static IEnumerable<string> GetReportTemplateFilesFrom(string path)
        {
            // A missing directory yields an empty sequence instead of an exception from
            // Directory.GetFiles.
            if (!Directory.Exists(path))
            {
                return Enumerable.Empty<string>();
            }
            // The search is recursive, and EndsWith here is case-sensitive, so a file ending in
            // .XLSX is not returned.
            return Directory
                .GetFiles(path, "*.*", SearchOption.AllDirectories)
                .Where(s => s.EndsWith(".xlsx"));
        }

        public static ReportTemplateOnDisk[] GetAndParseReportTemplateFilesFrom(string rootDir)
        {
            var reportTemplateOnDisks = GetReportTemplateSampleFiles(rootDir).Select(path =>
            {
                var model = File.ReadAllBytes(path);
                var versionLocale = ReadVersionAndLocale(model);
                // Null or empty values fall back to version 1.0 and locale en.
                return new ReportTemplateOnDisk
                {
                    Name = Path.GetFileNameWithoutExtension(path),
                    Body = model,
                    Version = string.IsNullOrEmpty(versionLocale[0]) ? "1.0" : versionLocale[0],
                    Locale = string.IsNullOrEmpty(versionLocale[1]) ? "en" : versionLocale[1]
                };
            });
            // Names are ordered case-insensitively under the invariant culture; Select and OrderBy
            // are deferred, so the files are read from disk only when ToArray enumerates.
            return reportTemplateOnDisks.OrderBy(x => x.Name, System.StringComparer.InvariantCultureIgnoreCase).ToArray();
        }

        public static IEnumerable<string> GetReportTemplateSampleFiles(string rootDir)
        {
            return GetReportTemplateFilesFrom(Path.Combine(rootDir, RelativeReportTemplateSamples));
        }

        public static string[] ReadVersionAndLocale(byte[] reportTemplate)
        {
            using (var memoryStream = new MemoryStream(reportTemplate))
            {
                var result = ReportSettingEx.ReadVersionLocaleAndDistanceUnits(new XlsFile(memoryStream, false));
                // Only the first two entries of the returned array are kept.
                return new[] {result[0], result[1]};
            }
        }
    }

    [DebuggerDisplay("{Name}-{Version}")]
    public struct ReportTemplateOnDisk
    {
        public string Name { get; set; }
        public byte[] Body { get; set; }
        public string Version { get; set; }
        public string Locale { get; set; }
    }
}
