/*
 * Acts as the application's data store by forwarding each request to one of three remote clients.
 * These are the injected WebApiClient, a WcfClient and a LorvarelServiceModel that each instance
 * creates for itself, plus a WebApiHubs fetched from the IoC container. InitWebApiBaseAddress has
 * to run before SetProjectId, because the hubs object is assigned there and SetProjectId uses it
 * without a null check. SetProjectId connects the hubs first to get the ticket the Web API client
 * needs, then hands the project id to every client; Disconnect clears them again. File, report and
 * template bodies are kept uncompressed in two Guid-keyed caches, one for plain bodies and one for
 * filtered SOR bodies. Reads and uploads fill these caches, and operations that change a file on
 * the server clear them, while report settings are kept in a dictionary that only UpdateReportBody
 * trims.
 */
using AutoMapper;
using Caliburn.Micro;
using SchemeEditorShared.V2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using FiberizerApi.Shared.Models;
using FiberizerShared.Abstract;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.Models;
using FiberizerWeb.Models.Signalr;
using FiberizerWeb.ServiceClients.WebApi;
using FiberizerWeb.Utils;
using FiberizerWeb.ViewModels;
using FiberizerWeb.ViewModels.Api;
using FiberizerWeb.ViewModels.Dialogs;
using FiberizerWeb.ViewModels.Files;
using FiberizerWeb.ViewModels.Filter;
using FiberizerShared;
using FiberizerShared.Filter;
#pragma warning disable 1998 //statemnets marked as async but does not contain await

namespace FiberizerWeb
{
    /// <summary>
    /// Apart from the caches and settings dictionary, each instance has its own WcfClient and
    /// LorvarelServiceModel, so a project id set through one store is never seen by the clients of
    /// another.
    /// </summary>
    public class CloudDataStore : IDataStore
    {
        /// <summary>
        /// Injected through the constructor and used for most create, delete and list calls; it
        /// also carries the project id and hub ticket set in SetProjectId.
        /// </summary>
        private readonly WebApiClient _webApiClient;
        /// <summary>
        /// Stays null until InitWebApiBaseAddress runs; Disconnect copes with that through the
        /// null-conditional call, but SetProjectId dereferences it directly.
        /// </summary>
        private WebApiHubs _webApiHubs;

        /// <summary>
        /// Uncompressed bodies keyed by id, shared by file bodies, report bodies and report
        /// template tag bodies, so these id spaces all land in one cache; built with a one-minute
        /// and a ten-minute time span.
        /// </summary>
        private readonly HybridCache<Guid, byte[]> _cachedBodies = new HybridCache<Guid, byte[]>(TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(10));
        /// <summary>
        /// Kept apart from _cachedBodies so the filtered and the unfiltered body of the same SOR
        /// file can both be cached under the same Guid without replacing each other.
        /// </summary>
        private readonly HybridCache<Guid, byte[]> _cachedFilteredFileBodies = new HybridCache<Guid, byte[]>(TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(10));
        /// <summary>
        /// A plain dictionary with no expiry: entries live for the life of the store and are
        /// removed only in UpdateReportBody.
        /// </summary>
        private readonly Dictionary<Guid, ApiReportSettings> _cachedReportSettings = new Dictionary<Guid, ApiReportSettings>();

        /// <summary>
        /// Created here rather than injected, so its project id is set only through this class's
        /// SetProjectId and Disconnect.
        /// </summary>
        private readonly Models.WcfClient _wcfClient = new Models.WcfClient();
        private readonly Models.LorvarelServiceModel _lorvarelServiceModel = new Models.LorvarelServiceModel();

        /// <summary>
        /// Only stores the client; no hub exists yet, so InitWebApiBaseAddress must follow before
        /// any project is opened.
        /// </summary>
        public CloudDataStore(WebApiClient webApiClient)
        {
            _webApiClient = webApiClient;
        }

        /// <summary>
        /// Both the HTTP client and the hubs get the same base address. The hubs object is resolved
        /// from the Caliburn IoC container on every call, so calling this again replaces
        /// _webApiHubs with whatever the container hands back.
        /// </summary>
        public void InitWebApiBaseAddress(string baseAddress)
        {
            _webApiClient.SetBaseAddress(baseAddress);
            _webApiHubs = IoC.Get<WebApiHubs>();
            _webApiHubs.InitBaseAddress(baseAddress);
        }

        public void InitWebApiFiberizerAgent(string fiberizerUserAgent)
        {
            _webApiClient.SetFiberizerUserAgent(fiberizerUserAgent);
        }

        /// <summary>
        /// The hubs are disconnected first, then every client's project id is cleared; the Web API
        /// client gets an empty string in place of the hub ticket. Cached bodies and report
        /// settings are left as they are.
        /// </summary>
        public void Disconnect()
        {
            _webApiHubs?.Disconnect();
            _webApiClient?.SetProjectId(null, string.Empty);
            _wcfClient?.SetProjectId(null);
            _lorvarelServiceModel?.SetProjectId(null);
        }

