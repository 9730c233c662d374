/*
 * Builds the splice-loss part of a report from a collection. It fetches one page of fiber-test
 * files and reads each file's JPEG EXIF description as fiberscope metadata. It keeps only the
 * files whose job, cable and fiber ids are all present. Those files, the scan reports under
 * MyReports and a dictionary of bundle parameters are packed into a GenerateReportPart. It returns
 * null when the query finds nothing or no file has all three ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Fiberizer.Common.Fiberscope;
using Fiberizer.Dal.Models;
using FiberizerApi.Shared.Models;
using FiberizerShared;
using FiberizerWeb.ViewModels.Dialogs;
using FiberizerWeb.ViewModels.Files;
using Brasazo.SharedCommons.Mvvm;
using Screen = Caliburn.Micro.Screen;

namespace FiberizerWeb.ViewModels
{
    public partial class ShellViewModel: Screen,  IShell
    {
        private async Task<GenerateReportPart> ParseSpliceLossPart(CollectionViewModel selectedCollection)
        {
            // Get all fiber test files
            var res = await selectedCollection.GetFiles(
                new GetFilesInfo(1, 48),
                new FileQuerySettings(new FiberizerApi.DAL.Models.FileType.FileTypeFilter(
                    new[] { FiberizerApi.DAL.Models.FileType.FileType.FiberTest })));

            // A null result and an empty page both mean there is no report part, so the caller
            // must handle null.
            if (res == null || res.Count == 0)
            {
                return null;
            }

            var files = res.Files.ToArray();

            // Downloads start together, and each continuation parses its own task's bytes. A
            // failed download makes t.Result throw inside the continuation, and Task.WhenAll then
            // rethrows that error.
            var tasks = files.Select(f => f.GetDataAsync().ContinueWith(t =>
                {
                    var metadata = FiberscopeDataHelpers.ParseFiberscopeData(
                        ExifLib.ExifReader.ReadJpeg(t.Result, String.Empty).Description);
                    return new { FileViewModel = f, Metadata = metadata };
                })).ToArray();

            await Task.WhenAll(tasks);

            // Files with an empty JobId, CableId or FiberId are dropped here without any error.
            var validResults = tasks
                .Select(t => new
                {
                    Task = t,
                    Metadata = t.Result.Metadata
                })
                .Where(t =>
                    !String.IsNullOrEmpty(t.Metadata.JobId) &&
                    !String.IsNullOrEmpty(t.Metadata.CableId) &&
                    !String.IsNullOrEmpty(t.Metadata.FiberId))
                .Select(t => t.Task.Result)
                .ToArray();

            if (validResults.Length > 0)
            {

                var scanReports = CollectionsPanel.MyReports.Childs.Where(child => child.ReportType == ApiReportType.ScanReport).ToList();

                // Get data from fiberized files
                var files2 = validResults.Select(x => x.FileViewModel).ToList();

                // The ids and TraceId for the whole report come from the first valid file only.
                var sampleFiberscopeData = validResults[0].Metadata;

                // The analysis name and index below are each taken from the first file that has
                // one, so they may come from different files.
                var analysisName = validResults
                    .Select(f => f.Metadata?.Analysis?.ShortName)
                    .FirstOrDefault(x => !String.IsNullOrEmpty(x));

                var analysisParamIndex = validResults
                    .Select(f => f.Metadata?.Analysis?.Index)
                    .FirstOrDefault(x => x.HasValue);

                // APC when the index found is one of the two APC profiles, UPC for any other
                // index, and empty when no file has an index.
                var opticalTip = analysisParamIndex.HasValue
                    ? (analysisParamIndex == AnalysisParamIndex.StrandProfileApc ||
                       analysisParamIndex == AnalysisParamIndex.FiberEndfaceProfileApc
                        ? "APC"
                        : "UPC")
                    : string.Empty;

                // NumberOfStrands counts the kept files. For example, if 48 files are fetched and
                // 45 have all three ids, the value is "45".
                var bundleParams =
                    new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase)
                    {
                        {"JobId", sampleFiberscopeData.JobId},
                        {"CableId", sampleFiberscopeData.CableId},
                        {"FiberId", sampleFiberscopeData.FiberId},
                        {"TraceId", sampleFiberscopeData.TraceId},
                        {"AggregatedAnalysisShortName", analysisName},
                        {"OpticalTip", opticalTip},
                        {"NumberOfStrands", validResults.Length.ToString()}
                    };

                return new GenerateReportPart(files2, scanReports, bundleParams);
            }

            return null;
        }
    }
}
