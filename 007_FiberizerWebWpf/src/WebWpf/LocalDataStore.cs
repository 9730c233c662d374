/*
 * Implements IDataStore on a local database. Each member passes the current project (Acc) to a
 * repository or to the static NotInTheRepository helpers, then converts the returned DAL entities
 * into API or service models. Most members wrap that work in Task.Run, so callers can await it off
 * the calling thread. SetProjectId sets Acc, which most data methods read, so it has to run before
 * them; projects, user settings and link-map span changes use _localUserId or no account. File
 * listings fetch a page, run a separate count query and pack both through GetFileResult. Bodies
 * are zipped on write and unzipped on read here, and SOR filtering and analysis run through
 * INativeFeatures on the unzipped bytes.
 */
#region

using AutoMapper;
using C1.WPF;
using FiberizerApi.Shared;
using FiberizerApi.Shared.Models;
using FiberizerApi.Site.Infrastracture;
using FiberizerReport;
using FiberizerShared;
using FiberizerShared.Abstract;
using FiberizerShared.ReportGenerator;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.Models;
using FiberizerWeb.ServiceClients.WebApi;
using FiberizerWeb.Site.DataAccessLayer.Context;
using FiberizerWeb.Site.Services;
using FiberizerWeb.Utils;
using FiberizerWeb.ViewModels;
using FiberizerWeb.ViewModels.Api;
using FiberizerWeb.ViewModels.Dialogs;
using FiberizerWeb.ViewModels.Files;
using FiberizerWeb.ViewModels.Filter;
using FiberizerApi.Shared.Models.LinkMap;
using Newtonsoft.Json;
using SchemeEditorShared.V2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using File = FiberizerWeb.Site.DataAccessLayer.Entities.File;
using ReportSettings = FiberizerApi.Shared.Models.ApiReportSettings;
using AnalyzeSettings = FiberizerShared.Abstract.AnalyzeSettings;
using Otdr = FiberizerWeb.FiberizerWebDataOperationsService.Otdr;

#endregion

namespace FiberizerWeb {
    public partial class LocalDataStore : IDataStore {
        /// <summary>
        /// Fixed user id for this store. SetProjectId puts it into every CurrentProject, and the
        /// project list and user-settings methods use it directly.
        /// </summary>
        private readonly Guid _localUserId = new Guid(0x11111111, 0x1111, 0x1111, 0x11, 0x11, 0x11, 0x11, 0x11, 0x11, 0x11, 0x11);
        /// <summary>
        /// One shared includer for every file listing (through GetFileResult), so listed files
        /// carry UI parameters, relations, foreign data and location. Single-file lookups build
        /// their own includers instead.
        /// </summary>
        private readonly Fiberizer.Dal.Models.FileIncluder _fileIncluder = new Fiberizer.Dal.Models.FileIncluder() {
            UiParameters = true, 
            Relations = true, 
            Foreign = true, 
            Location = true
        };

        /// <summary>
        /// Native SOR processing. It filters and analyzes bodies, changes link-map spans, and is
        /// handed to GenerateSor.
        /// </summary>
        private readonly INativeFeatures _nativeFeatures;
        private readonly Fiberizer.Dal.IRoutesRepository _routesRepository;
        private readonly Fiberizer.Dal.IFilesRepository _filesRepository;
        private readonly Fiberizer.Dal.IReportRepository _reportRepository;
        private readonly Fiberizer.Dal.ICollectionsRepository _collectionsRepository;
        private readonly Fiberizer.Dal.IOtdrRepository _otdrRepository;
        private readonly FiberizerShared.Abstract.IReportSettingProvider _reportSettingProvider;
        private readonly Fiberizer.Dal.IExtraRepository _extraRepository;
        private readonly Fiberizer.Dal.IOperationRepository _operationRepository;

        /// <summary>
        /// Only some dependencies are injected. The routes and OTDR repositories and the report
        /// settings provider are created directly below, so they can't be replaced through the
        /// constructor.
        /// </summary>
        public LocalDataStore(
            INativeFeatures nativeFeatures,
            Fiberizer.Dal.IReportRepository reportRepository,
            Fiberizer.Dal.IFilesRepository filesRepository,
            Fiberizer.Dal.IExtraRepository extraRepository,
            Fiberizer.Dal.IOperationRepository operationRepository,
            Fiberizer.Dal.ICollectionsRepository collectionsRepository
        ) {
            _nativeFeatures = nativeFeatures;
            _reportRepository = reportRepository;
            _filesRepository = filesRepository;
            _extraRepository = extraRepository;
            _operationRepository = operationRepository;
            _collectionsRepository = collectionsRepository;
            _routesRepository = new Fiberizer.Dal.RoutesRepository();
            _otdrRepository = new Fiberizer.Dal.OtdrRepository();
            _reportSettingProvider = new ReportSettingProvider();
        }

        /// <summary>
        /// Null until SetProjectId runs. Most methods pass it to the repositories unchecked, and
        /// ZipCollection dereferences it directly, so a call made before SetProjectId hands null
        /// onward or throws NullReferenceException.
        /// </summary>
        public Fiberizer.Dal.Models.CurrentProject Acc { get; private set; }

        /// <summary>
        /// Replaces Acc with the given project id paired with the fixed local user id. The work is
        /// synchronous and the returned task is already complete.
        /// </summary>
        public Task SetProjectId(Guid projectId) {
            Acc = new Fiberizer.Dal.Models.CurrentProject() {
                AccountId = projectId,
                UserId = _localUserId
            };
            return Task.FromResult(false);
        }

        #region Tags

        /// <summary>
        /// Creates the collection under parentTagId, which can be null, and converts the stored
        /// entity to an ApiCollection. fsSync is passed through to the repository unchanged.
        /// </summary>
        public Task<ApiCollection> AddCollection(string name, Guid? parentTagId, bool fsSync) {
            return Task.Run(() =>
                _collectionsRepository.CreateCollection(Acc, name, parentTagId, fsSync).ToApiCollection()
            );
        }

        public Task DeleteCollection(Guid collectionId, bool fsSync) {
            return Task.Run(() => _collectionsRepository.RemoveCollection(Acc, collectionId, fsSync));
        }

        public Task RenameCollection(Guid collectionId, string name, bool fsSync) {
            return Task.Run(() => _collectionsRepository.PatchCollection(Acc, collectionId, new Fiberizer.Dal.PatchCollection(name), fsSync));
        }

