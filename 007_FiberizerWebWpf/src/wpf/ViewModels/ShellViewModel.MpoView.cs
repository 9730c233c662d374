using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fiberizer.Dal.Models;
using FiberizerApi.DAL.Models.FileType;
using FiberizerApi.Shared.Models;
using FiberizerShared;
using FiberizerWeb.ViewModels.Dialogs;
using FiberizerWeb.ViewModels.Files;

namespace FiberizerWeb.ViewModels
{
    public partial class ShellViewModel
    {
        // The MPO view of a collection: its fiberscope images that carry an MPO port index (the ports of one MPO
        // connector), in port order, for the fiberscope summary templates; null when it has none.
        private async Task<GenerateReportPart> GetMpoViewReportPart(CollectionViewModel selectedCollection)
        {
            if (selectedCollection == null)
                return null;
            var fiberscopeFiles = await selectedCollection.GetFiles(new GetFilesInfo(1, 72),
                new FileQuerySettings(new FileTypeFilter(FileType.Fiberscope)));
            var files = (fiberscopeFiles?.Files ?? Enumerable.Empty<FileViewModel>())
                .OfType<FiberscopeFileViewModel>()
                .Where(f => f.MpoIndex > 0)
                .OrderBy(f => f.MpoIndex)
                .Cast<FileViewModel>()
                .ToList();
            if (files.Count == 0)
                return null;

            var reportTags = CollectionsPanel.MyReports.Childs
                .Where(child => child.ReportType == ApiReportType.FiberscopeSummary)
                .ToList();

            return new GenerateReportPart(files, reportTags);
        }
    }
}