        /// <summary>
        /// The hub connection must finish first because the ticket it returns is passed to the Web
        /// API client with the id. If Connect throws, no client receives the new id and each keeps
        /// its previous project.
        /// </summary>
        public async Task SetProjectId(Guid projectId)
        {
            string webApiHubsTicket = await _webApiHubs.Connect(projectId);
            _webApiClient.SetProjectId(projectId, webApiHubsTicket);
            _wcfClient.SetProjectId(projectId);
            _lorvarelServiceModel.SetProjectId(projectId);
        }

        #region Collection

        public async Task<ApiCollection> AddCollection(string name, Guid? parentTagId = null, bool fsSync = true)
        {
            return await _webApiClient.AddCollection(name, parentTagId);
        }

        public async Task<List<ApiCollection>> GetCollections(Guid? parentId)
        {
            return await _webApiClient.GetCollections(parentId);
        }

        public async Task DeleteCollection(Guid collectionId, bool fsSync = true)
        {
            await _webApiClient.DeleteCollection(collectionId);
        }

        public async Task RenameCollection(Guid collectionId, string name, bool fsSync)
        {
            await _webApiClient.RenameCollection(collectionId, name);
        }

        public async Task MoveCollection(Guid collectionId, Guid? parentId, string newName)
        {
            await _webApiClient.MoveCollection(collectionId, parentId, newName);
        }

        public async Task<ApiCollection> GetCollection(Guid collectionId, bool includeChildrenTree = false)
        {
            return await _webApiClient.GetCollection(collectionId, includeChildrenTree);
        }

        #endregion

        #region SorFile

        /// <summary>
        /// isSorFile is sent as the includeForeign flag, and includeRelations goes both to the
        /// request and to ModelProvider.MapPreservingType, which turns the ApiFile into a view
        /// model.
        /// </summary>
        public async Task<FileViewModel> GetFile(Guid fileId, bool isSorFile = false, bool includeRelations = true)
        {
            return ModelProvider.MapPreservingType(
                await _webApiClient.GetFile(fileId, includeRelations, includeForeign: isSorFile),
                includeRelations);
        }

        /// <summary>
        /// Cache-aside read: for id X, the first call misses, downloads the body and stores it, and
        /// later calls within the cache's life return it without a request. Nothing serializes
        /// callers, so two overlapping calls for the same id can both miss and both download.
        /// </summary>
        public async Task<byte[]> GetFileBody(Guid id)
        {
            if (!_cachedBodies.TryGetValue(id, out var result))
            {
                result = await _webApiClient.GetFileBody(id);
                _cachedBodies.Add(id, result);
            }
            return result;
        }

        /// <summary>
        /// The body travels zipped over WCF, but the uncompressed array is what goes into the
        /// cache. The cache is updated only after the server call returns, so a failed update
        /// leaves the old cached body in place.
        /// </summary>
        public async Task UpdateFileBody(Guid id, byte[] data)
        {
            await _wcfClient.UpdateFileBodyAsync(id, data.Zip());
            UpdateBodyCache(id, data);
        }

        public Task RemoveFiles(List<Guid> fileIds, bool fsSync)
        {
            return _webApiClient.DeleteFiles(fileIds);
        }

        public Task RenameFile(Guid fileId, string name)
        {
            return _webApiClient.RenameFile(fileId, name);
        }

        public async Task UpdateFileUiParameters(Guid id, string uiParameters)
        {
            await _wcfClient.UpdateFileUiParametersAsync(id, uiParameters);
        }

        /// <summary>
        /// True when either cache holds the id, so a file with only a filtered SOR body cached
        /// still reports as cached.
        /// </summary>
        public bool IsFileBodyCached(Guid id)
        {
            return _cachedBodies.ContainsKey(id)
                   || _cachedFilteredFileBodies.ContainsKey(id);
        }

        /// <summary>
        /// Lets callers that already hold a body store it directly; the flag picks the filtered SOR
        /// cache or the plain body cache, which is the same split GetSorFileBody reads from.
        /// </summary>
        public void UpdateBodyCache(Guid fileId, byte[] data, bool isFilteredSorBody = false)
        {
            if (isFilteredSorBody)
            {
                _cachedFilteredFileBodies.Add(fileId, data);
            }
            else
            {
                _cachedBodies.Add(fileId, data);
            }
        }

        /// <summary>
        /// Clears the id from both caches, so the next GetFileBody or GetSorFileBody call for it,
        /// filtered or not, goes back to the server.
        /// </summary>
        public void ResetFileBodyCache(Guid id)
        {
            _cachedBodies.Remove(id);
            _cachedFilteredFileBodies.Remove(id);
        }

        /// <summary>
        /// Loads the file record with the fixed flag values shown and returns only its Collection
        /// property; the file itself is not mapped or cached.
        /// </summary>
        public async Task<ApiCollection> GetFileCollection(Guid fileId)
        {
            var apiFile = await _webApiClient.GetFile(fileId, false, true, false);
            return apiFile.Collection;
        }

        /// <summary>
        /// Passes the ids and the includeCollections flag straight to the Web API and returns the
        /// ApiFile list unmapped, unlike GetFile, which maps to a view model.
        /// </summary>
        public async Task<List<ApiFile>> GetSelectedFiles(List<Guid> fileIds, bool includeCollections)
        {
            return await _webApiClient.GetSelectedFiles(fileIds, includeCollections);
        }

