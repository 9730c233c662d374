/*
 * Builds Excel templates in memory with ClosedXML and runs them through the report code. Template
 * makes a report sheet with tags and named-range bands, the <#CONFIG> sheet and a #dynamic sheet
 * of two settings sets. The tests check that the report type comes from the named ranges and the
 * extra sheets, and that the #dynamic sheet gives the fields and sets. They also check filled
 * reports, both from the generator and from templates uploaded through the repositories against
 * the local database, and the conversion of old "##" settings sheets. Repositories wires the
 * repositories together, and Report uploads a template and builds from it with set 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ClosedXML.Excel;
using Fiberizer.Common;
using Fiberizer.Dal;
using Fiberizer.Dal.Models;
using Fiberizer.Dal.Utils;
using Fiberizer.Tests.Dal;
using FiberizerApi.Shared.Models;
using FiberizerReport;
using FiberizerShared;
using FiberizerShared.ReportGenerator;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.Site.DataAccessLayer.Context;
using NativeFeatures;
using Xunit;

namespace Fiberizer.Tests.Reports
{
    /// <summary>
    /// The class belongs to the local database collection, and xUnit runs the tests of one
    /// collection one after another.
    /// </summary>
    [Collection(LocalDatabaseCollection.Name)]
    public class ReportTemplateTests
    {
        // A template: its report sheet (cells with tags, a band over a named range of the report type; in a TraceBatches
        // template, the band of a batch's traces in it), the <#CONFIG> sheet and the #dynamic settings sheet with two sets.
        internal static byte[] Template(string rangeName, params string[] extraSheets)
        {
            using (var workbook = new XLWorkbook())
            using (var stream = new MemoryStream())
            {
                var report = workbook.AddWorksheet("Report");
                report.Cell("A1").Value = "<#CompanyName>";
                report.Cell("A2").Value = "Fiber <#Fiber> at <#Location>";
                report.Cell("A3").Value = "Traces";
                // The tags in row 4 repeat for each trace in the band.
                report.Cell("A4").Value = "<#Traces.FileName>";
                report.Cell("B4").Value = "<#Traces.Wavelength>";
                report.Cell("A5").Value = "End";
                // The band's name wraps the range name in double underscores, for example
                // "__Traces__" over A3:B4. That name decides the report type.
                workbook.DefinedNames.Add("__" + rangeName + "__", report.Range("A3:B4"));
                if (rangeName == "TraceBatches")
                    workbook.DefinedNames.Add("__Traces__", report.Range("A4:B4"));

                var config = workbook.AddWorksheet("<#CONFIG>");
                config.Cell("A3").Value = "v2.1";
                config.Cell("B3").Value = "de";
                config.Cell("A4").Value = "x=1";

                var dynamic = workbook.AddWorksheet("#dynamic");
                // After the header row, each row holds a field's name, type and description, then
                // its value in each set. Location's blank description is read as null.
                var rows = new[]
                {
                    new XLCellValue[] { "Name", "Type", "Description", "Set A", "Set B" },
                    new XLCellValue[] { "CompanyName", "string", "Company", "ACME", "Globex" },
                    new XLCellValue[] { "Fiber", "number", "Fiber number", 12, 13 },
                    new XLCellValue[] { "Location", "string(North,South)", Blank.Value, "North", "North" }
                };
                for (var r = 0; r < rows.Length; r++)
                    for (var c = 0; c < rows[r].Length; c++)
                        dynamic.Cell(r + 1, c + 1).Value = rows[r][c];

                foreach (var name in extraSheets)
                    workbook.AddWorksheet(name).Cell("A1").Value = "<#Traces.Paired.SpanLoss>";

                workbook.SaveAs(stream);
                // The stream is read after SaveAs, while it is still open.
                return stream.ToArray();
            }
        }

        [Fact]
        public void TheTemplateTypeComesFromItsNamedRangesAndCells()
        {
            Assert.Equal(ApiReportType.P2POneWaySplice, ReportGenerator.GetReportInfo(Template("TraceBatches")).ReportType);
            Assert.Equal(ApiReportType.Otdr, ReportGenerator.GetReportInfo(Template("Traces")).ReportType);
            Assert.Equal(ApiReportType.Olts, ReportGenerator.GetReportInfo(Template("OltsFiles")).ReportType);
            // An unknown range name gives an undefined type.
            Assert.Equal(ApiReportType.Undefined, ReportGenerator.GetReportInfo(Template("Nothing")).ReportType);
            Assert.False(ReportGenerator.GetReportInfo(Template("Traces")).Unsupported);
            Assert.False(ReportGenerator.IsTemplateUsePairs(Template("Traces")));

            var paired = Template("Traces", "Bidir");
            // The extra sheet with the paired-traces tag makes the template use pairs and changes
            // its type.
            Assert.True(ReportGenerator.IsTemplateUsePairs(paired));
            Assert.Equal(ApiReportType.TracesGroupedByKeyEvents, ReportGenerator.GetReportInfo(paired).ReportType);

            // The settings sheets of the old format ("##" sheets) are not supported.
            Assert.True(ReportGenerator.GetReportInfo(Template("Traces", "##Set A")).Unsupported);
        }

        [Fact]
        public void TheDynamicSheetGivesTheFieldsAndTheirSets()
        {
            var settings = new ReportSettingProvider().Get(Template("TraceBatches"));

            // Fields come in row order, with the header row skipped.
            Assert.Equal(new[] { "CompanyName", "Fiber", "Location" }, settings.Fields.Select(f => f.Name));
            Assert.Equal(new[] { "string", "number", "string(North,South)" }, settings.Fields.Select(f => f.Type));
            Assert.Equal(new[] { "Company", "Fiber number", null }, settings.Fields.Select(f => f.Description));
            Assert.Equal(new[] { "Set A", "Set B" }, settings.Sets.Select(s => s.Name));
            // Set ids count from 0 in column order.
            Assert.Equal(new[] { 0, 1 }, settings.Sets.Select(s => s.Id));
            Assert.Equal("Globex", settings.Sets[1].Values["CompanyName"]);
            // A number cell is read as a double.
            Assert.Equal(12d, settings.Sets[0].Values["Fiber"]);
        }

        [Fact]
        public void AReportIsTheTemplateFilledWithTheChosenSetAndTheGivenValues()
        {
            var sor = SimulatedSor.ToBytes(SimulatedSor.Blocks());
            var generator = new ReportGenerator(null, ReportMedia.Excel, 0, null, null, null);
            var inputs = new List<ReportInput> { new ReportInput { FileName = "a.sor", Data = sor } };
            // The first report uses set 1 (Globex, 13) with Location overridden to South. The
            // second uses set 0 with no overrides.
            generator.AddReportInput(ApiReportType.P2POneWaySplice, Template("TraceBatches"), inputs, 1, new Dictionary<string, object> { { "Location", "South" } });
            generator.AddReportInput(ApiReportType.P2POneWaySplice, Template("TraceBatches"), inputs, 0, null);

            using (var workbook = new XLWorkbook(new MemoryStream(generator.Run())))
            {
                // Both reports in one workbook, the second one's sheets renamed; no settings sheet is left.
                var names = workbook.Worksheets.Select(s => s.Name).ToList();
                Assert.DoesNotContain("#dynamic", names);
                Assert.DoesNotContain("<#CONFIG>", names);
                // The second report's sheet is renamed with a " (2)" suffix.
                Assert.Equal(new[] { "Report", "Report (2)" }, names.Where(n => n.StartsWith("Report")));

                var first = workbook.Worksheet("Report");
                Assert.Equal("Globex", first.Cell("A1").GetText());
                // 13 comes from set B and South from the given value, which replaces the set's
                // North.
                Assert.Equal("Fiber 13 at South", first.Cell("A2").GetText());
                var second = workbook.Worksheet("Report (2)");
                Assert.Equal("ACME", second.Cell("A1").GetText());
                Assert.Equal("Fiber 12 at North", second.Cell("A2").GetText());
            }
        }

        private static UploadFileModel Upload(string name, string extension, byte[] data) =>
            new UploadFileModel { Name = name, Extension = extension, ZippedData = ZipUtility.Zip(data) };

        // The local project's repositories, joined as the program joins them.
        private static (IFilesRepository Files, ReportRepository Reports) Repositories()
        {
            ICollectionsRepository collections = new CollectionRepository();
            IFilesRepository files = new FilesRepository(new NativeFeaturesWrapper(), collections, new DapperContext(), new WpfApplicationLogger());
            // Both repositories share the same collections repository, and the report repository
            // also gets the files repository.
            return (files, new ReportRepository(new NativeFeaturesWrapper(), collections, files, new WpfApplicationLogger()));
        }

        // The files' report made with the uploaded template and its first settings set.
        private static byte[] Report(CurrentProject acc, ReportRepository reports, string name, byte[] template, List<Guid> fileIds)
        {
            var uploaded = reports.UploadReport(acc, Upload(name, ".xlsx", template));
            // Builds an Excel report in English from the uploaded template, using settings set 0,
            // over the given files.
            return reports.BuildReport(acc, new GenerateReport
            {
                Media = ReportMedia.Excel, Locale = "en",
                Templates = new List<GenerateReportTemplate> { new GenerateReportTemplate { ReportId = uploaded.Id, SettingIndex = 0, FileIds = fileIds } }
            });
        }

        [Fact]
        public void AnUploadedTraceBatchesTemplateMakesAReportOfTheSelectedSor()
        {
            // The local database is in use until the end of the using block.
            using (new LocalDatabase())
            {
                var acc = CollectionsAndProjectsTests.DefaultProject();
                var (files, reports) = Repositories();
                var blocks1310 = SimulatedSor.Blocks();
                // The second SOR is at 1310 nm, so its row can be told apart from the first by
                // wavelength.
                blocks1310.GeneralParameters.NominalWavelength = 1310;
                var sors = files.UploadFiles(acc, null, new List<UploadFileModel>
                {
                    Upload("a", ".sor", SimulatedSor.ToBytes(SimulatedSor.Blocks())), Upload("b", ".sor", SimulatedSor.ToBytes(blocks1310))
                }).Item2;

                var report = Report(acc, reports, "Batches", Template("TraceBatches"), sors.Select(f => f.Id).ToList());
                using (var workbook = new XLWorkbook(new MemoryStream(report)))
                {
                    // One batch: its header row, a row for each SOR (its name and wavelength), then the rows after the band.
                    var sheet = workbook.Worksheet("Report");
                    Assert.Equal("ACME", sheet.Cell("A1").GetText());
                    // Rows 3 to 6 hold the header, one row for each of the two SORs, and "End",
                    // pushed down one row by the extra trace.
                    Assert.Equal(new[] { "Traces", "a", "b", "End" }, Enumerable.Range(3, 4).Select(r => sheet.Cell(r, 1).GetText()));
                    // Wavelengths in upload order: 1550 from the unchanged blocks, then 1310.
                    Assert.Equal(new[] { 1550d, 1310d }, new[] { sheet.Cell("B4").GetDouble(), sheet.Cell("B5").GetDouble() });
                }
            }
        }

        // An OLTS file's report: its band of files, and the footer's band of thresholds, which has no row when no
        // threshold is set.
        [Fact]
        public void AnUploadedOltsTemplateMakesAReportOfTheSelectedOltsFile()
        {
            using (new LocalDatabase())
            {
                var acc = CollectionsAndProjectsTests.DefaultProject();
                var (files, reports) = Repositories();
                var olts = files.UploadFiles(acc, null, new List<UploadFileModel>
                {
                    Upload("o", ".oxlts", Encoding.UTF8.GetBytes("{\"FiberId\":\"F7\",\"Tables\":[{\"Rows\":{\"1550\":{\"Ab\":{},\"Ba\":{}}}}]}"))
                }).Item2.Single();
                byte[] template;
                // The OltsFiles template is changed so that row 4 holds OLTS file tags and A7:B7
                // becomes the thresholds band.
                using (var workbook = new XLWorkbook(new MemoryStream(Template("OltsFiles"))))
                using (var stream = new MemoryStream())
                {
                    var sheet = workbook.Worksheet("Report");
                    sheet.Cell("A4").Value = "<#OltsFiles.FileName>";
                    sheet.Cell("B4").Value = "<#OltsFiles.FiberId>";
                    sheet.Cell("A7").Value = "<FooterSettings></FooterSettings>";
                    workbook.DefinedNames.Add("__OltsThresholds__", sheet.Range("A7:B7"));
                    workbook.SaveAs(stream);
                    template = stream.ToArray();
                }

                var report = Report(acc, reports, "Olts", template, new List<Guid> { olts.Id });
                using (var workbook = new XLWorkbook(new MemoryStream(report)))
                {
                    var sheet = workbook.Worksheet("Report");
                    Assert.Equal(new[] { "o", "F7" }, new[] { sheet.Cell("A4").GetText(), sheet.Cell("B4").GetText() });
                    // One file fills the band's single row, so "End" stays in A5.
                    Assert.Equal("End", sheet.Cell("A5").GetText());
                }
            }
        }

        [Fact]
        public void OldSettingsSheetsBecomeTheDynamicSheet()
        {
            byte[] old;
            using (var workbook = new XLWorkbook())
            using (var stream = new MemoryStream())
            {
                workbook.AddWorksheet("Report").Cell("A1").Value = "<#CompanyName>";
                foreach (var set in new[] { "ACME", "Globex" })
                {
                    // In the old format each set is a sheet named "##" plus the set name, with the
                    // field in column A and its value in column B.
                    var sheet = workbook.AddWorksheet("##" + set);
                    sheet.Cell("A1").Value = "CompanyName";
                    sheet.Cell("B1").Value = set;
                    sheet.Cell("A2").Value = "Fiber";
                    sheet.Cell("B2").Value = 7;
                }
                workbook.SaveAs(stream);
                old = stream.ToArray();
            }

            var converter = new ReportTemplateConverter(old);
            // On Ok, Result holds the converted template.
            Assert.Equal(ReportTemplateConverter.ConvertStatus.Ok, converter.Convert());

            Assert.False(ReportGenerator.GetReportInfo(converter.Result).Unsupported);
            var settings = new ReportSettingProvider().Get(converter.Result);
            // Field types follow the values: the company name gives string and 7 gives number.
            Assert.Equal(new[] { "string", "number" }, settings.Fields.Select(f => f.Type));
            // Set names are the sheet names without the "##" prefix.
            Assert.Equal(new[] { "ACME", "Globex" }, settings.Sets.Select(s => s.Name));
            Assert.Equal("Globex", settings.Sets[1].Values["CompanyName"]);
        }
    }
}
