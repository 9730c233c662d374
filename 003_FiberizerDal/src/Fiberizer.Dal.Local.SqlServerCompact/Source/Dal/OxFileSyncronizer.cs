/*
 * Keeps a folder tree on disk in step with the Tag and File entities of an Entity Framework
 * context. Tags are treated as directories and files as files inside them. The constructor
 * subscribes to two ObjectContext events. On every save, the handler walks the change tracker,
 * computes lower-cased relative paths and natural-sort keys for added or renamed entities, and,
 * when disk syncing is on, creates, moves, rewrites or deletes the matching directories and files.
 * On materialization, it fills each loaded FileBody's bytes from disk, and all disk paths resolve
 * under the static RootFolder that Init sets for every instance.
 */
namespace FiberizerWeb.Site.DataAccessLayer.Context
{
    using System;
    using System.Data;
    using System.Linq;
    using System.IO;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Data.Entity.Core.Objects;
    using System.Linq.Expressions;
    using System.Text.RegularExpressions;

    using ZetaLongPaths;

    using Fiberizer.Dal;
    using Fiberizer.Dal.Context;
    using Fiberizer.Dal.Models;
    using Fiberizer.Dal.Context.Helper;

    using FiberizerApi.DAL.Models.FileType;


    using Fiberizer.Common;
    using FiberizerWeb.Site.DataAccessLayer.Entities;

    /// <summary>
    /// Has no public methods, so all its work runs through the event handlers attached in the
    /// constructor.
    /// </summary>
    public class OxFileSyncronizer
    {
        private readonly OxDataContext _ctx;
        private readonly ObjectContext _objectCtx;

        /// <summary>
        /// When false, paths and sort keys are still computed on save, but nothing is read from or
        /// written to disk.
        /// </summary>
        private readonly bool _fsSync;

        /// <summary>
        /// Shared by all instances; if Init was never called or was given an empty value, GetPath
        /// falls back to the process's current directory.
        /// </summary>
        public static string RootFolder { get; private set; }

        public static void Init(string rootPath)
        {
            RootFolder = rootPath;
        }

        public OxFileSyncronizer(OxDataContext ctx, bool fsSync)
        {
            _ctx = ctx;
            // The ObjectContext behind the DbContext exposes the ObjectMaterialized and
            // SavingChanges events and the state manager the handlers query.
            _objectCtx = ((IObjectContextAdapter)ctx).ObjectContext;

            _fsSync = fsSync;

            _objectCtx.ObjectMaterialized += (sender, args) =>
            {
                if (_fsSync)
                    FileBodyLoaded(args.Entity);
            };

            // Order matters: new tags get their TagPath and directory before new files under them
            // compute their path from it, tag renames rewrite child file paths and move the
            // directory before ModifiedFiles reads a file's FilePath as its old location, and
            // files are deleted before their tag directories are removed recursively.
            _objectCtx.SavingChanges += (sender, args) =>
            {
                AddedTags();
                AddedFiles();
                ModifiedTags();
                ModifiedFiles();
                ModifiedFileBodies();
                DeletedFiles();
                DeletedTags();
            };
        }

        private void AddedTags()
        {
            // ToList snapshots the added entries before the loop, which queries the context
            // through Find.
            var addedTags = _objectCtx.ObjectStateManager.GetObjectStateEntries(EntityState.Added).Select(s => s.Entity).OfType<Tag>().ToList();
            foreach (var addedTag in addedTags)
            {
                // Prefers the loaded navigation property and falls back to a lookup by key; if the
                // key is set but nothing is found, CombineTagPath throws and the exception escapes
                // SaveChanges.
                var parentTag = addedTag.ParentTag ??
                                (addedTag.ParentTag_Id.HasValue ? _ctx.Tags.Find(addedTag.ParentTag_Id) : null);

                addedTag.TagPath = CombineTagPath(addedTag, parentTag);
                addedTag.NameForNaturalSort = NaturalSortEncoder.Encode(addedTag.Name);
                if (_fsSync)
                {
                    ZlpIOHelper.CreateDirectory(GetPath(addedTag.TagPath));
                }
            }
        }

