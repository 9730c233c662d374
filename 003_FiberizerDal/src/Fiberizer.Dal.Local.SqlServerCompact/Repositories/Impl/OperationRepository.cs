/*
 * Each public method opens its own OxDataContext and, when it writes, saves once at the end, so a
 * call's changes are committed together. Reads go through the context's DoGet lookups, scoped by
 * the CurrentProject. New or changed files pass through the interceptors created for that project.
 * The injected INativeFeatures is handed to the copier and the samples creator, and it builds the
 * link map text. Bidir relations made by CreateBidirLink later decide the trace directions in
 * BuildLinkMap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Brasazo.SorExaminer;
using Fiberizer.Dal.Entities;
using Fiberizer.Dal.Models;
using FiberizerApi.DAL.Models.FileType;
using FiberizerApi.Shared.Models;
using FiberizerShared;
using FiberizerShared.Abstract;
using FiberizerWeb.Site.DataAccessLayer.Context;
using FiberizerWeb.Site.DataAccessLayer.Entities;
using FiberizerWeb.Site.Tools;
using ICSharpCode.SharpZipLib.Zip;
using File = FiberizerWeb.Site.DataAccessLayer.Entities.File;

namespace Fiberizer.Dal
{
    /// <summary>
    /// Operations over several files of a project: copy, zip, samples, bidir pairs and files, compare-many files, events
    /// templates, link maps and search.
    /// </summary>
    public class OperationRepository : IOperationRepository
    {
        private readonly INativeFeatures _native;

        public OperationRepository(INativeFeatures native)
        {
            _native = native;
        }

        public class CopyResult
        {
            public List<File> Files { get; set; }

            public List<Tag> FlattenedCollection { get; set; }
        }

        public class SearchResult
        {
            public List<FileSearch> Files { get; set; }

            public List<CollectionSearch> Collections { get; set; }
        }

        /// <summary>
        /// Builds an in-memory zip of the chosen files, collections and report templates and
        /// returns its bytes.
        /// </summary>
        public byte[] Zip(CurrentProject acc, ApiZip zip)
        {
            using (var ms = new MemoryStream())
            {
                using (var zipOutputStream = new ZipOutputStream(ms))
                using (var ctx = new OxDataContext())
                {
                    // 9 is SharpZipLib's highest compression level.
                    zipOutputStream.SetLevel(9);
                    // One eliminator is passed to every file added at the top level of the
                    // archive.
                    var eliminator = new Common.DuplicateNameEliminator();
                    if (zip.HasFiles)
                    {
                        foreach (var file in ctx.DoGetSelectedFiles(acc, zip.Files, includeBody: true))
                            NotInTheRepository.AddFileToZip("", file, eliminator, zipOutputStream);
                    }
                    if (zip.HasCollections)
                    {
                        // All collections with their child tags are loaded once and passed to each
                        // collection added.
                        var collections = ctx.DoGetAllCollectionsWithChildTags(acc);
                        foreach (var collectionId in zip.Collections)
                            ctx.AddCollectionToZip("", zipOutputStream, collectionId, collections);
                    }
                    foreach (var reportId in zip.HasReportTemplates ? zip.ReportTemplates : new List<Guid>())
                    {
                        // Default templates are looked up without the project; the others are read
                        // within it.
                        if (DefaultReportTemplate.IsDefaultReportId(reportId))
                        {
                            var report = ctx.DoGetDefaultReport(reportId, true);
                            NotInTheRepository.AddReportToZip(report.Name, report.Body.UnzippedData, zipOutputStream);
                        }
                        else
                        {
                            var report = ctx.DoGetReport(acc, reportId, true);
                            NotInTheRepository.AddReportToZip(report.Name, report.Body.UnzippedData, zipOutputStream);
                        }
                    }
                    // Finish writes the archive's closing entries while the memory stream is still
                    // open.
                    zipOutputStream.Finish();
                }
                // MemoryStream.ToArray still works after the zip stream has closed it, so the
                // bytes can be read outside the inner using.
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Copies collections and then files from another project into toAcc, all saved by a single
        /// SaveChanges.
        /// </summary>
        public CopyResult Copy(CurrentProject toAcc, ApiCopy copy, Action<CopyingProgressArgs> reportProgress = null)
        {
            // The source project keeps the current user; only the account changes.
            var fromAcc = new CurrentProject { AccountId = copy.FromProjectId, UserId = toAcc.UserId };
            var result = new CopyResult();
            using (var ctx = new OxDataContext())
            {
                var copier = new FileCopier(ctx, ctx.CreateInterceptors(toAcc), _native, reportProgress);
                // A null or empty list skips that kind and leaves its result property null.
                if (copy.FromCollections?.Count > 0)
                {
                    result.FlattenedCollection = copier.CopyCollections(fromAcc, copy.FromCollections, toAcc, copy.ToCollection);
                }
                if (copy.FromFiles?.Count > 0)
                {
                    // Files go into ToCollection when it is set, and into no collection otherwise.
                    var destination = copy.ToCollection.HasValue ? ctx.DoGetCollection(toAcc, copy.ToCollection.Value) : null;
                    result.Files = copier.CopyFiles(copy.FromProjectId, toAcc.AccountId, copy.FromFiles, destination);
                }
                ctx.SaveChanges();
            }
            return result;
        }

        public bool CreateSamples(CurrentProject acc, string samplesDir)
        {
            using (var ctx = new OxDataContext())
            {
                // Returns whatever the samples creator reports; nothing here calls SaveChanges.
                return new SamplesCreator(acc, ctx, _native, ctx.CreateInterceptors(acc), samplesDir).Create();
            }
        }

        /// <summary>
        /// Records one Bidir relation per source, with the AB trace on the left and the BA trace on
        /// the right; BuildLinkMap reads the right one as measured from end B. Returns true
        /// whenever no exception is thrown.
        /// </summary>
        public bool CreateBidirLink(CurrentProject acc, List<BidirSource> bidirSources)
        {
            using (var ctx = new OxDataContext())
            {
                var interceptors = ctx.CreateInterceptors(acc);
                foreach (var source in bidirSources)
                {
                    var sors = GetSorPair(ctx, acc, source);
                    interceptors.AddRelation(RelationType.Bidir, sors.Item1, sors.Item2);
                }
                ctx.SaveChanges();
                return true;
            }
        }

        public Guid GenerateBidir(CurrentProject acc, Guid? collectionId, BidirSource bidirSource)
        {
            using (var ctx = new OxDataContext())
            {
                // The collection is fetched and the result dropped, so its lookup runs before the
                // bidir is generated.
                if (collectionId != null)
                    ctx.DoGetCollection(acc, collectionId.Value);
                // Bodies are loaded here, unlike in CreateBidirLink, which only links the two
                // traces.
                var sors = GetSorPair(ctx, acc, bidirSource, includeBody: true);
                var bidir = new BidirGenerator(ctx, ctx.CreateInterceptors(acc)).GenerateBidir(bidirSource.Name, sors.Item1, sors.Item2);
                // The new file is put into the collection after generation and before the save.
                bidir.ParentTagId = collectionId;
                ctx.SaveChanges();
                return bidir.Id;
            }
        }

        /// <summary>
        /// Loads both traces in one query and picks each by id; Single throws when an id matches no
        /// loaded file.
        /// </summary>
        private static Tuple<SorFile, SorFile> GetSorPair(OxDataContext ctx, CurrentProject acc, BidirSource source, bool includeBody = false)
        {
            var sors = ctx.DoGetSelectedSorFiles(acc, new List<Guid> { source.ABTraceId, source.BATraceId }, includeBody: includeBody);
            return Tuple.Create(sors.Single(x => x.Id == source.ABTraceId), sors.Single(x => x.Id == source.BATraceId));
        }

        public Guid CreateCompareMany(CurrentProject acc, Guid? collectionId, string name, List<Guid> ids)
        {
            using (var ctx = new OxDataContext())
            {
                if (collectionId != null)
                    ctx.DoGetCollection(acc, collectionId.Value);
                var file = new CompareManyFile { Name = name, ParentTagId = collectionId, FileBody = new FileBody() };
                // The compare-many file starts with an empty body.
                file.SetUnzippedData(new byte[0], false);
                // The interceptors see the file and its selected traces before it is added to the
                // context.
                ctx.CreateInterceptors(acc).OnAddCompareManyFile(file, ctx.DoGetSelectedSorFiles(acc, ids));
                ctx.Files.Add(file);
                ctx.SaveChanges();
                return file.Id;
            }
        }

        public List<FileName> GetSorFileNames(CurrentProject acc, Guid collectionId)
        {
            using (var ctx = new OxDataContext())
            {
                // Only SOR files of this account that sit directly in the collection, ordered by
                // the natural sort key, so "trace 2" comes before "trace 10".
                return ctx.Files.OfType<SorFile>()
                    .Where(x => x.AccountId == acc.AccountId && x.ParentTagId == collectionId)
                    .OrderBy(x => x.NameForNaturalSort)
                    .Select(x => new FileName { Id = x.Id, Name = x.Name })
                    .ToList();
            }
        }

        public async Task<List<FileFullName>> GetFileNamesWithExtension(CurrentProject acc, Guid? collectionId, string extension = null)
        {
            using (var ctx = new OxDataContext())
            {
                return await ctx.DoGetFileNames(acc, collectionId, extension);
            }
        }

        /// <summary>
        /// Applies the events of one template trace to other traces and stores them back, inverted
        /// for those in toInvertIds.
        /// </summary>
        public void TemplateFiles(CurrentProject acc, Guid templateId, List<Guid> toDirectIds, List<Guid> toInvertIds, OtherEndInfo otherEndInfo, PonInfo ponInfo)
        {
            // Null id lists count as empty.
            toDirectIds = toDirectIds ?? new List<Guid>();
            toInvertIds = toInvertIds ?? new List<Guid>();
            using (var ctx = new OxDataContext())
            {
                var source = ctx.DoGetSelectedSorFiles(acc, new List<Guid> { templateId }, includeBody: true).Single();
                var template = new EventsTemplate(source.GetUnzippedData().ToSorData().ToFiberizerModel(), otherEndInfo, ponInfo);
                foreach (var sor in ctx.DoGetSelectedSorFiles(acc, toDirectIds.Concat(toInvertIds).ToList(), includeBody: true))
                {
                    var sorData = sor.GetUnzippedData().ToSorData().ToFiberizerModel();
                    // An id found in both lists is applied inverted.
                    template.Apply(sorData, toInvertIds.Contains(sor.Id));
                    // Each trace's rewritten data replaces its stored body, and all are saved
                    // together.
                    sor.SetUnzippedData(sorData.ToBytes());
                }
                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// Builds link map text from the traces and stores it as a new file in the collection.
        /// </summary>
        public Guid CreateLinkMap(CurrentProject acc, Guid? collectionId, string name, List<Guid> ids, double macrobendThreshold)
        {
            using (var ctx = new OxDataContext())
            {
                if (collectionId != null)
                    ctx.DoGetCollection(acc, collectionId.Value);
                var sors = ctx.DoGetSelectedSorFiles(acc, ids, includeBody: true);
                var linkMap = new LinkMapFile { Name = name, ParentTagId = collectionId, FileBody = new FileBody() };
                // Stored as the UTF-8 bytes of the text from BuildLinkMap.
                linkMap.SetUnzippedData(Encoding.UTF8.GetBytes(BuildLinkMap(ctx, sors, macrobendThreshold)), false);
                ctx.CreateInterceptors(acc).OnAddLinkMapFile(linkMap, sors);
                ctx.Files.Add(linkMap);
                ctx.SaveChanges();
                return linkMap.Id;
            }
        }

        /// <summary>
        /// Returns the same text that CreateLinkMap stores, without saving anything.
        /// </summary>
        public string BuildLinkMap(CurrentProject acc, List<Guid> sorIds, double macrobendThreshold)
        {
            using (var ctx = new OxDataContext())
            {
                return BuildLinkMap(ctx, ctx.DoGetSelectedSorFiles(acc, sorIds, includeBody: true), macrobendThreshold);
            }
        }

        // A trace is measured from end B when a bidir pair among the traces has it on its right.
        private string BuildLinkMap(OxDataContext ctx, List<SorFile> sors, double macrobendThreshold)
        {
            var ids = sors.Select(x => x.Id).ToList();
            // Only Bidir relations with both ends among the given traces count. Their right-hand
            // trace is marked Backward, and every other trace Forward.
            var fromB = ctx.Relations
                .Where(x => x.Type == (byte)RelationType.Bidir && ids.Contains(x.LeftFileId) && ids.Contains(x.RightFileId))
                .Select(x => x.RightFileId).ToList();
            var traces = sors.Select(x => new SorTraceInfo
            {
                Name = x.Name,
                Data = x.GetUnzippedData(),
                Direction = fromB.Contains(x.Id) ? SorTraceInfo.TraceDirection.Backward : SorTraceInfo.TraceDirection.Forward
            }).ToList();
            // The native side turns the names, raw data and directions into the link map string.
            return _native.BuildLinkMap(traces, macrobendThreshold);
        }

        public SearchResult Search(CurrentProject acc, int pageSize, string searchText, Guid? collectionId, bool searchCollections, FileTypeFilter typeFilter)
        {
            using (var ctx = new OxDataContext())
            {
                // Both queries use the same page size and search text. Collections stays null, not
                // empty, when not asked for, and files use the type filter with no ordering
                // string.
                return new SearchResult
                {
                    Files = ctx.GetSearchFilesQuery(acc, pageSize, searchText, collectionId, new FileQuerySettings(typeFilter)).ToList(),
                    Collections = searchCollections ? ctx.GetSearchCollectionsQuery(acc, pageSize, searchText, collectionId).ToList() : null
                };
            }
        }
    }
}