        /// <summary>
        /// With a null newName only the parent changes; otherwise the name and parent are patched
        /// together. Example: newName "A" with parentId P builds PatchCollection("A", P). fsSync is
        /// always true here, unlike the rename and delete calls.
        /// </summary>
        public Task MoveCollection(Guid collectionId, Guid? parentId, string newName) {
            return Task.Run(() =>
                _collectionsRepository.PatchCollection(Acc, collectionId, newName == null ? new Fiberizer.Dal.PatchCollection(parentId) : new Fiberizer.Dal.PatchCollection(newName, parentId), true)
            );
        }

        /// <summary>
        /// Without the tree flag this is a single lookup. With it, all collections with their child
        /// tags are loaded and Single picks the one matching both the account and the id. Single
        /// throws if no entry or more than one entry matches.
        /// </summary>
        public Task<ApiCollection> GetCollection(Guid collectionId, bool includeChildrenTree = false) {
            return Task.Run(() => {
                if (includeChildrenTree == false)
                    return _collectionsRepository.GetCollection(Acc, collectionId).ToApiCollectionTree();
                var tag = _collectionsRepository.GetAllCollectionsWithChildTags(Acc)
                    .Single(x => x.AccountId == Acc.AccountId && x.Id == collectionId);
                return tag.ToApiCollectionTree();
            });
        }

        public Task<List<ApiCollection>> GetCollections(Guid? parentId) {
            return Task.Run(() => _collectionsRepository.GetCollections(Acc, parentId).ToApiCollections().ToList());
        }

        #endregion

        #region Files

        #region Api

        /// <summary>
        /// The includer asks for foreign data only for SOR files and for relations only when
        /// requested. includeRelations also decides what the repository loads before the entity is
        /// mapped to a FileViewModel.
        /// </summary>
        public Task<FileViewModel> GetFile(Guid fileId, bool isSorFile = false, bool includeRelations = true) {
            return Task.Run(() => {
                var includer = new Fiberizer.Dal.Models.FileIncluder {
                    Foreign = isSorFile, 
                    Relations = includeRelations
                };
                var file = _filesRepository.GetFile(Acc, fileId, includeRelations: includer.Relations).ToApiFile(includer);
                return ModelProvider.MapPreservingType(file, includeRelations);
            });
        }

        /// <summary>
        /// Loads the file with the third flag set and returns the unzipped body. UpdateFileBody
        /// zips on the way in, so callers only ever see raw bytes.
        /// </summary>
        public Task<byte[]> GetFileBody(Guid id) {
            return Task.Run(() => _filesRepository.GetFile(Acc, id, true).GetUnzippedData());
        }

        /// <summary>
        /// Zips the raw bytes before storing them, which mirrors GetFileBody's unzip on read.
        /// </summary>
        public Task UpdateFileBody(Guid id, byte[] data) {
            return Task.Run(() => _filesRepository.UpdateFileBody(Acc, id, ZipUtility.Zip(data)));
        }

        public Task RemoveFiles(List<Guid> fileIds, bool fsSync) {
            return Task.Run(() => _filesRepository.RemoveFiles(Acc, fileIds, fsSync));
        }

        public Task RenameFile(Guid fileId, string name) {
            return Task.Run(() => _filesRepository.PatchFile(Acc, fileId, new Fiberizer.Dal.PatchFile(name)));
        }

        public Task UpdateFileUiParameters(Guid id, string uiParameters) {
            return Task.Run(() => _filesRepository.UpdateFileUiParameters(Acc, id, uiParameters));
        }

        /// <summary>
        /// No body cache is kept in this store. This always reports false, and UpdateBodyCache and
        /// ResetFileBodyCache below do nothing.
        /// </summary>
        public bool IsFileBodyCached(Guid id) {
            return false;
        }

        public void UpdateBodyCache(
            Guid fileId,
            byte[] data,
            bool isFilteredSorBody = false
        ) {
        }

        public void ResetFileBodyCache(Guid id) {}

        /// <summary>
        /// Loads the file with only its collection included and returns that collection from the
        /// converted ApiFile.
        /// </summary>
        public Task<ApiCollection> GetFileCollection(Guid fileId) {
            return Task.Run(() => {
                var includer = new Fiberizer.Dal.Models.FileIncluder() {Collection = true};
                return _filesRepository.GetFile(Acc, fileId, includeCollection: includer.Collection).ToApiFile(includer)
                    .Collection;
            });
        }

        /// <summary>
        /// Task.Run with an async lambda unwraps the inner task, so the returned task finishes when
        /// the repository query completes. The collections flag controls both loading and
        /// conversion.
        /// </summary>
        public Task<List<ApiFile>> GetSelectedFiles(List<Guid> fileIds, bool includeCollections) {
            return Task.Run(async () => {
                var includer = new Fiberizer.Dal.Models.FileIncluder {Collection = includeCollections};
                return (await _filesRepository.GetSelectedFiles(Acc, fileIds, includer)).ToApiFiles(includer).ToList();
            });
        }

        /// <summary>
        /// Same as the overload below with extractEmbedded fixed to true. Item1 of the repository
        /// result is the skipped files; Item2 is the stored files, serialized to JSON with foreign
        /// data included.
        /// </summary>
        public Task<UploadFilesResult> UploadFiles(
            Guid? collectionId,
            List<UploadFileModel> files,
            bool fsSync
        ) {
            return Task.Run(() => {
                var tuple = _filesRepository.UploadFiles(Acc, collectionId, files, fsSync, true);
                var filesJson = JsonConvert.SerializeObject(tuple.Item2.ToApiFiles(new Fiberizer.Dal.Models.FileIncluder() {Foreign = true}), JsonSettings.SerializerSettings);
                return new UploadFilesResult() {
                    UploadedApiFilesJson = filesJson, 
                    SkippedFiles = tuple.Item1
                };
            });
        }

        /// <summary>
        /// Item1 holds the skipped uploads and Item2 the stored file entities. The stored files are
        /// converted with foreign data and serialized with the shared JsonSettings, so callers
        /// receive JSON rather than objects.
        /// </summary>
        public Task<UploadFilesResult> UploadFiles(
            Guid? collectionId,
            List<UploadFileModel> files,
            bool fsSync,
            bool extractEmbedded
        ) {
            return Task.Run(() => {
                var tuple = _filesRepository.UploadFiles(Acc, collectionId, files, fsSync, extractEmbedded);
                var filesJson = JsonConvert.SerializeObject(tuple.Item2.ToApiFiles(new Fiberizer.Dal.Models.FileIncluder() {Foreign = true}), JsonSettings.SerializerSettings);
                return new UploadFilesResult() {
                    UploadedApiFilesJson = filesJson, 
                    SkippedFiles = tuple.Item1
                };
            });
        }