        private void ModifiedTags()
        {
            var modifiedTags = _objectCtx.ObjectStateManager.GetObjectStateEntries(EntityState.Modified).Select(s => s.Entity).OfType<Tag>().ToList();
            foreach (var modifiedTag in modifiedTags)
            {
                var entry = _ctx.Entry(modifiedTag);
                // Only a change of name or parent alters the path; other edits skip the move and
                // the subtree rewrite.
                if ((!entry.Property(x => x.ParentTag_Id).IsModified) && (!entry.Property(x => x.Name).IsModified))
                {
                    continue;
                }

                // name or parent was modified
                var parentTag = modifiedTag.ParentTag ??
                                (modifiedTag.ParentTag_Id.HasValue ? _ctx.Tags.Find(modifiedTag.ParentTag_Id) : null);

                var modifiedTagPath = CombineTagPath(modifiedTag, parentTag);
                // TagPath still holds the stored value here, so it is the old location; the
                // trailing separator added next keeps a sibling such as docs\ab from matching the
                // prefix docs\a.
                var prevTagPath = modifiedTag.TagPath;
                var prevPathPlusSeparator = prevTagPath + Path.DirectorySeparatorChar;

                if (_fsSync)
                {
                    // Moving the directory carries its files and subfolders along on disk, so
                    // below only their stored paths need rewriting.
                    ZlpIOHelper.MoveDirectory(GetPath(prevTagPath), GetPath(modifiedTagPath));
                }

                // The old path is escaped so it matches literally, and case is ignored to fit the
                // lower-cased stored paths; each Replace is limited to the first match, which for
                // the filtered strings is the leading prefix. Example: old docs\a, new docs\b
                // turns child docs\a\x into docs\b\x.
                var regEx = new Regex(Regex.Escape(prevTagPath), RegexOptions.IgnoreCase);

                modifiedTag.TagPath = regEx.Replace(modifiedTag.TagPath, modifiedTagPath, 1);
                modifiedTag.NameForNaturalSort = NaturalSortEncoder.Encode(modifiedTag.Name);

                var entriesToModify = _ctx.Entry(modifiedTag);
                // Flagging these properties as modified makes the recomputed values part of the
                // pending update.
                entriesToModify.Property(t => t.TagPath).IsModified = true;
                entriesToModify.Property(t => t.NameForNaturalSort).IsModified = true;

                // Only descendants in the same account are touched; the modified-tag list was
                // taken before this loop, so these children are not processed again as renames.
                var childTags = _ctx.Tags.Where(t => t.AccountId == modifiedTag.AccountId)
                    .Where(t => t.TagPath.StartsWith(prevPathPlusSeparator)).ToList();

                foreach (var tag in childTags)
                {
                    tag.TagPath = regEx.Replace(tag.TagPath, modifiedTagPath, 1);
                    _ctx.Entry(tag).Property(t => t.TagPath).IsModified = true;
                }

                var fileList = _ctx.Files.Where(t => t.AccountId == modifiedTag.AccountId)
                    .Where(f => f.FilePath.StartsWith(prevPathPlusSeparator)).ToList();
                foreach (var file in fileList)
                {
                    file.FilePath = regEx.Replace(file.FilePath, modifiedTagPath, 1);
                    _ctx.Entry(file).Property(f => f.FilePath).IsModified = true;
                }
            }
        }

        private void DeletedTags()
        {
            // Deleting a tag changes no stored paths, so without disk syncing there is nothing to
            // do.
            if (! _fsSync)
                return;

            var deletedTags = _objectCtx.ObjectStateManager.GetObjectStateEntries(EntityState.Deleted).Select(s => s.Entity).OfType<Tag>().ToList();
            foreach (var deltag in deletedTags)
            {
                // Recursive deletion removes the directory together with everything still inside
                // it.
                ZlpIOHelper.DeleteDirectory(GetPath(deltag.TagPath), recursive: true);
            }
        }

        private void AddedFiles()
        {
            var addedFiles = _objectCtx.ObjectStateManager.GetObjectStateEntries(EntityState.Added).Select(s => s.Entity).OfType<FiberizerWeb.Site.DataAccessLayer.Entities.File>().ToList();
            foreach (var addedFile in addedFiles)
            {
                // FilePath and the sort key are stored regardless of _fsSync; only the disk write
                // depends on it.
                addedFile.FilePath =
                    CombineFilePath(
                        addedFile,
                        addedFile.ParentTagId.HasValue ? _ctx.Tags.Find(addedFile.ParentTagId) : null
                        );
                addedFile.NameForNaturalSort = NaturalSortEncoder.Encode(addedFile.Name);
                if (_fsSync)
                {
                    ZlpIOHelper.WriteAllBytes(GetFilePath(addedFile), addedFile.GetUnzippedData());
                }
            }
        }

        private void ModifiedFiles()
        {
            var modifiedFiles = _objectCtx.ObjectStateManager.GetObjectStateEntries(EntityState.Modified).Select(s => s.Entity).OfType<FiberizerWeb.Site.DataAccessLayer.Entities.File>().ToList();
            foreach (var modifiedFile in modifiedFiles)
            {
                var entry = _ctx.Entry(modifiedFile);
                if ((!entry.Property(x => x.ParentTagId).IsModified) && (!entry.Property(x => x.Name).IsModified))
                {
                    continue;
                }

                // name or parent was modified
                var prevFilePath = modifiedFile.FilePath;

                // FilePath may already have been rewritten by ModifiedTags if its folder moved in
                // this save, so it names the file's current place on disk; the new path uses the
                // parent's current TagPath.
                var modifiedFilePath = CombineFilePath(
                    modifiedFile,
                    modifiedFile.ParentTagId.HasValue ? _ctx.Tags.Find(modifiedFile.ParentTagId) : null
                    );

                if (_fsSync)
                {
                    // With overwrite set, a file already at the destination is replaced.
                    ZlpIOHelper.MoveFile(GetPath(prevFilePath), GetPath(modifiedFilePath), overwrite: true);
                }

                var regEx = new Regex(Regex.Escape(prevFilePath), RegexOptions.IgnoreCase);

                // The escaped pattern matches the whole of prevFilePath, so the result equals
                // modifiedFilePath.
                modifiedFile.FilePath = regEx.Replace(prevFilePath, modifiedFilePath, 1);
                modifiedFile.NameForNaturalSort = NaturalSortEncoder.Encode(modifiedFile.Name);

                _ctx.Entry(modifiedFile).Property(x => x.FilePath).IsModified = true;
                _ctx.Entry(modifiedFile).Property(x => x.NameForNaturalSort).IsModified = true;
            }
        }