        /// <summary>
        /// The upload is awaited first, then the body of each uploaded file is unzipped and cached
        /// under the id on its upload model, skipping the Otdr and Rtu file types. For example,
        /// uploading three files where one is an Otdr caches two bodies.
        /// </summary>
        public async Task<UploadFilesResult> UploadFiles(Guid? tagId, List<UploadFileModel> files, bool fsSync = true)
        {
            var uploadResult = await _wcfClient.UploadFilesAsync(tagId, files, fsSync);

            foreach (var file in files)
            {
                if (file.Is(FiberizerApi.DAL.Models.FileType.FileType.Otdr) || file.Is(FiberizerApi.DAL.Models.FileType.FileType.Rtu))
                    continue;

                _cachedBodies.Add(file.Id, file.ZippedData.Unzip());
            }

            return uploadResult;
        }

        /// <summary>
        /// Each bidirectional pair caches two bodies, one for the AB trace and one for the BA
        /// trace, both unzipped from the upload models after the WCF upload finishes.
        /// </summary>
        public async Task<UploadBidirFilesResult> UploadBidirFiles(Guid? collectionId, List<UploadBidirFileModel> files)
        {
            var uploadResult = await _wcfClient.UploadBidirFileAsync(collectionId, files);

            foreach (var file in files)
            {
                _cachedBodies.Add(file.AB.Id, file.AB.ZippedData.Unzip());
                _cachedBodies.Add(file.BA.Id, file.BA.ZippedData.Unzip());
            }

            return uploadResult;
        }

        public Task<ApiSorCommonProperties> GetSorCommonProperties(List<Guid> fileIds)
        {
            return _webApiClient.GetSorCommonProperties(fileIds);
        }

        /// <summary>
        /// GetAwaiter().GetResult() inside the continuation rethrows the server call's exception,
        /// so the returned task faults and no cache entry is cleared on failure. On success both
        /// cached bodies of every listed SOR id are dropped, and the drops run on whatever
        /// scheduler ContinueWith uses, not necessarily the caller's context.
        /// </summary>
        public Task SetSorCommonProperties(List<Guid> sorIds, ApiSorCommonProperties changeset)
        {
            return _webApiClient.SetSorCommonProperties(sorIds, changeset)
              .ContinueWith(t =>
              {
                  t.GetAwaiter().GetResult();
                  foreach (var sorId in sorIds)
                  {
                      ResetFileBodyCache(sorId);
                  }
              });
        }

        /// <summary>
        /// The Get*Files methods below each return a pair: an int from the server together with a
        /// list of ApiFile built from the GetFilesInfo and query settings; none of them touches the
        /// body caches.
        /// </summary>
        public async Task<Tuple<int, List<ApiFile>>> GetAllFiles(GetFilesInfo info, Fiberizer.Dal.Models.FileQuerySettings querySettings)
        {
            return await _webApiClient.GetAllFiles(info, querySettings);
        }

        public async Task<Tuple<int, List<ApiFile>>> GetRootFiles(GetFilesInfo info, Fiberizer.Dal.Models.FileQuerySettings querySettings)
        {
            return await _webApiClient.GetRootFiles(info, querySettings);
        }

        public async Task<Tuple<int, List<ApiFile>>> GetCollectionFiles(Guid collectionId, GetFilesInfo info, Fiberizer.Dal.Models.FileQuerySettings querySettings)
        {
            return await _webApiClient.GetCollectionFiles(collectionId, info, querySettings);
        }

        public async Task<Tuple<int, List<ApiFile>>> GetOtdrFiles(GetFilesInfo info, Fiberizer.Dal.Models.FileQuerySettings querySettings)
        {
            return await _webApiClient.GetOtdrFiles(info, querySettings);
        }

        public async Task<Tuple<int, List<ApiFile>>> GetOtdrFiles(string opticalModuleSerialNumber, string otdrMainframeId, GetFilesInfo info, Fiberizer.Dal.Models.FileQuerySettings querySettings)
        {
            return await _webApiClient.GetOtdrFiles(opticalModuleSerialNumber, otdrMainframeId, info, querySettings);
        }

        public async Task<Tuple<int, List<ApiFile>>> GetReportFiles(GetFilesInfo info, Fiberizer.Dal.Models.FileQuerySettings querySettings)
        {
            return await _webApiClient.GetReportFiles(info, querySettings);
        }

        public async Task<Tuple<int, List<ApiFile>>> GetReportFiles(Guid reportId, GetFilesInfo info, Fiberizer.Dal.Models.FileQuerySettings querySettings)
        {
            return await _webApiClient.GetReportFiles(reportId, info, querySettings);
        }

        public async Task<Tuple<int, List<ApiFile>>> GetProtoCableFiles(GetFilesInfo info, Fiberizer.Dal.Models.FileQuerySettings querySettings)
        {
            return await _webApiClient.GetProtoCableFiles(info, querySettings);
        }

        public async Task<Tuple<int, List<ApiFile>>> GetProtoCableFiles(Guid protoCableId, GetFilesInfo info, Fiberizer.Dal.Models.FileQuerySettings querySettings)
        {
            return await _webApiClient.GetProtoCableFiles(protoCableId, info, querySettings);
        }

        public async Task<Tuple<int, List<ApiFile>>> GetFilterFiles(FilterParameters filter, GetFilesInfo info, Fiberizer.Dal.Models.FileQuerySettings querySettings)
        {
            return await _webApiClient.GetFilterFiles(filter, info, querySettings);
        }