        /// <summary>
        /// The repository returns a triple. The first A-to-B wavelength collection becomes only its
        /// id, and stays null when the repository returned null; the created collections are
        /// serialized to JSON, and skipped files pass through as they are.
        /// </summary>
        public Task<UploadBidirFilesResult> UploadBidirFiles(
            Guid? collectionId,
            List<UploadBidirFileModel> files
        ) {
            return Task.Run(() => {
                var (firstAbWavelenCollection, collections, skippedFiles) = _filesRepository.UploadBidirFiles(Acc, collectionId, files);
                var collectionsJson = JsonConvert.SerializeObject(collections.ToApiCollections(), JsonSettings.SerializerSettings);
                return new UploadBidirFilesResult() {
                    FirstAbWavelenCollection = firstAbWavelenCollection?.Id, 
                    UploadedApiCollectionsJson = collectionsJson, 
                    SkippedFiles = skippedFiles
                };
            });
        }

        public Task<ApiSorCommonProperties> GetSorCommonProperties(List<Guid> fileIds) {
            return Task.Run(() => _filesRepository.GetSorCommonProperties(Acc, fileIds));
        }

        public Task SetSorCommonProperties(
            List<Guid> sorIds,
            ApiSorCommonProperties changeset
        ) {
            return Task.Run(() => _filesRepository.SetSorCommonProperties(Acc, sorIds, changeset));
        }

        /// <summary>
        /// Item1 is a total from a separate count query over the same query settings, while Item2
        /// holds only the files this call returned. Item1 can therefore be larger than Item2's
        /// length.
        /// </summary>
        public Task<Tuple<int, List<ApiFile>>> GetAllFiles(
            GetFilesInfo info,
            Fiberizer.Dal.Models.FileQuerySettings querySettings
        ) {
            return Task.Run(async () => {
                var files = await _filesRepository.GetAllFiles(Acc, _fileIncluder, info, querySettings);
                var totalFilesCount = _filesRepository.GetAllFilesCount(Acc, querySettings);
                return GetFileResult(totalFilesCount, files);
            });
        }

        /// <summary>
        /// The token is checked before the page query and again before the count. Because the same
        /// token is passed to Task.Run, a cancellation surfaces as a canceled task, and a token
        /// already canceled keeps the delegate from starting at all.
        /// </summary>
        public Task<Tuple<int, List<ApiFile>>> GetRootFiles(
            GetFilesInfo info,
            Fiberizer.Dal.Models.FileQuerySettings querySettings
        ) {
            return Task.Run(async () => {
                info.Ct.ThrowIfCancellationRequested();
                var files = await _filesRepository.GetRootFiles(Acc, _fileIncluder, info, querySettings);
                info.Ct.ThrowIfCancellationRequested();
                var totalFilesCount = _filesRepository.GetRootFilesCount(Acc, querySettings);
                return GetFileResult(totalFilesCount, files);
            }, info.Ct);
        }

        /// <summary>
        /// Same pattern as GetRootFiles, scoped to one collection. The count query applies the same
        /// query settings as the page query.
        /// </summary>
        public Task<Tuple<int, List<ApiFile>>> GetCollectionFiles(
            Guid collectionId,
            GetFilesInfo info,
            Fiberizer.Dal.Models.FileQuerySettings querySettings
        ) {
            return Task.Run(async () => {
                info.Ct.ThrowIfCancellationRequested();
                var files = await _filesRepository.GetCollectionFiles(Acc, collectionId, _fileIncluder, info, querySettings);
                info.Ct.ThrowIfCancellationRequested();
                var totalFilesCount = _filesRepository.GetCollectionFilesCount(Acc, collectionId, querySettings);
                return GetFileResult(totalFilesCount, files);
            }, info.Ct);
        }

        /// <summary>
        /// The total comes from GetOtdrFilesCount(Acc), which is not given the query settings.
        /// </summary>
        public Task<Tuple<int, List<ApiFile>>> GetOtdrFiles(GetFilesInfo info, Fiberizer.Dal.Models.FileQuerySettings querySettings) {
            return Task.Run(async () => {
                var files = await _filesRepository.GetOtdrFiles(Acc, _fileIncluder, info, querySettings);
                var totalFilesCount = _filesRepository.GetOtdrFilesCount(Acc);
                return GetFileResult(totalFilesCount, files);
            });
        }

        /// <summary>
        /// Page and count are both narrowed to one optical module serial number and mainframe id.
        /// Only the page query receives the query settings.
        /// </summary>
        public Task<Tuple<int, List<ApiFile>>> GetOtdrFiles(
            string opticalModuleSerialNumber,
            string otdrMainframeId,
            GetFilesInfo info,
            Fiberizer.Dal.Models.FileQuerySettings querySettings
        ) {
            return Task.Run(async () => {
                var files = await _filesRepository.GetOtdrFiles(
                    Acc, 
                    opticalModuleSerialNumber,
                    otdrMainframeId,
                    _fileIncluder,
                    info,
                    querySettings
                );
                var totalFilesCount = _filesRepository.GetOtdrFilesCount(
                    Acc,
                    opticalModuleSerialNumber,
                    otdrMainframeId
                );
                return GetFileResult(totalFilesCount, files);
            });
        }

        /// <summary>
        /// The caller's filter is replaced by a report-type filter, and only its OrderString is
        /// kept. A null querySettings is allowed here and gives a null order.
        /// </summary>
        public Task<Tuple<int, List<ApiFile>>> GetReportFiles(GetFilesInfo info, Fiberizer.Dal.Models.FileQuerySettings querySettings) {
            return Task.Run(async () => {
                var reportFileFilter = new Fiberizer.Dal.Models.FileQuerySettings(
                    FiberizerApi.DAL.Models.FileType.FileTypeFilter.CreateReportFilter(),
                    querySettings?.OrderString
                );
                // The all-files queries are reused with the report filter, so page and total cover
                // report files only.
                var files = await _filesRepository.GetAllFiles(Acc, _fileIncluder, info, reportFileFilter);
                var totalFilesCount = _filesRepository.GetAllFilesCount(Acc, reportFileFilter);
                return GetFileResult(totalFilesCount, files);
            });
        }

