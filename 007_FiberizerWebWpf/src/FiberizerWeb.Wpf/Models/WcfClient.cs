/*
 * Turns the event-based operations of the generated FiberizerWebDataOperationsServiceClient into
 * awaitable Task methods. Each public method passes four lambdas to the generic CallService:
 * attach a handler to the operation's Completed event, detach it, pick the value out of the event
 * args, and start the operation. CallService creates a fresh client for every call and adds an
 * HTTP Authorization header. It also adds a project-id message header when one is set, then waits
 * on a TaskCompletionSource that the Completed handler fills. The one piece of mutable state is
 * _projectId, set through SetProjectId and read by every later call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using Caliburn.Micro;
using Fiberizer.Dal.Models;
using FiberizerShared;
using FiberizerShared.Abstract;
using FiberizerShared.Filter;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.ServiceClients.WebApi;
using SchemeEditorShared.V2;
using Connector = SchemeEditorShared.V2.Connector;
using Filter = FiberizerWeb.FiberizerWebDataOperationsService.Filter;
using Infrastructure = FiberizerWeb.FiberizerWebDataOperationsService.Infrastructure;
using Location = FiberizerWeb.FiberizerWebDataOperationsService.Location;
using Otdr = FiberizerWeb.FiberizerWebDataOperationsService.Otdr;
using Rtu = FiberizerWeb.FiberizerWebDataOperationsService.Rtu;

namespace FiberizerWeb.Models
{
    public class WcfClient
    {
        /// <summary>
        /// Null means calls go out without the project header. A value affects only calls that
        /// start after it is set, because the header is built as each call begins.
        /// </summary>
        private Guid? _projectId = null;

        /// <summary>
        /// Resolved from the IoC container once, when this WcfClient is constructed, so
        /// WebApiClientCredentials must be registered by then. BasicAuthHeader is read again on
        /// every call, so each call sends its current value.
        /// </summary>
        private readonly WebApiClientCredentials _credentials =
           IoC.Get<WebApiClientCredentials>();

        /// <summary>
        /// Calls already in flight keep the header they started with. Passing null stops later
        /// calls from sending the project header at all.
        /// </summary>
        public void SetProjectId(Guid? projectId)
        {
            _projectId = projectId;
        }

        /// <summary>
        /// Uses the result-less CallService overload. The returned task completes when the service
        /// raises UpdateFileUiParametersCompleted, or faults with the reported error.
        /// </summary>
        public async Task UpdateFileUiParametersAsync(Guid fileId, string uiParameters)
        {
            await CallService(
                (svc, h) => { svc.UpdateFileUiParametersCompleted += h; },
                (svc, h) => { svc.UpdateFileUiParametersCompleted -= h; },
                svc => { svc.UpdateFileUiParametersAsync(fileId, uiParameters); });
        }

        /// <summary>
        /// Only querySettings.OrderString is sent, so the rest of the settings do not affect the
        /// position. A null querySettings throws inside the start lambda. The client is still
        /// closed in CallService's finally block and the exception reaches the caller.
        /// </summary>
        public async Task<int> GetFilePositionInAll(Guid fileId, FileQuerySettings querySettings)
        {
            return await this.CallService<GetFilePositionInAllCompletedEventArgs, int>(
                (svc, h) => { svc.GetFilePositionInAllCompleted += h; },
                (svc, h) => { svc.GetFilePositionInAllCompleted -= h; },
                ev => ev.Result,
                svc => { svc.GetFilePositionInAllAsync(fileId, querySettings.OrderString); });
        }

        public async Task<int> GetFilePositionInRoot(Guid fileId, FileQuerySettings querySettings)
        {
            return await this.CallService<GetFilePositionInRootCompletedEventArgs, int>(
                (svc, h) => { svc.GetFilePositionInRootCompleted += h; },
                (svc, h) => { svc.GetFilePositionInRootCompleted -= h; },
                ev => ev.Result,
                svc => { svc.GetFilePositionInRootAsync(fileId, querySettings.OrderString); });
        }

        /// <summary>
        /// Same pattern as the other position queries, with tagId as an extra scope argument passed
        /// ahead of fileId.
        /// </summary>
        public async Task<int> GetFilePositionInTag(Guid tagId, Guid fileId, FileQuerySettings querySettings)
        {
            return await this.CallService<GetFilePositionInTagCompletedEventArgs, int>(
                (svc, h) => { svc.GetFilePositionInTagCompleted += h; },
                (svc, h) => { svc.GetFilePositionInTagCompleted -= h; },
                ev => ev.Result,
                svc => { svc.GetFilePositionInTagAsync(tagId, fileId, querySettings.OrderString); });
        }

        public async Task<int> GetFilePositionInReports(Guid fileId, FileQuerySettings querySettings)
        {
            return await this.CallService<GetFilePositionInReportsCompletedEventArgs, int>(
                (svc, h) => { svc.GetFilePositionInReportsCompleted += h; },
                (svc, h) => { svc.GetFilePositionInReportsCompleted -= h; },
                ev => ev.Result,
                svc => { svc.GetFilePositionInReportsAsync(fileId, querySettings.OrderString); });
        }

        public async Task<int> GetFilePositionInReport(Guid reportId, Guid fileId, FileQuerySettings querySettings)
        {
            return await this.CallService<GetFilePositionInReportCompletedEventArgs, int>(
                (svc, h) => { svc.GetFilePositionInReportCompleted += h; },
                (svc, h) => { svc.GetFilePositionInReportCompleted -= h; },
                ev => ev.Result,
                svc => { svc.GetFilePositionInReportAsync(reportId, fileId, querySettings.OrderString); });
        }

        public async Task<int> GetFilePositionInCableInstancesAsync(Guid fileId, FileQuerySettings querySettings)
        {
            return await this.CallService<GetFilePositionInCableInstancesCompletedEventArgs, int>(
                (svc, h) => { svc.GetFilePositionInCableInstancesCompleted += h; },
                (svc, h) => { svc.GetFilePositionInCableInstancesCompleted -= h; },
                ev => ev.Result,
                svc => { svc.GetFilePositionInCableInstancesAsync(fileId, querySettings.OrderString); });
        }

        /// <summary>
        /// The OTDR scope is given by two strings, the optical module serial number and the
        /// mainframe id. Both are forwarded unchanged, along with the order string.
        /// </summary>
        public async Task<int> GetFilePositionInOtdrAsync(string opticalModuleSerialNumber, string mainframeId,
            Guid fileId, FileQuerySettings querySettings)
        {
            return await this.CallService<GetFilePositionInOtdrCompletedEventArgs, int>(
                (svc, h) => { svc.GetFilePositionInOtdrCompleted += h; },
                (svc, h) => { svc.GetFilePositionInOtdrCompleted -= h; },
                ev => ev.Result,
                svc =>
                {
                    svc.GetFilePositionInOtdrAsync(opticalModuleSerialNumber, mainframeId, fileId,
                        querySettings.OrderString);
                });
        }

        public async Task<int> GetFilePositionInRootRouteAsync(Guid fileId, FileQuerySettings querySettings)
        {
            return await this.CallService<GetFilePositionInRootRouteCompletedEventArgs, int>(
                (svc, h) => { svc.GetFilePositionInRootRouteCompleted += h; },
                (svc, h) => { svc.GetFilePositionInRootRouteCompleted -= h; },
                ev => ev.Result,
                svc => { svc.GetFilePositionInRootRouteAsync(fileId, querySettings.OrderString); });
        }

        /// <summary>
        /// The route scope is routeId, sent ahead of the file id and the order string.
        /// </summary>
        public async Task<int> GetFilePositionInRouteAsync(Guid routeId, Guid fileId, FileQuerySettings querySettings)
        {
            return await this.CallService<GetFilePositionInRouteCompletedEventArgs, int>(
                (svc, h) => { svc.GetFilePositionInRouteCompleted += h; },
                (svc, h) => { svc.GetFilePositionInRouteCompleted -= h; },
                ev => ev.Result,
                svc => { svc.GetFilePositionInRouteAsync(routeId, fileId, querySettings.OrderString); });
        }

        public async Task<int> GetFilePositionInProtoCable(Guid protoCableId, Guid fileId, FileQuerySettings querySettings)
        {
            return await this.CallService<GetFilePositionInProtoCableCompletedEventArgs, int>(
                (svc, h) => { svc.GetFilePositionInProtoCableCompleted += h; },
                (svc, h) => { svc.GetFilePositionInProtoCableCompleted -= h; },
                ev => ev.Result,
                svc => { svc.GetFilePositionInProtoCableAsync(protoCableId, fileId, querySettings.OrderString); });
        }

        /// <summary>
        /// The service returns a List&lt;FileName&gt;, which is passed back typed as IEnumerable;
        /// no copy or filtering happens here.
        /// </summary>
        public async Task<IEnumerable<FileName>> GetSorFileNamesAsync(Guid collectionId)
        {
            return await this.CallService<GetSorFileNamesCompletedEventArgs, List<FileName>>(
                (svc, h) => { svc.GetSorFileNamesCompleted += h; },
                (svc, h) => { svc.GetSorFileNamesCompleted -= h; },
                ev => ev.Result,
                svc => { svc.GetSorFileNamesAsync(collectionId); });
        }

        /// <summary>
        /// A null collectionId is forwarded as is; this method does not check it or replace it with
        /// a default.
        /// </summary>
        public async Task<List<FileFullName>> GetFileNamesWithExtensionAsync(Guid? collectionId, string extension)
        {
            return await this.CallService<GetFileNamesWithExtensionCompletedEventArgs,
                List<FileFullName>>(
                (svc, h) => { svc.GetFileNamesWithExtensionCompleted += h; },
                (svc, h) => { svc.GetFileNamesWithExtensionCompleted -= h; },
                ev => ev.Result,
                svc => { svc.GetFileNamesWithExtensionAsync(collectionId, extension); });
        }

        /// <summary>
        /// Delegates to the service's GetAnalyzedChangeSet operation and returns its string result
        /// unchanged.
        /// </summary>
        public async Task<string> GetAnalysedChangeSetAsync(Guid fileId, string changeSet, AnalyzeSettings settings)
        {
            return await this.CallService<GetAnalyzedChangeSetCompletedEventArgs,
                string>(
                (svc, h) => { svc.GetAnalyzedChangeSetCompleted += h; },
                (svc, h) => { svc.GetAnalyzedChangeSetCompleted -= h; },
                ev => ev.Result,
                svc => { svc.GetAnalyzedChangeSetAsync(fileId, changeSet, settings); });
        }

        /// <summary>
        /// The body is forwarded byte for byte; no compression happens here, so callers must pass
        /// data already zipped.
        /// </summary>
        public async Task UpdateFileBodyAsync(Guid fileId, byte[] zippedBody)
        {
            await CallService(
                (svc, h) => { svc.UpdateFileBodyCompleted += h; },
                (svc, h) => { svc.UpdateFileBodyCompleted -= h; },
                svc => { svc.UpdateFileBodyAsync(fileId, zippedBody); });
        }

        /// <summary>
        /// Uploads can run far longer than an ordinary call, so this method raises the timeout
        /// before it starts the operation.
        /// </summary>
        public async Task<UploadFilesResult> UploadFilesAsync(Guid? tagId, List<UploadFileModel> files, bool fsSync)
        {
            return await this.CallService<UploadFilesCompletedEventArgs, UploadFilesResult>(
                (svc, h) => { svc.UploadFilesCompleted += h; },
                (svc, h) => { svc.UploadFilesCompleted -= h; },
                ev => ev.Result,
                svc =>
                {
                    // The timeout is set on this call's own freshly created channel, before the
                    // operation starts. Since CallService builds a new client per call, other
                    // operations keep the factory's default timeout.
                    svc.InnerChannel.OperationTimeout = TimeSpan.FromMinutes(30); //half an hour
                    svc.UploadFilesAsync(tagId, files, fsSync);
                });
        }

        public async Task<UploadBidirFilesResult> UploadBidirFileAsync(Guid? collectionId, List<UploadBidirFileModel> files)
        {
            return await this.CallService<UploadBidirFilesCompletedEventArgs, UploadBidirFilesResult>(
                (svc, h) => { svc.UploadBidirFilesCompleted += h; },
                (svc, h) => { svc.UploadBidirFilesCompleted -= h; },
                ev => ev.Result,
                svc =>
                {
                    // Same reasoning as in UploadFilesAsync: the 30-minute limit is set on this
                    // call's channel only, before the upload starts.
                    svc.InnerChannel.OperationTimeout = TimeSpan.FromMinutes(30); //half an hour
                    svc.UploadBidirFilesAsync(collectionId, files);
                });
        }

        /// <summary>
        /// Nothing is returned; awaiting only signals that the service finished or reported an
        /// error.
        /// </summary>
        public async Task AnalyzeFiles(List<Guid> sorFileIds, AnalyzeSettings settings)
        {
            await CallService(
                (svc, h) => { svc.AnalyzeFilesCompleted += h; },
                (svc, h) => { svc.AnalyzeFilesCompleted -= h; },
                svc => { svc.AnalyzeFilesAsync(sorFileIds, settings); });
        }

        /// <summary>
        /// Returns the raw byte array from the service result without unpacking it.
        /// </summary>
        public async Task<byte[]> GetAnalyzedFileBody(Guid sorId, AnalyzeSettings settings)
        {
            return await this.CallService<GetAnalyzedFileBodyCompletedEventArgs, byte[]>(
                (svc, h) => { svc.GetAnalyzedFileBodyCompleted += h; },
                (svc, h) => { svc.GetAnalyzedFileBodyCompleted -= h; },
                ev => ev.Result,
                svc => { svc.GetAnalyzedFileBodyAsync(sorId, settings); });
        }

        /// <summary>
        /// Both id lists and the two info objects are forwarded unchanged in one operation; this
        /// method does no splitting or merging.
        /// </summary>
        public async Task TemplateFiles(Guid templateId, List<Guid> toDirectIds, List<Guid> toInvertIds,
            OtherEndInfo otherEndInfo, PonInfo ponInfo)
        {
            await CallService(
                (svc, h) => { svc.TemplateFilesCompleted += h; },
                (svc, h) => { svc.TemplateFilesCompleted -= h; },
                svc => { svc.TemplateFilesAsync(templateId, toDirectIds, toInvertIds, otherEndInfo, ponInfo); });
        }

        /// <summary>
        /// A null collectionId is passed straight through to the service.
        /// </summary>
        public async Task MoveFilesAsync(List<Guid> fileIds, Guid? collectionId)
        {
            await CallService(
                (svc, h) => { svc.MoveFilesCompleted += h; },
                (svc, h) => { svc.MoveFilesCompleted -= h; },
                svc => { svc.MoveFilesAsync(fileIds, collectionId); });
        }

        /// <summary>
        /// Returns the service's SorCalculateData for the given file and change-set text.
        /// </summary>
        public async Task<SorCalculateData> ApplyChangeset(Guid fileId, string changeset)
        {
            return await CallService<ApplyChangeSetCompletedEventArgs, SorCalculateData>(
                (svc, h) => { svc.ApplyChangeSetCompleted += h; },
                (svc, h) => { svc.ApplyChangeSetCompleted -= h; },
                ev => ev.Result,
                svc => { svc.ApplyChangeSetAsync(fileId, changeset); });
        }

        /// <summary>
        /// Connector here is SchemeEditorShared.V2.Connector, chosen by the using alias at the top
        /// of the file.
        /// </summary>
        public async Task<List<Connector>> GetStandardComponents()
        {
            return await this.CallService<GetStandardComponentsCompletedEventArgs,
                List<Connector>>(
                (svc, h) => { svc.GetStandardComponentsCompleted += h; },
                (svc, h) => { svc.GetStandardComponentsCompleted -= h; },
                ev => ev.Result,
                svc => { svc.GetStandardComponentsAsync(); });
        }

        /// <summary>
        /// Returns the boolean from IsNewCableInstanceFileName unchanged; this method does no name
        /// checks of its own.
        /// </summary>
        public async Task<bool> IsNewCableInstanceFileNameAsync(string name)
        {
            return await this.CallService<IsNewCableInstanceFileNameCompletedEventArgs,
                bool>(
                (svc, h) => { svc.IsNewCableInstanceFileNameCompleted += h; },
                (svc, h) => { svc.IsNewCableInstanceFileNameCompleted -= h; },
                ev => ev.Result,
                svc => { svc.IsNewCableInstanceFileNameAsync(name); });
        }

        /// <summary>
        /// Maps to the service operation GetUserFistNameAndLastName and returns its string result.
        /// </summary>
        public async Task<string> GetUserFirstNameAndLastNameAsync(string userName)
        {
            return await this.CallService<GetUserFistNameAndLastNameCompletedEventArgs,
                string>(
                (svc, h) => { svc.GetUserFistNameAndLastNameCompleted += h; },
                (svc, h) => { svc.GetUserFistNameAndLastNameCompleted -= h; },
                ev => ev.Result,
                svc => { svc.GetUserFistNameAndLastNameAsync(userName); });
        }

        /// <summary>
        /// Sends the file ids as a list and returns the service's list of strings as is.
        /// </summary>
        public async Task<List<string>> GetWavelengthsFromOltsFiles(List<Guid> fileIds)
        {
            return await this.CallService<GetWavelengthsFromOltsFilesCompletedEventArgs, List<string>>(
                 (svc, h) => { svc.GetWavelengthsFromOltsFilesCompleted += h; },
                (svc, h) => { svc.GetWavelengthsFromOltsFilesCompleted -= h; },
                ev => ev.Result,
                svc => { svc.GetWavelengthsFromOltsFilesAsync(fileIds); });
        }

        /// <summary>
        /// The service operation is itself named GetReportTemplateTagBodyAsync. The generated
        /// client therefore exposes GetReportTemplateTagBodyAsyncAsync and a
        /// GetReportTemplateTagBodyAsyncCompleted event.
        /// </summary>
        public async Task<byte[]> GetReportTemplateTagBodyAsync(Guid tagId)
        {
            return await this.CallService<GetReportTemplateTagBodyAsyncCompletedEventArgs, byte[]>(
                (svc, h) => { svc.GetReportTemplateTagBodyAsyncCompleted += h; },
                (svc, h) => { svc.GetReportTemplateTagBodyAsyncCompleted -= h; },
                ev => ev.Result,
                svc => { svc.GetReportTemplateTagBodyAsyncAsync(tagId); });
        }

        /// <summary>
        /// As with UpdateFileBodyAsync, the body is sent exactly as given.
        /// </summary>
        public async Task UpdateReportBodyAsync(Guid reportId, byte[] zippedBody)
        {
            await CallService(
                (svc, h) => { svc.UpdateReportBodyCompleted += h; },
                (svc, h) => { svc.UpdateReportBodyCompleted -= h; },
                svc => { svc.UpdateReportBodyAsync(reportId, zippedBody); });
        }

        /// <summary>
        /// Filter here is the service's generated Filter type, chosen by the using alias, not
        /// FiberizerShared.Filter.
        /// </summary>
        public async Task<List<Filter>> GetFiltersAsync()
        {
            return await CallService<GetFiltersCompletedEventArgs, List<Filter>>(
                (svc, h) => { svc.GetFiltersCompleted += h; },
                (svc, h) => { svc.GetFiltersCompleted -= h; },
                ev => ev.Result,
                svc => { svc.GetFiltersAsync(); });
        }

        /// <summary>
        /// Returns the Guid the service reports for the newly added filter.
        /// </summary>
        public async Task<Guid> AddFilterAsync(string name, FilterParameters parameters)
        {
            return await CallService<AddFilterCompletedEventArgs, Guid>(
                (svc, h) => { svc.AddFilterCompleted += h; },
                (svc, h) => { svc.AddFilterCompleted -= h; },
                ev => ev.Result,
                svc => { svc.AddFilterAsync(name, parameters); });
        }

        public async Task RemoveFilterAsync(Guid filterId)
        {
            await CallService(
                (svc, h) => { svc.RemoveFilterCompleted += h; },
                (svc, h) => { svc.RemoveFilterCompleted -= h; },
                svc => { svc.RemoveFilterAsync(filterId); });
        }

        public async Task UpdateFilterAsync(Guid filterId, FilterParameters parameters)
        {
            await CallService(
                (svc, h) => { svc.UpdateFilterCompleted += h; },
                (svc, h) => { svc.UpdateFilterCompleted -= h; },
                svc => { svc.UpdateFilterAsync(filterId, parameters); });
        }

        public async Task RenameFilterAsync(Guid filterId, string name)
        {
            await CallService(
                (svc, h) => { svc.RenameFilterCompleted += h; },
                (svc, h) => { svc.RenameFilterCompleted -= h; },
                svc => { svc.RenameFilterAsync(filterId, name); });
        }

        /// <summary>
        /// Otdr resolves through the alias to the generated service type, so callers must pass that
        /// type.
        /// </summary>
        public async Task UpdateOtdrAsync(Otdr otdr)
        {
            await CallService(
                (svc, h) => { svc.UpdateOtdrCompleted += h; },
                (svc, h) => { svc.UpdateOtdrCompleted -= h; },
                svc => { svc.UpdateOtdrAsync(otdr); });
        }

        /// <summary>
        /// Rtu likewise resolves to the generated service type through the alias.
        /// </summary>
        public async Task UpdateRtuAsync(Rtu rtu)
        {
            await CallService(
                (svc, h) => { svc.UpdateRtuCompleted += h; },
                (svc, h) => { svc.UpdateRtuCompleted -= h; },
                svc => { svc.UpdateRtuAsync(rtu); });
        }

        /// <summary>
        /// Returns the whole infrastructure object the service sends back.
        /// </summary>
        public async Task<FiberizerWebDataOperationsService.Infrastructure> GetInfrastructureAsync()
        {
            return await this.CallService<GetInfrastructureCompletedEventArgs, FiberizerWebDataOperationsService.Infrastructure>(
                (svc, h) => { svc.GetInfrastructureCompleted += h; },
                (svc, h) => { svc.GetInfrastructureCompleted -= h; },
                ev => ev.Result,
                svc => { svc.GetInfrastructureAsync(); });
        }

        public async Task AddLocationAsync(Location location)
        {
            await CallService(
                (svc, h) => { svc.AddLocationCompleted += h; },
                (svc, h) => { svc.AddLocationCompleted -= h; },
                svc => { svc.AddLocationAsync(location); });
        }

        /// <summary>
        /// The params array is turned into a list because the service takes a List. A call with no
        /// arguments sends an empty list.
        /// </summary>
        public async Task RemoveLocationAsync(params Guid[] locationIds)
        {
            await CallService(
                (svc, h) => { svc.RemoveLocationCompleted += h; },
                (svc, h) => { svc.RemoveLocationCompleted -= h; },
                svc => { svc.RemoveLocationAsync(locationIds.ToList()); });
        }

        /// <summary>
        /// The params array is copied into a list for the service call. A call with no arguments
        /// sends an empty list.
        /// </summary>
        public async Task UpdateLocationAsync(params Location[] location)
        {
            await CallService(
                (svc, h) => { svc.UpdateLocationCompleted += h; },
                (svc, h) => { svc.UpdateLocationCompleted -= h; },
                svc => { svc.UpdateLocationAsync(location.ToList()); });
        }

        public async Task AddCableAsync(Cable cable)
        {
            await CallService(
                (svc, h) => { svc.AddCableCompleted += h; },
                (svc, h) => { svc.AddCableCompleted -= h; },
                svc => { svc.AddCableAsync(cable); });
        }

        /// <summary>
        /// Same conversion as in RemoveLocationAsync: the ids go to the service as a list, empty if
        /// none are given.
        /// </summary>
        public async Task RemoveCableAsync(params Guid[] cableIds)
        {
            await CallService(
                (svc, h) => { svc.RemoveCableCompleted += h; },
                (svc, h) => { svc.RemoveCableCompleted -= h; },
                svc => { svc.RemoveCableAsync(cableIds.ToList()); });
        }

        public async Task UpdateCableAsync(Cable cable)
        {
            await CallService(
                (svc, h) => { svc.UpdateCableCompleted += h; },
                (svc, h) => { svc.UpdateCableCompleted -= h; },
                svc => { svc.UpdateCableAsync(cable); });
        }

        public async Task AddProtoCableAsync(ProtoCable protoCable)
        {
            await CallService(
                (svc, h) => { svc.AddProtoCableCompleted += h; },
                (svc, h) => { svc.AddProtoCableCompleted -= h; },
                svc => { svc.AddProtoCableAsync(protoCable); });
        }

        /// <summary>
        /// The ids are sent as a list, as for the other remove operations.
        /// </summary>
        public async Task RemoveProtoCableAsync(params Guid[] protoCableIds)
        {
            await CallService(
                (svc, h) => { svc.RemoveProtoCableCompleted += h; },
                (svc, h) => { svc.RemoveProtoCableCompleted -= h; },
                svc => { svc.RemoveProtoCableAsync(protoCableIds.ToList()); });
        }

        public async Task UpdateProtoCableAsync(ProtoCable protoCable)
        {
            await CallService(
                (svc, h) => { svc.UpdateProtoCableCompleted += h; },
                (svc, h) => { svc.UpdateProtoCableCompleted -= h; },
                svc => { svc.UpdateProtoCableAsync(protoCable); });
        }

        #region WCF boilerplate

        /// <summary>
        /// Adapter for operations with no result. It runs the generic version with
        /// AsyncCompletedEventArgs and a selector that returns null, then discards that value.
        /// </summary>
        private async Task CallService(
            Action<FiberizerWebDataOperationsServiceClient, EventHandler<AsyncCompletedEventArgs>> subscribe,
            Action<FiberizerWebDataOperationsServiceClient, EventHandler<AsyncCompletedEventArgs>> unsubscribe,
            Action<FiberizerWebDataOperationsServiceClient> action)
        {
            await CallService<AsyncCompletedEventArgs, object>(subscribe, unsubscribe, ev => null, action);
        }

        /// <summary>
        /// Core of every call. It creates a client, opens an operation scope and attaches the
        /// headers. It then wires a one-shot Completed handler to a TaskCompletionSource, starts
        /// the operation, awaits the outcome and closes the client. TEventArgs must derive from
        /// AsyncCompletedEventArgs so the handler can read Cancelled and Error.
        /// </summary>
        private async Task<TResult> CallService<TEventArgs, TResult>(
            Action<FiberizerWebDataOperationsServiceClient, EventHandler<TEventArgs>> subscribe,
            Action<FiberizerWebDataOperationsServiceClient, EventHandler<TEventArgs>> unsubscribe,
            Func<TEventArgs, TResult> result,
            Action<FiberizerWebDataOperationsServiceClient> action)
            where TEventArgs : AsyncCompletedEventArgs
        {
            // A new client comes from the factory on every call and is closed in the finally
            // block, so no client is shared between concurrent calls.
            var svc = IoC.Get<WcfServicesFactory>().CreateFiberizerWebDataOperationsServiceClient();
            // The scope makes OperationContext.Current refer to this client's channel. The HTTP
            // property and message header added below therefore apply to the operation started
            // inside it.
            using (var scope = new OperationContextScope(svc.InnerChannel))
            {
                var httpRequestProperty = new HttpRequestMessageProperty();
                // The Authorization header value is taken as is from the credentials object.
                httpRequestProperty.Headers["Authorization"] = _credentials.BasicAuthHeader;
                OperationContext.Current.OutgoingMessageProperties[HttpRequestMessageProperty.Name] =
                    httpRequestProperty;
                // The project id goes out as a SOAP message header named X-Project-id with an
                // empty namespace, not as an HTTP header.
                if (_projectId != null)
                {
                    //ProjectId
                    MessageHeader projId = MessageHeader.CreateHeader("X-Project-id", "", _projectId);
                    OperationContext.Current.OutgoingMessageHeaders.Add(projId);
                }
                // Bridges the Completed event to an awaitable task; the handler below is its only
                // writer.
                var tcs = new TaskCompletionSource<TResult>();
                try
                {
                    // The handler is declared first and assigned afterwards, so the lambda can
                    // refer to itself when it detaches.
                    EventHandler<TEventArgs> handler = null;
                    handler = (sender, args) =>
                    {
                        // Detaches before completing the task, so the handler runs at most once
                        // per subscription and leaves no reference on the client.
                        unsubscribe(svc, handler);
                        // A cancelled or failed operation faults the task with args.Error.
                        // Otherwise the selector runs on the args; for example, ev => ev.Result
                        // yields the service's return value.
                        if (args.Cancelled || args.Error != null)
                            tcs.SetException(args.Error);
                        else
                            tcs.SetResult(result(args));
                    };
                    // The handler must be attached before the operation starts, so the Completed
                    // event cannot fire with no listener.
                    subscribe(svc, handler);
                    action(svc);
                    // Waits for the handler; an exception passed to SetException is rethrown here
                    // to the caller.
                    await tcs.Task;
                    // The task has already finished at this point, so reading Result does not
                    // block.
                    return tcs.Task.Result;
                }
                finally
                {
                    // Runs whether the operation completed, faulted or threw while starting, so
                    // every per-call client gets closed.
                    svc.Close();
                }
            }
        }

        #endregion
    }
}