        /// <summary>
        /// The overload without a route id asks for the root route listing, which is a different
        /// Web API call from the per-route overload below.
        /// </summary>
        public async Task<Tuple<int, List<ApiFile>>> GetRouteFiles(GetFilesInfo info, Fiberizer.Dal.Models.FileQuerySettings querySettings)
        {
            return await _webApiClient.GetRootRouteFiles(info, querySettings);
        }

        public async Task<Tuple<int, List<ApiFile>>> GetRouteFiles(Guid routeId, GetFilesInfo info, Fiberizer.Dal.Models.FileQuerySettings querySettings)
        {
            return await _webApiClient.GetRouteFiles(routeId, info, querySettings);
        }

        /// <summary>
        /// The GetFilePositionIn* methods ask the WCF service for a file's int position within the
        /// same listings the Get*Files methods page through, under the given query settings.
        /// </summary>
        public async Task<int> GetFilePositionInAll(Guid fileId, Fiberizer.Dal.Models.FileQuerySettings querySettings)
        {
            return await _wcfClient.GetFilePositionInAll(fileId, querySettings);
        }

        public async Task<int> GetFilePositionInRoot(Guid fileId, Fiberizer.Dal.Models.FileQuerySettings querySettings)
        {
            return await _wcfClient.GetFilePositionInRoot(fileId, querySettings);
        }

        public async Task<int> GetFilePositionInRootRoute(Guid fileId, Fiberizer.Dal.Models.FileQuerySettings querySettings)
        {
            return await _wcfClient.GetFilePositionInRootRouteAsync(fileId, querySettings);
        }

        public async Task<int> GetFilePositionInCollection(Guid collectionId, Guid fileId, Fiberizer.Dal.Models.FileQuerySettings querySettings)
        {
            return await _wcfClient.GetFilePositionInTag(collectionId, fileId, querySettings);
        }

        public async Task<int> GetFilePositionInOtdr(string opticalModuleSerialNumber, string mainframeId, Guid fileId, Fiberizer.Dal.Models.FileQuerySettings querySettings)
        {
            return await _wcfClient.GetFilePositionInOtdrAsync(opticalModuleSerialNumber, mainframeId, fileId, querySettings);
        }

        public async Task<int> GetFilePositionInReports(Guid fileId, Fiberizer.Dal.Models.FileQuerySettings querySettings)
        {
            return await _wcfClient.GetFilePositionInReports(fileId, querySettings);
        }

        public async Task<int> GetFilePositionInCableInstances(Guid fileId, Fiberizer.Dal.Models.FileQuerySettings querySettings)
        {
            return await _wcfClient.GetFilePositionInCableInstancesAsync(fileId, querySettings);
        }

        public async Task<int> GetFilePositionInProtoCable(Guid protoCableId, Guid fileId, Fiberizer.Dal.Models.FileQuerySettings querySettings)
        {
            return await _wcfClient.GetFilePositionInProtoCable(protoCableId, fileId, querySettings);
        }

        public async Task<int> GetFilePositionInReport(Guid reportId, Guid fileId, Fiberizer.Dal.Models.FileQuerySettings querySettings)
        {
            return await _wcfClient.GetFilePositionInReport(reportId, fileId, querySettings);
        }

        public async Task<int> GetFilePositionInRoute(Guid routeId, Guid fileId, Fiberizer.Dal.Models.FileQuerySettings querySettings)
        {
            return await _wcfClient.GetFilePositionInRouteAsync(routeId, fileId, querySettings);
        }

        public async Task<List<string>> GetWavelengthsFromOltsFiles(List<Guid> fileIds)
        {
            return await _wcfClient.GetWavelengthsFromOltsFiles(fileIds);
        }

        /// <summary>
        /// The server returns the given ids reordered by the query settings; nothing is sorted on
        /// the client.
        /// </summary>
        public async Task<Guid[]> OrderFileIds(Guid[] fileIds, Fiberizer.Dal.Models.FileQuerySettings querySettings)
        {
            return await _webApiClient.OrderFileIds(fileIds, querySettings);
        }

        /// <summary>
        /// Unfiltered requests fall through to GetFileBody and share _cachedBodies. Filtered
        /// requests use their own cache and a filter-enabled download, so asking for id X filtered
        /// and then unfiltered makes two downloads and leaves one entry in each cache.
        /// </summary>
        public async Task<byte[]> GetSorFileBody(Guid id, bool filter)
        {
            if (!filter) return await GetFileBody(id);

            if (!_cachedFilteredFileBodies.TryGetValue(id, out var result))
            {
                result = await _webApiClient.GetSorFileBody(id, filter: true);
                _cachedFilteredFileBodies.Add(id, result);
            }
            return result;
        }

        /// <summary>
        /// Analyzed bodies come straight from WCF and are never cached, because they depend on the
        /// settings passed in.
        /// </summary>
        public async Task<byte[]> GetAnalyzedFileBody(Guid id, AnalyzeSettings settings)
        {
            return await _wcfClient.GetAnalyzedFileBody(id, settings);
        }