        /// <summary>
        /// Lists the files linked to one report. Page and count use the caller's query settings as
        /// they are.
        /// </summary>
        public Task<Tuple<int, List<ApiFile>>> GetReportFiles(
            Guid reportId,
            GetFilesInfo info,
            Fiberizer.Dal.Models.FileQuerySettings querySettings
        ) {
            return Task.Run(async () => {
                var files = await _filesRepository.GetReportFiles(Acc, reportId, _fileIncluder, info, querySettings);
                var totalFilesCount = _filesRepository.GetReportFilesCount(Acc, reportId, querySettings);
                return GetFileResult(totalFilesCount, files);
            });
        }

        /// <summary>
        /// The total comes from a count over all proto-cable files that doesn't take the query
        /// settings.
        /// </summary>
        public Task<Tuple<int, List<ApiFile>>> GetProtoCableFiles(
            GetFilesInfo info,
            Fiberizer.Dal.Models.FileQuerySettings querySettings
        ) {
            return Task.Run(async () => {
                var files = await _filesRepository.GetProtoCableFiles(Acc, _fileIncluder, info, querySettings);
                var totalFilesCount = _filesRepository.GetProtoCableFilesCount(Acc);
                return GetFileResult(totalFilesCount, files);
            });
        }

        public Task<Tuple<int, List<ApiFile>>> GetProtoCableFiles(
            Guid protoCableId,
            GetFilesInfo info,
            Fiberizer.Dal.Models.FileQuerySettings querySettings
        ) {
            return Task.Run(async () => {
                var files = await _filesRepository.GetProtoCableFiles(Acc, protoCableId, _fileIncluder, info, querySettings);
                var totalFilesCount = _filesRepository.GetProtoCableFilesCount(Acc, protoCableId);
                return GetFileResult(totalFilesCount, files);
            });
        }

        /// <summary>
        /// The type filter comes from filter.FileTypeFilters, and only the ordering comes from
        /// querySettings. querySettings must not be null here, because OrderString is read without
        /// a check.
        /// </summary>
        public Task<Tuple<int, List<ApiFile>>> GetFilterFiles(
            FiberizerShared.Filter.FilterParameters filter,
            GetFilesInfo info,
            Fiberizer.Dal.Models.FileQuerySettings querySettings
        ) {
            return Task.Run(async () => {
                var qs = new Fiberizer.Dal.Models.FileQuerySettings(
                    new FiberizerApi.DAL.Models.FileType.FileTypeFilter(filter.FileTypeFilters.ToArray()), 
                    querySettings.OrderString
                );
                var files = await _filesRepository.GetFilterFiles(Acc, filter, _fileIncluder, info, qs);
                var totalFilesCount = _filesRepository.GetFilterFilesCount(Acc, filter, qs);
                return GetFileResult(totalFilesCount, files);
            });
        }

        /// <summary>
        /// Lists files at the root of the routes tree. The count call takes only the account.
        /// </summary>
        public Task<Tuple<int, List<ApiFile>>> GetRouteFiles(GetFilesInfo info, Fiberizer.Dal.Models.FileQuerySettings querySettings) {
            return Task.Run(async () => {
                var files = await _filesRepository.GetRootRouteFiles(Acc, _fileIncluder, info, querySettings);
                var totalFilesCount = _filesRepository.GetRootRouteFilesCount(Acc);
                return GetFileResult(totalFilesCount, files);
            });
        }

        /// <summary>
        /// Lists the files of a single route. The count call takes only the account and route id.
        /// </summary>
        public Task<Tuple<int, List<ApiFile>>> GetRouteFiles(
            Guid routeId,
            GetFilesInfo info,
            Fiberizer.Dal.Models.FileQuerySettings querySettings
        ) {
            return Task.Run(async () => {
                var files = await _filesRepository.GetRouteFiles(Acc, routeId, _fileIncluder, info, querySettings);
                var totalFilesCount = _filesRepository.GetRouteFilesCount(Acc, routeId);
                return GetFileResult(totalFilesCount, files);
            });
        }

        /// <summary>
        /// Shared packer for every listing. The total count becomes Item1, and the entities
        /// converted with the shared _fileIncluder become Item2 as a materialized list.
        /// </summary>
        private Tuple<int, List<ApiFile>> GetFileResult(int totalCount, IEnumerable<File> files) {
            return new Tuple<int, List<ApiFile>>(totalCount, files.ToApiFiles(_fileIncluder).ToList());
        }

        #endregion

        /// <summary>
        /// The position lookups below all delegate to NotInTheRepository. Each returns where fileId
        /// falls in the named view under the given query settings, so a UI can find the page that
        /// holds it.
        /// </summary>
        public Task<int> GetFilePositionInAll(Guid fileId, Fiberizer.Dal.Models.FileQuerySettings querySettings) {
            return Task.Run(() => Fiberizer.Dal.NotInTheRepository.GetFilePositionInAll(Acc, fileId, querySettings));
        }

        public Task<int> GetFilePositionInRoot(Guid fileId, Fiberizer.Dal.Models.FileQuerySettings querySettings) {
            return Task.Run(() => Fiberizer.Dal.NotInTheRepository.GetFilePositionInRoot(Acc, fileId, querySettings));
        }

        public Task<int> GetFilePositionInRootRoute(
            Guid fileId,
            Fiberizer.Dal.Models.FileQuerySettings querySettings
        ) {
            return Task.Run(() => Fiberizer.Dal.NotInTheRepository.GetFilePositionInRootRoute(Acc, fileId, querySettings));
        }

        public Task<int> GetFilePositionInCollection(
            Guid collectionId,
            Guid fileId,
            Fiberizer.Dal.Models.FileQuerySettings querySettings
        ) {
            // The collection id is passed to the helper's tag-based lookup.
            return Task.Run(() => Fiberizer.Dal.NotInTheRepository.GetFilePositionInTag(Acc, collectionId, fileId, querySettings));
        }

        public Task<int> GetFilePositionInOtdr(
            string opticalModuleSerialNumber,
            string mainframeId,
            Guid fileId,
            Fiberizer.Dal.Models.FileQuerySettings querySettings
        ) {
            return Task.Run(() => Fiberizer.Dal.NotInTheRepository.GetFilePositionInOtdr(Acc, opticalModuleSerialNumber, mainframeId, fileId, querySettings));
        }

