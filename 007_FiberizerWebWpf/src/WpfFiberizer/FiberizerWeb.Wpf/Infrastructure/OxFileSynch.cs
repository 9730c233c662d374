/*
 * Brings the local database in line with a data folder on disk, one step at a time. Setup stores
 * the folder, the progress reporter, the cancellation source and a path-to-id cache of existing
 * collections; it must run before anything else. RunAsync then invokes caller-supplied steps in
 * order. Each step usually calls one of the add, remove or rename methods, and each of those
 * reports its completed operations to the shared progress counter. Adding collections extends the
 * cache, which later lookups of parent folders depend on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fiberizer.Common;
using Fiberizer.Dal.Context;
using FiberizerShared;
using FiberizerWeb.Tasks;
using ZetaLongPaths;

namespace FiberizerWeb.Infrastructure
{
    public class OxFileSynch
    {
        private readonly LocalDataStore _localDataStore;
        private readonly IApplicationLogger _applicationLogger;
        private string _dataDirectory;
        /// <summary>
        /// Holds relative folder paths, compared case-insensitively, mapped to collection ids.
        /// </summary>
        private Dictionary<string, Guid> _tagCache;
        /// <summary>
        /// Both slash kinds count as path separators.
        /// </summary>
        private static readonly char[] SkipSymbols = { '\\', '/' };
        private CancellationTokenSource _cancellationTokenSource;

        private OxFileSynchProgress _synchProgress;

        public OxFileSynch(DataStore dataStore, IApplicationLogger applicationLogger)
        {
            _localDataStore = dataStore.Local;
            _applicationLogger = applicationLogger;
        }

        public OxFileSynch Setup(
            string dataDirectory,
            int operationsCount,
            Action<int, TimeSpan> tellAboutProgress,
            CancellationTokenSource cancellationTokenSource,
            params OxFileSyncronizationChecker.DatabaseItem[] tagCache)
        {
            _dataDirectory = dataDirectory;
            _cancellationTokenSource = cancellationTokenSource;
            // ToDictionary throws if two items share a path that differs only in letter case.
            _tagCache = tagCache.ToDictionary(x => x.Path, x => x.Id, StringComparer.InvariantCultureIgnoreCase);
            _synchProgress = new OxFileSynchProgress(operationsCount, tellAboutProgress);
            return this;
        }

        /// <summary>
        /// Cancellation is checked only between steps, so a running step is not interrupted. A
        /// failing step is logged and swallowed, so the later steps still run.
        /// </summary>
        public async Task RunAsync(params Func<OxFileSynch, Task>[] unitsOfWork)
        {
            foreach (var uow in unitsOfWork)
            {
                if (_cancellationTokenSource.IsCancellationRequested)
                {
                    break;
                }

                try
                {
                    await uow.Invoke(this);
                }
                catch (Exception ex)
                {
                    _applicationLogger.Error(ex, "OxFileSynch swallowed exception");
                }
            }
        }

        /// <summary>
        /// Paths are relative to the data folder. Files are grouped by parent collection and
        /// uploaded in batches. The validator may drop files, but progress still counts every path
        /// in the batch. Task.Yield lets other queued work run between batches.
        /// </summary>
        public async Task AddFilesToDatabaseAsync(List<string> onlyFileSystemFiles)
        {
            if (onlyFileSystemFiles.Count == 0)
            {
                return;
            }
            _applicationLogger.Information($"Adding {onlyFileSystemFiles.Count} files to database");
            // Grouping looks up each file's parent folder in the cache, which throws if that
            // folder is unknown. Missing folders must therefore be added first.
            foreach (var groupByTag in onlyFileSystemFiles.GroupBy(GetParentTagId))
            {
                var batches = groupByTag.Batch();
                foreach (var batch in batches)
                {
                    var filePaths = batch.Select(x => Path.Combine(_dataDirectory, x)).ToList();
                    var fileInfos = filePaths.Select(f => new FileInfoWrapper(f)).ToList<IFileInfo>();
                    var uploadFilesValidator = new UploadFilesValidator(fileInfos);
                    var uploads = uploadFilesValidator.ValidateSilent();
                    if (uploads != null && uploads.Count > 0)
                    {
                        var uploadResults = await _localDataStore.UploadFiles(groupByTag.Key, uploads, false, false);

                        RenameUploadedFilesHavingExtentionChanged(uploads, uploadResults.SkippedFiles, fileInfos, filePaths);
                    }
                    _synchProgress.IncDone(filePaths.Count);
                    await Task.Yield();
                }
            }
        }

        /// <summary>
        /// Walks the uploads and the file list together and assumes both keep the same order; j
        /// only ever moves forward. Skipped uploads are ignored. For every other upload, the
        /// matching file is found by name without extension. If the upload's extension differs, the
        /// file on disk is moved within its own folder to the upload's full name.
        /// </summary>
        private static void RenameUploadedFilesHavingExtentionChanged(
            List<UploadFileModel> uploads,
            List<SkippedFile> skippedFiles,
            List<IFileInfo> fileInfos,
            List<string> filePaths)
        {
            var j = 0;
            for (var i = 0; i < uploads.Count; i++)
            {
                if (skippedFiles.Count != 0 && skippedFiles.Any(f => f.Name == uploads[i].Name))
                {
                    continue;
                }
                for (; j < fileInfos.Count; j++)
                {
                    if (uploads[i].Name == fileInfos[j].NameWithoutExtension)
                    {
                        if (uploads[i].Extension != fileInfos[j].Extension)
                        {
                            string destFilePath = Path.Combine(GetParentPath(filePaths[j]), uploads[i].FullName());
                            ZlpIOHelper.MoveFile(filePaths[j], destFilePath, false);
                        }
                        j++;
                        break;
                    }
                }
            }
        }

        public async Task AddEmptyCollectionsAsync(List<string> onlyFileSystemTags)
        {
            if (onlyFileSystemTags.Count == 0)
            {
                return;
            }
            _applicationLogger.Information($"Adding {onlyFileSystemTags.Count} empty collections to database");
            // Sorting by separator count creates "a" before "a/b", so each parent is already in
            // the cache when its child looks it up.
            foreach (var fsTag in onlyFileSystemTags.OrderBy(path => path.Count(ch => SkipSymbols.Contains(ch))))
            {
                var t = await _localDataStore.AddCollection(GetTagName(fsTag), GetParentTagId(fsTag), false);
                // Add throws if this path is already cached.
                _tagCache.Add(fsTag, t.Id);
                _synchProgress.IncDone(1);
                await Task.Yield();
            }
        }

        public async Task RemoveFilesFromDatabaseAsync(List<OxFileSyncronizationChecker.DatabaseItem> onlyDatabaseFiles)
        {
            if (onlyDatabaseFiles.Count == 0)
            {
                return;
            }
            _applicationLogger.Information($"Removing {onlyDatabaseFiles.Count} files from database");
            // Ids are removed in batches, and progress advances by each batch's size.
            foreach (var batch
                in onlyDatabaseFiles.Select(x => x.Id).Batch())
            {
                await _localDataStore.RemoveFiles(batch, false);
                _synchProgress.IncDone(batch.Count);
                await Task.Yield();
            }
        }

        public async Task RemoveEmptyCollectionsAsync(List<OxFileSyncronizationChecker.DatabaseItem> onlyDatabase)
        {
            if (onlyDatabase.Count == 0)
            {
                return;
            }
            _applicationLogger.Information($"Removing {onlyDatabase.Count} empty collections from database");
            // Collections are deleted one at a time, each counting as one operation.
            foreach (var databaseItem in onlyDatabase)
            {
                await _localDataStore.DeleteCollection(databaseItem.Id, false);
                _synchProgress.IncDone(1);
                await Task.Yield();
            }
        }

        /// <summary>
        /// A rename counts as one operation.
        /// </summary>
        public async Task RenameFolder(Guid folderId, string newPath)
        {
            await _localDataStore.RenameCollection(folderId, newPath, false);
            _synchProgress.IncDone(1);
            await Task.Yield();
        }

        #region Private methods

        /// <summary>
        /// Returns null for a top-level path, meaning it has no parent collection; a parent missing
        /// from the cache throws.
        /// </summary>
        private Guid? GetParentTagId(string path)
        {
            var parentTagId = (Guid?)null;
            var parentPath = GetParentPath(path);
            if (!string.IsNullOrEmpty(parentPath))
            {
                parentTagId = _tagCache[parentPath];
            }
            return parentTagId;
        }

        /// <summary>
        /// For example, "a/b\c" gives "a/b", and "c" gives null.
        /// </summary>
        private static string GetParentPath(string path)
        {
            var lastIndexOfSkipSymbol = path.LastIndexOfAny(SkipSymbols);
            return lastIndexOfSkipSymbol >= 0 ? path.Substring(0, lastIndexOfSkipSymbol) : null;
        }

        /// <summary>
        /// For example, "a/b/c" gives "c"; a path without separators is returned unchanged.
        /// </summary>
        private static string GetTagName(string path)
        {
            var lastIndexOfSkipSymbol = path.LastIndexOfAny(SkipSymbols);
            return lastIndexOfSkipSymbol >= 0 ? path.Substring(lastIndexOfSkipSymbol + 1) : path;
        }

        #endregion
    }
}
