/*
 * Extension methods over OxDataContext that look up, create, upload and remove account-owned
 * files, collections, routes, devices, filters and report templates. Lookups follow one pattern:
 * an account-scoped query is built, optional Include or AsNoTracking steps are added, and a
 * single-item miss or a count mismatch raises NotFoundIdException. Writes hand new or doomed
 * entities to ODataInterceptors before they are added to or removed from the context. Apart from
 * GetOrCreateUserSettings and DoRemoveFiles, persisting is left to the caller's SaveChanges. User
 * settings saved in an older shape are merged with defaults when they are read.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Threading.Tasks;
using System.Xml.Linq;
using FiberizerApi.DAL.Models.FileType;
using FiberizerShared;
using FiberizerShared.Abstract;
using FiberizerWeb.Site.DataAccessLayer.Context;
using FiberizerWeb.Site.DataAccessLayer.Entities;
using System.Linq;
using FiberizerApi.DAL.Entities.UserNetwork;
using FiberizerApi.DAL.Entities.UserNetwork2;
using Fiberizer.Dal.Models;
using FiberizerReport;
using static FiberizerReport.ReportGenerator;
using ZetaLongPaths;
using Fiberizer.Dal.Utils;
using FiberizerApi.Shared.Models;

namespace Fiberizer.Dal
{

    public static class DataServiceExtensions
    {


        /// <summary>
        /// Only the account id is taken from the project; the interceptors share this same context
        /// instance.
        /// </summary>
        public static ODataInterceptors CreateInterceptors(this OxDataContext ctx, CurrentProject acc)
        {
            return new ODataInterceptors(acc.AccountId, ctx);
        }

        /// <summary>
        /// Nothing is returned. The point is to materialize the relations touching the given files,
        /// and the files on their far side, into the context, so the files' relation navigation
        /// properties are fixed up by the change tracker without lazy loading.
        /// </summary>
        public static void LoadRelationsAndAdditionalFiles(this OxDataContext ctx, List<File> files)
        {
            var fileIds = files.Select(x => x.Id).ToList();
            var relations = ctx.Relations.Where(x => fileIds.Contains(x.RightFileId) || fileIds.Contains(x.LeftFileId)).ToList();
            // These are deferred queries over the relations already in memory. Union removes
            // duplicates, and Except drops files the caller already holds, so only missing files
            // are queried.
            var leftFieIds = relations.Select(x => x.LeftFileId);
            var rightFieIds = relations.Select(x => x.RightFileId);
            var allRelatedFieIds = leftFieIds.Union(rightFieIds);
            var unloadedFileIds = allRelatedFieIds.Except(fileIds);
            // The result is discarded on purpose: tracking the loaded files is enough for the
            // fix-up.
            ctx.Files.Where(x => unloadedFileIds.Contains(x.Id)).ToList();
        }

        /// <summary>
        /// Single-item lookups below all follow the same shape. SingleOrDefault yields null on a
        /// miss, which becomes NotFoundIdException naming the argument, and LINQ raises
        /// InvalidOperationException if the query matches more than one row.
        /// </summary>
        public static NetRoute DoGetNetRoute(this OxDataContext ctx, CurrentProject acc, Guid routeId)
        {
            var route = ctx.GetNetRoutesQuery(acc).SingleOrDefault(x => x.Id == routeId);
            if (route == null) throw new NotFoundIdException("routeId");
            return route;
        }

        public static Route DoGetRoute(this OxDataContext ctx, CurrentProject acc, Guid routeId, bool includeCollections = false, bool includeRtuConnections = false)
        {
            var route = ctx.GetRoutesQuery(acc, includeCollections, includeRtuConnections).SingleOrDefault(x => x.Id == routeId);
            if (route == null) throw new NotFoundIdException("routeId");
            return route;
        }

        public static Otdr DoGetOtdr(this OxDataContext ctx, CurrentProject acc, Guid otdrId)
        {
            var otdr = ctx.GetOtdrsQuery(acc).SingleOrDefault(x => x.Id == otdrId);
            if (otdr == null) throw new NotFoundIdException("otdrId");
            return otdr;
        }

        public static Rtu DoGetRtu(this OxDataContext ctx, CurrentProject acc, Guid rtuId, bool includeConnections, bool includePorts)
        {
            var rtu = ctx.GetRtusQuery(acc, includeConnections, includePorts).SingleOrDefault(x => x.Id == rtuId);
            if (rtu == null) throw new NotFoundIdException("rtuId");
            return rtu;
        }

        public static FiberType DoGetFiberType(this OxDataContext ctx, CurrentProject acc, Guid fiberTypeId)
        {
            var fiberType = ctx.GetFiberTypesQuery(acc).SingleOrDefault(x => x.Id == fiberTypeId);
            if (fiberType == null) throw new NotFoundIdException("fiberType");
            return fiberType;
        }

        public static Tag DoGetCollection(this OxDataContext ctx, CurrentProject acc, Guid collectionId, bool includeChildTags = false, bool includeChildFiles = false, bool isReadonly = false)
        {
            // With isReadonly the returned tag and its included children are not change-tracked,
            // so edits to them are not saved by SaveChanges.
            var query = isReadonly ? ctx.GetCollectionsQuery(acc).AsNoTracking() : ctx.GetCollectionsQuery(acc);
            if (includeChildTags)
            {
                query = query.Include(x => x.ChildTags);
            }
            if (includeChildFiles)
            {
                query = query.Include(x => x.ChildFiles);
            }
            var col = query.SingleOrDefault(x => x.Id == collectionId);
            if (col == null) throw new NotFoundIdException("collectionId");
            return col;
        }

        public static Tag TryDoGetCollectionByName(this OxDataContext ctx, CurrentProject acc, Guid? parentId,
            string name)
        {
            // Comparison is case-insensitive through ToUpper on both sides. The method returns
            // null when nothing matches, but throws if two siblings differ only in letter case.
            return ctx.GetCollectionsQuery(acc).Where(x => x.ParentTag_Id == parentId)
                .SingleOrDefault(x => x.Name.ToUpper() == name.ToUpper());
        }

        public static List<Tag> DoGetSelectedTags(this OxDataContext ctx, CurrentProject acc,
            List<Guid> collectionIds)
        {
            // The check compares counts only, so it passes only when the query returns exactly one
            // row per entry in collectionIds. For example, repeating an id in the list gives more
            // ids than rows and throws.
            var selectedCollections = ctx.GetSelectedTagQuery(acc, collectionIds);
            // Count() and ToList() each run the query, so two round trips are made.
            if (selectedCollections.Count() != collectionIds.Count)
                throw new NotFoundIdException("some collections not found");

            return selectedCollections.ToList();
        }

        public static void DoCheckSelectedCollection(this OxDataContext ctx, CurrentProject acc,
            List<Guid> collectionIds)
        {
            // Used only for its exception; the loaded tags are dropped.
            DoGetSelectedTags(ctx, acc, collectionIds);
        }

        public static Filter DoGetFilter(this OxDataContext ctx, CurrentProject acc, Guid filterId)
        {
            var filter = ctx.GetFiltersQuery(acc).SingleOrDefault(x => x.Id == filterId);
            if (filter == null) throw new NotFoundIdException("filterId");
            return filter;
        }

        public static RouteTag DoGetRouteCollection(this OxDataContext ctx, CurrentProject acc, Guid collectionId)
        {
            var col = ctx.GetRouteCollectionsQuery(acc).SingleOrDefault(x => x.Id == collectionId);
            if (col == null) throw new NotFoundIdException("collectionId");
            return col;
        }

        public static List<SorFile> DoGetSelectedSorFiles(this OxDataContext ctx, CurrentProject acc,
            List<Guid> sorFileIds, FileTypeFilter fileTypeFilter = null, bool includeBody = false, bool includeRightRelations = false, bool includeCollection = false)
        {
            // The generic selection already throws on a missing id. Here every returned file must
            // also be a SorFile, so a request for 3 ids that resolves to 2 sor files and 1 pdf
            // throws even though all three exist.
            var selectedFiles = ctx.DoGetSelectedFiles(acc, sorFileIds, fileTypeFilter, includeBody, includeRightRelations, includeCollection);

            var selectedSorFiles = selectedFiles.OfType<SorFile>().ToList();
            if (selectedSorFiles.Count != selectedFiles.Count)
                throw new NotFoundIdException("only sor files are supported");

            return selectedSorFiles;
        }


        public static List<OpticalTesterFile> DoGetSelectedOltsFiles(this OxDataContext ctx, CurrentProject acc,
            List<Guid> oltsFileIds, FileTypeFilter fileTypeFilter = null, bool includeBody = false, bool includeRightRelations = false)
        {
            var selectedFiles = ctx.DoGetSelectedFiles(acc, oltsFileIds, fileTypeFilter, includeBody, includeRightRelations);

            // The same subtype check as for sor files, applied to OpticalTesterFile.
            var selectedOltsFiles = selectedFiles.OfType<OpticalTesterFile>().ToList();
            if (selectedOltsFiles.Count != selectedFiles.Count)
                throw new NotFoundIdException("only olts files are supported");

            return selectedOltsFiles;
        }

        /// <summary>
        /// Проверяем что все id файлов вернулись
        /// </summary>
        public static void DoCheckSelectedFileIds(this OxDataContext ctx, CurrentProject acc, List<Guid> fileIds, FileTypeFilter fileTypeFilter = null)
        {
            // Only a COUNT is executed, so no file rows are loaded. The same count rule as the
            // other selections applies.
            var selectedFilesCount = ctx.GetSelectedFilesQuery(acc, fileIds, new FileQuerySettings(fileTypeFilter)).Count();
            if (selectedFilesCount != fileIds.Count)
                throw new NotFoundIdException("some files not found");
        }

        public static List<File> DoGetSelectedFiles(this OxDataContext ctx, CurrentProject acc, List<Guid> fileIds,
            FileTypeFilter fileTypeFilter = null, bool includeBody = false, bool includeRightRelations = false, bool includeCollection = false, bool isReadonly = false)
        {
            // Each optional step composes onto the query before the single ToList, so the chosen
            // includes and no-tracking all land in one database call.
            var files = ctx.GetSelectedFilesQuery(acc, fileIds, new FileQuerySettings(fileTypeFilter));
            if (includeCollection)
                files = files.Include(x => x.ParentTag);
            if (isReadonly)
                files = files.AsNoTracking();
            if (includeBody)
                files = files.Include(x => x.FileBody);

            if (includeRightRelations)
                files = files.Include(x => x.RightRelations);

            var selectedFiles = files.ToList();
            // A count mismatch covers ids that do not exist, ids of other accounts if the base
            // query excludes them, and ids removed by fileTypeFilter.
            if (selectedFiles.Count != fileIds.Count)
                throw new NotFoundIdException("some files not found");

            return selectedFiles;
        }

        public static List<Tag> DoGetAllCollectionsWithChildTags(this OxDataContext ctx, CurrentProject acc, string orderString = null)
        {
            // Delegates to the overload keyed by account id, so both forms share one query.
            return ctx.DoGetAllCollectionsWithChildTags(acc.AccountId, orderString);
        }
        public static List<Tag> DoGetAllCollectionsWithChildTags(this OxDataContext ctx, Guid accountId, string orderString = null)
        {
            return ctx.GetCollectionsQuery(accountId, orderString).ToList();
        }

        public static UserSetting GetOrCreateUserSettings(this OxDataContext ctx, Guid userId)
        {
            // A missing row is created at once with default data and saved immediately, so the
            // returned entity already exists in the database.
            var userSettings = ctx.UserSettings.SingleOrDefault(x => x.User.UserId == userId);
            if (userSettings == null)
            {
                userSettings = new UserSetting
                {
                    Id = Guid.NewGuid(),
                    Data = new UserSettingsData(true),
                    User = ctx.Users.Single(x => x.UserId == userId)
                };
                ctx.UserSettings.Add(userSettings);
                ctx.SaveChanges();
                return userSettings;
            }
            // Settings with no OltsThresholds are treated as stored in an older shape and merged
            // with defaults. The merged data is only assigned here, and SaveChanges is not called
            // on this path.
            if (userSettings.Data.OltsThresholds == null)//миграция
            {
                userSettings.Data = DataServiceExtensions.MergeWithDefault(userSettings);
            }
            return userSettings;
        }

        /// <summary>
        /// Builds a fresh default UserSettingsData and copies over only the properties that appear
        /// as elements under the root of the stored DataXml. Properties missing from the XML keep
        /// their defaults, and XML elements with no matching property are skipped.
        /// </summary>
        public static UserSettingsData MergeWithDefault(UserSetting userSettings)
        {
            var newData = new UserSettingsData(true);
            var propInfo = typeof(UserSettingsData);
            var dictNames = new[] { "OltsThresholds", "PassFailOtdrThresholds" };
            // XDocument.Parse throws XmlException on malformed XML.
            var xml = XDocument.Parse(userSettings.DataXml);
            foreach (var xElement in xml.Root.Elements())
            {
                var prop = propInfo.GetProperty(xElement.Name.LocalName);
                if (prop == null) continue;

                if (!dictNames.Contains(prop.Name))
                {
                    //простая замена
                    var val = prop.GetValue(userSettings.Data, null);
                    prop.SetValue(newData, val, null);
                    continue;
                }

                //словарь обновляем элементы, чтобы дефолтные значения остались для новых ключей
                var oldDict = (System.Collections.IDictionary)prop.GetValue(userSettings.Data, null);
                var newDict =(System.Collections.IDictionary)prop.GetValue(newData, null);
                // Stored keys overwrite default ones and defaults stay for keys never stored. For
                // example, defaults {A:1,B:2,C:3} merged with stored {A:9,B:8} give {A:9,B:8,C:3}.
                foreach (var key in oldDict.Keys)
                {
                    newDict[key] = oldDict[key];
                }
            }

            return newData;
        }

        /// <summary>
        /// Account scoping is done here by the AccountId condition in the final predicate instead
        /// of an account query helper.
        /// </summary>
        public static File DoGetFile(this OxDataContext ctx, CurrentProject acc, Guid fileId, bool includeFileBody = false, bool  includeCollection = false, bool includeRelations = false,
            FileTypeFilter fileTypeFilter = null)
        {
            var query = ctx.Files.AsQueryable();
            if (includeFileBody)
            {
                query = query.Include(x => x.FileBody);
            }

            if (includeCollection)
            {
                query = query.Include(x => x.ParentTag);
            }

            if (includeRelations)
            {
                // Loads both relation directions together with the file on each relation, so
                // related file objects are usable without further queries.
                query = query
                    .Include(x => x.LeftRelations.Select(y => y.LeftFile))
                    .Include(x => x.RightRelations.Select(y => y.RightFile));
            }
            // The type filter applies before the id lookup, so a file of the wrong type is
            // reported as not found.
            query = query.ApplyFileTypeFilter(fileTypeFilter);
            var file = query.SingleOrDefault(x => x.Id == fileId && x.AccountId == acc.AccountId);
            if (file == null) throw new NotFoundIdException("fileId");
            return file;
        }

        /// <summary>
        /// Unlike the Do methods, a miss returns null instead of throwing. Matching uses account,
        /// parent collection, extension and name, and is case-sensitive unless caseInsensitive
        /// lowers both sides.
        /// </summary>
        public static File GetFileByName(this OxDataContext ctx, CurrentProject acc, Guid? collectionId, string fileName, string fileExt, bool includeRightRelations = false, bool caseInsensitive = false)
        {
            var query = ctx.Files.AsQueryable();
            if (includeRightRelations)
            {
                query = query
                    .Include(x => x.RightRelations.Select(y => y.RightFile));
            }
            var file = query.WithExtension(fileExt).SingleOrDefault(x => x.AccountId == acc.AccountId && x.ParentTagId == collectionId && (caseInsensitive ? x.Name.ToLower() == fileName.ToLower() : x.Name == fileName));
            return file;
        }

        
        public static async Task<List<FileFullName>> DoGetFileNames(this OxDataContext ctx, CurrentProject acc, Guid? collectionId, string extension)
        {
            var accId = acc.AccountId;
            var selectedFilesQuery = ctx.Files.Where(x => x.AccountId == accId).Where(x => x.ParentTagId == collectionId);
            // A null extension lists files of every type in the collection.
            if (extension != null )
            {
                selectedFilesQuery = selectedFilesQuery.WithExtension(extension);
            }
            var list = await selectedFilesQuery.ToListAsync();
            // The mapping runs in memory after ToListAsync, converting each entity to its file
            // type and then to a type string.
            var fileNames = list.Select(x => new FileFullName
            {
                Name = x.Name,
                Extenstion = FileTypeStrExtension.ToTypeString(x.ToFileType())
            }).ToList();
            return fileNames;
        }

        public static DefaultReportTemplate DoGetDefaultReport(this OxDataContext ctx, Guid reportId, bool includeBody = false)
        {
            var queryable = ctx.GetDefaultReportsQuery();
            if (includeBody)
            {
                queryable = queryable.Include(x => x.Body);
            }

            var report = queryable.SingleOrDefault(x => x.Id == reportId);
            if (report == null) throw new NotFoundIdException("reportId");
            return report;
        }


        public static ReportTemplate DoGetReport(this OxDataContext ctx, CurrentProject acc, Guid reportId, bool includeBody = false)
        {
            // Default templates are rejected here before any query; they are read through
            // DoGetDefaultReport.
            if (DefaultReportTemplate.IsDefaultReportId(reportId))
            {
                throw new ArgumentException("Default report template is requested", "reportId");
            }
            
            var queryable = ctx.GetReportsQuery(acc);
            if (includeBody)
            {
                queryable = queryable.Include(x => x.Body);
            }
            
            var report = queryable.SingleOrDefault(x => x.Id == reportId);
            if (report == null) throw new NotFoundIdException("reportId");
            return report;
        }

        public static List<ReportTemplate> DoGetSelectedReportTemplates(this OxDataContext ctx, CurrentProject acc,
            List<Guid> reportIds, bool includeBody = false)
        {
            // Every id is checked before the database is queried, so one default id fails the
            // whole request.
            foreach (var reportId in reportIds)
            {
                if (DefaultReportTemplate.IsDefaultReportId(reportId))
                {
                    throw new ArgumentException("Default report template is requested", "reportId");
                }
            }

            var selectedReports = ctx.GetSelectedReportsQuery(acc, reportIds);
            if (includeBody)
                selectedReports = selectedReports.Include(x => x.Body);

            var selectedReportTemplates = selectedReports.ToList();
            if (selectedReportTemplates.Count != reportIds.Count)
                throw new NotFoundIdException("some report templates not found");

            return selectedReportTemplates;
        }

        public static void DoRemoveFiles(this OxDataContext ctx, ODataInterceptors interceptors, Guid accountId, List<Guid> fileIds)
        {
            // An empty list returns early, so neither the interceptors nor SaveChanges are called.
            if (fileIds.Count == 0) return;


            // Ids are processed in chunks of up to 10, reusing one list. For example, 23 ids run
            // as chunks of 10, 10 and 3, with three interceptor calls, three deletes and three
            // saves.
            var batch = new List<Guid>(10);
            for (int i = 0; i < fileIds.Count; i += 10)
            {
                for (int j = 0; j < 10 && i + j < fileIds.Count; j++)
                {
                    batch.Add(fileIds[i + j]);
                }
                // Interceptors see each chunk before its rows are deleted.
                interceptors.OnDeleteFiles(batch);
                ctx.Files.BatchDelete(x => batch.Contains(x.Id));
                // Clear follows the delete because the delete predicate captures this same list.
                batch.Clear();
                // Saving after each chunk persists whatever the interceptors changed for that
                // chunk before the next chunk starts.
                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// Interceptors are notified first, then the templates are marked Deleted. The removal
        /// takes effect only on the caller's SaveChanges.
        /// </summary>
        public static void DoRemoveReports(this OxDataContext ctx, CurrentProject acc, ODataInterceptors interceprotrs, List<ReportTemplate> reports)
        {

            interceprotrs.OnDeleteReports(reports);
            foreach (var report in reports)
            {
                ctx.ReportTemplates.Remove(report);
            }
        }

        public static File DoUploadFile(this OxDataContext ctx, ODataInterceptors interceptors, INativeFeatures native, Guid? tagId,
            UploadFileModel uploadFileModel, bool extractEmbedded = true)
        {

            // CreateNewFile picks the File subtype from the model's type and throws for
            // unsupported formats before anything is added.
            var file = CreateNewFile(uploadFileModel);
            file.Name = uploadFileModel.Name;
            file.FileBody = new FileBody();
            file.SetData(uploadFileModel.ZippedData);

            // A non-empty client id becomes the key of both the file and its body, so they share
            // one id. An empty Guid leaves both at their defaults.
            if (uploadFileModel.Id != Guid.Empty)
            {
                file.FileBody.Id = uploadFileModel.Id;
                file.Id = uploadFileModel.Id;
            }

            file.ParentTagId = tagId;
            // The interceptor runs before Add, and the pdf check below reads the RightRelations it
            // may fill with embedded sor files.
            interceptors.OnAddFile(file, native, extractEmbedded);
            ctx.Files.Add(file);

            //У всех настоящих pdf (у которых извлечены встроенные sor) загрузить прицепляем к той же директории
            if (file.IsPdfAndHaveExtractedSors())
            {
                // Embedded sor files are put in the same collection as the uploaded pdf.
                foreach (var sourRelation in file.RightRelations.Where(x => x.Type == (int)RelationType.TtPdfEmbedded))
                {
                    sourRelation.RightFile.ParentTagId = tagId;
                }
            }
            
            return file;
        }

        public static bool IsPdfAndHaveExtractedSors(this File file)
        {
            // The null check on RightRelations keeps files with no loaded relations from throwing;
            // they return false.
            if (file is PdfFile && file.RightRelations != null && file.RightRelations.Any(x => x.Type == (int)RelationType.TtPdfEmbedded))
            {
                return true;
            }
            return false;
        }
        
        public static ReportTemplate DoUpdateReport(this OxDataContext ctx, Guid reportTemplateId, UploadFileModel uploadFileModel)
        {
            // Validation runs before the template is loaded, so an invalid upload never touches
            // the stored template.
            var reportInfo = uploadFileModel.GetReportInfoAndValidate();

            // Single throws InvalidOperationException, not NotFoundIdException, for an unknown id.
            // Only the type and body data are replaced, the name stays unchanged, and the caller
            // must save.
            var template = ctx.ReportTemplates.Include(x => x.Body)
                .Single(x => x.Id == reportTemplateId);

            template.TemplateType = (byte)reportInfo.ReportType;
            template.Body.Data = uploadFileModel.ZippedData;
            
            return template;
        }


        public static ReportTemplate DoUploadReport(this OxDataContext ctx, ODataInterceptors interceptors, UploadFileModel uploadFileModel)
        {
            var body = new ReportTemplateBody
            {
                Id = uploadFileModel.Id,
                Data = uploadFileModel.ZippedData
            };

            // Validation runs before the template is handed to interceptors or added to the
            // context, so a rejected upload leaves the context unchanged.
            var reportInfo = uploadFileModel.GetReportInfoAndValidate();
            var reportTemplate = new ReportTemplate
            {
                Name = uploadFileModel.Name,
                Body = body,
                TemplateType = (byte)reportInfo.ReportType
            };

            if (uploadFileModel.Id != Guid.Empty)
            {
                body.Id = uploadFileModel.Id;
                reportTemplate.Id = uploadFileModel.Id;
            }

            interceptors.OnAddReportTemplate(reportTemplate);
            ctx.ReportTemplates.Add(reportTemplate);

            return reportTemplate;
        }

        
        /// <summary>
        /// The upload passes only if it is an Excel file, its unzipped content yields a known
        /// report type, and the format is not flagged unsupported. Each failure throws
        /// ArgumentException.
        /// </summary>
        private static ReportInfo GetReportInfoAndValidate(this UploadFileModel uploadFileModel)
        {
            if (!uploadFileModel.Is(FileType.TtExcel)) throw new ArgumentException("xlsx required");
            var report = ZipUtility.Unzip(uploadFileModel.ZippedData);
            var reportInfo = ReportGenerator.GetReportInfo(report);
            if (reportInfo.ReportType == ApiReportType.Unknown) throw new ArgumentException("unknown report type");
            if (reportInfo.Unsupported) throw new ArgumentException("unsupported old report format");

            return reportInfo;
        }

        private static File CreateNewFile(UploadFileModel discFileModel)
        {
            // Two gates apply: the extension must pass IsSupportedToUpload, and the resolved type
            // must be one of the switch cases. Both failures throw the same localized error.
            if (!discFileModel.Extension.IsSupportedToUpload())
                throw new FiberizerLocException(FiberizerLocError.CannotUploadFileWithUnknownFormat);

            File newFile;
            switch (discFileModel.ToFileType())
            {
                case FileType.TtSor:
                    newFile = new SorFile();
                    break;
                case FileType.TtPdf:
                    newFile = new PdfFile();
                    break;
                case FileType.TtOx:
                    newFile = new OxSchemeFile();
                    break;
                case FileType.TtExcel:
                    newFile = new ExcelFile();
                    break;
                case FileType.TtFiberscope:
                    newFile = new FiberscopeFile();
                    break;
                case FileType.TtOlts:
                    newFile = new OpticalTesterFile();
                    break;
                case FileType.TtMap:
                    newFile = new LinkMapFile();
                    break;
                default:
                    throw new FiberizerLocException(FiberizerLocError.CannotUploadFileWithUnknownFormat);
            }

            newFile.Name = discFileModel.Name;
            return newFile;
        }

        /// <summary>
        /// Files are filtered to the account, so ids of other accounts or unknown ids are silently
        /// dropped. The result can therefore be shorter than the input.
        /// </summary>
        public static List<Guid> GetSorFilesExtendedByRelations(this OxDataContext ctx,
            Guid accountId, IEnumerable<Guid> fileIds)
        {
            // RightRelations must be included because GetRelatedSorFiles reads them for non-sor
            // files.
            var allFiles = ctx.Files.Include(f => f.RightRelations)
                .Where(x => x.AccountId == accountId && fileIds.Contains(x.Id)).AsEnumerable().ToList();
            // Distinct removes overlaps. For example, sor file S1 plus a pdf whose embedded
            // relations point to S1 and S2 gives {S1, S2}.
            var suplementaryFilesIds = allFiles // Все sor файлы + те, которые связаны с выделенными файлами
                .SelectMany(GetRelatedSorFiles)
                .Distinct().ToList();
            return suplementaryFilesIds;
        }

        /// <summary>
        /// A sor file maps to its own id. Other supported types map to the RightFileId of relations
        /// whose type passes a per-type predicate, and any other type maps to nothing. The right
        /// files are not loaded, so only ids are returned.
        /// </summary>
        private static IEnumerable<Guid> GetRelatedSorFiles(File file)
        {
            if (file is SorFile) return new[] { file.Id };
            if (file is BidirFile) return file.RightRelations.Where(relation => relation.Type.ToRelationType().IsBidirSource()).Select(relation => relation.RightFileId);
            if (file is ExcelFile) return file.RightRelations.Where(relation => relation.Type.ToRelationType().IsExcelSource()).Select(relation => relation.RightFileId);
            if (file is PdfFile) return file.RightRelations.Where(relation => relation.Type.ToRelationType().IsPdfEmbeddedOrGenerated()).Select(relation => relation.RightFileId);
            if (file is CompareManyFile) return file.RightRelations.Where(relation => relation.Type.ToRelationType().IsCompareManySource()).Select(relation => relation.RightFileId);
            if (file is OxSchemeFile) return file.RightRelations.Where(relation => relation.Type.ToRelationType().IsSchemeSourceOrGeneratedFromScheme()).Select(relation => relation.RightFileId);
            // For cable instance files, both cable-instance sor relations and generated sor
            // relations count.
            if (file is CableInstanceFile)
                return file.RightRelations.Select(relation => new { relation, relationType = relation.Type.ToRelationType() })
                    .Where(c => c.relationType.IsCableInstanceSor() || c.relationType.IsSorGenerated()).Select(c => c.relation.RightFileId);
            return Enumerable.Empty<Guid>();
        }
    }
}