        public async Task<string> GetAnalyzedChangeSet(Guid id, string changeset, AnalyzeSettings settings)
        {
            return await _wcfClient.GetAnalysedChangeSetAsync(id, changeset, settings);
        }

        public async Task<SorCalculateData> ApplyChangeSet(Guid fileId, string changeset)
        {
            return await _wcfClient.ApplyChangeset(fileId, changeset);
        }

        /// <summary>
        /// Only the ids go to the server. Invalidation goes through each SorFileViewModel's own
        /// ResetFileBodyCache, and only after the WCF call completes; if it throws, no view model
        /// is reset.
        /// </summary>
        public async Task AnalyzeFiles(List<SorFileViewModel> sorFiles, AnalyzeSettings settings)
        {
            await _wcfClient.AnalyzeFiles(sorFiles.Select(x => x.Id).ToList(), settings);

            foreach (var f in sorFiles)
            {
                f.ResetFileBodyCache();
            }
        }

        #endregion

        #region Report

        /// <summary>
        /// The uploaded body is cached under the id the server returns, unlike UploadFiles, which
        /// keys the cache by the id already on the upload model.
        /// </summary>
        public async Task<ApiReport> AddReport(UploadFileModel uploadModel)
        {
            var apiFile = await _webApiClient.AddReports(uploadModel);
            _cachedBodies.Add(apiFile.Id, uploadModel.ZippedData.Unzip());
            return apiFile;
        }

        /// <summary>
        /// Uses the same cache-aside pattern as GetFileBody in the shared _cachedBodies, keyed by
        /// tag id; the WCF result arrives zipped and is unzipped before it is cached.
        /// </summary>
        public async Task<byte[]> GetReportTemplateTagBody(Guid tagId)
        {
            if (!_cachedBodies.TryGetValue(tagId, out var result))
            {
                result = (await _wcfClient.GetReportTemplateTagBodyAsync(tagId)).Unzip();
                _cachedBodies.Add(tagId, result);
            }
            return result;
        }

        /// <summary>
        /// Same zip-then-cache order as UpdateFileBody, so the cache changes only after a
        /// successful upload; the settings entry removed afterwards is the one keyed by the body
        /// id.
        /// </summary>
        public async Task UpdateReportBody(Guid bodyId, byte[] newBody)
        {
            await _wcfClient.UpdateReportBodyAsync(bodyId, newBody.Zip());
            UpdateBodyCache(bodyId, newBody);

            //invalidate cached settings
            if (_cachedReportSettings.ContainsKey(bodyId))
            {
                _cachedReportSettings.Remove(bodyId);
            }
        }

        public async Task RemoveReports(List<Guid> reportIds)
        {
            await _webApiClient.DeleteReports(reportIds);
        }

        public async Task RenameReport(ReportTagViewModel reportVm, string name)
        {
            await _webApiClient.RenameReport(reportVm.Id, name);
        }

        /// <summary>
        /// Memoized without expiry: the first call for report R fetches and stores the settings,
        /// and every later call returns that same entry until UpdateReportBody removes the matching
        /// key. A null result from the server would be stored and returned as well.
        /// </summary>
        public async Task<ApiReportSettings> GetReportSettings(Guid reportId)
        {
            if (_cachedReportSettings.ContainsKey(reportId))
            {
                return _cachedReportSettings[reportId];
            }

            var settings = await _webApiClient.GetReportSettings(reportId);
            _cachedReportSettings[reportId] = settings;
            return settings;
        }

        /// <summary>
        /// The report is built on the server from the given parts, media, distance unit and locale;
        /// its body is not cached here.
        /// </summary>
        public async Task<ApiFile> CreateReport(Guid? collectionId, string name, FiberizerShared.ReportGenerator.ReportMedia media, List<GenerateReportPart> parts, int distanceUnit, string locale)
        {
            return await _webApiClient.CreateReport(collectionId, name, media, parts, distanceUnit, locale);
        }

        #endregion

        #region Filter
        
        /// <summary>
        /// Filters are handled entirely by the WCF service: it returns the new filter's Guid, and
        /// SaveFilter sends only the view model's id and parameters.
        /// </summary>
        public async Task<Guid> AddFilter(string name, FilterParameters parameters)
        {
            return await _wcfClient.AddFilterAsync(name, parameters);
        }

        public async Task<List<FiberizerWebDataOperationsService.Filter>> GetFilters()
        {
            return await _wcfClient.GetFiltersAsync();
        }

        public async Task SaveFilter(FilterViewModel filterVm)
        {
            await _wcfClient.UpdateFilterAsync(filterVm.Id, filterVm.Parameters);
        }

        public Task RemoveFilter(Guid id)
        {
            return _wcfClient.RemoveFilterAsync(id);
        }

        public Task RenameFilter(Guid id, string name)
        {
            return _wcfClient.RenameFilterAsync(id, name);
        }

        #endregion

        #region OTDR

        /// <summary>
        /// OTDR and RTU records are added and deleted through the Web API but updated through WCF,
        /// using that service's own Otdr and Rtu types.
        /// </summary>
        public async Task<ApiOtdr> AddOtdr(ApiOtdr apiOtdr)
        {
            return await _webApiClient.AddOtdr(apiOtdr);
        }

        public async Task<ApiRtu> AddRtu(ApiRtu apiRtu)
        {
            return await _webApiClient.AddRtu(apiRtu);
        }