        public Task<int> GetFilePositionInReports(Guid fileId, Fiberizer.Dal.Models.FileQuerySettings querySettings) {
            return Task.Run(() => Fiberizer.Dal.NotInTheRepository.GetFilePositionInReports(Acc, fileId, querySettings));
        }

        public Task<int> GetFilePositionInCableInstances(
            Guid fileId,
            Fiberizer.Dal.Models.FileQuerySettings querySettings
        ) {
            return Task.Run(() => Fiberizer.Dal.NotInTheRepository.GetFilePositionInCableInstances(Acc, fileId, querySettings));
        }

        public Task<int> GetFilePositionInProtoCable(
            Guid protoCableId,
            Guid fileId,
            Fiberizer.Dal.Models.FileQuerySettings querySettings
        ) {
            return Task.Run(() => Fiberizer.Dal.NotInTheRepository.GetFilePositionInProtoCable(Acc, protoCableId, fileId, querySettings));
        }

        public Task<int> GetFilePositionInReport(
            Guid reportId,
            Guid fileId,
            Fiberizer.Dal.Models.FileQuerySettings querySettings
        ) {
            return Task.Run(() => Fiberizer.Dal.NotInTheRepository.GetFilePositionInReport(Acc, reportId, fileId, querySettings));
        }

        public Task<int> GetFilePositionInRoute(
            Guid routeId,
            Guid fileId,
            Fiberizer.Dal.Models.FileQuerySettings querySettings
        ) {
            return Task.Run(() => Fiberizer.Dal.NotInTheRepository.GetFilePositionInRoute(Acc, routeId, fileId, querySettings));
        }

        /// <summary>
        /// Uses Task.Factory.StartNew, which schedules on TaskScheduler.Current, while the other
        /// members use Task.Run, which always targets the thread pool.
        /// </summary>
        public Task<List<string>> GetWavelengthsFromOltsFiles(List<Guid> fileIds) {
            return Task.Factory.StartNew(() => _filesRepository.GetWavelengthsFromOltsFiles(Acc, fileIds));
        }

        /// <summary>
        /// Returns the given ids in the order the query settings define; the repository does the
        /// sorting.
        /// </summary>
        public Task<Guid[]> OrderFileIds(
            Guid[] fileIds,
            Fiberizer.Dal.Models.FileQuerySettings querySettings
        ) {
            return Task.Run(() => _filesRepository.OrderFileIds(Acc, fileIds, querySettings));
        }

        #endregion

        #region SOR

        /// <summary>
        /// The file is loaded first in both cases. Unfiltered requests return the plain unzipped
        /// body through GetFileBody; filtered requests run the native filter over the unzipped
        /// bytes and return the result.
        /// </summary>
        public Task<byte[]> GetSorFileBody(Guid id, bool filter) {
            return Task.Run(async () => {
                var file = _filesRepository.GetFile(Acc, id, true);
                if (filter == false)
                    return await GetFileBody(id);
                var bytes = _nativeFeatures.Filter(file.GetUnzippedData());
                return bytes;
            });
        }

        /// <summary>
        /// Runs native analysis with the given settings on the unzipped body. Only the result bytes
        /// are returned; this method writes nothing back.
        /// </summary>
        public Task<byte[]> GetAnalyzedFileBody(Guid id, AnalyzeSettings settings) {
            return Task.Run(() => {
                var file = _filesRepository.GetFile(Acc, id, true);
                var bytes = _nativeFeatures.Analyze(file.GetUnzippedData(), settings);
                return bytes;
            });
        }

        /// <summary>
        /// The repository analyzes the stored file together with the changeset, and the result
        /// comes back as a string.
        /// </summary>
        public Task<string> GetAnalyzedChangeSet(Guid id, string changeset, AnalyzeSettings settings) {
            return Task.Run(() => _filesRepository.GetAnalyzedChangeset(Acc, id, changeset, settings));
        }

        /// <summary>
        /// Returns the calculation data that the repository builds from the stored file and the
        /// changeset.
        /// </summary>
        public Task<SorCalculateData> ApplyChangeSet(Guid id, string changeset) {
            return Task.Run(() => _filesRepository.ApplyChangeset(Acc, id, changeset));
        }

        /// <summary>
        /// Only the ids of the view models reach the repository.
        /// </summary>
        public Task AnalyzeFiles(List<SorFileViewModel> sorFiles, AnalyzeSettings settings) {
            return Task.Run(() => _filesRepository.AnalyzeFiles(Acc, sorFiles.Select(x => x.Id).ToList(), settings));
        }

        #endregion

        #region Reports

        #region Api

        public Task<ApiReport> AddReport(UploadFileModel uploadModel) {
            return Task.Run(() => _reportRepository.UploadReport(Acc, uploadModel).ToApiReport());
        }

        /// <summary>
        /// Default template ids are read from the default template set without the account; any
        /// other id is looked up in the current project. Either way the unzipped body is returned.
        /// </summary>
        public Task<byte[]> GetReportTemplateTagBody(Guid tagId) {
            return Task.Run(() => {
                var body = FiberizerWeb.Site.DataAccessLayer.Entities.DefaultReportTemplate.IsDefaultReportId(tagId) 
                    ? _reportRepository.GetDefaultReportWithBody(tagId).Body.UnzippedData
                    : _reportRepository.GetReportWithBody(Acc, tagId).Body.UnzippedData;
                return body;
            });
        }

        /// <summary>
        /// Zips the new body before storing it, matching the unzip done on read.
        /// </summary>
        public Task UpdateReportBody(Guid bodyId, byte[] newBody) {
            return Task.Run(() => _reportRepository.UpdateReportBody(Acc, bodyId, ZipUtility.Zip(newBody)));
        }

        public Task RemoveReports(List<Guid> reportIds) {
            return Task.Run(() => _reportRepository.RemoveReports(Acc, reportIds));
        }

        public Task RenameReport(ReportTagViewModel reportVm, string name) {
            return Task.Run(() => _reportRepository.PatchReport(Acc, reportVm.Id, new Fiberizer.Dal.PatchReport(name)));
        }

