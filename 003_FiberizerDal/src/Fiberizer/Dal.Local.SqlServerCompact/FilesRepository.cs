/*
 * Stores, lists, counts and edits an account's measurement files, and handles uploads of single
 * files and of AB/BA bidirectional pairs. Most methods open their own OxDataContext (Entity
 * Framework) and dispose it before returning, so returned entities outlive their context and no
 * tracked state is shared between calls. Listing methods build a scoped query through context
 * extensions and hand it to the private GetFiles, which adds paging, cancellation and optional
 * eager loading. Count methods build the same queries with usedInCountQuery set, and two of them
 * use a Dapper SQL count when no query settings apply. SOR edits unzip the stored body, change it
 * through the SOR object model or the native component, and write the zipped bytes back.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using FiberizerWeb.Site.DataAccessLayer.Context;
using Fiberizer.Dal.Models;
using FiberizerWeb.Site.Tools;
using FiberizerApi.Site.Infrastracture;
using System.Data.Entity;
using Fiberizer.Dal.Utils;
using Fiberizer.Common;
using InventoryProj.Common.PCL.Utils;
using FiberizerApi.Shared;
using FiberizerApi.Shared.Models;
using FiberizerApi.Shared.Models.LinkMap;
using FiberizerApi.DAL.Models.FileType;
using FiberizerApi.DAL.Entities.UserNetwork2;
using Dapper;
using Brasazo.SorExaminer;
using Newtonsoft.Json;
using Brasazo.SorExaminer.DomainModel.Sor;
using Brasazo.SorExaminer.OtdrDataFormat;
using InventoryProj.Common.PCL;
using FiberizerShared;
using FiberizerShared.Filter;
using System.Windows;
using Entities = FiberizerWeb.Site.DataAccessLayer.Entities;
using FiberType = Brasazo.SorExaminer.OtdrDataFormat.FiberType;
using LineStatus = Brasazo.SorExaminer.OtdrDataFormat.LineStatus;
using TraceType = Brasazo.SorExaminer.OtdrDataFormat.TraceType;

namespace Fiberizer.Dal
{
    /// <summary>
    /// Its only fields are the injected services, all readonly, so calls on one instance keep no
    /// state between them.
    /// </summary>
    public class FilesRepository : IFilesRepository
    {
        /// <summary>
        /// Native component used for Analyze and SorCalculate, and passed into DoUploadFile on
        /// every upload path.
        /// </summary>
        private readonly FiberizerShared.Abstract.INativeFeatures _native;
        /// <summary>
        /// Used only to find or create collections (tags) by name: the AB, BA and wavelength tags
        /// of bidirectional uploads.
        /// </summary>
        private readonly ICollectionsRepository _collectionsRepository;
        /// <summary>
        /// Supplies plain SQL connections for the Dapper counts and the name-existence check that
        /// bypass Entity Framework.
        /// </summary>
        private readonly DapperContext _dapperContext;
        /// <summary>
        /// Records each file or bidirectional pair that a batch upload skips, along with its name
        /// and, for single files, its size.
        /// </summary>
        private readonly IApplicationLogger _applicationLogger;

        public FilesRepository(FiberizerShared.Abstract.INativeFeatures native, ICollectionsRepository collectionsRepository, DapperContext dapperContext, IApplicationLogger applicationLogger)
        {
            _native = native;
            _collectionsRepository = collectionsRepository;
            _dapperContext = dapperContext;
            _applicationLogger = applicationLogger;
		}

        /// <summary>
        /// Lists the account's files from GetFilesQuery, shaped by querySettings; paging,
        /// cancellation and includes are added by GetFiles.
        /// </summary>
        public async Task<List<Entities::File>> GetAllFiles(CurrentProject acc, FileIncluder includer, GetFilesInfo info, FileQuerySettings querySettings = null)
        {
            using (var ctx = new OxDataContext())
            {
                var query = ctx.GetFilesQuery(acc, querySettings);
                return await GetFiles(ctx, query, includer, info);
            }
        }

        /// <summary>
        /// Checks that the collection exists in the account before listing its files, so an unknown
        /// id throws NotFoundIdException instead of returning an empty list.
        /// </summary>
        public async Task<List<Entities::File>> GetCollectionFiles(CurrentProject acc, Guid collectionId, FileIncluder includer, GetFilesInfo info, FileQuerySettings querySettings = null)
        {
            using (var ctx = new OxDataContext())
            {
                // SingleOrDefault returns null on no match; it would throw if more than one
                // collection matched the id.
                var collection = ctx.GetCollectionsQuery(acc).SingleOrDefault(x => x.Id == collectionId);
                if (collection == null) throw new NotFoundIdException("collectionId");

                var query = ctx.GetCollectionFilesQuery(acc, collectionId, querySettings);
                return await GetFiles(ctx, query, includer, info);
            }
        }

        public async Task<List<Entities::File>> GetReportFiles(CurrentProject acc, Guid reportId, FileIncluder includer, GetFilesInfo info, FileQuerySettings querySettings = null)
        {
            using (var ctx = new OxDataContext())
            {
                // Default report ids are looked up among the default reports, the others among the
                // account's reports. Either way a missing report throws NotFoundIdException before
                // the file query is built.
                if (Entities::DefaultReportTemplate.IsDefaultReportId(reportId))
                {
                    var report = ctx.GetDefaultReportsQuery(null).SingleOrDefault(x => x.Id == reportId);
                    if (report == null) throw new NotFoundIdException("reportId");
                }
               else
                {
                    var report = ctx.GetReportsQuery(acc, null).SingleOrDefault(x => x.Id == reportId);
                    if (report == null) throw new NotFoundIdException("reportId");
                }
                
                
                var query = ctx.GetReportFilesQuery(acc, reportId, querySettings);
                return await GetFiles(ctx, query, includer, info);
            }
        }

        /// <summary>
        /// Uses the GetFiles overload without GetFilesInfo, so no paging and no cancellation token
        /// apply and every matching file is loaded.
        /// </summary>
        public async Task<List<Entities::File>> GetSelectedFiles(CurrentProject acc, List<Guid> fileIds, FileIncluder includer,
            FileQuerySettings querySettings = null)
        {
            using (var ctx = new OxDataContext())
            {
                var query = ctx.GetSelectedFilesQuery(acc, fileIds, querySettings);
                return await GetFiles(ctx, query, includer);
            }
        }

        /// <summary>
        /// Collects the wavelengths that appear as row keys in the tables of the selected optical
        /// tester result files. Files of any other type are left out by the FileTypeFilter.
        /// </summary>
        public List<string> GetWavelengthsFromOltsFiles(CurrentProject acc, List<Guid> fileIds)
        {
            using (var ctx = new OxDataContext())
            {
                var files = ctx.DoGetSelectedFiles(acc, fileIds,
                    new FileTypeFilter(FileType.ModuleOpticalTesterResult), true);
                var list = new List<string>();
                foreach (var file in files)
                {
                    // Each file body is unzipped and parsed into its table form before its rows
                    // are read.
                    var olts = file.GetUnzippedData().ToApiOlts();
                    foreach (var olt in olts.Tables)
                    {
                        // Row keys are the wavelength strings; Distinct here only removes repeats
                        // within one table.
                        var distinctWavelengths = olt.Rows.Select(pair => pair.Key).Distinct();
                        list.AddRange(distinctWavelengths);
                    }
                }
                // Final de-duplication across all files ignores case. For example, keys "1310" and
                // "1550" from one table and "1550" from another give ["1310", "1550"], and the
                // first spelling seen is kept.
                return list.Distinct(StringComparer.InvariantCultureIgnoreCase).ToList();
            }
        }

        public async Task<List<Entities::File>> GetRootFiles(CurrentProject acc, FileIncluder includer, GetFilesInfo info, FileQuerySettings querySettings = null)
        {
            using (var ctx = new OxDataContext())
            {
                var query = ctx.GetRootFilesQuery(acc, querySettings);
                return await GetFiles(ctx, query, includer, info);
            }
        }

        /// <summary>
        /// Narrows the OTDR files to one optical module serial number and mainframe id; the
        /// overload without them lists all the account's OTDR files.
        /// </summary>
        public async Task<List<Entities::File>> GetOtdrFiles(CurrentProject acc, string opticalModuleSerialNumber, string otdrMainframeId, FileIncluder includer, GetFilesInfo info, FileQuerySettings querySettings = null)
        {
            using (var ctx = new OxDataContext())
            {
                var query = ctx.GetOtdrFilesQuery(acc, opticalModuleSerialNumber, otdrMainframeId, querySettings);
                return await GetFiles(ctx, query, includer, info);
            }
        }

        public async Task<List<Entities::File>> GetRouteFiles(CurrentProject acc, Guid routeId, FileIncluder includer, GetFilesInfo info, FileQuerySettings querySettings = null)
        {
            using (var ctx = new OxDataContext())
            {
                var query = ctx.GetRouteFilesQuery(acc, routeId, querySettings);
                return await GetFiles(ctx, query, includer, info);
            }
        }

        public async Task<List<Entities::File>> GetRootRouteFiles(CurrentProject acc, FileIncluder includer, GetFilesInfo info, FileQuerySettings querySettings = null)
        {
            using (var ctx = new OxDataContext())
            {
                var query = ctx.GetRootRouteFilesQuery(acc, querySettings);
                return await GetFiles(ctx, query, includer, info);
            }
        }

        public async Task<List<Entities::File>> GetOtdrFiles(CurrentProject acc, FileIncluder includer, GetFilesInfo info, FileQuerySettings querySettings = null)
        {
            using (var ctx = new OxDataContext())
            {
                var query = ctx.GetOtdrFilesQuery(acc, querySettings);
                return await GetFiles(ctx, query, includer, info);
            }
        }

        public async Task<List<Entities::File>> GetProtoCableFiles(CurrentProject acc, Guid protoCableId, FileIncluder includer, GetFilesInfo info, FileQuerySettings querySettings = null)
        {
            using (var ctx = new OxDataContext())
            {
                var query = ctx.GetProtoCableFilesQuery(acc, protoCableId, querySettings);
                return await GetFiles(ctx, query, includer, info);
            }
        }

        /// <summary>
        /// Passes a null includer to GetFiles, so neither ParentTag nor relations are loaded for
        /// cable instance files.
        /// </summary>
        public async Task<List<Entities::File>> GetCableInstanceFiles(CurrentProject acc, string filter, bool includeCables, bool includeModules, GetFilesInfo info, FileQuerySettings querySettings = null)
        {
            using (var ctx = new OxDataContext())
            {
                var query = ctx.GetCableInstanceFilesQuery(acc, filter, includeCables, includeModules, querySettings);
                return await GetFiles(ctx, query, null, info);
            }
        }

        public async Task<List<Entities::File>> GetProtoCableFiles(CurrentProject acc, FileIncluder includer, GetFilesInfo info, FileQuerySettings querySettings = null)
        {
            using (var ctx = new OxDataContext())
            {
                var query = ctx.GetProtoCableFilesQuery(acc, querySettings);
                return await GetFiles(ctx, query, includer, info);
            }
        }

        /// <summary>
        /// Expands the filter's tag ids to include every descendant collection, then lists files
        /// matching the expanded filter.
        /// </summary>
        public async Task<List<Entities::File>> GetFilterFiles(CurrentProject acc, FilterParameters filter, FileIncluder includer, GetFilesInfo info, FileQuerySettings querySettings = null)
        {
            using (var ctx = new OxDataContext())
            {
                // Loads the account's whole collection tree, which ExpandTagIds walks.
                var collectionsTree = ctx.DoGetAllCollectionsWithChildTags(acc).ToRootApiCollectionsTree();
                var list = new List<Guid>();
                ExpandTagIds(collectionsTree, filter.TagIds, list);
                // The caller's FilterParameters object is changed in place: its TagIds now hold
                // the expanded list, and ids not found in the tree are dropped.
                filter.TagIds = list;
                var query = ctx.GetFilterFilesQuery(acc, filter, querySettings);
                return await GetFiles(ctx, query, includer, info);
            }
        }

        /// <summary>
        /// Walks the tree depth-first. Once a node's id is in collectionIds, that node and its
        /// whole subtree are added through force. Example: A has children B and C, C has child D,
        /// and collectionIds is [C]: A and B are passed over, C is added, and D is added through
        /// force, giving [C, D]. Each node is visited once, so a node is never added twice even
        /// when its parent is selected as well.
        /// </summary>
        private void ExpandTagIds(IEnumerable<ApiCollection> collectionsTree, List<Guid> collectionIds, List<Guid> results, bool force = false)
        {
            // Leaf collections may have a null Children list, which ends the recursion.
            if (collectionsTree == null) return;
            foreach (var collection in collectionsTree)
            {
                if (force || collectionIds.Contains(collection.Id))
                {
                    results.Add(collection.Id);
                    ExpandTagIds(collection.Children, collectionIds, results, force: true);
                }
                else
                {
                    ExpandTagIds(collection.Children, collectionIds, results, force: false);
                }
            }
        }

        /// <summary>
        /// Shared tail of all listing methods. It optionally eager-loads the parent collection,
        /// runs the query with paging and cancellation, and then loads relations into the
        /// materialized files.
        /// </summary>
        private async Task<List<Entities::File>> GetFiles(OxDataContext ctx, IQueryable<Entities::File> filesQuery, FileIncluder includer, GetFilesInfo info)
        {
            // A null info means no paging and no cancellation.
            var pager = info != null ? Pager.Create(info) : null;
            if (includer != null && includer.Collection)
            {
                // Include has to be applied before the query is executed; adding it after
                // ToListAsync would not load ParentTag.
                filesQuery = filesQuery.Include(x => x.ParentTag);
            }
            // With no info the default token is used, which can never be cancelled.
            var ct = info?.Ct ?? default(System.Threading.CancellationToken);
            ct.ThrowIfCancellationRequested();
            List<Entities::File> files;
            if (pager != null)
            {
                // FilesPaging takes the skip and page size that Pager computed from info.
                files = await filesQuery.FilesPaging(pager.Skip, pager.PageSize).ToListAsync(ct);
            }
            else
            {
                files = await filesQuery.ToListAsync(ct);
            }
            if (includer != null)
            {
                // Relations and the other-end files are loaded by a separate context call after
                // the list is in memory, so they need the same still-open ctx.
                if (includer.Relations || includer.OtherEnd)
                {
                    ctx.LoadRelationsAndAdditionalFiles(files);
                }
            }
            return files;
        }

        /// <summary>
        /// Convenience overload that never pages or cancels.
        /// </summary>
        private async Task<List<Entities::File>> GetFiles(OxDataContext ctx, IQueryable<Entities::File> filesQuery, FileIncluder includer)
        {
            return await GetFiles(ctx, filesQuery, includer, null);
        }

        /// <summary>
        /// Counts root-level files, that is files with no parent collection.
        /// </summary>
        public int GetRootFilesCount(CurrentProject acc, FileQuerySettings querySettings = null)
        {
            int totalCount;
            // Fast path: with no type filter and no order string, the count runs as one SQL
            // statement through Dapper. Anything else goes through the full Entity Framework
            // query.
            if (querySettings == null || (querySettings.TypeFilter == null && string.IsNullOrEmpty(querySettings.OrderString)))
            {
                using (var conn = _dapperContext.CreateSqlConnection())
                {
                    // ParentTagId IS NULL selects the root level; the account id is passed as a
                    // parameter.
                    totalCount = SqlMapper.ExecuteScalar<int>(conn, "SELECT count(1) FROM [file_Files] WHERE ([AccountId] = @accountId) AND ([ParentTagId] is NULL)",
                        new { accountId = acc.AccountId});
                }
            }
            else
            {
                using (var ctx = new OxDataContext())
                {
                    // usedInCountQuery builds the same query used for listing, in its form for
                    // counting.
                    var query = ctx.GetRootFilesQuery(acc, querySettings, usedInCountQuery: true);
                    totalCount = query.Count();
                }
            }
            return totalCount;
        }

        public int GetAllFilesCount(CurrentProject acc, FileQuerySettings querySettings = null)
        {
            using (var ctx = new OxDataContext())
            {
                var query = ctx.GetFilesQuery(acc, querySettings, usedInCountQuery: true);
                return query.Count();
            }
        }

        /// <summary>
        /// Same two-path rule as GetRootFilesCount, with the SQL count matching ParentTagId to the
        /// given collection.
        /// </summary>
        public int GetCollectionFilesCount(CurrentProject acc, Guid collectionId, FileQuerySettings querySettings = null)
        {
            if (querySettings == null || (querySettings.TypeFilter == null && string.IsNullOrEmpty(querySettings.OrderString)))
            {
                using (var conn = _dapperContext.CreateSqlConnection())
                {
                    return SqlMapper.ExecuteScalar<int>(conn, "SELECT count(1) FROM [file_Files] WHERE ([AccountId] = @accountId) AND ([ParentTagId] = @collectionId)",
                        new {accountId = acc.AccountId, collectionId});
                }
            }
            using (var ctx = new OxDataContext())
            {
                var query = ctx.GetCollectionFilesQuery(acc, collectionId, querySettings, usedInCountQuery: true);
                return query.Count();
            }
        }

        /// <summary>
        /// This count and the ones below build the listing query with usedInCountQuery and call
        /// Count. Those without a querySettings parameter count with no type filter.
        /// </summary>
        public int GetReportFilesCount(CurrentProject acc, Guid reportId, FileQuerySettings querySettings = null)
        {
            using (var ctx = new OxDataContext())
            {
                var query = ctx.GetReportFilesQuery(acc, reportId, querySettings, usedInCountQuery: true);
                return query.Count();
            }
        }

        public int GetOtdrFilesCount(CurrentProject acc, string opticalModuleSerialNumber, string otdrMainframeId)
        {
            using (var ctx = new OxDataContext())
            {
                var query = ctx.GetOtdrFilesQuery(acc, opticalModuleSerialNumber, otdrMainframeId, null, usedInCountQuery: true);
                return query.Count();
            }
        }

        public int GetRouteFilesCount(CurrentProject acc, Guid routeId)
        {
            using (var ctx = new OxDataContext())
            {
                var query = ctx.GetRouteFilesQuery(acc, routeId, usedInCountQuery: true);
                return query.Count();
            }
        }

        public int GetRootRouteFilesCount(CurrentProject acc)
        {
            using (var ctx = new OxDataContext())
            {
                var query = ctx.GetRootRouteFilesQuery(acc, usedInCountQuery: true);
                return query.Count();
            }
        }

        public int GetOtdrFilesCount(CurrentProject acc)
        {
            using (var ctx = new OxDataContext())
            {
                var query = ctx.GetOtdrFilesQuery(acc, usedInCountQuery: true);
                return query.Count();
            }
        }

        public int GetProtoCableFilesCount(CurrentProject acc, Guid protoCableId)
        {
            using (var ctx = new OxDataContext())
            {
                var query = ctx.GetProtoCableFilesQuery(acc, protoCableId, usedInCountQuery: true);
                return query.Count();
            }
        }

        public int GetCableInstanceFilesCount(CurrentProject acc, string filter, bool includeCables, bool includeModules)
        {
            using (var ctx = new OxDataContext())
            {
                var query = ctx.GetCableInstanceFilesQuery(acc, filter, includeCables, includeModules, usedInCountQuery: true);
                return query.Count();
            }
        }

        public int GetProtoCableFilesCount(CurrentProject acc)
        {
            using (var ctx = new OxDataContext())
            {
                var query = ctx.GetProtoCableFilesQuery(acc, usedInCountQuery: true);
                return query.Count();
            }
        }

        /// <summary>
        /// Expands TagIds in the same way as GetFilterFiles, so the count matches the list; the
        /// caller's filter is changed in place here as well.
        /// </summary>
        public int GetFilterFilesCount(CurrentProject acc, FilterParameters filter, FileQuerySettings querySettings = null)
        {
            using (var ctx = new OxDataContext())
            {
                var collectionsTree = ctx.DoGetAllCollectionsWithChildTags(acc).ToRootApiCollectionsTree();
                var list = new List<Guid>();
                ExpandTagIds(collectionsTree, filter.TagIds, list);
                filter.TagIds = list;
                var query = ctx.GetFilterFilesQuery(acc, filter, querySettings, usedInCountQuery: true);
                return query.Count();
            }
        }

        /// <summary>
        /// The include flags are forwarded to DoGetFile. The entity is returned after its context
        /// is disposed, so only what the flags loaded is usable.
        /// </summary>
        public Entities::File GetFile(CurrentProject acc, Guid fileId, bool includeFileBody = false, bool includeCollection = false, bool includeRelations = false)
        {
            using (var ctx = new OxDataContext())
            {
                var result = ctx.DoGetFile(acc, fileId, includeFileBody, includeCollection, includeRelations);
                return result;
            }
        }

        /// <summary>
        /// Deletes the given files in one database transaction; fsSync is passed to the context
        /// constructor.
        /// </summary>
        public void RemoveFiles(CurrentProject acc, List<Guid> fileIds, bool fsSync)
        {
            using (var ctx = new OxDataContext(fsSync))
            {
                using (var tran = ctx.Database.BeginTransaction())
                {
                    // Validates the ids against the account before anything is removed.
                    ctx.DoCheckSelectedFileIds(acc, fileIds);
                    var interceptors = ctx.CreateInterceptors(acc);
                    ctx.DoRemoveFiles(interceptors, acc.AccountId, fileIds);
                    ctx.SaveChanges();
                    // If any earlier step throws, Commit is skipped and disposing the transaction
                    // rolls it back, so either all the files are removed or none are.
                    tran.Commit();
                }
            }
        }

        /// <summary>
        /// zippedData must already be zipped; it is stored through SetData as given, replacing the
        /// body of the loaded file.
        /// </summary>
        public void UpdateFileBody(CurrentProject acc, Guid fileId, byte[] zippedData)
        {
            using (var ctx = new OxDataContext())
            {
                var file = ctx.DoGetFile(acc, fileId, includeFileBody: true);
                file.SetData(zippedData);
                ctx.SaveChanges();
            }
        }

        //  In v.198 we recieve FiberEye 1.2.13 results in .olts and inside there is no knowledge about FE version
        //  We emulate version 1.3.5 Link Map's weldings and need to replace them with optical spliceses
        private void FixLinkMap(UploadFileModel discFile)
        {
            // Unzips the upload, reads it as a JSON link map, turns weldings into splices, then
            // writes it back as UTF-8 JSON with the shared serializer settings. The model's
            // ZippedData is replaced in place.
            var linkMap = ZipUtility.Unzip(discFile.ZippedData).DeserializeFromBytesJson<ApiLinkMap>();
            linkMap.FixWeldingToSplice();
            string json = JsonConvert.SerializeObject(linkMap, JsonSettings.SerializerSettings);
            discFile.ZippedData = ZipUtility.Zip(System.Text.Encoding.UTF8.GetBytes(json));
        }

        /// <summary>
        /// Uploads one AB/BA pair under the AB and BA collections of collectionId, creating those
        /// collections if they are missing. Passing null as addedCollections means newly created
        /// tags are not reported.
        /// </summary>
        public Entities::Tag UploadBidirFile(CurrentProject acc, Guid? collectionId, UploadBidirFileModel bidirFile)
        {
            var abTag = GetOrAddTagOnCurrentLevel(null, acc, "AB", collectionId);
            var baTag = GetOrAddTagOnCurrentLevel(null, acc, "BA", collectionId);
            return DoUploadBidirFile(null, acc, abTag.Id, baTag.Id, bidirFile);
        }

        /// <summary>
        /// Saves both directions of a pair and the Bidir relation between them through one
        /// SaveChanges, so a failure before that point leaves no file of the pair saved through
        /// this context. Returns the wavelength tag that the AB file was placed in.
        /// </summary>
        private Entities::Tag DoUploadBidirFile(List<Entities::Tag> addedCollections, CurrentProject acc, Guid abCollectionId, Guid baCollectionId, UploadBidirFileModel bidirFile)
        {
            using (var ctx = new OxDataContext())
            {
                var interceptors = ctx.CreateInterceptors(acc);

                // The stored direction is forced to match the slot the file came in. Data is
                // re-zipped only when the direction actually had to change, so correct files keep
                // their original bytes.
                var sorDataAB = ZipUtility.Unzip(bidirFile.AB.ZippedData).ToSorData();
                if (sorDataAB.IitParameters.MeasurementDirection != MeasurementDirection.AB)
                {
                    sorDataAB.IitParameters.MeasurementDirection = MeasurementDirection.AB;
                    bidirFile.AB.ZippedData = ZipUtility.Zip(sorDataAB.ToBytes());
                }
                // Wavelength tags are named from the nominal wavelength; for example, 1550 gives
                // "1550nm". The tag is created under the AB collection if it does not exist yet.
                var nameAB = "{0}nm".FormatWith(sorDataAB.GeneralParameters.NominalWavelength);
                var tagAB = GetOrAddTagOnCurrentLevel(addedCollections, acc, nameAB, abCollectionId);
                // extractEmbedded is always true for bidirectional files.
                var abFile = ctx.DoUploadFile(interceptors, _native, tagAB.Id, bidirFile.AB, extractEmbedded: true);

                var sorDataBA = ZipUtility.Unzip(bidirFile.BA.ZippedData).ToSorData();
                if (sorDataBA.IitParameters.MeasurementDirection != MeasurementDirection.BA)
                {
                    sorDataBA.IitParameters.MeasurementDirection = MeasurementDirection.BA;
                    bidirFile.BA.ZippedData = ZipUtility.Zip(sorDataBA.ToBytes());
                }
                var nameBA = "{0}nm".FormatWith(sorDataBA.GeneralParameters.NominalWavelength);
                var tagBA = GetOrAddTagOnCurrentLevel(addedCollections, acc, nameBA, baCollectionId);
                var baFile = ctx.DoUploadFile(interceptors, _native, tagBA.Id, bidirFile.BA, extractEmbedded: true);

                // The relation is registered through the same interceptors used for both uploads,
                // so it can reference the two unsaved files.
                interceptors.AddRelation(RelationType.Bidir, abFile, baFile);
                ctx.SaveChanges();
                return tagAB;
            }
        }

        /// <summary>
        /// Uploads each pair independently. Returns the wavelength tag of the first pair that
        /// succeeded (null if none did), every collection created along the way, and the pairs that
        /// were skipped.
        /// </summary>
        public Tuple<Entities::Tag, List<Entities::Tag>, List<SkippedFile>> UploadBidirFiles(CurrentProject acc, Guid? collectionId, List<UploadBidirFileModel> bidirFiles)
        {
            var skipped = new List<SkippedFile>();
            var addedCollections = new List<Entities::Tag>();
            Entities::Tag firstAB = null;
            // The AB and BA collections are resolved once and shared by all pairs; if they are
            // created here, they are reported in addedCollections.
            var abTag = GetOrAddTagOnCurrentLevel(addedCollections, acc, "AB", collectionId);
            var baTag = GetOrAddTagOnCurrentLevel(addedCollections, acc, "BA", collectionId);
            foreach (var bidirFile in bidirFiles)
            {
                try
                {
                    // Each pair runs in its own context, so a failing pair does not stop the pairs
                    // after it.
                    var nextAB = DoUploadBidirFile(addedCollections, acc, abTag.Id, baTag.Id, bidirFile);
                    if (firstAB == null)
                        firstAB = nextAB;
                }
                catch (FiberizerLocException exc)
                {
                    // Localized errors keep their error code in the skipped entry; any other
                    // exception is recorded without one.
                    _applicationLogger.Error(exc, "Cannot upload bidir {@file}", new { file = bidirFile.AB.FullName(), file2 = bidirFile.BA.FullName() });
                    skipped.Add(new SkippedFile(bidirFile, exc.Error));
                }
                catch (Exception exc)
                {
                    _applicationLogger.Error(exc, "Cannot upload bidir {@file}", new { file = bidirFile.AB.FullName(), file2 = bidirFile.BA.FullName() });
                    skipped.Add(new SkippedFile(bidirFile));
                }
            }
            return new Tuple<Entities::Tag, List<Entities::Tag>, List<SkippedFile>>(firstAB, addedCollections, skipped);
        }

        /// <summary>
        /// Looks up a collection by name directly under parentId (null for the root level) and
        /// creates it only when none exists.
        /// </summary>
        private Entities::Tag GetOrAddTagOnCurrentLevel(List<Entities::Tag> addedCollections, CurrentProject acc, string name, Guid? parentId)
        {
            var tag = _collectionsRepository.TryGetCollectionByName(acc, name, parentId);
            if (tag == null)
            {
                tag = _collectionsRepository.CreateCollection(acc, name, parentId, fsSync: true);
                // Only tags created here are added to the list, and only when a list was passed
                // in.
                if (addedCollections != null) addedCollections.Add(tag);
            }
            return tag;
        }

        /// <summary>
        /// Uploads a batch through one context and one SaveChanges. Returns the skipped files first
        /// and the uploaded entities second.
        /// </summary>
        public Tuple<List<SkippedFile>, List<Entities::File>> UploadFiles(CurrentProject acc, Guid? tagId, List<UploadFileModel> files, bool fsSync, bool extractEmbedded)
        {
            var skipped = new List<SkippedFile>();
            var savedFiles = new List<Entities::File>();
            using (var ctx = new OxDataContext(fsSync))
            {
                if (tagId.HasValue)
                {
                    // The result is discarded; the call matters only for what DoGetCollection does
                    // with the id before any file is processed.
                    ctx.DoGetCollection(acc, tagId.Value);
                }
                // Change detection and validation are turned off for the whole batch, so each
                // added file does not trigger a scan of every tracked entity.
                ctx.Configuration.AutoDetectChangesEnabled = false;
                ctx.Configuration.ValidateOnSaveEnabled = false;
                var interceptors = ctx.CreateInterceptors(acc);
                foreach (var file in files)
                {
                    try
                    {
                        // Link maps are rewritten before upload, in the same way as in UploadFile.
                        if(file.Is(FileType.ModuleLinkMap))
                        {
                            FixLinkMap(file);
                        }
                        var saved = ctx.DoUploadFile(interceptors, _native, tagId, file, extractEmbedded);
                        savedFiles.Add(saved);
                    }
                    catch (FiberizerLocException exc)
                    {
                        // A failure on one file is logged with its name and zipped size and the
                        // loop continues. Exceptions thrown by SaveChanges after the loop are not
                        // caught here.
                        _applicationLogger.Error(exc, "Cannot upload {@file}", new { file = file.FullName(), size = file.ZippedData.Length });
                        skipped.Add(new SkippedFile(file, exc.Error));
                    }
                    catch (Exception exc)
                    {
                        _applicationLogger.Error(exc, "Cannot upload {@file}", new { file = file.FullName(), size = file.ZippedData.Length });
                        skipped.Add(new SkippedFile(file));
                    }
                }
                ctx.SaveChanges();
                
            }
            // The saved list holds the entities passed to the context, including those added
            // before SaveChanges ran.
            return new Tuple<List<SkippedFile>, List<Entities::File>>(skipped, savedFiles);
            
        }

        /// <summary>
        /// Uploads one file following the mode in uploadSetting. Conflicts throw ConflictException
        /// before SaveChanges, so nothing is stored when they do.
        /// </summary>
        public Entities::File UploadFile(CurrentProject acc, UploadFileModel uploadFileModel, UploadFileSettings uploadSetting)
        {
            // Unsupported extensions are rejected before any work is done.
            if (uploadFileModel.Extension.IsSupportedToUpload() == false)
            {
                throw new FiberizerLocException(FiberizerLocError.InvalidFileType);
            }
            // When analysis is requested, the body of an ExSor file is analyzed by the native
            // component and the analyzed bytes replace the upload.
            if (uploadSetting.Analyze && uploadFileModel.Is(FileType.ModuleExSor))
            {
                byte[] analyzedSorData = _native.Analyze(ZipUtility.Unzip(uploadFileModel.ZippedData), FiberizerShared.Abstract.AnalyzeSettings.FromSor);
                uploadFileModel.ZippedData = ZipUtility.Zip(analyzedSorData);
            }
            if (uploadFileModel.Is(FileType.ModuleLinkMap))
            {
                FixLinkMap(uploadFileModel);
            }
            // Gathers existing names and possible replace targets through a separate context
            // before the upload context opens.
            var uploadFileInfo = GetUploadFileInfo(acc, uploadFileModel, uploadSetting);
            // In Default mode an existing file with the same name and extension is a conflict.
            if (uploadSetting.Mode == UploadFileMode.Default && uploadFileInfo.IsExist)
            {
                throw new ConflictException("file " + uploadFileModel.FullName() + " already exist");
            }
            using (var ctx = new OxDataContext())
            {
                if (uploadSetting.CollectionId.HasValue)
                {
                    ctx.DoGetCollection(acc, uploadSetting.CollectionId.Value);
                }
                var interceptors = ctx.CreateInterceptors(acc);
                // In Replace mode the old file, and the SOR files extracted from it when it is a
                // PDF, are removed in the same context as the new upload.
                if (uploadSetting.Mode == UploadFileMode.Replace && uploadFileInfo.RemoveFileIdsBeforeReplace != null)
                {
                    ctx.DoRemoveFiles(interceptors, acc.AccountId, uploadFileInfo.RemoveFileIdsBeforeReplace);
                }
                // Uploaded with extractEmbedded set, so a PDF can yield SOR files linked through
                // SorToPdf relations.
                var savedFile = ctx.DoUploadFile(interceptors, _native, uploadSetting.CollectionId, uploadFileModel, extractEmbedded: true);

                // Rename gives the new file a name not yet used by files of its type in the target
                // collection or root.
                if (uploadSetting.Mode == UploadFileMode.Rename)
                {
                    savedFile.Name = NewCollectionNameAlgoritm.GenerateNewName(savedFile.Name, uploadFileInfo.GetAlreadyUserNames(savedFile), true);
                }
                if (savedFile.IsPdfAndHaveExtractedSors())
                {
                    // In Default mode, any extracted SOR whose name is already in use among files
                    // of its type makes the whole upload fail.
                    if (uploadSetting.Mode == UploadFileMode.Default)
                    {
                        foreach (FiberizerWeb.Site.DataAccessLayer.Entities.Relation relation in savedFile.RightRelations.Where(x => x.Type == (byte)RelationType.SorToPdf))
                        {
                            if (NewCollectionNameAlgoritm.IsNameUsed(relation.RightFile.Name, uploadFileInfo.GetAlreadyUserNames(relation.RightFile)))
                            {
                                throw new ConflictException("file " + relation.RightFile.FullName() + " already exist");
                            }
                        }
                    }
                    // In Rename and Replace modes the extracted SORs are renamed to free names. In
                    // Replace mode the old names were collected before the removal, so they still
                    // count as used.
                    if (uploadSetting.Mode == UploadFileMode.Rename || uploadSetting.Mode == UploadFileMode.Replace)
                    {
                        foreach (FiberizerWeb.Site.DataAccessLayer.Entities.Relation relation in savedFile.RightRelations.Where(x => x.Type == (byte)RelationType.SorToPdf))
                        {
                            relation.RightFile.Name = NewCollectionNameAlgoritm.GenerateNewName(relation.RightFile.Name, uploadFileInfo.GetAlreadyUserNames(relation.RightFile), true);
                        }
                    }
                }
                // A route is attached only to SOR files; for other file types RouteId is ignored.
                if (uploadSetting.RouteId.HasValue && savedFile is Entities::SorFile)
                {
                    var sorFile = (Entities::SorFile)savedFile;
                    Route route = ctx.DoGetRoute(acc, uploadSetting.RouteId.Value);
                    sorFile.RouteId = route.Id;
                }

                // One SaveChanges stores the removals, the new file, its extracted SORs, the
                // renames and the route link together.
                ctx.SaveChanges();

                return savedFile;
            }
        }

        /// <summary>
        /// Builds the UploadFileInfo that UploadFile uses to detect conflicts, choose new names and
        /// find the files to replace.
        /// </summary>
        private UploadFileInfo GetUploadFileInfo(CurrentProject acc, UploadFileModel uploadFileModel, UploadFileSettings uploadSettings)
        {
            var fileInfo = new UploadFileInfo();

            using (var ctx = new OxDataContext())
            {
                // The name map is built only in Rename mode or for PDF uploads, the cases whose
                // extracted SORs or new names need it; otherwise it stays null.
                if (uploadSettings.Mode == UploadFileMode.Rename || uploadFileModel.Is(FileType.Pdf))
                {
                    var collectionOrRootFiles = ctx.GetCollectionOrRootFilesQuery(acc, uploadSettings.CollectionId);
                    var allFiles = collectionOrRootFiles.AsEnumerable();
                    var collectionOrRootFileNames = allFiles.Select(x => new { x.Name, Extention = x.ToFileType().ToTypeString() }).ToList();
                    // Groups the names by type string. For example, two SOR files named A and B
                    // and one PDF named R give two keys, one listing A and B and one listing R.
                    fileInfo.AlreadyUsedFileNamesMap = collectionOrRootFileNames.ToLookup(x => x.Extention, x => x.Name).ToDictionary(x => x.Key, x => x.ToList());
                }
                // The same name normalization is used for the quick check and for the detailed
                // lookup.
                var fileName = ODataInterceptorRules.NormalizeFileName(uploadFileModel.Name);
                // The cheap SQL count matches on name only, not on extension. When it finds
                // nothing, the method returns early with IsExist false and
                // RemoveFileIdsBeforeReplace null.
                if (FileExistsApproximately(acc.AccountId, uploadSettings.CollectionId, fileName) == false)
                {
                    return fileInfo;
                }
                // The detailed lookup also matches the extension and ignores case.
                var file = ctx.GetFileByName(acc, uploadSettings.CollectionId, fileName, uploadFileModel.Extension, caseInsensitive: true);
                fileInfo.IsExist = file != null;
                if (fileInfo.IsExist && uploadSettings.Mode == UploadFileMode.Replace)
                {
                    fileInfo.RemoveFileIdsBeforeReplace = new List<Guid>() { file.Id };
                    if (file.IsPdfAndHaveExtractedSors())
                    {
                        // For a PDF being replaced, the SORs extracted from it are queued for
                        // removal along with it.
                        IEnumerable<Guid> sorFileIds = file.RightRelations.Where(x => x.Type == (byte)RelationType.SorToPdf).Select(x => x.RightFile.Id);
                        fileInfo.RemoveFileIdsBeforeReplace.AddRange(sorFileIds);
                    }
                }
            }
            return fileInfo;
        }

        /// <summary>
        /// Counts files with exactly this name under the collection, or at the root when
        /// collectionId is null.
        /// </summary>
        private bool FileExistsApproximately(Guid accountId, Guid? collectionId, string fileName)
        {
            using (var conn = _dapperContext.CreateSqlConnection())
            {
                // A null collection must be tested with IS NULL, because = NULL never matches in
                // SQL. The collectionId parameter is still supplied in both cases.
                return SqlMapper.ExecuteScalar<int>(conn, "SELECT count(1) FROM [file_Files] "
                    + " WHERE ([AccountId] = @accountId)"
                    + " AND ([ParentTagId] " + (collectionId == null ? "IS NULL" : "= @collectionId")
                    + ") AND ([Name] = @fileName)",
                    new { accountId, collectionId, fileName}) > 0;
            }
        }

        /// <summary>
        /// Changes only the name and/or parent of a file. The UPDATE touches only the properties
        /// the patch includes.
        /// </summary>
        public Entities::File PatchFile(CurrentProject acc, Guid fileId, PatchFile patch)
        {
            using (var ctx = new OxDataContext())
            {
                // With change detection off, the properties are flagged as modified by hand below;
                // otherwise SaveChanges would not see the new values.
                ctx.Configuration.AutoDetectChangesEnabled = false;
                ctx.Configuration.ValidateOnSaveEnabled = false;
                // The body is not loaded, since neither patched column needs it.
                var file = ctx.DoGetFile(acc, fileId, includeFileBody: false, includeCollection: false);
                var dbEntry = ctx.Entry(file);
                if (patch.IncludeName)
                {
                    file.Name = patch.Name;
                    dbEntry.Property(p => p.Name).IsModified = true;
                }
                if (patch.IncludeParentId)
                {
                    // A null ParentId moves the file to the root. Otherwise the target collection
                    // is loaded in the account and its Id is stored.
                    file.ParentTagId = patch.ParentId == null ? default(Guid?) : ctx.DoGetCollection(acc, patch.ParentId.Value).Id;
                    dbEntry.Property(p => p.ParentTagId).IsModified = true;
                }
                ctx.SaveChanges();
                return file;
            }
        }

        /// <summary>
        /// Previews an analysis without saving anything: it applies the changeset to the stored
        /// SOR, runs the native analysis and returns the result as a changeset.
        /// </summary>
        public string GetAnalyzedChangeset(CurrentProject acc, Guid sorId, string changeSet, FiberizerShared.Abstract.AnalyzeSettings settings)
        {
            var sourceFile = GetFile(acc, sorId, includeFileBody: true);
            var sourceData = sourceFile.GetUnzippedData().ToSorData();
            sourceData.UpdateWithChangeSet(changeSet);
            var content = sourceData.ToBytes();
            var analyzed = _native.Analyze(content, settings);
            var sorData = analyzed.ToSorData().ToFiberizerModel();
            var result = sorData.ToChangeSet();
            return result;
        }

        /// <summary>
        /// Runs the native analysis on each selected SOR file and stores the analyzed bodies with
        /// one SaveChanges. Selected files that are not SOR files are skipped without error.
        /// </summary>
        public void AnalyzeFiles(CurrentProject acc, List<Guid> shouldBeSorFileIds, FiberizerShared.Abstract.AnalyzeSettings settings)
        {
            using (var ctx = new OxDataContext())
            {
                var files = ctx.DoGetSelectedFiles(acc, shouldBeSorFileIds, null, true, false);
                foreach (var file in files)
                {
                    if (file is Entities::SorFile)
                    {
                        byte[] unzippedData = file.GetUnzippedData();
                        byte[] analyzed = _native.Analyze(unzippedData, settings);
                        file.SetUnzippedData(analyzed);
                    }
                }
                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// Applies a changeset to a stored SOR, recalculates it and saves the result within a
        /// transaction. The calculation result is returned to the caller.
        /// </summary>
        public SorCalculateData ApplyChangeset(CurrentProject acc, Guid sorId, string changeset)
        {
            if (changeset == null) throw new ArgumentNullException(nameof(changeset));
            using (var ctx = new OxDataContext())
            {
                using (var tran = ctx.Database.BeginTransaction())
                {
                    // A missing id and a file that is not a SOR both end in the same
                    // ArgumentException.
                    var sorFile = ctx.DoGetFile(acc, sorId, includeFileBody: true) as Entities::SorFile;
                    if (sorFile == null) throw new ArgumentException("There is no SOR file with the provided GUID");
                    var sorData = sorFile.GetUnzippedData().ToSorData();
                    sorData.UpdateWithChangeSet(changeset);

                    // The calculation runs on the bytes that already include the changeset.
                    SorCalculateData result = _native.SorCalculate(sorData.ToBytes());
                    // The recalculated optical return loss is written into the key events before
                    // re-serializing, so the stored body carries it.
                    sorData.KeyEvents.OpticalReturnLoss = result.Orl;

                    sorFile.SetUnzippedData(sorData.ToBytes());
                    ctx.SaveChanges();
                    tran.Commit();
                    return result;
                }
            }
        }

        /// <summary>
        /// Replaces the file's UI parameter string; the body is loaded as well, through
        /// includeFileBody.
        /// </summary>
        public void UpdateFileUiParameters(CurrentProject acc, Guid fileId, string uiParameters)
        {
            using (var ctx = new OxDataContext())
            {
                var file = ctx.DoGetFile(acc, fileId, includeFileBody: true);
                file.UiParameters = uiParameters;
                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// Reports the fields that every selected SOR has in common. A field equal in all files
        /// gets that value; any difference makes it null. For example, Job values J1, J1, J2 give
        /// Job null. fileIds must select at least one SOR, because First throws on an empty list.
        /// </summary>
        public ApiSorCommonProperties GetSorCommonProperties(CurrentProject acc, List<Guid> fileIds)
        {
            List<Entities::SorFile> sorFiles;
            using (var ctx = new OxDataContext())
            {
                sorFiles = ctx.DoGetSelectedSorFiles(acc, fileIds, null, includeBody: true, includeCollection: false);

                // The first file is the reference that all the others are compared with.
                var firstSorOtdrData = sorFiles.First().GetUnzippedData().ToSorData();
                var firstSorData = firstSorOtdrData.ToFiberizerModel();
                // With a single file, the comparison lists are empty and All returns true, so
                // every field is taken from that file.
                var selectedSorOtdrData = sorFiles.Skip(1).Select(x => x.GetUnzippedData().ToSorData()).ToList();
                var selectedSorData = selectedSorOtdrData.Select(x => x.ToFiberizerModel()).ToList();

                // Enum fields below are compared as values and returned as strings by ToString,
                // which ApplyChangesetToOtdrData parses back with Enum.Parse.
                bool existJobInAll = selectedSorOtdrData.All(x => x.IitParameters.Job == firstSorOtdrData.IitParameters.Job);
                bool existCableInAll = selectedSorOtdrData.All(x => x.GeneralParameters.CableId == firstSorOtdrData.GeneralParameters.CableId);

                bool existFiberInAll = selectedSorOtdrData.All(x => x.GeneralParameters.FiberId == firstSorOtdrData.GeneralParameters.FiberId);
                bool existTraceInAll = selectedSorOtdrData.All(x => x.IitParameters.Group == firstSorOtdrData.IitParameters.Group);

                bool existFiberTypeInAll = selectedSorOtdrData.All(x => x.GeneralParameters.FiberType == firstSorOtdrData.GeneralParameters.FiberType);
                bool existOriginatingLocationInAll = selectedSorOtdrData.All(x => x.GeneralParameters.OriginatingLocation == firstSorOtdrData.GeneralParameters.OriginatingLocation);
                bool existTerminatingLocationInAll = selectedSorOtdrData.All(x => x.GeneralParameters.TerminatingLocation == firstSorOtdrData.GeneralParameters.TerminatingLocation);
                bool existFiberStatusInAll = selectedSorOtdrData.All(x => x.GeneralParameters.LineStatus == firstSorOtdrData.GeneralParameters.LineStatus);

                bool existTraceTypeInAll = selectedSorOtdrData.All(x => x.FixedParameters.TraceType == firstSorOtdrData.FixedParameters.TraceType);
                bool existCableCodeInAll = selectedSorOtdrData.All(x => x.GeneralParameters.CableCode == firstSorOtdrData.GeneralParameters.CableCode);
                bool existOperatorInAll = selectedSorOtdrData.All(x => x.GeneralParameters.Operator == firstSorOtdrData.GeneralParameters.Operator);
                bool existCommentInAll = selectedSorOtdrData.All(x => x.GeneralParameters.Comment == firstSorOtdrData.GeneralParameters.Comment);

                bool existEventLossThresholdInAll = selectedSorOtdrData.All(x => x.FixedParameters.EventLossThreshold == firstSorOtdrData.FixedParameters.EventLossThreshold);
                bool existReflectanceThresholdInAll = selectedSorOtdrData.All(x => x.FixedParameters.ReflectanceThreshold == firstSorOtdrData.FixedParameters.ReflectanceThreshold);
                bool existEndOfFiberThresholdInAll = selectedSorOtdrData.All(x => x.FixedParameters.EndOfFiberThreshold == firstSorOtdrData.FixedParameters.EndOfFiberThreshold);
                bool existRefractionIndexInAll = selectedSorOtdrData.All(x => x.FixedParameters.RefractionIndex == firstSorOtdrData.FixedParameters.RefractionIndex);
                bool existBackscatterCoefficientInAll = selectedSorOtdrData.All(x => x.FixedParameters.BackscatterCoefficient == firstSorOtdrData.FixedParameters.BackscatterCoefficient);

                bool existSpanBeginIncludesEventLossInAll = selectedSorOtdrData.All(x => x.IitParameters.SpanBeginIncludesEventLoss == firstSorOtdrData.IitParameters.SpanBeginIncludesEventLoss);
                bool existSpanEndIncludesEventLossInAll = selectedSorOtdrData.All(x => x.IitParameters.SpanEndIncludesEventLoss == firstSorOtdrData.IitParameters.SpanEndIncludesEventLoss);

                var result = new ApiSorCommonProperties()
                {
                    Job = existJobInAll ? firstSorOtdrData.IitParameters.Job : null,
                    Cable = existCableInAll ? firstSorOtdrData.GeneralParameters.CableId : null,
                    Fiber = existFiberInAll ? firstSorOtdrData.GeneralParameters.FiberId : null,
                    Trace = existTraceInAll ? firstSorOtdrData.IitParameters.Group : null,
                    FiberType = existFiberTypeInAll ? firstSorOtdrData.GeneralParameters.FiberType.ToString() : null,
                    OriginatingLocation = existOriginatingLocationInAll ? firstSorOtdrData.GeneralParameters.OriginatingLocation : null,
                    TerminatingLocation = existTerminatingLocationInAll ? firstSorOtdrData.GeneralParameters.TerminatingLocation : null,
                    FiberStatus = existFiberStatusInAll ? firstSorOtdrData.GeneralParameters.LineStatus.ToString() : null,
                    TraceType = existTraceTypeInAll ? firstSorOtdrData.FixedParameters.TraceType.ToString() : null,
                    CableCode = existCableCodeInAll ? firstSorOtdrData.GeneralParameters.CableCode : null,
                    Operator = existOperatorInAll ? firstSorOtdrData.GeneralParameters.Operator : null,
                    Comment = existCommentInAll ? firstSorOtdrData.GeneralParameters.Comment : null,

                    EventLossThreshold = existEventLossThresholdInAll ? firstSorOtdrData.FixedParameters.EventLossThreshold : default(double?),
                    ReflectanceThreshold = existReflectanceThresholdInAll ? firstSorOtdrData.FixedParameters.ReflectanceThreshold : default(double?),
                    EndOfFiberThreshold = existEndOfFiberThresholdInAll ? firstSorOtdrData.FixedParameters.EndOfFiberThreshold : default(double?),
                    RefractionIndex = existRefractionIndexInAll ? firstSorOtdrData.FixedParameters.RefractionIndex : default(double?),
                    BackscatterCoefficient = existBackscatterCoefficientInAll ? firstSorOtdrData.FixedParameters.BackscatterCoefficient : default(double?),

                    SpanBeginIncludesEventLoss = existSpanBeginIncludesEventLossInAll ? firstSorOtdrData.IitParameters.SpanBeginIncludesEventLoss : default(bool?),
                    SpanEndIncludesEventLoss = existSpanEndIncludesEventLossInAll ? firstSorOtdrData.IitParameters.SpanEndIncludesEventLoss : default(bool?)
                };

                //verifying users fields Start
                bool isResultBeginIndexValid = selectedSorData.All(x => x.KeyEvents[x.Span.BeginIndex].MergedEventIndex == firstSorData.KeyEvents[firstSorData.Span.BeginIndex].MergedEventIndex);
                // End positions are compared after ReverseIndex is applied with each file's own
                // merged-event count, so files with different numbers of merged events are
                // compared on that transformed value.
                bool isResultReversedEndIndexValid = selectedSorData.All(x => x.Span.ReverseIndex(x.KeyEvents[x.Span.EndIndex].MergedEventIndex, x.KeyEvents.ToMergedEvents().Count) == firstSorData.Span.ReverseIndex(
                    firstSorData.KeyEvents[firstSorData.Span.EndIndex].MergedEventIndex, firstSorData.KeyEvents.ToMergedEvents().Count));
                // The smallest merged-event count over all selected files, the first one included.
                int resultMinMergedEventLength = new List<SorData>(selectedSorData) { firstSorData }.Min(x => x.KeyEvents.ToMergedEvents().Count);
                //verifying users fields End

                if (isResultBeginIndexValid) result.MergedEventBeginIndex = firstSorData.KeyEvents[firstSorData.Span.BeginIndex].MergedEventIndex;
                // Span positions are set only when all files agree; otherwise they are left unset
                // and SetSorCommonProperties keeps each file's own span.
                if (isResultReversedEndIndexValid) result.MergedEventReversedEndIndex = firstSorData.Span.ReverseIndex(firstSorData.KeyEvents[firstSorData.Span.EndIndex].MergedEventIndex, firstSorData.KeyEvents.ToMergedEvents().Count);
                result.MinMergedEventsLength = resultMinMergedEventLength;

                return result;
            }
        }

        /// <summary>
        /// Writes the non-null fields of changeset into every selected SOR, then saves each file
        /// through UpdateFileBody in its own context. If a file fails partway, the files before it
        /// are already saved.
        /// </summary>
        public void SetSorCommonProperties(CurrentProject acc, List<Guid> sorIds, ApiSorCommonProperties changeset)
        {
            List<Entities::SorFile> sorFiles = null;
            using (var ctx = new OxDataContext())
            {
                // The files are read in a context that is disposed at once; they are changed in
                // memory and saved one by one below.
                sorFiles = ctx.DoGetSelectedSorFiles(acc, sorIds, null, includeBody: true, includeCollection: false);
            }
            foreach (var sorFile in sorFiles)
            {
                OtdrDataKnownBlocks data = sorFile.GetUnzippedData().ToSorData();

                // Header fields are changed on the parsed data first, so the model built next
                // already contains them.
                ApplyChangesetToOtdrData(data, changeset);

                // Span changes need the model's merged events, so they are applied after the
                // conversion and the bytes are taken from the model.
                SorData firstSorData = data.ToFiberizerModel();
                ApplyChangesetToSorData(firstSorData, changeset);

                byte[] bytes = firstSorData.ToBytes();
                sorFile.SetUnzippedData(bytes);
                // SetUnzippedData re-zips the body in memory, and GetData hands those zipped bytes
                // to UpdateFileBody, which stores them.
                UpdateFileBody(acc, sorFile.Id, sorFile.GetData());
            }
        }

        /// <summary>
        /// Returns the given ids sorted by querySettings. Ids that do not exist or belong to
        /// another account are dropped, so the result can be shorter than the input.
        /// </summary>
        public Guid[] OrderFileIds(CurrentProject acc, Guid[] fileIds, FileQuerySettings querySettings)
        {
            using (var ctx = new OxDataContext())
            {
                var accountId = acc.AccountId;
                var query = ctx.Files.Where(x => x.AccountId == accountId)
                    .Where(x => fileIds.Contains(x.Id))
                    .WithFileQuerySettings(querySettings)
                    .Select(f => f.Id);
                return query.ToArray();
            }

        }

        /// <summary>
        /// Null or empty-valued fields mean "leave as is". This matches GetSorCommonProperties,
        /// where a field that differs between files comes back null, so sending that result back
        /// does not overwrite differing values.
        /// </summary>
        private static void ApplyChangesetToOtdrData(OtdrDataKnownBlocks otdrData, ApiSorCommonProperties changeset)
        {
            if (changeset.Job != null) otdrData.IitParameters.Job = changeset.Job;
            if (changeset.Cable != null) otdrData.GeneralParameters.CableId = changeset.Cable;
            if (changeset.Fiber != null) otdrData.GeneralParameters.FiberId = changeset.Fiber;
            if (changeset.Trace != null) otdrData.IitParameters.Group = changeset.Trace;
            // Enum.Parse is case-sensitive and throws ArgumentException for a name that is not in
            // the enum.
            if (changeset.FiberType != null) otdrData.GeneralParameters.FiberType = (FiberType)Enum.Parse(typeof(FiberType), changeset.FiberType);
            if (changeset.OriginatingLocation != null) otdrData.GeneralParameters.OriginatingLocation = changeset.OriginatingLocation;
            if (changeset.TerminatingLocation != null) otdrData.GeneralParameters.TerminatingLocation = changeset.TerminatingLocation;
            if (changeset.FiberStatus != null) otdrData.GeneralParameters.LineStatus = (LineStatus)Enum.Parse(typeof(LineStatus), changeset.FiberStatus);
            if (changeset.TraceType != null) otdrData.FixedParameters.TraceType = (TraceType)Enum.Parse(typeof(TraceType), changeset.TraceType);
            if (changeset.CableCode != null) otdrData.GeneralParameters.CableCode = changeset.CableCode;
            if (changeset.Operator != null) otdrData.GeneralParameters.Operator = changeset.Operator;
            if (changeset.Comment != null) otdrData.GeneralParameters.Comment = changeset.Comment;

            if (changeset.EventLossThreshold.HasValue) otdrData.FixedParameters.EventLossThreshold = changeset.EventLossThreshold.Value;
            if (changeset.ReflectanceThreshold.HasValue) otdrData.FixedParameters.ReflectanceThreshold = changeset.ReflectanceThreshold.Value;
            if (changeset.EndOfFiberThreshold.HasValue) otdrData.FixedParameters.EndOfFiberThreshold = changeset.EndOfFiberThreshold.Value;
            if (changeset.RefractionIndex.HasValue) otdrData.FixedParameters.RefractionIndex = changeset.RefractionIndex.Value;
            if (changeset.BackscatterCoefficient.HasValue) otdrData.FixedParameters.BackscatterCoefficient = changeset.BackscatterCoefficient.Value;

            if (changeset.SpanBeginIncludesEventLoss.HasValue) otdrData.IitParameters.SpanBeginIncludesEventLoss = changeset.SpanBeginIncludesEventLoss.Value;
            if (changeset.SpanEndIncludesEventLoss.HasValue) otdrData.IitParameters.SpanEndIncludesEventLoss = changeset.SpanEndIncludesEventLoss.Value;
        }

        /// <summary>
        /// Moves the span begin and end to the merged events the changeset names; an index with no
        /// matching event leaves that end unchanged.
        /// </summary>
        private static void ApplyChangesetToSorData(SorData sorData, ApiSorCommonProperties changeset)
        {
            // Each merged event is a group of key events; its first entry carries the merged index
            // and the key event index used for the span.
            var mergedEvents = sorData.KeyEvents.ToMergedEvents();
            if (changeset.MergedEventBeginIndex.HasValue)
            {
                var beginEvent = mergedEvents.FirstOrDefault(x => x[0].MergedEventIndex == changeset.MergedEventBeginIndex);
                if (beginEvent != null)
                {
                    sorData.Span.SetBeginIndexWithOffset(beginEvent[0].Index);
                }
            }
            if (changeset.MergedEventReversedEndIndex.HasValue)
            {
                // The reversed end index is turned back with this file's own merged-event count,
                // so the same value can land on a different event in files of different lengths.
                var endEvent = mergedEvents.FirstOrDefault(x => x[0].MergedEventIndex == sorData.Span.ReverseIndex(changeset.MergedEventReversedEndIndex.Value, mergedEvents.Count));
                if (endEvent != null)
                {
                    sorData.Span.EndIndex = endEvent[0].Index;
                }
            }
        }

        /// <summary>
        /// Result of GetUploadFileInfo, used by UploadFile for conflict checks, renaming and
        /// replacement.
        /// </summary>
        internal class UploadFileInfo
        {
            /// <summary>
            /// Names already used in the target collection or root, keyed by file type string; null
            /// unless the upload was a rename or a PDF.
            /// </summary>
            public Dictionary<string, List<string>> AlreadyUsedFileNamesMap { get; set; }

            /// <summary>
            /// Ids to delete before a Replace upload: the existing file, plus its extracted SORs
            /// when it is a PDF; null when nothing matched.
            /// </summary>
            public List<Guid> RemoveFileIdsBeforeReplace { get; set; }

            /// <summary>
            /// True only when the case-insensitive lookup found a file with the same name and
            /// extension.
            /// </summary>
            public bool IsExist { get; set; }

            /// <summary>
            /// Returns the live list for the file's type, creating an empty one if needed, so
            /// callers see names added to it by earlier calls. It requires AlreadyUsedFileNamesMap
            /// to be filled.
            /// </summary>
            public List<string> GetAlreadyUserNames(Entities::File file)
            {
                var typeString = file.ToFileType().ToTypeString();
                if (!AlreadyUsedFileNamesMap.ContainsKey(typeString))
                {
                    AlreadyUsedFileNamesMap[typeString] = new List<string>();
                }
                return AlreadyUsedFileNamesMap[typeString];
            }
        }
    }
}
