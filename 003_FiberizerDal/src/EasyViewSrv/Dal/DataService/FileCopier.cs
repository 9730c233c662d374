/*
 * Copies stored files and nested collections (tags) either within one account or into another,
 * using a visitor over the file subtypes. CopyFiles loads the requested files and puts them back
 * in the caller's order. It sends each file through Accept to a Visit overload, which builds a new
 * entity from the source data, runs the matching interceptor, adds it to the context under the
 * current destination tag, and finally renames any duplicates. CopyCollections validates the
 * selection and the destination, counts the files to report progress, then recurses through
 * CopyCollection, which creates each new tag and points the shared _destinationTag at it before
 * copying that tag's files. _destinationTag and _destFile are shared between the copy loops and
 * the visitor methods, so one instance handles one copy at a time. None of these methods calls
 * SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using FiberizerApi.DAL.Models.FileType;
using FiberizerApi.Shared.Models;
using FiberizerShared;
using FiberizerShared.Abstract;
using FiberizerWeb.Site.DataAccessLayer.Context;
using FiberizerWeb.Site.DataAccessLayer.Entities;
using InventoryProj.Common.PCL.Utils;
using SchemeEditorShared;
using Fiberizer.Dal.Models;
using File = FiberizerWeb.Site.DataAccessLayer.Entities.File;

namespace Fiberizer.Dal
{
    public class FileCopier : IFileVisitor
    {
        private readonly OxDataContext _ctx;
        private readonly ODataInterceptors _interceptors;
        /// <summary>
        /// Built from the optional callback: Reset sets the expected total and NotifyCopy advances
        /// it.
        /// </summary>
        private readonly CopyingProgress _copyProgress;
        /// <summary>
        /// The tag that new files are placed under, read by AddFileToCtx; CopyFiles sets it to the
        /// caller's tag and CopyCollection repoints it at each tag it creates.
        /// </summary>
        private Tag _destinationTag;
        /// <summary>
        /// Output slot for the visitor: each Visit overload sets it to the new entity, or to null
        /// for file types that are not copied.
        /// </summary>
        private File _destFile;
        INativeFeatures _native;

        public FileCopier(OxDataContext ctx, ODataInterceptors interceptors, INativeFeatures native, Action<CopyingProgressArgs> reportProgress = null)
        {
            _ctx = ctx;
            _interceptors = interceptors;
            _native = native;
            _copyProgress = new CopyingProgress(reportProgress);
        }

        #region Общие операции

        public List<File> CopyFiles(Guid fromAccountId, Guid toAccountId, List<Guid> fileIds, Tag destinationTag)
        {
            // The total is the requested count, but files of types that are not copied never call
            // NotifyCopy.
            _copyProgress.Reset(fileIds.Count);
            _destinationTag = destinationTag;

            // Only files owned by the source account match, and FileBody is included because the
            // copy methods read the source data.
            var allFiles = _ctx.Files.Where(x => x.AccountId == fromAccountId && fileIds.Contains(x.Id))
                .Include(x => x.FileBody).ToList();

            // A missing id, an id from another account, or a duplicate id in fileIds (which
            // matches only one row) all make the counts differ.
            if (allFiles.Count != fileIds.Count)
            {
                throw new NotFoundIdException("file");
            }

            // Maps each id to its request index so the sort restores the caller's order; e.g.
            // fileIds [B, A] gives B=0, A=1, so B is copied first.
            var initialPositions = new Dictionary<Guid, int>();
            for (var i = 0; i < fileIds.Count; i++)
            {
                initialPositions[fileIds[i]] = i;
            }

            // Subtracting indices is a safe comparison here because they are small and
            // non-negative.
            allFiles.Sort((x, y) => initialPositions[x.Id] - initialPositions[y.Id]);

            var addedFiles = new List<File>(allFiles.Count);
            foreach (var file in allFiles)
            {
                // Accept dispatches to the Visit overload for the runtime subtype, which sets
                // _destFile.
                file.Accept(this);
                if (_destFile != null)
                {
                    addedFiles.Add(_destFile);
                    _copyProgress.NotifyCopy(1);
                }
            }

            // Runs after every copy exists, so each new name is checked against the names already
            // used in the destination collection.
            RenameDuplicates(toAccountId, destinationTag, addedFiles);

            return addedFiles;
        }

        public List<Tag> CopyCollections(CurrentProject fromAcc, List<Guid> collectionIds, CurrentProject toAcc, Guid? destinationTagId)
        {
            // Loaded once and reused for filtering, for the destination check and for finding
            // child collections during the recursion.
            var allCollections = _ctx.DoGetAllCollectionsWithChildTags(fromAcc).ToList();
            var fromCollections = allCollections.Where(x => collectionIds.Contains(x.Id)).ToList();

            // As with files, unknown or duplicate ids make the counts differ.
            if (fromCollections.Count != collectionIds.Count)
            {
                throw new NotFoundIdException("collection");
            }

            var commonParentId = fromCollections[0].ParentTag_Id;
            // Every selected collection must share one parent, whether that parent is a tag or
            // null.
            if (fromCollections.Any(x => x.ParentTag_Id != commonParentId))
            {
                throw new ForbiddenException("collections must be at the same nesting level");
            }

            // Throws if the destination is missing or lies inside one of the collections being
            // copied; the returned tag is not used here.
            GetAndCheckDestinationTag(fromAcc, collectionIds, toAcc, destinationTagId, allCollections);

            // The progress total covers the files in every nested collection, not only the
            // top-level ones.
            var copyCount = GetAllFilesCount(fromAcc, fromCollections);
            _copyProgress.Reset(copyCount);

            var addedCollections = new List<Tag>();
            foreach (var fromCollection in fromCollections)
            {
                // Only top-level copies receive the destination's existing child names, so only
                // they can be renamed.
                var usedNames = GetTagChildrenNames(destinationTagId, fromAcc, toAcc, allCollections);
                CopyCollection(fromAcc.AccountId, fromCollection, destinationTagId, addedCollections, allCollections,
                    usedNames);
            }

            return addedCollections;
        }

        /// <summary>
        /// Collects the ids of the selected collections and all their descendants, then counts the
        /// source account's files whose parent is one of them.
        /// </summary>
        private int GetAllFilesCount(CurrentProject fromAcc, List<Tag> fromCollections)
        {
            var allCollectionsIds = new List<Guid>();
            FlattenCollectionId(fromCollections, allCollectionsIds);

            var allCount = _ctx.Files.Count(x => x.AccountId == fromAcc.AccountId && x.ParentTagId != null &&
                                                 allCollectionsIds.Contains(x.ParentTagId.Value));
            return allCount;
        }

        /// <summary>
        /// Depth-first over ChildTags; a null child list ends that branch.
        /// </summary>
        private void FlattenCollectionId(List<Tag> collections, List<Guid> result)
        {
            if (collections == null)
            {
                return;
            }

            foreach (var collection in collections)
            {
                result.Add(collection.Id);
                FlattenCollectionId(collection.ChildTags, result);
            }
        }

        /// <summary>
        /// Within one account the in-memory list already holds the destination's children;
        /// otherwise the destination account is queried.
        /// </summary>
        private List<string> GetTagChildrenNames(Guid? parentTagId, CurrentProject fromAcc, CurrentProject toAcc, List<Tag> allCollections)
        {
            if (fromAcc.AccountId == toAcc.AccountId)
            {
                return allCollections.Where(x => x.ParentTag_Id == parentTagId)
                    .Select(x => x.Name).ToList();
            }

            return _ctx.GetCollectionsQuery(toAcc)
                .Where(t => t.ParentTag_Id == parentTagId)
                .Select(t => t.Name).ToList();
        }

        /// <summary>
        /// Creates a tag with the source name under destinationTagId, copies the files directly in
        /// the source collection into it, then recurses into child collections, collecting every
        /// new tag in addedCollections.
        /// </summary>
        public Tag CopyCollection(Guid fromAccountId, Tag collection, Guid? destinationTagId, List<Tag> addedCollections, List<Tag> allFromCollections,
            List<string> usedNames = null)
        {
            var collectionFiles = _ctx.GetFilesQuery(fromAccountId)
                .Where(x => x.ParentTagId == collection.Id).Include(x => x.FileBody).ToList();
            var innerCollections = allFromCollections.Where(x => x.ParentTag_Id == collection.Id);

            var dbDestinationTag = new Tag
            {
                Name = collection.Name,
                ParentTag_Id = destinationTagId
            };
            _interceptors.OnAddTag(dbDestinationTag);
            _ctx.Tags.Add(dbDestinationTag);
            addedCollections.Add(dbDestinationTag);

            // Files are copied before the recursion, because the recursion repoints
            // _destinationTag at each child tag.
            _destinationTag = dbDestinationTag;
            foreach (var source in collectionFiles)
            {
                source.Accept(this);
                if (_destFile != null)
                {
                    _copyProgress.NotifyCopy(1);
                }
            }
            // Child calls pass no usedNames, so nested collections keep their original names.
            foreach (var innerCollection in innerCollections)
            {
                CopyCollection(fromAccountId, innerCollection, dbDestinationTag.Id, addedCollections, allFromCollections);
            }

            // With usedNames supplied, a clashing name is replaced by one from GenerateNewName;
            // without it the name stays as is.
            dbDestinationTag.Name = usedNames != null
                ? NewCollectionNameAlgoritm.GenerateNewName(dbDestinationTag.Name, usedNames, true)
                : dbDestinationTag.Name;
            return dbDestinationTag;
        }

        private void RenameDuplicates(Guid accountId, Tag destinationTag, List<File> addedFiles)
        {
            // The result is keyed by file type string; a null destinationTag means the root level.
            var usedNames = _ctx.GetExistingFileNamesInCollectionForFiles(accountId, destinationTag?.Id, addedFiles);
            foreach (var file in addedFiles)
            {
                // Duplicate names are only checked among files of the same type.
                var typeStr = file.ToFileType().ToTypeString();
                file.Name = NewCollectionNameAlgoritm.GenerateNewName(file.Name, usedNames[typeStr], true);
            }
        }

        private Tag GetAndCheckDestinationTag(CurrentProject fromAcc, List<Guid> collectionIds, CurrentProject toAcc, Guid? destinationTagId, List<Tag> allCollections)
        {
            Tag dbDestinationTag = null;

            // Within one account, the destination's ancestor chain is checked; e.g. copying A into
            // A/B flattens B to [B, A], and because A is selected this throws a conflict.
            if (fromAcc.AccountId == toAcc.AccountId && destinationTagId != null)
            {
                dbDestinationTag = allCollections.SingleOrDefault(x => x.Id == destinationTagId);
                if (dbDestinationTag == null)
                {
                    throw new NotFoundIdException("collectionId");
                }

                if (FlattenWithParents(dbDestinationTag).Any(x => collectionIds.Contains(x.Id)))
                {
                    throw new ConflictException("can't copy collection into its subcollection");
                }
            }
            else if (destinationTagId != null)
            {
                // Across accounts no nesting check is needed; the destination is fetched from the
                // target account.
                dbDestinationTag = _ctx.DoGetCollection(toAcc, destinationTagId.Value, true);
            }

            return dbDestinationTag;
        }

        #endregion

        #region Типы файлов

        public void Visit(ExcelFile file)
        {
            _destFile = CopyExcel(file);
        }

        void IFileVisitor.Visit(SorFile source)
        {
            _destFile = CopySor(source);
        }

        void IFileVisitor.Visit(PdfFile source)
        {
            _destFile = CopyPdf(source);
        }

        void IFileVisitor.Visit(OxSchemeFile source)
        {
            _destFile = CopyOxScheme(source);
        }

        /// <summary>
        /// Bidirectional, compare-many and cable-instance files are not copied; the null result
        /// makes the callers skip them.
        /// </summary>
        void IFileVisitor.Visit(BidirFile source)
        {
            _destFile = null;
        }

        void IFileVisitor.Visit(CompareManyFile source)
        {
            _destFile = null;
        }

        void IFileVisitor.Visit(CableInstanceFile source)
        {
            _destFile = null;
        }

        void IFileVisitor.Visit(FiberscopeFile source)
        {
            _destFile = CopyFiberscope(source);
        }

        void IFileVisitor.Visit(OpticalTesterFile source)
        {
            _destFile = CopyOpticalTester(source);
        }

        void IFileVisitor.Visit(LinkMapFile source)
        {
            _destFile = CopyLinkMap(source);
        }

        /// <summary>
        /// Every copy method follows this pattern: a new entity with a fresh FileBody and the same
        /// name, data from the source, the type's add interceptor, then AddFileToCtx.
        /// </summary>
        private SorFile CopySor(SorFile source)
        {
            var dbFileDest = new SorFile {FileBody = new FileBody(), Name = source.Name};
            dbFileDest.SetData(source.GetData(), false);

            // Only the SOR interceptor receives the native features.
            _interceptors.OnAddSorFile(dbFileDest, _native, true);

            AddFileToCtx(dbFileDest);
            return dbFileDest;
        }

        private OxSchemeFile CopyOxScheme(OxSchemeFile source)
        {
            var dbFileDest = new OxSchemeFile { FileBody = new FileBody(), Name = source.Name };
            dbFileDest.SetData(source.GetData(), false);

            _interceptors.OnAddSchemeFile(dbFileDest, null, true);

            AddFileToCtx(dbFileDest);
            return dbFileDest;
        }

        private ExcelFile CopyExcel(ExcelFile source)
        {
            var dbFileDest = new ExcelFile { FileBody = new FileBody(), Name = source.Name };
            dbFileDest.SetData(source.GetData(), false);

            _interceptors.OnAddExcelFile(dbFileDest, null, true);

            AddFileToCtx(dbFileDest);
            return dbFileDest;
        }

        private File CopyPdf(PdfFile source)
        {
            var dbFileDest = new PdfFile { FileBody = new FileBody(), Name = source.Name };
            dbFileDest.SetData(source.GetData(), false);

            // PDF copies are registered with RelationType.Independent.
            _interceptors.OnAddPdfFile(dbFileDest, null, RelationType.Independent, true);

            AddFileToCtx(dbFileDest);
            return dbFileDest;
        }

        private File CopyFiberscope(FiberscopeFile source)
        {
            var dbFileDest = new FiberscopeFile { FileBody = new FileBody(), Name = source.Name };
            dbFileDest.SetData(source.GetData(), false);

            _interceptors.OnAddFiberscopeFile(dbFileDest, true);

            AddFileToCtx(dbFileDest);
            return dbFileDest;
        }

        private File CopyOpticalTester(OpticalTesterFile source)
        {
            var dbFileDest = new OpticalTesterFile { FileBody = new FileBody(), Name = source.Name };
            dbFileDest.SetData(source.GetData(), false);

            _interceptors.OnAddOpticalTesterFile(dbFileDest, true);

            AddFileToCtx(dbFileDest);
            return dbFileDest;
        }

        private File CopyLinkMap(LinkMapFile source)
        {
            var dbFileDest = new LinkMapFile { FileBody = new FileBody(), Name = source.Name };
            dbFileDest.SetData(source.GetData(), false);

            _interceptors.OnAddLinkMapFile(dbFileDest, true);

            AddFileToCtx(dbFileDest);
            return dbFileDest;
        }

        /// <summary>
        /// When _destinationTag is null, ParentTagId is left unset.
        /// </summary>
        private void AddFileToCtx(File file)
        {
            _ctx.Files.Add(file);
            if (_destinationTag != null)
            {
                file.ParentTagId = _destinationTag.Id;
            }
        }

        #endregion

        #region Helper-методы

        /// <summary>
        /// Returns the tag followed by its ancestors, walking the ParentTag navigation until it is
        /// null.
        /// </summary>
        private List<Tag> FlattenWithParents(Tag tag)
        {
            var flattened = new List<Tag>();
            FlattenWithParents(flattened, tag);
            return flattened;
        }

        private void FlattenWithParents(List<Tag> flattened, Tag tag)
        {
            if (tag != null)
            {
                flattened.Add(tag);
                FlattenWithParents(flattened, tag.ParentTag);
            }
        }

        #endregion
    }
}