        /// <summary>
        /// Loads the template body the same way as GetReportTemplateTagBody. It then parses the
        /// body with the report settings provider and converts the result to API settings.
        /// </summary>
        public Task<ReportSettings> GetReportSettings(Guid reportId) {
            return Task.Run(() => {
                var body = FiberizerWeb.Site.DataAccessLayer.Entities.DefaultReportTemplate.IsDefaultReportId(reportId)
                    ? _reportRepository.GetDefaultReportWithBody(reportId).Body.UnzippedData
                    : _reportRepository.GetReportWithBody(Acc, reportId).Body.UnzippedData;
                return _reportSettingProvider.Get(body).ToApiReportSettings();
            });
        }

        /// <summary>
        /// Builds one generation template per part, in the order of parts, and asks the report
        /// repository to create the report. The created file comes back as an ApiFile.
        /// </summary>
        public Task<ApiFile> CreateReport(
            Guid? collectionId,
            string name,
            ReportMedia media,
            List<GenerateReportPart> parts,
            int distanceUnit,
            string locale
        ) {
            return Task.Run(() => {
                var selectedFiles = new List< Fiberizer.Dal.Models.GenerateReportTemplate>();
                foreach (var model in parts) {
                    // If the part has no selected setting, Settings stays null. Otherwise dynamic
                    // field values are keyed by field name ignoring case, so two fields named
                    // "Title" and "title" make ToDictionary throw ArgumentException.
                    var reportSettings = model.GetSelectedReportSetting();
                    selectedFiles.Add(new Fiberizer.Dal.Models.GenerateReportTemplate {
                        FileIds = model.Files.Select(y => y.Id).ToList(),    
                        ReportId = model.SelectedReportTag.Id,
                        Settings = reportSettings?.DynamicFields.ToDictionary(x => x.Field.Name, x => x.Value, StringComparer.InvariantCultureIgnoreCase),
                        DistanceZoomArea = model.DistanceZoomArea,
                        ApplyPassFailThresholds = model.EnablePassFail,
                        MarkersModeAndSettings = model.MarkersModeAndSettings,
                        BidirZoomArea = model.BidirZoomArea,
                        BidirVerticalOffsets = model.BidirVerticalOffsets
                    });
                }
                var genReport = new Fiberizer.Dal.Models.GenerateReport {
                    CollectionId = collectionId,
                    Name = name,
                    Media = media,
                    Templates = selectedFiles,
                    DistanceUnit = distanceUnit,
                    Locale = locale
                };
                return _reportRepository.CreateReport(Acc, genReport).ToApiFile();
            });
        }

        #endregion

        #endregion

        #region Filters

        public Task<Guid> AddFilter(string name, FiberizerShared.Filter.FilterParameters parameters) {
            return Task.Run(() => Fiberizer.Dal.NotInTheRepository.AddFilter(Acc, name, parameters));
        }

        /// <summary>
        /// Filter entities from the helper are converted to service Filter models through the
        /// shared AutoMapper instance.
        /// </summary>
        public Task<List<FiberizerWeb.FiberizerWebDataOperationsService.Filter>> GetFilters() {
            return Task.Run(() => {
                var filters = Fiberizer.Dal.NotInTheRepository.GetFilters(Acc);
                return DalMapper.Map<List<FiberizerWeb.FiberizerWebDataOperationsService.Filter>>(filters);
            });
        }

        /// <summary>
        /// Saves only the parameters of the view model under its id; the name is changed through
        /// RenameFilter.
        /// </summary>
        public Task SaveFilter(FilterViewModel filterVm) {
            return Task.Run(() => Fiberizer.Dal.NotInTheRepository.UpdateFilter(Acc, filterVm.Id, filterVm.Parameters));
        }

        public Task RenameFilter(Guid id, string name) {
            return Task.Run(() => Fiberizer.Dal.NotInTheRepository.RenameFilter(Acc, id, name));
        }

        public Task RemoveFilter(Guid id) {
            return Task.Run(() => Fiberizer.Dal.NotInTheRepository.RemoveFilter(Acc, id));
        }

        #endregion

        #region Otdr/Rtu

        public Task<ApiOtdr> AddOtdr(ApiOtdr apiOtdr) {
            return Task.Run(() => _otdrRepository.CreateOtdr(Acc, apiOtdr).ToApiOtdr());
        }

        /// <summary>
        /// The created RTU is returned with its connections and ports included.
        /// </summary>
        public Task<ApiRtu> AddRtu(ApiRtu apiRtu) {
            return Task.Run(() => {
                var includer = new Fiberizer.Dal.Models.RtuIncluder {Connections = true, Ports = true};
                return _otdrRepository.CreateRtu(Acc, apiRtu).ToApiRtu(includer);
            });
        }

        /// <summary>
        /// Maps the service model back to a DAL entity with AutoMapper before the helper applies
        /// the update. Only members covered by the mapping profiles carry over.
        /// </summary>
        public Task UpdateOtdr(Otdr modifiedOtdr) {
            return Task.Run(() => {
                var otdr = DalMapper.Map<FiberizerWeb.Site.DataAccessLayer.Entities.Otdr>(modifiedOtdr);
                Fiberizer.Dal.NotInTheRepository.UpdateOtdr(Acc, otdr);
            });
        }

        public Task UpdateRtu(Rtu modifiedRtu) {
            return Task.Run(() => {
                var rtu = DalMapper.Map<FiberizerWeb.Site.DataAccessLayer.Entities.Rtu>(modifiedRtu);
                Fiberizer.Dal.NotInTheRepository.UpdateRtu(Acc, rtu);
            });
        }

        /// <summary>
        /// The repository removes by list, so the single id is wrapped in a one-element list;
        /// DeleteRtu, DeleteRoute and DeleteRouteCollection do the same.
        /// </summary>
        public Task DeleteOtdr(Guid otdrId) {
            return Task.Run(() => _otdrRepository.RemoveOtdrs(Acc, new List<Guid>() {otdrId}));
        }

        public Task DeleteRtu(Guid rtuId) {
            return Task.Run(() => _otdrRepository.RemoveRtus(Acc, new List<Guid>() {rtuId}));
        }

        #endregion

        #region Routes

        #region Api

        /// <summary>
        /// The stored route is converted with its collections included, under parentId, which may
        /// be null.
        /// </summary>
        public Task<ApiRoute> AddRoute(ApiRoute routeToAdd, Guid? parentId) {
            return Task.Run(() => {
                var includer = new Fiberizer.Dal.Models.RouteIncluder() {
                    Collections = true
                };
                return _routesRepository.AddRoute(Acc, routeToAdd, parentId).ToApiRoute(includer);
            });
        }