        public async Task UpdateOtdr(FiberizerWebDataOperationsService.Otdr modifiedOtdr)
        {
            await _wcfClient.UpdateOtdrAsync(modifiedOtdr);
        }

        public async Task UpdateRtu(FiberizerWebDataOperationsService.Rtu modifiedRtu)
        {
            await _wcfClient.UpdateRtuAsync(modifiedRtu);
        }

        public async Task DeleteOtdr(Guid otdrId)
        {
            await _webApiClient.DeleteOtdr(otdrId);
        }

        public async Task DeleteRtu(Guid rtuId)
        {
            await _webApiClient.DeleteRtu(rtuId);
        }

        #endregion

        #region Route

        /// <summary>
        /// Route and route collection operations all forward to the Web API and return its objects
        /// unchanged.
        /// </summary>
        public async Task<ApiRoute> AddRoute(ApiRoute routeToAdd, Guid? parentId)
        {
            return await _webApiClient.AddRoute(routeToAdd, parentId);
        }

        public async Task<ApiRouteCollection> AddRouteCollection(string name, Guid? parentId)
        {
            return await _webApiClient.AddRouteCollection(name, parentId);
        }

        public async Task<ApiRtuRouteConnection> AddRtuRouteConnection(Guid routeId, ApiRtuRouteConnection connection)
        {
            return await _webApiClient.AddRtuRouteConnection(routeId, connection);
        }

        public async Task UpdateRoute(ApiRoute apiRoute)
        {
            await _webApiClient.UpdateRoute(apiRoute);
        }

        public async Task DeleteRoute(Guid routeId)
        {
            await _webApiClient.DeleteRoute(routeId);
        }

        public async Task DeleteRouteCollection(Guid collectionId)
        {
            await _webApiClient.DeleteRouteCollection(collectionId);
        }

        public async Task DeleteRtuRouteConnection(Guid routeId)
        {
            await _webApiClient.DeleteRtuRouteConnection(routeId);
        }

        public async Task RenameRouteCollection(Guid routeId, string newName)
        {
            await _webApiClient.RenameRouteCollection(routeId, newName);
        }

        #endregion

        #region NetRoute

        /// <summary>
        /// Net routes are forwarded the same way; deletion takes a list so several routes go in one
        /// call.
        /// </summary>
        public async Task<ApiNetRoute> AddNetRoute(ApiNetRoute apiNetRoute)
        {
            return await _webApiClient.AddNetRoute(apiNetRoute);
        }

        public async Task UpdateNetRoute(ApiNetRoute apiNetRoute)
        {
            await _webApiClient.UpdateNetRoute(apiNetRoute);
        }

        public async Task DeleteNetRoutes(List<Guid> routeIds)
        {
            await _webApiClient.DeleteNetRoutes(routeIds);
        }

        #endregion
        #region Infrastructure

        /// <summary>
        /// Locations, cables and proto cables go through WCF using that service's types, while
        /// fiber types below go through the Web API as Api models.
        /// </summary>
        public async Task AddLocation(FiberizerWebDataOperationsService.Location location)
        {
            await _wcfClient.AddLocationAsync(location);
        }

        public async Task AddCable(FiberizerWebDataOperationsService.Cable cable)
        {
            await _wcfClient.AddCableAsync(cable);
        }

        public async Task AddProtoCable(FiberizerWebDataOperationsService.ProtoCable protoCable)
        {
            await _wcfClient.AddProtoCableAsync(protoCable);
        }

        public async Task<ApiFiberType> AddFiberType(ApiFiberType fiberType)
        {
            return await _webApiClient.AddFiberType(fiberType);
        }

        /// <summary>
        /// The params array is forwarded as is, so several locations can be updated in one WCF
        /// call.
        /// </summary>
        public async Task UpdateLocation(params FiberizerWebDataOperationsService.Location[] location)
        {
            await _wcfClient.UpdateLocationAsync(location);
        }

        public async Task UpdateCable(FiberizerWebDataOperationsService.Cable cable)
        {
            await _wcfClient.UpdateCableAsync(cable);
        }

        public async Task UpdateProtoCable(FiberizerWebDataOperationsService.ProtoCable protoCable)
        {
            await _wcfClient.UpdateProtoCableAsync(protoCable);
        }

        public async Task UpdateFiberType(ApiFiberType fiberType)
        {
            await _webApiClient.UpdateFiberType(fiberType);
        }

        public async Task DeleteLocations(params Guid[] locationIds)
        {
            await _wcfClient.RemoveLocationAsync(locationIds);
        }

        public async Task DeleteCables(params Guid[] cableIds)
        {
            await _wcfClient.RemoveCableAsync(cableIds);
        }

        public async Task DeleteProtoCables(params Guid[] protoCableIds)
        {
            await _wcfClient.RemoveProtoCableAsync(protoCableIds);
        }

        public async Task DeleteFiberTypes(List<Guid> fiberTypeIds)
        {
            await _webApiClient.DeleteFiberTypes(fiberTypeIds);
        }


        /// <summary>
        /// The lookup is made by the Lorvarel service client; only the file name string comes back.
        /// </summary>
        public async Task<string> GetFirstCableInstanceFileNameHavingProtoFiberId(Guid protoFiberId)
        {
            return await _lorvarelServiceModel.GetFirstCableInstanceFileNameHavingProtoFiberIdAsync(protoFiberId);
        }

