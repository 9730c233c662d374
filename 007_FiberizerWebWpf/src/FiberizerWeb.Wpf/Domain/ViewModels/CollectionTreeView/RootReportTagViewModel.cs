/*
 * Root node of all report templates: it lists report files and finds a file's position across
 * every report under the files panel's current query settings, not within a single report as
 * ReportTagViewModel does.
 */
namespace FiberizerWeb.ViewModels
{
    using System;
    using System.Threading.Tasks;

    using Caliburn.Micro;

    using FiberizerApi.Shared;

    using FiberizerShared;

    using Fiberizer.Dal.Models;

    public class RootReportTagViewModel : StrongCollectionViewModel<ReportTagViewModel>
    {
        public override bool CanShowFiles => true;
        public override bool CanGetFilePosition => true;

        public override async Task<PagingFilesResult> GetFiles(GetFilesInfo info, FileQuerySettings querySettings)
        {
            return FromApiResult(await DataStore.Current.GetReportFiles(info, querySettings));
        }

        public override async Task<int> GetFilePosition(Guid fileId)
        {
            return await DataStore.Current.GetFilePositionInReports(fileId, IoC.Get<FilesPanelViewModel>().CreateFileQuerySettings());
        }
    }
}
