/*
 * Reads, creates, renames, moves and deletes tag-based collections, opening a new OxDataContext in
 * every public method so no tracked entities carry over between calls. Reads hand off to context
 * helpers that take the project and an optional ordering string. Writes pass each added or deleted
 * tag and file to interceptors built for the project before saving. Deletion walks the whole
 * subtree depth-first inside one transaction, and path creation chains single-level creates, each
 * with its own context and save.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Xml.Linq;
using Fiberizer.Common;
using Fiberizer.Dal.Models;
using FiberizerWeb.Site.DataAccessLayer.Context;
using FiberizerWeb.Site.DataAccessLayer.Entities;

namespace Fiberizer.Dal
{
    public class CollectionRepository : ICollectionsRepository
    {
        public List<Tag> GetCollections(CurrentProject acc, Guid? parentId, string orderString = null)
        {
            using (var ctx = new OxDataContext())
            {
                var q = ctx.GetCollectionsQuery(acc, orderString, false);

                // A null parentId returns root collections; otherwise only the direct children of
                // that parent are returned, not deeper descendants.
                return parentId == null
                        ? q.Where(x => x.ParentTag_Id == null).ToList()
                        : q.Where(x => x.ParentTag_Id == parentId.Value).ToList();
            }
        }

        public List<Tag> GetAllCollectionsWithChildTags(CurrentProject acc, string orderString = null)
        {
            using (var ctx = new OxDataContext())
            {
                return ctx.DoGetAllCollectionsWithChildTags(acc, orderString);
            }
        }

        public Tag GetCollection(CurrentProject acc, Guid collectionId,
            bool includeChildTags = false, bool includeChildFiles = false)
        {
            using (var ctx = new OxDataContext())
            {
                return ctx.DoGetCollection(acc, collectionId, includeChildTags, includeChildFiles);
            }
        }

        public Tag TryGetCollectionByName(CurrentProject acc, string name, Guid? parentId)
        {
            using (var ctx = new OxDataContext())
            {
                return ctx.TryDoGetCollectionByName(acc, parentId, name);
            }
        }

        public void RemoveCollection(CurrentProject acc, Guid collectionId, bool fsSync)
        {
            using (var ctx = new OxDataContext(fsSync))
            {
                using (var t = ctx.Database.BeginTransaction())
                {
                    // Validation and automatic change detection are switched off, and every
                    // collection is loaded once so the recursive removal can find children in
                    // memory instead of querying per level.
                    ctx.Configuration.ValidateOnSaveEnabled = false;
                    ctx.Configuration.AutoDetectChangesEnabled = false;
                    var allCollections = ctx.DoGetAllCollectionsWithChildTags(acc, null).ToList();

                    // SingleOrDefault also throws if more than one loaded collection has this id.
                    var collection = allCollections.SingleOrDefault(x => x.Id == collectionId);
                    if (collection == null)
                    {
                        throw new NotFoundIdException(nameof(collectionId));
                    }

                    var interceptors = ctx.CreateInterceptors(acc);
                    DoRemoveCollection(ctx, acc, interceptors, collection, allCollections);

                    // One SaveChanges followed by Commit persists the whole subtree removal
                    // together; an exception before Commit leaves nothing committed.
                    ctx.SaveChanges();

                    t.Commit();
                }
            }
        }

        /// <summary>
        /// Depth-first: for a chain A &gt; B &gt; C, the calls finish on C, then B, then A, and
        /// each removes its own files before its tag, so a tag is removed only after everything
        /// under it.
        /// </summary>
        private static void DoRemoveCollection(
            OxDataContext ctx, CurrentProject acc, ODataInterceptors interceptors,
            Tag collection, List<Tag> allCollections)
        {
            // ToList takes a snapshot of the children before recursing into them.
            foreach (
                var c in
                allCollections.Where(x => x.ParentTag_Id != null && x.ParentTag_Id == collection.Id).ToList())
            {
                DoRemoveCollection(ctx, acc, interceptors, c, allCollections);
            }

            var fileIds =
                ctx.Files.Where(x => x.AccountId == acc.AccountId && x.ParentTagId == collection.Id)
                    .Select(x => x.Id).ToList();
            ctx.DoRemoveFiles(interceptors, acc.AccountId, fileIds);

            //remove files
            var fileInfos =
                ctx.Files.Where(x => x.AccountId == acc.AccountId && x.ParentTagId == collection.Id).ToList();

            // Interceptors get the ids of the files still found under this collection for the
            // project before each is marked for removal.
            interceptors.OnDeleteFiles(fileInfos.Select(x => x.Id).ToList());

            foreach (var f in fileInfos)
            {
                ctx.Files.Remove(f);
            }

            //remove itself
            interceptors.OnDeleteTag(collection);

            ctx.Tags.Remove(collection);
        }

        public Tag CreateCollection(CurrentProject acc, string name, Guid? parentId, bool fsSync)
        {
            using (var ctx = new OxDataContext(fsSync))
            {
                var interceptors = ctx.CreateInterceptors(acc);
                // The parent is looked up through DoGetCollection with the same project; a null
                // parentId creates a root collection.
                var parent = parentId == null ? null : ctx.DoGetCollection(acc, parentId.Value, false, false);

                var collection = new Tag
                {
                    Name = name,
                    ParentTag = parent,
                };

                // Interceptors see the new tag before it is added to the context and saved.
                interceptors.OnAddTag(collection);
                ctx.Tags.Add(collection);

                ctx.SaveChanges();

                // Returned after saving; CreateCollectionByPath reads this Id as the parent for
                // the next level.
                return collection;
            }
        }

        public Tag CreateCollectionByPath(CurrentProject acc, string path, Guid? parentId)
        {
            // Example: "/a/ b//c" splits into "", "a", " b", "", "c"; empty parts are dropped and
            // spaces trimmed, giving a, b, c. A part made only of spaces is not empty before
            // trimming, so it stays as an empty name.
            var pathParts = path.Split('/').Where(x => !x.IsNullOrEmpty()).Select(x => x.Trim(' ')).ToList();

            if (pathParts.Count == 0)
            {
                // The exception message is the text "path".
                throw new ArgumentException(nameof(path));
            }

            Guid? curParentId = parentId;
            Tag cur = null;
            foreach (var part in pathParts)
            {
                // Each level is always created new, with fsSync true and in its own save; existing
                // collections with the same name are not reused, and a failure partway leaves the
                // earlier levels saved.
                cur = CreateCollection(acc, part, curParentId, true);
                curParentId = cur.Id;
            }

            return cur;
        }

        public Tag PatchCollection(CurrentProject acc, Guid collectionId, PatchCollection patch, bool fsSync)
        {
            using (var ctx = new OxDataContext(fsSync))
            {
                // With change detection off, only properties flagged IsModified below are written
                // on save.
                ctx.Configuration.AutoDetectChangesEnabled = false;
                ctx.Configuration.ValidateOnSaveEnabled = false;

                var collection = ctx.DoGetCollection(acc, collectionId, false, false);
                var collectionEntry = ctx.Entry(collection);

                if (patch.IncludeName)
                {
                    collection.Name = patch.Name;
                    collectionEntry.Property(p => p.Name).IsModified = true;
                }

                if (patch.IncludeParentId)
                {
                    // The new parent must resolve through DoGetCollection for this project; a null
                    // ParentId moves the collection to the root.
                    collection.ParentTag_Id = patch.ParentId == null
                        ? null
                        : (Guid? )ctx.DoGetCollection(acc, patch.ParentId.Value, false, false).Id;
                    collectionEntry.Property(p => p.ParentTag_Id).IsModified = true;
                }

                ctx.SaveChanges();

                return collection;
            }
        }
    }
}