        #endregion


        /// <summary>
        /// The copy request is sent as a single object and the server's ApiCopyResult is returned;
        /// no cached body is copied.
        /// </summary>
        public async Task<ApiCopyResult> Copy(ApiCopy copy)
        {
            return await _webApiClient.Copy(copy);
        }

        public async Task<FiberizerWeb.FiberizerWebDataOperationsService.Infrastructure> GetInfrastructure()
        {
            return await _wcfClient.GetInfrastructureAsync();
        }


        /// <summary>
        /// Returns the WCF service's Connector list as is.
        /// </summary>
        public async Task<List<Connector>> GetStandardComponents()
        {
            return await _wcfClient.GetStandardComponents();
        }

        /// <summary>
        /// Bidir link creation and generation run on the Lorvarel service; GenerateBidir returns
        /// the new item's Guid, and its body is not cached.
        /// </summary>
        public async Task CreateBidirLink(List<BidirSource> bidirSources)
        {
            await _lorvarelServiceModel.CreateBidirLink(bidirSources);
        }

        public async Task<Guid> GenerateBidir(Guid? collectionId, BidirSource bidirSource)
        {
            return await _lorvarelServiceModel.GenerateBidir(collectionId, bidirSource);
        }

        /// <summary>
        /// Null lists are sent to the server as null id lists and skipped afterwards. Each non-null
        /// list's view models reset their cached bodies only after the templating call succeeds.
        /// </summary>
        public async Task TemplateFiles(Guid templateSourceId, List<SorFileViewModel> toDirectSors, List<SorFileViewModel> toInvertSors, OtherEndInfo otherEndInfo, PonInfo ponInfo)
        {
            await _wcfClient.TemplateFiles(templateSourceId, toDirectSors?.Select(x => x.Id).ToList(), toInvertSors?.Select(x => x.Id).ToList(), otherEndInfo, ponInfo);

            if (toDirectSors != null)
                foreach (var sor in toDirectSors)
                {
                    sor.ResetFileBodyCache();
                }

            if (toInvertSors != null)
                foreach (var sor in toInvertSors)
                {
                    sor.ResetFileBodyCache();
                }
        }

        /// <summary>
        /// The WCF task is returned directly; cached bodies are keyed by file id, not by
        /// collection, so they stay valid after a move.
        /// </summary>
        public Task MoveFiles(List<Guid> fileIds, Guid? collectionId)
        {
            return _wcfClient.MoveFilesAsync(fileIds, collectionId);
        }

        public async Task<IEnumerable<FileName>> GetSorFileNames(Guid collectionId)
        {
            return await _wcfClient.GetSorFileNamesAsync(collectionId);
        }

        /// <summary>
        /// Passing a null extension returns the full name records, while GetFileNamesWithExtension
        /// below projects the same call down to plain name strings.
        /// </summary>
        public async Task<List<FileFullName>> GetFileNames(Guid? collectionId)
        {
            return await _wcfClient.GetFileNamesWithExtensionAsync(collectionId, null);
        }

        public async Task<List<string>> GetFileNamesWithExtension(Guid? collectionId, string extension)
        {
            var filenames = await _wcfClient.GetFileNamesWithExtensionAsync(collectionId, extension);
            return filenames.Select(x => x.Name).ToList();
        }

        public async Task<string> GetUserFirstNameAndLastName(string userName)
        {
            return await _wcfClient.GetUserFirstNameAndLastNameAsync(userName);
        }

        public async Task<bool> IsNewCableInstanceFileName(string name)
        {
            return await _wcfClient.IsNewCableInstanceFileNameAsync(name);
        }

        #region LorvarelService
        /// <summary>
        /// The Lorvarel calls in this region forward their arguments unchanged, except GenerateSor,
        /// which converts its parameters first.
        /// </summary>
        public async Task<LorvarelService.CableInstanceParameters> GetRefreshedCableInstanceParameters(Guid cableInstanceFileId)
        {
            return await _lorvarelServiceModel.GetRefreshedCableInstanceParametersAsync(cableInstanceFileId);
        }

        public async Task SetEventLossThreshold(Guid cableInstanceFileId, double eventLossThreshold)
        {
            await _lorvarelServiceModel.SetEventLossThresholdAsync(cableInstanceFileId, eventLossThreshold);
        }

        public async Task<Guid> GenerateCableInstance(Guid protoCableId, string name, LorvarelService.CableInstanceParameters cableInstanceParameters)
        {
            return await _lorvarelServiceModel.GenerateCableInstanceAsync(protoCableId, name, cableInstanceParameters);
        }

        public async Task<SorGenParameters> GetAutomaticSorGenParameters(Guid schemeId, Guid otdrId, double wavelength)
        {
            return await _lorvarelServiceModel.GetAutomaticSorGenParametersAsync(schemeId, otdrId, wavelength);
        }

        public async Task<Guid> GenerateOxScheme(Guid? collectionId, string name, Guid id)
        {
            return await _lorvarelServiceModel.GenerateOxScheme(collectionId, name, id);
        }