        public Task<ApiRouteCollection> AddRouteCollection(string name, Guid? parentId) {
            return Task.Run(() => _routesRepository.CreateRouteCollection(Acc, name, parentId).ToApiRouteCollection());
        }

        public Task<ApiRtuRouteConnection> AddRtuRouteConnection(Guid routeId, ApiRtuRouteConnection connection) {
            return Task.Run(() => _routesRepository.AddRtuRouteConnection(Acc, routeId, connection).ToApiRtuRouteConnection());
        }

        /// <summary>
        /// PatchRoute.From builds the patch from the whole ApiRoute, and the patch is applied to
        /// apiRoute.Id.
        /// </summary>
        public Task UpdateRoute(ApiRoute apiRoute) {
            return Task.Run(() => {
                _routesRepository.PatchRoute(Acc, apiRoute.Id, Fiberizer.Dal.PatchRoute.From(apiRoute));
            });
        }

        public Task DeleteRoute(Guid routeId) {
            return Task.Run(() => _routesRepository.RemoveRoutes(Acc, new List<Guid>() {routeId}));
        }

        public Task DeleteRouteCollection(Guid collectionId) {
            return Task.Run(() => _routesRepository.RemoveRouteCollections(Acc, new List<Guid> {collectionId}));
        }

        public Task DeleteRtuRouteConnection(Guid routeId) {
            return Task.Run(() => _routesRepository.RemoveRtuRouteConnection(Acc, routeId));
        }

        /// <summary>
        /// The routeId argument is passed to PatchCollection as the id of the route collection to
        /// rename.
        /// </summary>
        public Task RenameRouteCollection(Guid routeId, string newName) {
            return Task.Run(() => _routesRepository.PatchCollection(Acc, routeId, new Fiberizer.Dal.PatchCollection(newName)));
        }
        
        #endregion

        #endregion

        #region Operations

        /// <summary>
        /// The busy indicator is resolved from Caliburn.Micro's IoC on each call, and its
        /// ReportCopyingProgress method is handed to the repository as a progress callback. An
        /// IBusyIndicator must therefore be resolvable when Copy runs.
        /// </summary>
        public Task<ApiCopyResult> Copy(ApiCopy copy) {
            return Task.Run(() => _operationRepository.Copy(Acc, copy, Caliburn.Micro.IoC.Get<FiberizerWeb.Abstract.IBusyIndicator>().ReportCopyingProgress).ToApiCopyResult());
        }

        /// <summary>
        /// Built once for the type and shared by all instances. It combines the entity-to-service
        /// profile with the DAL profile and is used by the filter, OTDR/RTU and infrastructure
        /// conversions.
        /// </summary>
        private static readonly IMapper DalMapper = new MapperConfiguration(cfg => {
            cfg.AddProfile<DalEntitiesToOperationsServiceMappingProfile>();
            cfg.AddProfile<Fiberizer.Dal.DalMappingProfile>();
        }).CreateMapper();

        /// <summary>
        /// Infrastructure entities from the helper are mapped to the service Infrastructure model.
        /// </summary>
        public Task<FiberizerWeb.FiberizerWebDataOperationsService.Infrastructure> GetInfrastructure() {
            return Task.Run(() => {
                var infrastructure = Fiberizer.Dal.NotInTheRepository.GetInfrastructure(Acc);
                return DalMapper.Map<FiberizerWeb.FiberizerWebDataOperationsService.Infrastructure>(infrastructure); 
            });
        }

        /// <summary>
        /// This store has no standard component catalog; the result is always an empty list.
        /// </summary>
        public Task<List<Connector>> GetStandardComponents() {
            return Task.Run(() => {
                return new List<Connector>();
            });
        }

        #endregion

        #region Converters

        public Task CreateBidirLink(List<BidirSource> bidirSources) {
            return Task.Run(() => _operationRepository.CreateBidirLink(Acc, bidirSources));
        }

        public Task<Guid> GenerateBidir(Guid? collectionId, BidirSource bidirSource) {
            return Task.Run(() => _operationRepository.GenerateBidir(Acc, collectionId, bidirSource));
        }

        #endregion

        #region Templates

        /// <summary>
        /// Either SOR list may be null; the null-conditional then passes null instead of an id
        /// list.
        /// </summary>
        public Task TemplateFiles(Guid templateSourceId, List<SorFileViewModel> toDirectSors, List<SorFileViewModel> toInvertSors, OtherEndInfo otherEndInfo, PonInfo ponInfo) {
            return Task.Run(() => _operationRepository.TemplateFiles(Acc, templateSourceId, toDirectSors?.Select(x=>x.Id).ToList(), toInvertSors?.Select(x => x.Id).ToList(), otherEndInfo, ponInfo));
        }

        #endregion

        #region Files moving

        public Task MoveFiles(List<Guid> fileIds, Guid? collectionId) {
            return Task.Run(() => Fiberizer.Dal.NotInTheRepository.MoveFiles(Acc, fileIds, collectionId));
        }

        #endregion

        /// <summary>
        /// Returns the repository's list of SOR file names for the collection as an enumerable.
        /// </summary>
        public Task<IEnumerable<FileName>> GetSorFileNames(Guid collectionId) {
            return Task.Run(() => _operationRepository.GetSorFileNames(Acc, collectionId).AsEnumerable());
        }

        /// <summary>
        /// No Task.Run here: the repository call starts on the caller's thread and is awaited
        /// directly. This overload passes no extension filter.
        /// </summary>
        public async Task<List<FileFullName>> GetFileNames(Guid? collectionId) {
            return await _operationRepository.GetFileNamesWithExtension(Acc, collectionId);
        }

        /// <summary>
        /// Keeps only the Name of each match, dropping the rest of the entry.
        /// </summary>
        public async Task<List<string>> GetFileNamesWithExtension(Guid? collectionId, string extension) {
            var programFileNames = await _operationRepository.GetFileNamesWithExtension(Acc, collectionId, extension);
            return programFileNames.Select(x => x.Name).ToList();
        }

        public Task<SorGenParameters> GetAutomaticSorGenParameters(Guid schemeId, Guid otdrId, double wavelength) {
            return Task.Run(() => Fiberizer.Dal.NotInTheRepository.GetAutomaticSorGenParameters(Acc, schemeId, otdrId, wavelength));
        }

