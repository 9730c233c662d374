/*
 * Compares the directories and files under a root path with the tag and file rows in the database,
 * and records which paths exist on only one side. SynchAll scans the filesystem and loads every
 * tag and file path from OxDataContext. It then runs CalculateDiff once for directories against
 * tags and once for files against files, storing the results in TagsDiff and FilesDiff. Both
 * properties stay null until SynchAll has run, so IsSynchronized must not be read before that.
 * Paths on both sides are compared as root-relative strings, ignoring case.
 */
using FiberizerWeb.Site.DataAccessLayer.Context;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ZetaLongPaths;
using FiberizerApi.DAL.Models.FileType;

namespace Fiberizer.Dal.Context
{
    public class OxFileSyncronizationChecker
    {
        public class PathDiff
        {
            public List<string> OnlyFilesystem { get; set; }
            public List<DatabaseItem> OnlyDatabase { get; set; }
            public List<DatabaseItem> Both { get; set; }

            /// <summary>
            /// Both is ignored here, so IsEmpty is true whenever no path exists on only one side.
            /// </summary>
            public bool IsEmpty => OnlyFilesystem.Count == 0 && OnlyDatabase.Count == 0;
            public int Total => OnlyFilesystem.Count + OnlyDatabase.Count;
        }

        public struct TagsAndFiles<T>
        {
            public List<T> Tags { get; set; }
            public List<T> Files { get; set; }
        }

        [DebuggerDisplay("{Path}")]
        public class DatabaseItem
        {
            public Guid Id { get; set; }
            public string Path { get; set; }
        }

        public class DatabaseItemId
        {
            public Guid Id { get; set; }
            public Guid? ParentId { get; set; }
            public string Path { get; set; }
        }


        private readonly string _rootPath;
        /// <summary>
        /// Built with includeBoth set to false, so its Both list is always empty.
        /// </summary>
        public PathDiff FilesDiff { get; private set; }
        public PathDiff TagsDiff { get; private set; }
        public bool IsSynchronized => TagsDiff.IsEmpty && FilesDiff.IsEmpty;

        public OxFileSyncronizationChecker(string rootPath)
        {
            this._rootPath = rootPath;
        }

        /// <summary>
        /// Returns the id, parent id and path of every tag whose TagPath is in tagPaths, read
        /// without change tracking in a short-lived context.
        /// </summary>
        public List<DatabaseItemId> GetDatabaseItemIds(List<string> tagPaths)
        {
            using (var db = new OxDataContext())
            {
                return db.Tags
                         .AsNoTracking()
                         .Where(t => tagPaths.Contains(t.TagPath))
                         .Select(t => new DatabaseItemId
                         {
                             Id = t.Id,
                             ParentId = t.ParentTag_Id,
                             Path = t.TagPath
                         })
                         .ToList();
            }
        }

        public OxFileSyncronizationChecker SynchAll()
        {
            var tagsAndFilesFit = ScanFileSystem();
            var tagsAndFilesDb = ScanDatabase();
            TagsDiff = CalculateDiff(tagsAndFilesFit.Tags, tagsAndFilesDb.Tags);
            // Matched files are not collected, because only the one-sided lists matter for files.
            FilesDiff = CalculateDiff(tagsAndFilesFit.Files, tagsAndFilesDb.Files, false);

            return this;
        }

        /// <summary>
        /// Loads every tag and file path into memory from a single context that is disposed before
        /// the lists are returned.
        /// </summary>
        static TagsAndFiles<DatabaseItem> ScanDatabase()
        {
            using (var db = new OxDataContext())
            {
                return new TagsAndFiles<DatabaseItem>
                {
                    Tags = db.Tags
                             .Select(x => new DatabaseItem
                             {
                                 Id = x.Id,
                                 Path = x.TagPath
                             })
                             .ToList(),
                    Files = db.Files
                              .Select(x => new DatabaseItem
                              {
                                  Id = x.Id,
                                  Path = x.FilePath
                              })
                              .ToList()
                };
            }
        }
        string ShortenPath(string path)
        {
            // Drops the leading backslashes and question marks of a long-path prefix, then cuts
            // off the root and one separator. For example, with root C:\Data (7 characters),
            // \\?\C:\Data\A\b.sor becomes C:\Data\A\b.sor and then A\b.sor after Substring(8).
            // This assumes the path starts with _rootPath exactly as given, with no trailing
            // separator on the root.
            string path1 = path.StartsWith("\\\\?\\") ? path.TrimStart('\\', '?') : path;
            int lenOfPrefix = _rootPath.Length + 1;
            return path1.Substring(lenOfPrefix);
        }
        TagsAndFiles<string> ScanFileSystem()
        {

            // Both scans are recursive. Files are filtered by IsSupportedByDatabase on their
            // extension, so unsupported file types never appear in OnlyFilesystem.
            return new TagsAndFiles<string>
            {
                Tags = ZlpIOHelper.GetDirectories(_rootPath, SearchOption.AllDirectories)
                                .Select(d => ShortenPath(d.OriginalPath)) // ZlpDirectoryInfo to string
                                .ToList(),
                Files = ZlpIOHelper.GetFiles(_rootPath, SearchOption.AllDirectories)
                                  .Where(f => f.Extension.IsSupportedByDatabase()) // Db does not support other types
                                  .Select(f => ShortenPath(f.OriginalPath)) // ZlpFileInfo to string
                                  .ToList()
            };
        }

        /// <summary>
        /// Puts the filesystem paths into a case-insensitive set and removes each path that a
        /// database item matches. Unmatched database items go to OnlyDatabase, and whatever stays
        /// in the set becomes OnlyFilesystem. For example, a filesystem list of A and A\B against
        /// database paths a and C gives Both [a], OnlyDatabase [C] and OnlyFilesystem [A\B].
        /// </summary>
        static PathDiff CalculateDiff(List<string> fileSystemPaths, List<DatabaseItem> databasePaths, bool includeBoth = true)
        {
            var diff = new PathDiff { OnlyDatabase = new List<DatabaseItem>(), Both = new List<DatabaseItem>() };
            var hashFileSystem = new HashSet<string>(fileSystemPaths, StringComparer.InvariantCultureIgnoreCase);
            
            foreach (var item in databasePaths)
            {
                if (hashFileSystem.Contains(item.Path))
                {
                    if (includeBoth)
                    {
                        diff.Both.Add(item);
                    }
                    // Removing the match means a second database row with the same path, ignoring
                    // case, lands in OnlyDatabase.
                    hashFileSystem.Remove(item.Path);
                }
                else
                {
                    diff.OnlyDatabase.Add(item);
                }
            }
            // Shortest paths come first, so a parent directory precedes its children.
            diff.OnlyFilesystem = hashFileSystem.OrderBy(x => x.Length).ToList();
            if (diff.OnlyDatabase.Count > 1)
            {
                // Longest paths come first, so a nested path precedes its parent.
                diff.OnlyDatabase = diff.OnlyDatabase.OrderByDescending(x => x.Path.Length).ToList();
            }
            return diff;
        }

    }
}
