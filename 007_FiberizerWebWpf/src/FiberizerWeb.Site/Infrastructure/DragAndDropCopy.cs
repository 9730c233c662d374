/*
 * Uploads dropped files and folders into a collection. Loose files go straight into the target.
 * Each folder becomes a child collection, reused if one with the same name exists, which receives
 * the folder's files and, recursively, its subfolders. Files over the size limit or with an
 * unsupported extension are skipped and logged. The rest are renamed to avoid clashing with names
 * already stored, zipped in memory, and sent to the data store in batches. The exception handler
 * wraps the whole run, and the file panel is refreshed at the end.
 */
using Fiberizer.Common;
using Fiberizer.Dal.Utils;
using FiberizerApi.DAL.Models.FileType;
using FiberizerShared;
using FiberizerWeb.Abstract;
using FiberizerWeb.ViewModels;
using InventoryProj.Common.PCL.Utils;
using Languages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZetaLongPaths;

namespace FiberizerWeb.Infrastructure
{
    public class DragAndDropCopy
    {
        private readonly IDataStore _dataStore;
        private readonly ViewModels.UIOps.CollectionOperations _collectionOperations;
        private readonly FilesPanelViewModel _filesPanelViewModel;
        private readonly IExceptionHandler _exceptionHandler;
        private readonly IApplicationLogger _applicationLogger;
        private readonly IMessageBoxService _messageBoxService;
        private readonly IBusyIndicator _busyIndicator;

        /// <summary>
        /// Set when any file in a run is over the size limit; checked after the run to show a
        /// single error.
        /// </summary>
        private bool _tooBig;
        private bool _unsupported;

        public DragAndDropCopy(DataStore dataStore, ViewModels.UIOps.CollectionOperations collectionOperations, FilesPanelViewModel filesPanelViewModel, IExceptionHandler exceptionHandler, IApplicationLogger applicationLogger, IMessageBoxService messageBoxService, IBusyIndicator busyIndicator)
        {
            // Keeps the store that is current at construction, not the holder itself.
            _dataStore = dataStore.Current;
            _collectionOperations = collectionOperations;
            _filesPanelViewModel = filesPanelViewModel;
            _exceptionHandler = exceptionHandler;
            _applicationLogger = applicationLogger;
            _messageBoxService = messageBoxService;
            _busyIndicator = busyIndicator;
        }

        public async Task Run(CollectionViewModel collectionViewModel, string[] fileOrFolderPaths)
        {
            // Paths that are neither a file nor a directory fall out of both arrays and are
            // ignored.
            var fileOrDirectories = fileOrFolderPaths.Select(path => new ZlpFileOrDirectoryInfo(path)).ToArray();
            var files = fileOrDirectories.Where(x => x.IsFile).Select(x => x.File).ToArray();
            var folders = fileOrDirectories.Where(x => x.IsDirectory).Select(x => x.Directory).ToArray();

            await _exceptionHandler.RunSafely(BusyIndicatorState.None, async () =>
            {
                _busyIndicator.SetUploadingState();
                // Loose files are uploaded before any folder is processed.
                if (files.Length > 0)
                {
                    await UploadFiles(collectionViewModel, files);
                }

                foreach (var folder in folders)
                {
                    await UploadFolder(collectionViewModel, folder);
                }

                await _filesPanelViewModel.RefreshItemsAsync();
            });

            // Only oversized files produce a message; files skipped for their extension are only
            // logged.
            if (_tooBig)
            {
                await _messageBoxService.ShowError(string.Format(Strings.IDS_Sorry_it_is_not_allowed_to_upload_files_bigger_than_X_MB, FiberizerApiSettings.MaxUploadedFileSizeMb), Strings.IDS_Upload_files);
            }
        }

