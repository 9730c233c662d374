/*
 * Static data-access helpers that open a short-lived OxDataContext per call and work on one
 * account's files, collections, filters, OTDR and RTU records. Export methods load files, write
 * each one as an entry into a SharpZipLib zip held in memory, call Finish and return the bytes;
 * collection export recurses into child tags to build folders. Position lookups build an ordered
 * id query and scan it for one file. The generation methods turn a stored trace or link map into a
 * new scheme file, simulate an OTDR measurement into a new SOR file, or derive suggested
 * measurement settings from a file and an OTDR's per-wavelength parameters.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Fiberizer.Common;
using FiberizerApi.DAL.Entities.UserNetwork;
using FiberizerApi.DAL.Entities.UserNetwork2;
using FiberizerApi.DAL.Models.FileType;
using FiberizerApi.Shared.Models;
using FiberizerApi.Site.Infrastracture;
using FiberizerShared;
using FiberizerShared.Abstract;
using FiberizerShared.Filter;
using FiberizerWeb.Site.DataAccessLayer.Context;
using FiberizerWeb.Site.DataAccessLayer.Entities;
using FiberizerWeb.Site.Services;
using FiberizerWeb.Site.Services.Miscellanea;
using FiberizerWeb.Site.Tools;
using InventoryProj.Common.PCL.Utils;
using Newtonsoft.Json;
using Brasazo.FiberizerModel;
using Brasazo.FiberizerModel.Extensions;
using Brasazo.FiberizerModel.Utils;
using Brasazo.SorExaminer;
using Brasazo.SorExaminer.DomainModel.Sor;
using Brasazo.SorExaminer.OtdrDataFormat;
using SchemeEditorShared.V2;
using SchemeEditorShared.V2.Serialization.Extensions;
using SchemeEditorShared.V2.Util;
using TraceGen;
using File = FiberizerWeb.Site.DataAccessLayer.Entities.File;
using Otdr = TraceGen.Otdr;

namespace Fiberizer.Dal
{
    public static class NotInTheRepository
    {
        /// <summary>
        /// Exports selected files to zip
        /// </summary>
        public static byte[] GetZipStream(Models.CurrentProject acc, List<Guid> fileIds)
        {
            // One eliminator is shared by every file of this export, and all of them are written
            // to the archive root.
            var duplicateEliminator = new Common.DuplicateNameEliminator();
            using (var ms = new MemoryStream())
            {
                using (var zipOutputStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(ms))
                {
                    // Level 9 is SharpZipLib's strongest compression setting.
                    zipOutputStream.SetLevel(9);
                    using (var ctx = new OxDataContext())
                    {
                        // includeBody is true because AddFileToZip reads each file's body through
                        // GetUnzippedData.
                        var allFiles = ctx.DoGetSelectedFiles(acc, fileIds, includeBody: true);
                        foreach (var file in allFiles)
                        {
                            // Files whose type CanSaveFile rejects are skipped inside
                            // AddFileToZip, so the archive may hold fewer entries than fileIds
                            // has.
                            AddFileToZip("", file, duplicateEliminator, zipOutputStream);
                        }
                        // Finish writes the zip central directory; it must run before ms is read,
                        // or the archive is incomplete.
                        zipOutputStream.Finish();
                    }
                }
                // The bytes are taken after the zip stream is disposed, which a MemoryStream still
                // allows.
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Converts events of selected files to csv and exports them to zip
        /// </summary>
        public static byte[] ConvertEverySorFileToCsvAndZip(Models.CurrentProject acc, List<Guid> fileIds)
        {
            var duplicateEliminator = new Common.DuplicateNameEliminator();
            using (var ms = new MemoryStream())
            {
                using (var zipOutputStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(ms))
                {
                    zipOutputStream.SetLevel(9);
                    using (var ctx = new OxDataContext())
                    {
                        var allFiles = ctx.DoGetSelectedFiles(acc, fileIds, includeBody: true);
                        foreach (var file in allFiles)
                        {
                            // Unlike GetZipStream there is no CanSaveFile check here: every
                            // selected file's body goes to the SOR event reader, whatever its
                            // type.
                            var data = file.GetUnzippedData();
                            var csvBytes = data.GetSorEventsAndConvertToCsvBytes();
                            // Each entry goes to the archive root, named from the file name with
                            // .csv appended.
                            AddCsvFileToZip("", file.Name, csvBytes, duplicateEliminator, zipOutputStream);
                        }
                        zipOutputStream.Finish();
                    }
                }
                return ms.ToArray();
            }
        }

        public static byte[] GetCollectionAsZip(Guid accountId, Guid collectionId)
        {
            using (var ms = new MemoryStream())
            {
                using (var zipOutputStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(ms))
                {
                    zipOutputStream.SetLevel(9);
                    using (var ctx = new OxDataContext())
                    {
                        // All collections of the account are loaded once, so the recursive export
                        // finds child tags in memory instead of querying them per level.
                        var allCollections = ctx.DoGetAllCollectionsWithChildTags(accountId).ToList();
                        // An empty parent folder makes the chosen collection's name the top folder
                        // of the archive.
                        ctx.AddCollectionToZip(string.Empty, zipOutputStream, collectionId, allCollections);
                        zipOutputStream.Finish();
                    }
                }

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Exports collection and its child tags</summary>
        public static void AddCollectionToZip(this OxDataContext ctx, string parentFolder, ICSharpCode.SharpZipLib.Zip.ZipOutputStream zipOutputStream,
            Guid collectionId, List<Tag> allCollections)
        {
            // A new eliminator is made on each call, so name clashes are resolved within one
            // folder only; files in different subfolders may keep the same name.
            var duplicateEliminator = new Common.DuplicateNameEliminator();

            // Single throws if collectionId is missing from allCollections or appears in it twice.
            var collection = allCollections.Single(x => x.Id == collectionId);
            var childTags = allCollections.Where(x => x.ParentTag_Id == collectionId).ToList();
            // Files are still queried once per collection, untracked, with FileBody included for
            // GetUnzippedData.
            var files = ctx.GetFilesQuery(collection.AccountId, isTracked: false)
                .Where(x => x.ParentTagId == collection.Id)
                .Include(x => x.FileBody)
                .ToList();

            // The folder name is sanitized first; for example, a collection under parentFolder "A"
            // gets its entries under "A/" followed by the safe name.
            var safeCollectionName = collection.Name.ToValidCollectionName();
            var path = Path.Combine(parentFolder, safeCollectionName);
            foreach (var file in files)
                AddFileToZip(path, file, duplicateEliminator, zipOutputStream);
            // Each recursive call passes this collection's path as the parent, so folder depth
            // follows tag depth.
            foreach (var tag in childTags)
                ctx.AddCollectionToZip(path, zipOutputStream, tag.Id, allCollections);
        }

        private static void AddCsvFileToZip(string folder, string fileName, byte[] csvBytes, Common.DuplicateNameEliminator eliminator, ICSharpCode.SharpZipLib.Zip.ZipOutputStream zipOutputStream)
        {
            // The sanitized, de-duplicated name gets .csv appended without any existing extension
            // being removed; unlike in AddFileToZip, the eliminator is used without a null check.
            var fName = eliminator.GetAndRemember(fileName.ToValidFileName());
            // Path.Combine gives backslashes on Windows, and zip entry names use forward slashes,
            // hence the Replace; IsUnicodeText marks the name as Unicode so that non-ASCII names
            // keep their characters.
            var ze = new ICSharpCode.SharpZipLib.Zip.ZipEntry(Path.Combine(folder, fName + ".csv").Replace("\\", "/")) { IsUnicodeText = true };
            zipOutputStream.PutNextEntry(ze);
            zipOutputStream.Write(csvBytes, 0, csvBytes.Length);
        }

        /// <summary>
        /// Writes one file as a zip entry under folder, or nothing if CanSaveFile rejects its type.
        /// A null eliminator turns off de-duplication. For example, folder "A/B" and name "x" give
        /// the entry "A/B/x" followed by a dot and the file type's alternate type string.
        /// </summary>
        public static void AddFileToZip(string folder, File file, Common.DuplicateNameEliminator eliminator, ICSharpCode.SharpZipLib.Zip.ZipOutputStream zipOutputStream)
        {
            if (!CanSaveFile(file))
                return;
            var fileName = file.Name.ToValidFileName();
            var str = "." + Models.FileTypeExtension.ToFileType(file).ToAlternateTypeString();
            var fName = eliminator != null ? eliminator.GetAndRemember(fileName) : fileName;
            var ze = new ICSharpCode.SharpZipLib.Zip.ZipEntry(Path.Combine(folder, fName + str).Replace("\\", "/")) {IsUnicodeText = true};
            zipOutputStream.PutNextEntry(ze);
            // The stored body is unzipped before writing; the archive's own compression is then
            // applied by zipOutputStream.
            var data = file.GetUnzippedData();
            zipOutputStream.Write(data, 0, data.Length);
        }

        public static void AddReportToZip(string reportName, byte[] data, ICSharpCode.SharpZipLib.Zip.ZipOutputStream zipOutputStream)
        {
            // Report entries go to the archive root with the Excel 2003 type string as extension,
            // and names are not de-duplicated, so two reports with the same sanitized name give
            // two entries with that name.
            var ze = new ICSharpCode.SharpZipLib.Zip.ZipEntry(reportName.ToValidFileName() + "." + FileType.Excel2003.ToTypeString()) { IsUnicodeText = true };
            zipOutputStream.PutNextEntry(ze);
            zipOutputStream.Write(data, 0, data.Length);
        }

        private static bool CanSaveFile(File file)
        {
            // Seven file types are exportable; AddFileToZip skips any other File subclass without
            // reporting it.
            return file is SorFile || file is ExcelFile || file is PdfFile || file is OxSchemeFile ||
                   file is OpticalTesterFile || file is FiberscopeFile || file is LinkMapFile;
        }

        public static void MoveFiles(Models.CurrentProject acc, List<Guid> fileIds, Guid? collectionId)
        {
            using (var ctx = new OxDataContext())
            {
                // Automatic change detection is off, so the loop below marks Name and ParentTagId
                // modified by hand; any other property changed here without such a mark would not
                // be saved.
                ctx.Configuration.AutoDetectChangesEnabled = false;
                ctx.Configuration.ValidateOnSaveEnabled = false;

                var files = ctx.DoGetSelectedFiles(acc, fileIds, isReadonly: false);
                // The returned collection is unused; the call runs before any file is changed, so
                // if it throws, nothing is saved.
                if (collectionId != null)
                    ctx.DoGetCollection(acc, collectionId.Value, isReadonly: false);
                // Names already in the target collection are grouped by type string, so a rename
                // only avoids clashes with files of the same type.
                var existingFileNamesByFilter = ctx.GetExistingFileNamesInCollectionForFiles(acc.AccountId, collectionId, files);
                foreach (var file in files)
                {
                    file.ParentTagId = collectionId;
                    var filter = Models.FileTypeExtension.ToFileType(file).ToTypeString();
                    // The name may be changed so that it does not clash with an existing name of
                    // that type in the target collection.
                    file.Name = NewCollectionNameAlgoritm.GenerateNewName(file.Name, existingFileNamesByFilter[filter], autoAdd: true);
                    
                    var entry = ctx.Entry(file);
                    entry.Property(x => x.Name).IsModified = true;
                    entry.Property(x => x.ParentTagId).IsModified = true;
                }
                // A single SaveChanges writes every moved file together.
                ctx.SaveChanges();
            }
        }

        public static void UpdateOtdr(Models.CurrentProject acc, FiberizerWeb.Site.DataAccessLayer.Entities.Otdr otdr)
        {
            // AccountId is overwritten with the caller's account before saving, whatever the
            // incoming entity held.
            otdr.AccountId = acc.AccountId;
            using (var ctx = new OxDataContext())
            {
                // Attach followed by the Modified state writes every scalar property of otdr
                // without first loading the stored row.
                ctx.Otdrs.Attach(otdr);
                ctx.Entry(otdr).State = EntityState.Modified;
                ctx.SaveChanges();
            }

        }

        public static void UpdateRtu(Models.CurrentProject acc, Rtu rtu)
        {
            rtu.AccountId = acc.AccountId;
            using (var ctx = new OxDataContext())
            {
                // Ports are replaced, not merged: all stored ports of this RTU are deleted, and
                // then the ports in rtu.Ports are inserted.
                ctx.RtuPorts.BatchDelete(x => x.RtuId == rtu.Id);
                ctx.SaveChanges();
            }
            // Each step uses its own context and its own SaveChanges, so the steps commit one by
            // one in this order, and a later step does not undo an earlier one.
            using (var ctx = new OxDataContext())
            {
                foreach (var port in rtu.Ports)
                    ctx.RtuPorts.Add(port);
                ctx.SaveChanges();
            }

            using (var ctx = new OxDataContext())
            {
                // The RTU row itself is written last, by attaching it and marking it Modified.
                ctx.Rtus.Attach(rtu);
                ctx.Entry(rtu).State = EntityState.Modified;
                ctx.SaveChanges();
            }
        }

        public static List<Filter> GetFilters(Models.CurrentProject acc)
        {
            using (var ctx = new OxDataContext())
            {
                // The list is built before the context is disposed.
                return ctx.GetFiltersQuery(acc).ToList();
            }
        }

        public static Guid AddFilter(Models.CurrentProject acc, string name, FilterParameters parameters)
        {
            using (var ctx = new OxDataContext())
            {
                // The interceptors are created for this account and see the filter before it is
                // added to the context.
                var interceptors = ctx.CreateInterceptors(acc);
                var filter = new Filter
                {
                    Name = name,
                    Body = parameters.ToXmlString(),
                };

                interceptors.OnAddFilter(filter);
                ctx.Filters.Add(filter);
                ctx.SaveChanges();

                // Id is read after SaveChanges, so a value assigned during the save is returned.
                return filter.Id;
            }
        }

        public static void UpdateFilter(Models.CurrentProject acc, Guid filterId, FilterParameters parameters)
        {
            using (var ctx = new OxDataContext())
            {
                // The new Body is saved because ctx tracks the entity DoGetFilter returns and
                // change detection is on by default.
                var filter = ctx.DoGetFilter(acc, filterId);
                filter.Body = parameters.ToXmlString();
                ctx.SaveChanges();
            }
        }

        public static void RenameFilter(Models.CurrentProject acc, Guid filterId, string name)
        {
            using (var ctx = new OxDataContext())
            {
                var filter = ctx.DoGetFilter(acc, filterId);
                filter.Name = name;
                ctx.SaveChanges();
            }
        }

        public static void RemoveFilter(Models.CurrentProject acc, Guid filterId)
        {
            using (var ctx = new OxDataContext())
            {
                var filter = ctx.DoGetFilter(acc, filterId);
                ctx.Filters.Remove(filter);
                ctx.SaveChanges();
            }
        }

        public static FiberizerWeb.Site.Services.Infrastructure GetInfrastructure(Models.CurrentProject acc)
        {
            using (var ctx = new OxDataContext())
            {
                try
                {
                    // Proxies and lazy loading are off, so the returned entities are plain objects
                    // that do not try to load navigation properties after ctx is disposed;
                    // everything needed is built below.
                    ctx.Configuration.ProxyCreationEnabled = false;
                    ctx.Configuration.LazyLoadingEnabled = false;


                    var netRoutes = ctx.GetNetRoutesQuery(acc);

                    var cables = ctx.Cables
                        .Where(x => x.AccountId == acc.AccountId);

                    var locations = ctx.Locations
                        .Where(x => x.AccountId == acc.AccountId);

                    var fiberTypes = ctx.GetFiberTypesQuery(acc);

                    var odfTypes = ctx.GetOdfTypesQuery(acc);

                    var protoModules = ctx.ProtoCables
                        .Where(x => !x.IsCable)
                        .Where(x => x.AccountId == acc.AccountId);

                    var protoCables = ctx.ProtoCables
                        .Where(x => x.IsCable)
                        .Where(x => x.AccountId == acc.AccountId);
                    // All queries run here through ToDictionary or ToList while ctx is still open;
                    // AsEnumerable makes the conversions to API types run in memory rather than in
                    // the query. ToDictionary throws on a duplicate Id.
                    return new FiberizerWeb.Site.Services.Infrastructure
                    {
                        Graph = new Graph
                        {
                            Locations = locations.ToDictionary(x => x.Id),
                            Cables = cables.ToDictionary(x => x.Id),
                            NetRoutes = netRoutes.ToList()
                        },
                        Prototypes = new Prototypes
                        {
                            FiberTypes = fiberTypes.AsEnumerable().ToApiFiberTypes().ToDictionary(x => x.Id),
                            ApiOdfTypes = odfTypes.AsEnumerable().ToApiOdfTypes().ToList(),
                            ProtoModules = protoModules.ToDictionary(x => x.Id),
                            ProtoCables = protoCables.ToDictionary(x => x.Id)
                        }
                    };
                }
                finally
                {
                    // The defaults are restored in finally, even after a failure, and ctx is
                    // disposed right after in either case.
                    ctx.Configuration.ProxyCreationEnabled = true;
                    ctx.Configuration.LazyLoadingEnabled = true;
                }
            }
        }

        public static int GetFilePositionInAll(Models.CurrentProject acc, Guid fileId, Models.FileQuerySettings querySettings)
        {
            using (var ctx = new OxDataContext())
            {
                // The id query is enumerated inside GetFilePosition, which has to happen before
                // ctx is disposed at the end of this using block.
                return GetFilePosition(ctx.GetFilesQuery(acc, querySettings, isTracked: false).Select(x => x.Id), fileId);
            }
        }

        public static int GetFilePositionInRoot(Models.CurrentProject acc, Guid fileId, Models.FileQuerySettings querySettings)
        {
            using (var ctx = new OxDataContext())
            {
                return GetFilePosition(ctx.GetRootFilesQuery(acc, querySettings, isTracked: false).Select(x => x.Id), fileId);
            }
        }

        public static int GetFilePositionInTag(Models.CurrentProject acc, Guid tagId, Guid fileId, Models.FileQuerySettings querySettings)
        {
            using (var ctx = new OxDataContext())
            {
                return GetFilePosition(ctx.GetCollectionFilesQuery(acc, tagId, querySettings, isTracked: false).Select(x => x.Id), fileId);
            }
        }

        public static int GetFilePositionInReports(Models.CurrentProject acc, Guid fileId, Models.FileQuerySettings querySettings)
        {
            using (var ctx = new OxDataContext())
            {
                // The caller's filter is dropped and only its order string is kept, with the
                // report filter used instead; a null querySettings passes a null order.
                return GetFilePosition(ctx.GetFilesQuery(acc, new Models.FileQuerySettings(FileTypeFilter.CreateReportFilter(), querySettings?.OrderString),isTracked: false).Select(x => x.Id), fileId);
            }
        }
        
        public static int GetFilePositionInReport(Models.CurrentProject acc, Guid reportId, Guid fileId, Models.FileQuerySettings querySettings)
        {
            using (var ctx = new OxDataContext())
            {
                return GetFilePosition(ctx.GetReportFilesQuery(acc, reportId, new Models.FileQuerySettings(FileTypeFilter.CreateReportFilter(), querySettings?.OrderString), isTracked: false).Select(x => x.Id), fileId);
            }
        }

        public static int GetFilePositionInCableInstances(Models.CurrentProject acc, Guid fileId, Models.FileQuerySettings querySettings)
        {
            using (var ctx = new OxDataContext())
            {
                return GetFilePosition(ctx.GetCableInstanceFilesQuery(acc, querySettings, isTracked: false).Select(x => x.Id), fileId);
            }
        }

        public static int GetFilePositionInProtoCable(Models.CurrentProject acc, Guid protoCableId, Guid fileId, Models.FileQuerySettings querySettings)
        {
            using (var ctx = new OxDataContext())
            {
                return GetFilePosition(ctx.GetProtoCableFilesQuery(acc, protoCableId, querySettings, isTracked: false).Select(x => x.Id), fileId);
            }
        }

        public static int GetFilePositionInOtdr(Models.CurrentProject acc, string opticalModuleSerialNumber, string mainframeId, Guid fileId, Models.FileQuerySettings querySettings)
        {
            using (var ctx = new OxDataContext())
            {
                return GetFilePosition(ctx.GetOtdrFilesQuery(acc, opticalModuleSerialNumber, mainframeId, querySettings, isTracked: false).Select(x => x.Id), fileId);
            }
        }

        public static int GetFilePositionInRoute(Models.CurrentProject acc, Guid routeId, Guid fileId, Models.FileQuerySettings querySettings)
        {
            using (var ctx = new OxDataContext())
            {
                return GetFilePosition(ctx.GetRouteFilesQuery(acc, routeId, querySettings, isTracked: false).Select(x => x.Id), fileId);
            }
        }
        
        public static int GetFilePositionInRootRoute(Models.CurrentProject acc, Guid fileId, Models.FileQuerySettings querySettings)
        {
            using (var ctx = new OxDataContext())
            {
                return GetFilePosition(ctx.GetRootRouteFilesQuery(acc, querySettings, isTracked: false).Select(x => x.Id), fileId);
            }
        }

        /// <summary>
        /// Returns the zero-based index of fileId in the given order, or -1 if it is absent.
        /// Example: ids [a, b, c] with fileId c give 2. Ids are read only up to the match.
        /// </summary>
        private static int GetFilePosition(IEnumerable<Guid> fileIds, Guid fileId)
        {
            int index = 0;
            foreach (var id in fileIds)
            {
                if (id == fileId)
                    return index;

                ++index;
            }
            return -1;
        }

        public static Guid GenerateOxScheme(Models.CurrentProject acc, Guid? collectionId, string name, Guid sourceFileId)
        {
            using (var ctx = new OxDataContext())
            {
                // The returned collection is unused; the call runs before anything is added, so if
                // it throws, nothing is created.
                if (collectionId != null)
                    ctx.DoGetCollection(acc, collectionId.Value, isReadonly: false);

                // Single throws if the file does not exist in this account.
                var sourceFile = ctx.Files.Include(f => f.FileBody).Single(x => x.AccountId == acc.AccountId && x.Id == sourceFileId);
                var data = sourceFile.GetUnzippedData();

                // SOR data goes through the Fiberizer model into a scheme, a link map converts
                // directly, and any other file type gives null.
                Scheme scheme =
                    sourceFile is SorFile ?
                      data.ToSorData().ToFiberizerModel().ToOxScheme() :
                      sourceFile is LinkMapFile
                      ? data.ToApiLinkMap().ToOxScheme() : null;

                if (scheme == null)
                    throw new InvalidOperationException("Can only work for SorFile or LinkMapFile");

                var oxSchemeFile = new OxSchemeFile {
                    Name = name,
                    ParentTagId = collectionId,
                    FileBody = new FileBody()
                };
                // The scheme is stored as XML bytes in the new file's body.
                oxSchemeFile.SetUnzippedData(scheme.ToXmlBytes(), false);

                // The interceptor receives the source file as well as the new scheme file, before
                // the file is added and saved.
                ctx.CreateInterceptors(acc).OnAddSchemeFile(oxSchemeFile, sourceFile);
                ctx.Files.Add(oxSchemeFile);

                ctx.SaveChanges();

                return oxSchemeFile.Id;
            }
        }

        public static Guid GenerateSor(Models.CurrentProject acc, Guid? collectionId, string sorName, Guid fileId, MeasurementParameters measurementParameters, Guid otdrId, INativeFeatures native)
        {
            using (var ctx = new OxDataContext())
            {
                if (collectionId != null)
                    ctx.DoGetCollection(acc, collectionId.Value, isReadonly: false);

                // The mapper holds the context, the chosen OTDR and the source file with its body;
                // the same File instance later receives the trace metadata and the relation.
                var complexFileToTraceGenMapper = new ComplexFileToTraceGenMapper
                {
                    OxDataContext = ctx,
                    OtdrEntity = ctx.Otdrs.Single(x => x.Id == otdrId),
                    File = ctx.Files.Include(f => f.FileBody).Single(x => x.AccountId == acc.AccountId && x.Id == fileId)
                };

                // Map turns the caller's parameters into a simulated Otdr plus adjusted
                // measurement parameters; the measurement runs on the adjusted ones, while the
                // refractive index and averaging time below come from the caller's own parameters.
                var mapped = complexFileToTraceGenMapper.Map(measurementParameters);
                var otdr = mapped.Otdr;
                var trace = otdr.Measure(mapped.MeasurementParameters);

                // A missing refractive index defaults to 1.475; AveragingTime has no default, and
                // .Value throws if it is null.
                var otdrDataKnownBlocks = TraceToSorConverter.ConvertToIitAnalyzable(trace, otdr, mapped.MeasurementParameters, measurementParameters.RefractiveIndex ?? 1.475,
                    measurementParameters.AveragingTime.Value.TotalSeconds);
                complexFileToTraceGenMapper.FixSupplierParameters(otdrDataKnownBlocks);

                var oe = complexFileToTraceGenMapper.OtdrEntity;
                var sorData = otdrDataKnownBlocks.ToFiberizerModel();
                sorData.OpticalModuleSerialNumber = oe.OpticalModuleSerialNumber;
                sorData.OtdrMainframeId = oe.MainframeId;
                // The inner fiber length in metres is divided by 1000 and negated, so 200 m gives
                // -0.2; FrontPanelOffset is then the negation of AcquisitionOffset.
                sorData.AcquisitionOffsetDistance = (Len)(-oe.InnerFiberLengthInMeters / 1000d);
                sorData.FrontPanelOffset = -sorData.AcquisitionOffset;
                sorData.SupplierName = oe.SupplierName;
                sorData.LocalTimeStamp = DateTime.Now;
                sorData.SoftwareRevision = oe.SoftwareVersion;

                // Events are filled after the offsets are set, because FillEvents converts
                // positions using FrontPanelOffset and the sorData transforms; the bytes are taken
                // afterwards, so they include the events.
                FillEvents(sorData, otdr);
                var sorFile = new SorFile
                { 
                    Name = sorName, FileBody = new FileBody()
                };
                sorFile.SetUnzippedData(sorData.ToBytes(), false);

                var metadataSaver = new Fiberizer.Dal.Infrastructure.Tools.TraceMetadataSaver
                {
                    MeasurementParameters = measurementParameters,
                    OtdrDataKnownBlocks = otdrDataKnownBlocks,
                    SorName = sorName,
                };
                // Metadata is saved on the source file, not on the new SOR file.
                metadataSaver.Save(complexFileToTraceGenMapper.File);

                var interceptors = ctx.CreateInterceptors(acc);

                interceptors.OnAddSorFile(sorFile, native);
                ctx.Files.Add(sorFile);
                // The relation links the source file to the new SOR file.
                interceptors.AddRelation(RelationType.TrackToSor, complexFileToTraceGenMapper.File, sorFile);

                sorFile.ParentTagId = collectionId;
                // One SaveChanges writes the new file, the relation and whatever else ctx is
                // tracking at that point.
                ctx.SaveChanges();

                return sorFile.Id;
            }
        }

        /// <summary>
        /// Replaces sorData.KeyEvents with events found on the simulated otdr.
        /// </summary>
        private static void FillEvents(SorData sorData, Otdr otdr)
        {
            // Two opposite transforms between offsetted distance and optical space.
            var distToOwt = sorData.GetTransform(Space.OffsettedDistance, Space.Optical);
            var owtToDist = sorData.GetTransform(Space.Optical, Space.OffsettedDistance);

            double m3Delta = sorData.GetM3Delta();
            double m2m4Delta = sorData.GetM2M4Delta();
            // Event locations are searched only up to the acquisition range distance.
            var eventLocations = new EptGetter {Otdr = otdr, MaxDistance = (double)sorData.AcquisitionRangeDistance, M3Delta = m3Delta}.Run().EventLocations;

            // Marker positions are computed in distance units, so the front panel offset is first
            // converted into that space.
            var markersKm = new EventMarkersGetter(eventLocations, m2m4Delta, m3Delta, owtToDist.TransformX(sorData.FrontPanelOffset).Value).MarkersLocations;
            // Each marker group is converted back to optical space for TryCreateEventFromMarkers.
            var markers = markersKm.Select(locationsKm => locationsKm.Select(km => distToOwt.TransformX((Owt)km)));
            sorData.KeyEvents = new EventsCollection();
            foreach (var m in markers)
            {
                // Groups that give no event (null) are dropped, so KeyEvents may hold fewer
                // entries than there are marker groups.
                var ev = sorData.TryCreateEventFromMarkers(m.ToArray());
                if (ev != null)
                    sorData.KeyEvents.Add(ev); 
            }
            sorData.Span.SetSpanDefaults();
        }

        public static FiberizerShared.SorGenParameters GetAutomaticSorGenParameters(Models.CurrentProject acc, Guid fileId, Guid otdrId, double wavelength)
        {
            using (var ctx = new OxDataContext())
            {
                var otdr = ctx.DoGetOtdr(acc, otdrId);
                // otdr.Parameters is a JSON array with one entry per wavelength, and a missing or
                // null DynamicRange defaults to 42. Single throws unless exactly one entry lies
                // within 1e-5 of wavelength; for example, 1550 matches 1550.0 but not 1310.
                var otdrParameters = JsonConvert.DeserializeObject<dynamic[]>(otdr.Parameters).Select(x => new
                {
                    Wavelength = (double)x["Wavelength"],
                    DynamicRange = (double?)x["DynamicRange"] ?? 42,
                    OpticalConnectorType = (string)x["OpticalConnectorType"]
                }).Single(x => Math.Abs(x.Wavelength - wavelength) < 1e-5);

                var mapper = new FileToTraceGenMapper
                {
                    OxDataContext = ctx,
                    Wavelength = wavelength,
                    InnerFiberLengthMeters = otdr.InnerFiberLengthInMeters,
                    OpticalConnectorType = otdrParameters.OpticalConnectorType,
                };
                // The source file is loaded with its body and mapped into a simulated Otdr for the
                // chosen wavelength.
                var matched = mapper.Map(ctx.DoGetFile(acc, fileId, includeFileBody: true));
                var bestEndToEndParameters = GetBestEndToEndParameters(matched);
                
                return new FiberizerShared.SorGenParameters()
                {
                    SchemeParameters = bestEndToEndParameters,
                    MeasurementParameters = GetFinalParameters(otdrParameters.DynamicRange, bestEndToEndParameters)
                };
            }
        }

        private static SchemeSorGenParameters GetBestEndToEndParameters(Otdr otdr)
        {
            // A depth-first search over the simulated otdr gathers end-to-end length, loss and
            // aggregates that become means once divided by length.
            DfsResult res = otdr.Dfs(new DfsResult { SchemeSorGenParameters = new FiberizerShared.SchemeSorGenParameters() });
            var bestEndToEndParameters = res.SchemeSorGenParameters;
            var length = bestEndToEndParameters.EndToEndLengthInKm;
            // Means are set only for a nonzero length; for example, an aggregate refractive index
            // of 14.75 over 10 km gives 1.475. With a length of 0 the means keep their defaults
            // and no division takes place.
            if (Math.Abs(length) > 1e-6)
            {
                bestEndToEndParameters.MeanBackscatterCoefficient = res.AggregateBackscatterCoefficient / length;
                bestEndToEndParameters.MeanRefractiveIndex = res.AggregateRefractiveIndex / length;
            }
            return bestEndToEndParameters;
        }

        private static MeasurementSorGenParameters GetFinalParameters(double dynamicRange, FiberizerShared.SchemeSorGenParameters bestEndToEndParameters)
        {
            // Pulse width is chosen on a log scale from the dynamic range left after end-to-end
            // loss plus 3 and a fixed 2.5*log10(6) term, divided by 5. Example: range 42 and loss
            // 10 give (42-13-1.946)/5 = 5.411, so the exponent is log10(20000)-5.411 = -1.110 and
            // the pulse width is about 0.0776; a larger margin gives a smaller pulse.
            double finalPulseWidthAmpl = (dynamicRange - (bestEndToEndParameters.EndToEndLoss + 3) - 2.5 * Math.Log10(6)) / 5;
            double finalPulseWidthExp = Math.Log10(2 * 10000) - finalPulseWidthAmpl;
            // The distance range is 1.2 times the end-to-end length, so 10 km gives 12, and
            // averaging is fixed at 30 seconds.
            return new MeasurementSorGenParameters()
            {
                PulseWidth = Math.Pow(10, finalPulseWidthExp),
                DistanceRange = bestEndToEndParameters.EndToEndLengthInKm * 1.2,
                AveragingTime = TimeSpan.FromSeconds(30)
            };
        }
    }
}