        public Task<Guid> GenerateOxScheme(Guid? collectionId, string name, Guid id) {
            return Task.Run(() => Fiberizer.Dal.NotInTheRepository.GenerateOxScheme(Acc, collectionId, name, id));
        }

        public Task<Guid> GenerateSor(Guid? collectionId, string name, Guid fileId, MeasurementParameters measurementParameters, Guid otdrId) {
            // The native features are passed along so the helper can generate the SOR body.
            return Task.Run(() => Fiberizer.Dal.NotInTheRepository.GenerateSor(Acc, collectionId, name, fileId, measurementParameters, otdrId, _nativeFeatures));
        }

        public Task<Guid> CreateCompareMany(Guid? collectionId, string name, List<Guid> fileids) {
            return Task.Run(() => _operationRepository.CreateCompareMany(Acc, collectionId, name, fileids));
        }

        public Task<Guid> CreateLinkMap(Guid? collectionId, string name, List<Guid> fileIds, double macrobendThreshold) {
            return Task.Run(() => _operationRepository.CreateLinkMap(Acc, collectionId, name, fileIds, macrobendThreshold));
        }

        /// <summary>
        /// The repository returns the link map as JSON, which is deserialized with the shared
        /// serializer settings.
        /// </summary>
        public Task<ApiLinkMap> BuildLinkMap(List<Guid> sorIds, double macrobendThreshold) {
            return Task.Run(() => JsonConvert.DeserializeObject<ApiLinkMap>(_operationRepository.BuildLinkMap(Acc, sorIds, macrobendThreshold), JsonSettings.SerializerSettings));
        }

        /// <summary>
        /// Round trip: the map is serialized, the native code changes the span in the JSON, and the
        /// result is deserialized. The caller gets a new ApiLinkMap, and this code doesn't modify
        /// the input object.
        /// </summary>
        public Task<ApiLinkMap> ChangeLinkMapSpan(ApiLinkMap linkMap, ChangedLinkMapSpanParameters parameters) {
            return Task.Run(() => {
                var linkMapJson = JsonConvert.SerializeObject(linkMap, JsonSettings.SerializerSettings);
                return JsonConvert.DeserializeObject<ApiLinkMap>(_nativeFeatures.ChangeLinkMapSpan(linkMapJson, parameters), JsonSettings.SerializerSettings);
            });
        }

        #region Accounts

        /// <summary>
        /// Uses the fixed local user id rather than Acc, so it works before SetProjectId.
        /// </summary>
        public Task<List<ApiProject>> GetProjects() {
            return Task.Run(() => _extraRepository.GetUserProjectsCreateDefaultWithSamplesIfNeeded(_localUserId).ToApiUserProjects().ToList());
        }

        /// <summary>
        /// Collects the whole project state in one pass. The list is the collection tree from the
        /// roots, default reports followed by project reports, routes and the route root, OTDRs,
        /// and RTUs with connections and ports. Each sequence is materialized into a list.
        /// </summary>
        public Task<LoadProjectBatch> LoadProjectBatch(bool onlyCollections = false) {
            return Task.Run(() => {
                var rootApiCollections = _collectionsRepository.GetAllCollectionsWithChildTags(Acc).ToRootApiCollectionsTree();
                var reportApiCollections = _reportRepository.GetDefaultReports().ToApiReports().Concat(_reportRepository.GetReports(Acc).ToApiReports());
                var routes = _routesRepository.GetRoutes(Acc).ToApiRoutes();
                var routeRoot = _routesRepository.GetRouteCollectionsRoot(Acc);
                var otdrs = _otdrRepository.GetOtdrs(Acc).ToApiOtdrs();
                var includer = new Fiberizer.Dal.Models.RtuIncluder() {Connections = true, Ports = true};
                var rtus = _otdrRepository.GetRtus(Acc, includer).ToApiRtus(includer);
                var batch = new LoadProjectBatch {
                    RootCollections = rootApiCollections.ToList(), 
                    ReportCollections = reportApiCollections.ToList(), 
                    Routes = routes.ToList(), 
                    RouteRoot = routeRoot, 
                    Otdrs = otdrs.ToList(), 
                    Rtus = rtus.ToList()
                };
                return batch;
            });
        }

        /// <summary>
        /// Single requires the team to hold exactly one member. Otherwise it throws
        /// InvalidOperationException.
        /// </summary>
        public void SetMeProperty(ApiProjectViewModel projectVm) {
            projectVm.Me = projectVm.Team.Single();
        }

        /// <summary>
        /// A fresh context is created and disposed for each call. The settings row for the local
        /// user is fetched, or created when it's missing, and only its Data is returned.
        /// </summary>
        public Task<UserSettingsData> GetUserSettings() {
            return Task.Run(() => {
                using (var dbContext = new OxDataContext()) {
                    return Fiberizer.Dal.DataServiceExtensions.GetOrCreateUserSettings(dbContext, _localUserId).Data;
                }
            });
        }

        public Task SaveUserSettings(UserSettingsData userSettingsData) {
            return Task.Run(() => {
                // Fetching and saving in the same context lets the context track the entity, so
                // SaveChanges writes the assigned Data.
                using (var dbContext = new OxDataContext()) {
                    Fiberizer.Dal.DataServiceExtensions.GetOrCreateUserSettings(dbContext, _localUserId).Data = userSettingsData;
                    dbContext.SaveChanges();
                }
            });
        }

        #endregion

        #region Downloads

        /// <summary>
        /// Returns the archive bytes that the helper builds for the given files.
        /// </summary>
        public Task<byte[]> ZipFile(List<Guid> fileIds) {
            return Task.Run(() => Fiberizer.Dal.NotInTheRepository.GetZipStream(Acc, fileIds));
        }

        public Task<byte[]> ConvertEverySorFileToCsvAndZip(List<Guid> fileIds) {
            return Task.Run(() => Fiberizer.Dal.NotInTheRepository.ConvertEverySorFileToCsvAndZip(Acc, fileIds));
        }

        /// <summary>
        /// Reads Acc.AccountId directly, so this throws NullReferenceException if SetProjectId
        /// hasn't run.
        /// </summary>
        public Task<byte[]> ZipCollection(Guid collectionId) {
            return Task.Run(() => Fiberizer.Dal.NotInTheRepository.GetCollectionAsZip(Acc.AccountId, collectionId));
        }

        #endregion
    }
}