        private async Task UploadFiles(CollectionViewModel parentTag, ZlpFileInfo[] files)
        {
            _applicationLogger.Information($"Uploading {{@files}}", files.Select(f => f.Name).ToArray());

            var validatedFiles = new List<FileInfoWrapper>(files.Length);
            foreach (var fileInfo in files)
            {
                var wrapper = new FileInfoWrapper(fileInfo.OriginalPath);
                var isSizeSupported = wrapper.Length <= FiberizerApiSettings.MaxUploadedFileSizeBytes;
                var isExtSupported = wrapper.Extension.IsSupportedToUpload();
                // Flags accumulate across all files and folders of the run; a file failing both
                // checks is logged only as too big.
                _tooBig = _tooBig || !isSizeSupported;
                _unsupported = _unsupported || !isExtSupported;
                if (!isSizeSupported)
                {
                    _applicationLogger.Information($"{{@file}} is too big", wrapper.FullName);
                    continue;
                }
                if (!isExtSupported)
                {
                    _applicationLogger.Information($"{{@file}} is not supported", wrapper.FullName);
                    continue;
                }
                validatedFiles.Add(wrapper);
            }

            // The empty Guid stands for no parent and is passed as null.
            var parentTagId = parentTag.Id == default(Guid) ? null : (Guid?)parentTag.Id;
            // Maps each adjusted extension to the names already in the target collection, fetched
            // once per distinct extension. Keys use AdjustAlternateExt just as BufferFile does, so
            // the lookup during renaming finds its key.
            var extensionToUsedFileNames = new Dictionary<string, List<string>>(System.StringComparer.InvariantCultureIgnoreCase);
            foreach (var ext in validatedFiles
                .Select(f => f.Extension.AdjustAlternateExt())
                .Distinct())
            {
                extensionToUsedFileNames[ext] = await _dataStore.GetFileNamesWithExtension(parentTagId, ext);
            }

            foreach (var batch in validatedFiles.Batch())
            {
                // Each file in the batch is read and zipped into memory before the batch is sent.
                var models = batch.Select(BufferFile).ToList();

                foreach (var m in models)
                {
                    // Names are made unique against that extension's existing names before upload.
                    m.Name = NewCollectionNameAlgoritm.GenerateNewName(m.Name, extensionToUsedFileNames[m.Extension], false);
                }

                var localDataStore = _dataStore as LocalDataStore;
                // A LocalDataStore is called through its own overload, which takes an extra flag.
                var uploadResult = localDataStore == null
                    ? await _dataStore.UploadFiles(parentTagId, models, false)
                    : await localDataStore.UploadFiles(parentTagId, models, true, false);

                foreach (var file in uploadResult.SkippedFiles)
                {
                    _applicationLogger.Information($"Cannot upload {{@file}}", file.Name);
                }
            }
        }

        private async Task UploadFolder(CollectionViewModel parentTag, ZlpDirectoryInfo folder)
        {
            // Name matching ignores case; more than one match would make SingleOrDefault throw.
            var correspondingTagViewModel = parentTag.Children.SingleOrDefault(x => x.Name.Equals(folder.Name, System.StringComparison.InvariantCultureIgnoreCase));

            if (correspondingTagViewModel == null)
            {
                _applicationLogger.Information($"Creating {{@collection}}", folder.Name);
                var parentTagId = parentTag.Id == default(Guid) ? null : (Guid?) parentTag.Id;
                // A missing child collection is created under the parent, with the empty Guid
                // again passed as null.
                correspondingTagViewModel = await _collectionOperations.AddCollection(folder.Name, parentTagId, select: false);
            }

            // Only the folder's direct files are handled here; subfolders follow through the
            // recursion below, depth first.
            var files = folder.GetFiles();
            if (files.Length > 0)
            {
                await UploadFiles(correspondingTagViewModel, files);
            }

            var folders = folder.GetDirectories();
            foreach (var subFolder in folders)
            {
                await UploadFolder(correspondingTagViewModel, subFolder);
            }
        }

        private static UploadFileModel BufferFile(IFileInfo fileInfo)
        {
            return new UploadFileModel
            {
                Name = fileInfo.NameWithoutExtension,
                Extension = fileInfo.Extension.AdjustAlternateExt(),
                ZippedData = ZipUtility.Zip(fileInfo.Data),
            };
        }
    }
}