        /// <summary>
        /// The shared MeasurementParameters are converted to the Lorvarel service's own type
        /// through the static AutoMapper instance before the call.
        /// </summary>
        public async Task<Guid> GenerateSor(Guid? collectionId, string sorName, Guid fileId, MeasurementParameters measurementParameters, Guid otdrId)
        {
            return await _lorvarelServiceModel.GenerateSorAsync(collectionId, sorName, fileId,
                FiberizerWebMapper.Map<MeasurementParameters, LorvarelService.MeasurementParameters>(measurementParameters), otdrId);
        }

        public async Task<Guid> CreateCompareMany(Guid? collectionId, string name, List<Guid> fileids)
        {
            return await _lorvarelServiceModel.CreateCompareMany(collectionId, name, fileids);
        }

        public async Task<Guid> CreateLinkMap(Guid? collectionId, string name, List<Guid> fileIds, double macrobendThreshold)
        {
            return await _lorvarelServiceModel.CreateLinkMap(collectionId, name, fileIds, macrobendThreshold);
        }

        /// <summary>
        /// Link map building and span changes run through the Web API, not the Lorvarel service;
        /// the changed map is returned as a new object from the server.
        /// </summary>
        public async Task<FiberizerApi.Shared.Models.LinkMap.ApiLinkMap> BuildLinkMap(List<Guid> sorIds, double macrobendThreshold)
        {
            return await _webApiClient.BuildLinkMap(sorIds, macrobendThreshold);
        }

        public async Task<FiberizerApi.Shared.Models.LinkMap.ApiLinkMap> ChangeLinkMapSpan(FiberizerApi.Shared.Models.LinkMap.ApiLinkMap linkMap, ChangedLinkMapSpanParameters parameters)
        {
            return await _webApiClient.ChangeLinkMapSpan(linkMap, parameters);
        }

        #endregion

        #region Project

        public async Task<List<ApiProject>> GetProjects()
        {
            return await _webApiClient.GetProjects();
        }

        /// <summary>
        /// The onlyCollections flag is passed through to the server, which returns the whole
        /// project batch in one call.
        /// </summary>
        public async Task<LoadProjectBatch> LoadProjectBatch(bool onlyCollections = false)
        {
            var batch = await _webApiClient.LoadProjectBatch(onlyCollections);
            return batch;
        }

        /// <summary>
        /// Only forwards the view model to the Web API client; nothing is stored here.
        /// </summary>
        public void SetMeProperty(ApiProjectViewModel projectVm)
        {
            _webApiClient.SetMeProperty(projectVm);
        }

        public async Task<ApiProject> AddProject(string name)
        {
            return await _webApiClient.AddProject(name);
        }

        public async Task DeleteProject(Guid projectId)
        {
            await _webApiClient.DeleteProject(projectId);
        }

        /// <summary>
        /// Forwards to the server only; local body caches and report settings are not cleared by
        /// this call.
        /// </summary>
        public async Task ResetProject(Guid projectId)
        {
            await _webApiClient.ResetProject(projectId);
        }

        public async Task RenameProject(Guid projectId, string newName)
        {
            await _webApiClient.RenameProject(projectId, newName);
        }

        public Task<ApiProjectTeamMember> InviteUser(Guid projectId, string name)
        {
            return _webApiClient.InviteUser(projectId, name);
        }

        public Task LeaveUser(Guid projectId, string name)
        {
            return _webApiClient.LeaveUser(projectId, name);
        }

        #endregion

        #region Settings

        /// <summary>
        /// User settings are loaded and saved through the Web API with no local copy.
        /// </summary>
        public async Task<UserSettingsData> GetUserSettings()
        {
            return await _webApiClient.GetUserSettings();
        }

        public async Task SaveUserSettings(UserSettingsData userSettingsData)
        {
            await _webApiClient.SaveUserSettings(userSettingsData);
        }

        #endregion

        /// <summary>
        /// The zip and CSV archives are built by the Lorvarel service and returned as raw bytes;
        /// they are not cached.
        /// </summary>
        public async Task<byte[]> ZipFile(List<Guid> fileIds)
        {
            return await _lorvarelServiceModel.ZipFile(fileIds);
        }

        public async Task<byte[]> ConvertEverySorFileToCsvAndZip(List<Guid> fileIds)
        {
            return await _lorvarelServiceModel.ConvertEverySorFileToCsvAndZip(fileIds);
        }

        public async Task<byte[]> ZipCollection(Guid collectionId)
        {
            return await _lorvarelServiceModel.ZipCollection(collectionId);
        }

        public async Task<ApiShareLink> GetShare(Guid id, bool isCollection)
        {
            return await _webApiClient.GetShare(id, isCollection);
        }

        /// <summary>
        /// Returns the status code from the Web API client, so callers judge reachability by the
        /// value rather than by an exception.
        /// </summary>
        public async Task<HttpStatusCode> CheckConnection()
        {
            return await _webApiClient.CheckConnection();
        }

        /// <summary>
        /// Built once when the type is first used, from FiberizerWebMappingProfile, and shared by
        /// every instance; GenerateSor is its only user here.
        /// </summary>
        private static readonly IMapper FiberizerWebMapper = new MapperConfiguration(cfg =>
        {
            cfg.AddProfile<Infrastructure.FiberizerWebMappingProfile>();
        }).CreateMapper();
    }
}
