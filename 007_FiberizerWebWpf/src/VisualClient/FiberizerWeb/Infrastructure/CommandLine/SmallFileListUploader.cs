/*
 * Uploads local files into a "Recently opened" collection, creating it when absent, then selects
 * the last uploaded file. Upload first prepares and selects the collection. It then filters paths
 * by size and supported extension, zips the remaining files under names made unique per extension
 * within that collection, and sends them in one UploadFiles call. The returned JSON lists the
 * uploaded files. A notification names the original file behind the selected copy. The fields
 * filled during a run are shared between steps, so CreateRecentlyOpenedTag, ValidateFiles,
 * ToUploadFileModels and SelectFile must run in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Notifications.Wpf;
using Languages;
using FiberizerApi.DAL.Models.FileType;
using FiberizerShared;
using Fiberizer.Common;
using Fiberizer.Dal.Utils;
using InventoryProj.Common.PCL.Utils;
using FiberizerWeb.ViewModels;
using FiberizerWeb.ViewModels.UIOps;

namespace FiberizerWeb.Infrastructure.CommandLine
{
    public class SmallFileListUploader
    {
        private readonly IApplicationLogger _logger;
        private readonly IDataStore _localDataStore;
        private readonly CollectionOperations _collectionOperations;
        private readonly CollectionsPanelViewModel _collectionsPanelViewModel;
        private readonly FilesPanelViewModel _filesPanelViewModel;
        private readonly INotificationManager _notificationManager;
        private readonly IMessageBoxService _messageBoxService;


        public SmallFileListUploader(IApplicationLogger logger, DataStore dataStore, CollectionOperations collectionOperations, 
            CollectionsPanelViewModel collectionsPanelViewModel, FilesPanelViewModel filesPanelViewModel, 
            INotificationManager notificationManager, IMessageBoxService messageBoxService)
        {
            _logger = logger;
            // Keeps the store that is current at construction, so a later change of
            // dataStore.Current is not seen here.
            _localDataStore = dataStore.Current;
            _collectionOperations = collectionOperations;
            _collectionsPanelViewModel = collectionsPanelViewModel;
            _filesPanelViewModel = filesPanelViewModel;
            _notificationManager = notificationManager;
            _messageBoxService = messageBoxService;
        }

        private CollectionViewModel _recentlyOpenedTag;
        private bool _tooBig;
        private bool _unsupported;
        private Dictionary<string, string> _newNameToOriginalName;

        public async Task Upload(List<string> filePaths)
        {
            // Runs before validation, so the collection is created and selected even when no file
            // passes.
            _recentlyOpenedTag = await CreateRecentlyOpenedTag();

            var validate = ValidateFiles(filePaths);
            if (validate.Count > 0)
            {
                var uploadFileModels = await ToUploadFileModels(validate);
                var result = await _localDataStore.UploadFiles(_recentlyOpenedTag.Id, uploadFileModels, true);

                // Skipped files are only logged. The user gets no message about them.
                foreach (var e in result.SkippedFiles)
                {
                    _logger.Information("Cannot upload {@file}", e.Name);
                }

                var uploadedApiFiles = JsonConvert.DeserializeObject<FileWrapper[]>(result.UploadedApiFilesJson);

                // Only the last returned file is selected, however many were uploaded.
                if (uploadedApiFiles.Length > 0)
                {
                    await SelectFile(uploadedApiFiles[uploadedApiFiles.Length - 1]);
                }
            }

            // One error covers every oversize file and is shown after the valid files have been
            // uploaded.
            if (_tooBig)
            {
                await _messageBoxService.ShowError(
                    string.Format(Strings.IDS_Sorry_it_is_not_allowed_to_upload_files_bigger_than_X_MB, FiberizerApiSettings.MaxUploadedFileSizeMb), Strings.IDS_Upload_files);
            }

            // Activates the main window after every run, whether or not anything was uploaded.
            App.Current.MainWindow.Activate();
        }

        private async Task SelectFile(FileWrapper uploadedFile)
        {
            await _filesPanelViewModel.SelectFileAsync(_recentlyOpenedTag, uploadedFile.Id);
            // The key built from the server's Name, a dot and Type must match a key stored in
            // ToUploadFileModels.
            _notificationManager.Show(new NotificationContent { Title = "Information", Message = string.Format(Strings.IDS_Note_this_is_a_copy_of_file, _newNameToOriginalName[uploadedFile.Name + "." + uploadedFile.Type] ?? "") }, "WindowArea", TimeSpan.FromSeconds(5));
        }

        private async Task<List<UploadFileModel>> ToUploadFileModels(List<FileInfoWrapper> validatedFiles)
        {
            // Case-insensitive keys let "PDF" and "pdf" share one list. Extensions pass through
            // AdjustAlternateExt as in BufferFile, so the lookup in the loop below finds them.
            var extensionToUsedFileNames = new Dictionary<string, List<string>>(StringComparer.InvariantCultureIgnoreCase);
            foreach (var extension in validatedFiles.Select(f=>FileTypeStrExtension.AdjustAlternateExt(f.Extension)).Distinct())
            {
                // One store query per distinct extension, awaited one after another.
                extensionToUsedFileNames[extension] = await _localDataStore.GetFileNamesWithExtension(_recentlyOpenedTag.Id, extension);
            }

            _newNameToOriginalName = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

            // ToList reads and zips every file once and keeps the models, so the Name changes made
            // in the loop below stay in the returned list.
            var uploads = validatedFiles.Select(BufferFile).ToList();

            foreach (var upload in uploads)
            {
                var originalName = upload.Name;
                // Overwrites Name with a name generated against the collection's existing names
                // for that extension, and records the original for the notification.
                var newNameNoExt = upload.Name =  NewCollectionNameAlgoritm.GenerateNewName(originalName, extensionToUsedFileNames[upload.Extension], false);
                _newNameToOriginalName[newNameNoExt + upload.Extension] = originalName + upload.Extension;
            }

            return uploads;
        }

        private List<FileInfoWrapper> ValidateFiles(List<string> filePaths)
        {
            var validFiles = new List<FileInfoWrapper>(filePaths.Count);
            foreach (var path in filePaths)
            {
                var f = new FileInfoWrapper(path);

                // A file of exactly MaxUploadedFileSizeBytes is accepted.
                var isSizeValid = f.Length <= FiberizerApiSettings.MaxUploadedFileSizeBytes;
                var isExtentionValid = FileTypeStrExtension.IsSupportedToUpload(f.Extension);


                _tooBig = _tooBig || !isSizeValid;
                _unsupported = _unsupported || !isExtentionValid;

                // Size is checked first, so an oversize file with an unsupported extension is
                // logged only as too big.
                if (!isSizeValid)
                {
                    _logger.Information("{@file} is too big", f.FullName);
                    continue;
                }

                if (!isExtentionValid)
                {
                    _logger.Information("{@file} is not supported", f.FullName);
                    continue;
                }

                validFiles.Add(f);
            }

            return validFiles;
        }

        private async Task<CollectionViewModel> CreateRecentlyOpenedTag()
        {
            _collectionsPanelViewModel.MyTags.IsExpanded = true;
            // SingleOrDefault requires at most one child named "Recently opened" in any letter
            // case.
            var existing = _collectionsPanelViewModel.MyTags.Children.SingleOrDefault(f => f.Name.Equals("Recently opened", StringComparison.InvariantCultureIgnoreCase));
            if (existing == null)
            {
                existing = await _collectionOperations.AddCollection("Recently opened", null, false);
            }

            // select collection
            existing.IsExpanded = true;
            // Expanding and selecting makes it the active collection before the upload.
            existing.IsSelected = true;

            return existing;
        }

        private static UploadFileModel BufferFile(IFileInfo fileInfo)
        {
            return new UploadFileModel()
            {
                Name = fileInfo.NameWithoutExtension, 
                Extension = fileInfo.Extension.AdjustAlternateExt(),
                ZippedData = ZipUtility.Zip(fileInfo.Data),
            };
        }

        /// <summary>
        /// Shape of each entry deserialized from UploadedApiFilesJson.
        /// </summary>
        public class FileWrapper
        {
            public Guid Id { get; set; }
            public string Name { get; set; }
            public string Type { get; set; }
        }
    }

}