        private void ModifiedFileBodies()
        {
            if (!_fsSync)
                return;

            var modifiedFileBodies = _objectCtx.ObjectStateManager.GetObjectStateEntries(EntityState.Modified).Select(s => s.Entity).OfType<FileBody>().ToList();
            foreach (var fileBody in modifiedFileBodies)
            {
                // Content is written back only when LastModified is flagged as modified.
                if (_ctx.Entry(fileBody).Property(x => x.LastModified).IsModified)
                {
                    ZlpIOHelper.WriteAllBytes(GetFilePath(fileBody.File), fileBody.UnzippedData);
                }
            }
        }

        private void DeletedFiles()
        {
            if (!_fsSync)
                return;

            var deletedFiles = _objectCtx.ObjectStateManager.GetObjectStateEntries(EntityState.Deleted).Select(s => s.Entity).OfType<FiberizerWeb.Site.DataAccessLayer.Entities.File>().ToList();
            foreach (var delFile in deletedFiles)
            {
                ZlpIOHelper.DeleteFile(GetFilePath(delFile));
            }
        }

        /// <summary>
        /// Builds a lower-cased relative path from the parent's TagPath and the tag's name; a root
        /// tag's path is just its name. Example: parent docs and name Reports give docs\reports on
        /// Windows.
        /// </summary>
        private static string CombineTagPath(Tag tag, Tag parentTag)
        {
            // Without this check, a set parent key with no resolved parent would produce a
            // root-level path.
            if (tag.ParentTag_Id.HasValue && (parentTag == null))
            {
                throw new ArgumentNullException("parentTag can't be null");
            }

            var p = (parentTag == null
                    ? tag.Name
                    : Path.Combine(parentTag.TagPath, tag.Name)
                    ).ToLowerInvariant();

            return p;
        }

        private static string CombineFilePath(FiberizerWeb.Site.DataAccessLayer.Entities.File file, Tag parentTag)
        {
            if (file.ParentTagId.HasValue && (parentTag == null))
            {
                throw new ArgumentNullException("parentTag can't be null");
            }

            // Adds a dot and the type string of the file's type, so a file named Plan under docs
            // becomes docs\plan followed by that extension, all lower-cased.
            var fileToSave = file.Name + "." + file.ToFileType().ToTypeString();
            var p = (parentTag == null
                    ? fileToSave
                    : Path.Combine(parentTag.TagPath, fileToSave)
                    ).ToLowerInvariant();

            return p;
        }

        /// <summary>
        /// Runs for every materialized entity, but only FileBody instances are filled; the matching
        /// File is found by the same Id, and a body without one throws out of the loading query.
        /// </summary>
        private void FileBodyLoaded(object entity)
        {
            var fileBody = entity as FileBody;
            if (fileBody != null)
            {
                var file = _ctx.Files.Find(fileBody.Id);
                if (file == null)
                {
                    throw new InvalidOperationException(string.Format("file {0} is missing", fileBody.Id));
                }
                fileBody.UnzippedData = ZlpIOHelper.ReadAllBytes(GetFilePath(file));
            }
        }

        private string GetFilePath(FiberizerWeb.Site.DataAccessLayer.Entities.File file)
        {
            return GetPath(file.FilePath);
        }

        /// <summary>
        /// Resolves a stored relative path under the root and rejects any result that leaves it.
        /// </summary>
        private string GetPath(string path)
        {
            var root = Path.GetFullPath(string.IsNullOrEmpty(RootFolder) ? "." : RootFolder);
            // The trailing separator keeps a sibling folder such as C:\data2 from passing a prefix
            // check against C:\data; an empty path resolves to the root itself, lacks that
            // separator, and is rejected.
            var rootWithSeparator = root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? root : root + Path.DirectorySeparatorChar;
            // GetFullPath collapses ".." segments, and Combine returns a rooted path unchanged;
            // both escapes are caught by the check below.
            var fullPath = Path.GetFullPath(Path.Combine(root, path));
            if (!fullPath.StartsWith(rootWithSeparator, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException(string.Format("path {0} is outside the root folder", path));
            }

            // Returns the combined path without normalization; the normalized form serves only the
            // check.
            return Path.Combine(root, path);
        }
    }
}
