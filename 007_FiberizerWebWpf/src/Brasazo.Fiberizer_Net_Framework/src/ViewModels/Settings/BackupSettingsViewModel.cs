/*
 * Scans the configured data directory into a tree of folders, keeping only files whose extensions
 * are supported for upload, and lets the user check folders to include in a cloud backup limited
 * to 10 MiB. Folder names are matched case-insensitively to local collections so that each matched
 * node gets a collection id. Check and expand states are restored from, and saved to, a JSON
 * settings file. Init must run first: it fills the extension filter before the scan, and it builds
 * the id cache that loading and saving use. RunNow optionally deletes the previous backup,
 * recreates the collection hierarchy on the server and uploads files page by page while updating a
 * percentage in the busy message.
 */
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System;
using FiberizerApi.DAL;
using Caliburn.Micro;
using System.IO;
using FiberizerWeb.Abstract;
using System.Configuration;
using ZetaLongPaths;
using FiberizerApi.Shared.Models;
using FiberizerApi.DAL.Models.FileType;
using FiberizerWeb.ViewModels;
using FiberizerWeb.Shared.Infrastructure;
using Fiberizer.Common;
using InventoryProj.Common.PCL.Utils;
using Fiberizer.Dal.Models;
using FiberizerWeb.Infrastructure;
using Fiberizer.Dal.Utils;
using FiberizerShared;
using Newtonsoft.Json;
using Fiberizer.Dal;
using FiberizerWeb.ViewModels.Api;
using Languages;

namespace FiberizerWeb.Shared.ViewModels.Settings
{
    public class BackupSettingsViewModel : SettingsPartViewModel
    {
        private readonly ProjectToolbarViewModel _projectToolbarViewModel;
        private readonly CollectionsPanelViewModel _collectionsPanelViewModel;
        private readonly DataStore _dataStore;
        private readonly IExceptionHandler _exceptionHandler;
        private readonly IBusyIndicator _busyIndicator;
        private readonly IApplicationLogger _applicationLogger;
        /// <summary>
        /// Keeps the registration that reruns InitBackupServer whenever the cloud provider's
        /// ActiveConnection changes.
        /// </summary>
        private IDisposable _subscription;
        private DateTime? _lastSuccessfullBackupDate;
        /// <summary>
        /// Holds exactly one root, because Init scans a single path; other members read it as
        /// FileSystemFolders[0].
        /// </summary>
        private List<FileSystemFolderViewModel> _fileSystemFolders;
        /// <summary>
        /// Maps collection id to tree node, but only for nodes that PostProcessFileSystemFolders
        /// matched to a collection. The root is never in it, so SaveBackupSettings writes the root
        /// separately.
        /// </summary>
        private Dictionary<Guid, FileSystemFolderViewModel> _fileSystemFoldersDictionary;
        private string _backupSettingsPath;
        /// <summary>
        /// Holds extensions with a leading dot, compared case-insensitively against
        /// ZlpFileInfo.Extension during the scan. It is null until Init runs.
        /// </summary>
        private HashSet<string> _extensions;
        private string _backupServer;
        private string _backupProject;

        /// <summary>
        /// 10 × 1024 × 1024 = 10,485,760 bytes.
        /// </summary>
        private const long MaxBackupSizeConstrain = 1024L * 1024 * 10;

        public DateTime? LastSuccessfullBackupDate
        {
            get => _lastSuccessfullBackupDate;
            set
            {
                if (_lastSuccessfullBackupDate == value)
                {
                    return;
                }

                _lastSuccessfullBackupDate = value;
                NotifyOfPropertyChange(() => LastSuccessfullBackupDate);
            }
        }

        public List<FileSystemFolderViewModel> FileSystemFolders
        {
            get => _fileSystemFolders;
            set
            {
                if (ReferenceEquals(_fileSystemFolders, value))
                {
                    return;
                }

                _fileSystemFolders = value;
                NotifyOfPropertyChange(() => FileSystemFolders);
            }
        }

        public string BackupCollection { get; set; } = "Backup";

        public string BackupServer
        {
            get => _backupServer;
            set
            {
                if (value == _backupServer)
                {
                    return;
                }
                _backupServer = value;
                NotifyOfPropertyChange("BackupServer");
            }
        }

        /// <summary>
        /// Unlike the other setters, this one raises the change notification even when the value is
        /// unchanged.
        /// </summary>
        public string BackupProject
        {
            get => _backupProject;
            set
            {
                _backupProject = value;
                NotifyOfPropertyChange(() => BackupProject);
            }
        }

        private long _backupSize;
        /// <summary>
        /// Holds the number of checked files from CalculateBackupSize and is the divisor for the
        /// progress percentage.
        /// </summary>
        private int _backupFilesCount;
        /// <summary>
        /// Accumulates files processed during RunNow and is reset in its finally block.
        /// </summary>
        private int _savedFilesCount;

        /// <summary>
        /// ErrorMessage, CanRunNow and BackupSizeFormatted are all derived from this value, so each
        /// gets its own notification here.
        /// </summary>
        public long BackupSize
        {
            get => _backupSize;
            set
            {
                if (_backupSize == value)
                {
                    return;
                }

                _backupSize = value;
                NotifyOfPropertyChange(() => BackupSize);
                NotifyOfPropertyChange(() => BackupSizeFormatted);
                NotifyOfPropertyChange(() => CanRunNow);
                NotifyOfPropertyChange(() => ErrorMessage);
            }
        }

        /// <summary>
        /// Returns the "nothing selected" text for zero bytes, a size-limit text when the size is
        /// over 10 MiB, and null otherwise.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                if (BackupSize == 0)
                {
                    return Strings.IDS_Nothing_selected;
                }

                if (MaxBackupSizeConstrain < BackupSize)
                {
                    return string.Format(Strings.IDS_Maynot_exceeed, FileSystemFolderViewModel.FormatSize(MaxBackupSizeConstrain));
                }

                return null;
            }
        }

        public string BackupSizeFormatted => FileSystemFolderViewModel.FormatSize(BackupSize);

        /// <summary>
        /// True after Init and false again after Uninitialize.
        /// </summary>
        public bool IsInitialized => FileSystemFolders != null;

        /// <summary>
        /// For example, 5 MiB gives true, while 0 bytes or 11 MiB give false.
        /// </summary>
        public bool CanRunNow => 0 < BackupSize && BackupSize < MaxBackupSizeConstrain;

        /// <summary>
        /// The subscription is made at construction, so BackupServer follows connection changes
        /// even before Init runs.
        /// </summary>
        public BackupSettingsViewModel(ProjectToolbarViewModel projectToolbarViewModel, CollectionsPanelViewModel collectionsPanelViewModel, DataStore dataStore, IExceptionHandler exceptionHandler, IBusyIndicator busyIndicator, IApplicationLogger applicationLogger)
            : base(Strings.IDS_Backup)
        {
            _projectToolbarViewModel = projectToolbarViewModel;
            _collectionsPanelViewModel = collectionsPanelViewModel;
            _dataStore = dataStore;
            _exceptionHandler = exceptionHandler;
            _busyIndicator = busyIndicator;
            _applicationLogger = applicationLogger;
            _subscription = IoC.Get<FiberizerCloudServerProvider>()
                               .TrackProp()
                               .RegisterHandler(x => x.ActiveConnection, x => InitBackupServer());
        }

        private void InitBackupServer()
        {
            BackupServer = IoC.Get<FiberizerCloudServerProvider>().SharesBaseAddress;
        }

        /// <summary>
        /// The order matters. The extension filter must exist before the scan, names and ids must
        /// be matched before the cache is built, and saved checks must be applied before the size
        /// and opacity are computed. The method returns this so callers can chain it.
        /// </summary>
        public BackupSettingsViewModel Init()
        {
            InitBackupServer();

            BackupProject = _projectToolbarViewModel.CloudProjects
                                                    .SingleOrDefault(p => p.IsDefault)
                                                   ?.Name;

            _extensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var extension in FileTypeStrExtension.UploadSupports)
            {
                _extensions.Add($".{extension}");
            }

            FileSystemFolders = BuildFileSystemTree(ConfigurationManager.AppSettings["DataDirectory"]).ToList();

            PostProcessFileSystemFolders();

            _fileSystemFoldersDictionary = new Dictionary<Guid, FileSystemFolderViewModel>();
            BuildFileSystemFoldersCache(FileSystemFolders);

            _backupSettingsPath = GetBackupSettingsPath();
            // When no settings file exists, the user gets a first-run view with empty branches
            // collapsed. Otherwise the saved states replace the defaults.
            if (!File.Exists(_backupSettingsPath))
            {
                CollapseEmptyBranches(FileSystemFolders);
            }
            else
            {
                LoadBackupSettings(_backupSettingsPath);
            }

            CalculateBackupSize();
            CalculateOpacity(FileSystemFolders);

            return this;
        }

        /// <summary>
        /// Walks the whole tree depth-first. Dictionary.Add throws if two nodes carry the same
        /// collection id.
        /// </summary>
        private void BuildFileSystemFoldersCache(List<FileSystemFolderViewModel> fileSystemFolders)
        {
            foreach (var fileSystemFolder in fileSystemFolders)
            {
                if (fileSystemFolder.CollectionId != null)
                {
                    _fileSystemFoldersDictionary.Add(fileSystemFolder.CollectionId.Value, fileSystemFolder);
                }

                BuildFileSystemFoldersCache(fileSystemFolder.Children);
            }
        }

        /// <summary>
        /// Entries whose id is not in the cache are skipped. An entry with a null id is applied to
        /// the root, which mirrors slot 0 written by SaveBackupSettings.
        /// </summary>
        private void LoadBackupSettings(string backupSettingsPath)
        {
            var backupSettings = BackupSettings.Load(backupSettingsPath);
            LastSuccessfullBackupDate = backupSettings.LastSuccessfullBackup;

            foreach (var folderSettings in backupSettings.FilesSystemFolders)
            {
                FileSystemFolderViewModel folderViewModel;
                if (folderSettings.CollectionId != null)
                {
                    if (!_fileSystemFoldersDictionary.TryGetValue(folderSettings.CollectionId.Value, out folderViewModel))
                    {
                        continue;
                    }
                }
                else
                {
                    folderViewModel = FileSystemFolders[0];
                }

                if (folderViewModel != null)
                {
                    folderViewModel.IsChecked = folderSettings.IsChecked;
                    folderViewModel.IsExpanded = folderSettings.IsExpanded;
                }
            }
        }

        private void SaveBackupSettings(string backupSettingsPath)
        {
            // Sizes the array to one slot per cached node plus the root in slot 0. For example,
            // three matched collections produce four entries.
            var folders = new BackupFolderSettings[_fileSystemFoldersDictionary.Count + 1];
            folders[0] = new BackupFolderSettings
            {
                IsChecked = FileSystemFolders[0].IsChecked,
                IsExpanded = FileSystemFolders[0].IsExpanded
            };
            var i = 1;
            foreach (var settings in _fileSystemFoldersDictionary.Values)
            {
                folders[i++] = new BackupFolderSettings
                {
                    CollectionId = settings.CollectionId,
                    IsChecked = settings.IsChecked,
                    IsExpanded = settings.IsExpanded
                };
            }
            var backupSettings = new BackupSettings {
                FilesSystemFolders = folders,
                LastSuccessfullBackup = LastSuccessfullBackupDate
            };
            BackupSettings.Save(backupSettingsPath, backupSettings);
        }

        /// <summary>
        /// Resolves two directory levels above DataDirectory. For example, C:\App\Data\Files gives
        /// C:\App\backup.settings.
        /// </summary>
        private static string GetBackupSettingsPath()
        {
            return Path.Combine(Directory.GetParent(Directory.GetParent(ConfigurationManager.AppSettings["DataDirectory"]).FullName).FullName, "backup.settings");
        }

        /// <summary>
        /// Collapses every node that has no supported files anywhere in its subtree, and still
        /// recurses into collapsed nodes.
        /// </summary>
        private static void CollapseEmptyBranches(List<FileSystemFolderViewModel> fileSystemFolders)
        {
            foreach (var fileSystemFolder in fileSystemFolders)
            {
                if (fileSystemFolder.TotalFilesCount == 0)
                {
                    fileSystemFolder.IsExpanded = false;
                }

                CollapseEmptyBranches(fileSystemFolder.Children);
            }
        }

        private void PostProcessFileSystemFolders()
        {
            // Renames the root to the translated MyTags name and then matches its children against
            // the MyTags collections.
            FileSystemFolders[0].Name = _collectionsPanelViewModel.MyTags.Name.Translate();
            PostProcessFileSystemFolders(
                FileSystemFolders[0].Children,
                _collectionsPanelViewModel.MyTags.Children);
        }

        /// <summary>
        /// Join is an inner join on lowercased names. Unmatched folders keep a null CollectionId
        /// and are not descended into, so their whole subtree stays unmatched. Matched folders take
        /// the collection's exact casing.
        /// </summary>
        private static void PostProcessFileSystemFolders(List<FileSystemFolderViewModel> children, IEnumerable<CollectionViewModel> collectionViewModels)
        {
            foreach (var (child, collectionViewModel) 
                     in children.Join(collectionViewModels,
                                      child => child.Name.ToLowerInvariant(),
                                      collectionViewModel => collectionViewModel.Name.ToLowerInvariant(),
                                      (child, collectionViewModel) => (child, collectionViewModel)))
                {
                    child.Name = collectionViewModel.Name;
                    child.CollectionId = collectionViewModel.Id;
                    PostProcessFileSystemFolders(child.Children, collectionViewModel.Children);
                }
        }


        /// <summary>
        /// Releases the tree and caches; members that read FileSystemFolders[0] need Init again
        /// afterwards. The settings path is kept.
        /// </summary>
        public void Uninitialize()
        {
            FileSystemFolders = null;
            BackupProject = null;
            _fileSystemFoldersDictionary = null;
            _extensions = null;
        }

        /// <summary>
        /// Sums only the checked nodes' own files across the whole tree, and stores the file count
        /// for progress reporting.
        /// </summary>
        public void CalculateBackupSize()
        {
            var rootFolder = FileSystemFolders[0];
            var backupStatistics = GetBranchStatistics(rootFolder);
            BackupSize = backupStatistics.FilesSize;
            _backupFilesCount = backupStatistics.FilesCount;
        }

        /// <summary>
        /// Called after a folder's check changes. Its state is pushed to descendants first, so that
        /// the size, opacity and saved settings all reflect the new selection.
        /// </summary>
        public void RefreshOpacityCheckStateAndBackupSize(FileSystemFolderViewModel folder)
        {
            var isChecked = folder.IsChecked;

            PropagateAction(folder.Children,
                            child => { child.IsChecked = isChecked; });

            CalculateBackupSize();

            CalculateOpacity(FileSystemFolders);

            SaveBackupSettings(_backupSettingsPath);
        }

        /// <summary>
        /// Works in post-order, so each parent reads children whose IsOpaque is already updated.
        /// For example, an unchecked parent with one checked grandchild becomes opaque through its
        /// child.
        /// </summary>
        private static void CalculateOpacity(List<FileSystemFolderViewModel> fileSystemFolders)
        {
            foreach(var fileSystemFolder in fileSystemFolders)
            {
                CalculateOpacity(fileSystemFolder.Children);

                fileSystemFolder.IsOpaque = fileSystemFolder.IsChecked || fileSystemFolder.Children.Any(ch => ch.IsOpaque);
            }
        }

        /// <summary>
        /// Nodes without files in their subtree are not passed to the action, but the walk still
        /// recurses into them.
        /// </summary>
        private static void PropagateAction(List<FileSystemFolderViewModel> children, Action<FileSystemFolderViewModel> action)
        {
            foreach(var fileSystemFolderViewModel in children)
            {
                if (fileSystemFolderViewModel.HasFilesItSelfOrInDescendants)
                {
                    action(fileSystemFolderViewModel);
                }
                PropagateAction(fileSystemFolderViewModel.Children, action);
            }
        }

        /// <summary>
        /// Counts a node's own files only when that node is checked, while still adding its
        /// children's totals. For example, an unchecked root with 100 bytes, a checked child with
        /// 40 and an unchecked grandchild with 10 gives 40.
        /// </summary>
        private static BranchStatistics GetBranchStatistics(FileSystemFolderViewModel fileSystemFolder)
        {
            var filesSize = fileSystemFolder.IsChecked ? fileSystemFolder.FilesSize : 0;
            var filesCount = fileSystemFolder.IsChecked ? fileSystemFolder.FilesCount : 0;
            foreach(var child in fileSystemFolder.Children)
            {
                var childSize = GetBranchStatistics(child);
                filesSize += childSize.FilesSize;
                filesCount += childSize.FilesCount;
            }
            return new BranchStatistics {FilesCount = filesCount, FilesSize = filesSize};
        }

        /// <summary>
        /// Scans depth-first and yields one node per path. FilesCount and FilesSize cover the
        /// folder's direct matching files, while the Total values add the subtree. Subdirectories
        /// are always included, even when they are empty.
        /// </summary>
        private IEnumerable<FileSystemFolderViewModel> BuildFileSystemTree(params string[] paths)
        {
            foreach (var directoryPath in paths)
            {
                var files = ZlpIOHelper.GetFiles(directoryPath, "*.*", SearchOption.TopDirectoryOnly)
                                             .Where(file => _extensions.Contains(file.Extension))
                                             .ToArray();

                var childrenPaths = ZlpIOHelper.GetDirectories(directoryPath, "*.*", SearchOption.TopDirectoryOnly).ToArray();
                
                var children = BuildFileSystemTree(childrenPaths.Select(cp => cp.FullName).ToArray()).ToList();
                
                // Gives the total length in bytes of the filtered files only.
                var filesSize = files.Sum(file => new ZlpFileInfo(file).Length);
                
                var fileSystemFolder = new FileSystemFolderViewModel {
                    Name = Path.GetFileName(directoryPath),
                    FilesCount = files.Length,
                    TotalFilesCount = files.Length + children.Sum(folder => folder.TotalFilesCount),
                    FilesSize = filesSize,
                    TotalFilesSize = filesSize + children.Sum(folder => folder.TotalFilesSize),
                    Children = children
                };
                
                yield return fileSystemFolder;
            }
        }

        /// <summary>
        /// Prunes the tree to nodes that are checked or have kept descendants. An unchecked node
        /// kept only as a container gets IncludeFiles false and zero counts. Each node receives its
        /// parent's collection id.
        /// </summary>
        private IEnumerable<BackupCollectionModel> GetOnlyNodesToBackup(List<FileSystemFolderViewModel> fileSystemFolders, Guid? parentCollectionId = null)
        {
            foreach (var fileSystemFolder in fileSystemFolders)
            {
                var children = GetOnlyNodesToBackup(fileSystemFolder.Children, fileSystemFolder.CollectionId).ToArray();
                if (fileSystemFolder.IsChecked || children.Any())
                {
                    yield return new BackupCollectionModel {
                        ParentCollectionId = parentCollectionId,
                        CollectionId = fileSystemFolder.CollectionId,
                        CollectionName = fileSystemFolder.Name,
                        Children = children,
                        IncludeFiles = fileSystemFolder.IsChecked,
                        FilesCount = fileSystemFolder.IsChecked ? fileSystemFolder.FilesCount : 0,
                        FilesSize = fileSystemFolder.IsChecked ? fileSystemFolder.FilesSize : 0
                    };
                }
            }
        }

        public async Task RunNow()
        {
            await _exceptionHandler.RunSafely(BusyIndicatorState.Synchronizing, async () =>
            {
                try
                {
                    // Disconnects and selects the default project before any server query, so the
                    // lookups that follow target that project.
                    await PrepareDataStore();

                    if (!await RemovedPreviousBackupCollectionFromServer())
                    {
                        // The user chose to keep the old backup, so nothing is created or
                        // uploaded.
                        return;
                    }

                    // A delta of zero rewrites the busy message to show 0% before any upload.
                    ReportProgress();

                    var backupCollectionOnServer = await _dataStore.Cloud.AddCollection(BackupCollection);

                    // Only the top-level nodes get the timestamp suffix; BackupToServer recurses
                    // with appendDate false.
                    await BackupToServer(GetOnlyNodesToBackup(FileSystemFolders).ToArray(),
                                         backupCollectionOnServer,
                                         true);

                    // Recorded in local time, whereas the collection names use UTC.
                    LastSuccessfullBackupDate = DateTime.Now;

                    SaveBackupSettings(_backupSettingsPath);

                    _applicationLogger.Information("Backup finished");
                }
                finally
                {
                    // Runs even when the backup fails or is declined, so the next run starts its
                    // percentage at zero.
                    _savedFilesCount = 0;
                }
            });
        }

        /// <summary>
        /// Strips the trailing run of digits, dots, spaces and '%' from the current message, then
        /// appends the new percentage using integer division. For example, "Saving... 40%" with 9
        /// of 20 files saved becomes "Saving 45%".
        /// </summary>
        private void ReportProgress(int delta = 0)
        {
            _savedFilesCount += delta;
            var busyMessage = _busyIndicator.BusyMessage;
            var i = busyMessage.Length - 1;
            while (i >= 0)
            {
                var c = busyMessage[i];
                if (!(c == '.' || char.IsDigit(c) || c == ' ' || c == '%'))
                {
                    break;
                }
                i--;
            }

            _busyIndicator.BusyMessage = $"{busyMessage.Remove(i + 1)} {_savedFilesCount * 100 / _backupFilesCount}%";
        }

        /// <summary>
        /// Single throws unless exactly one cloud project is marked default, unlike the
        /// SingleOrDefault used in Init.
        /// </summary>
        private async Task PrepareDataStore()
        {
            _dataStore.Cloud.Disconnect();

            await _dataStore.Cloud.SetProjectId(
                _projectToolbarViewModel.CloudProjects.Single(p => p.IsDefault).Id);
        }

        /// <summary>
        /// Returns true when there is no previous root "Backup" collection or the user confirms its
        /// deletion, and false when the user keeps it. SingleOrDefault throws if two root
        /// collections match the name ignoring case.
        /// </summary>
        private async Task<bool> RemovedPreviousBackupCollectionFromServer()
        {
            // Remove old backups
            var rootCollectionsOnServer = (await _dataStore.Cloud.LoadProjectBatch(true)).RootCollections;
            var backupCollectionNameOnServer = BackupCollection;
            var backupCollectionOnServer =
                rootCollectionsOnServer.SingleOrDefault(collection =>
                                                            collection.Name.Equals(backupCollectionNameOnServer,
                                                                                   StringComparison
                                                                                      .InvariantCultureIgnoreCase));
            if (backupCollectionOnServer == null)
            {
                return true;
            }

            var vm = new MyMessageBoxViewModel(Strings.IDS_Are_you_sure_you_want_to_remove_previous_backup,
                                               Strings.IDS_Creating_new_backup,
                                               MyMessageBoxViewModel.MessageType.Question,
                                               null,
                                               null,
                                               false)
            {
                OkButtonText = Strings.IDS_Create_new_backup,
                CancelButtonText = Strings.IDS_Keep_previous_backup
            };
            // Waits for the user's answer, because the deletion depends on IsOkPressed.
            await IoC.Get<IWindowManager>().ShowDialogAsync(vm);
            if (!vm.IsOkPressed)
            {
                return false;
            }

            _applicationLogger.Information("Starting Backup");
            await _dataStore.Cloud.DeleteCollection(backupCollectionOnServer.Id);

            return true;
        }

        /// <summary>
        /// Creates one server collection per node under the given parent, then recurses with the
        /// new collection as parent. When appendDate is true, the name gets the current UTC time in
        /// parentheses, formatted as yyyy-MM-dd HH:mm:ss UTC.
        /// </summary>
        private async Task BackupToServer(BackupCollectionModel[] backupTree, ApiCollection parentCollectionOnServer, bool appendDate = false)
        {
            foreach (var backupCollectionItem in backupTree)
            {
                var collectionOnServer = await _dataStore.Cloud.AddCollection(
                                                                              appendDate
                                                                                  ? $"{backupCollectionItem.CollectionName} ({DateTime.UtcNow:yyyy'-'MM'-'dd HH':'mm':'ss 'UTC'})"
                                                                                  : backupCollectionItem.CollectionName,
                                                                              parentCollectionOnServer?.Id);

                // Files are uploaded for matched nodes, and for top-level nodes, whose null id
                // makes GetLocalFiles fetch root files. Deeper unmatched nodes get an empty server
                // collection.
                if (backupCollectionItem.IncludeFiles && (backupCollectionItem.CollectionId != null || appendDate))
                {
                    await UploadFiles(backupCollectionItem, collectionOnServer);
                }

                await BackupToServer(backupCollectionItem.Children, collectionOnServer);
            }
        }

        /// <summary>
        /// pageIndex is 1-based here, because UploadFiles passes pageIndex + 1. A null collection
        /// id selects the root files.
        /// </summary>
        private async Task<Tuple<int, List<ApiFile>>> GetLocalFiles(int pageIndex, Guid? collectionId)
        {
            var filesInfo = new GetFilesInfo(pageIndex, MoreLinq.BatchSize);
            var fileQuerySettings = new FileQuerySettings(null, "Name");
            var localDataStore = _dataStore.Local;
            return await (collectionId == null
                              ? localDataStore.GetRootFiles(filesInfo, fileQuerySettings)
                              : localDataStore.GetCollectionFiles(collectionId.Value, filesInfo, fileQuerySettings));
        }

        private async Task UploadFiles(BackupCollectionModel collectionLocal, ApiCollection collectionOnServer)
        {
            var uploadList = new List<UploadFileModel>(MoreLinq.BatchSize);

            // This is the ceiling of FilesCount / BatchSize. For example, 250 files with a batch
            // size of 100 gives 2 + 1 = 3 pages.
            var pageCount = (collectionLocal.FilesCount / MoreLinq.BatchSize) + (collectionLocal.FilesCount % MoreLinq.BatchSize == 0 ? 0 : 1);
            for (var pageIndex = 0; pageIndex < pageCount; pageIndex++)
            {
                var localFilesBatch = await GetLocalFiles(pageIndex + 1, collectionLocal.CollectionId);

                foreach (var file in localFilesBatch.Item2)
                {
                    // Files of unsupported types are skipped but still counted in the progress
                    // delta below.
                    if (file.Type.IsSupportedToUpload())
                    {
                        var uploadFileModel = new UploadFileModel {
                            Name = file.Name,
                            Extension = file.Type,
                            ZippedData = ZipUtility.Zip(await _dataStore.Local.GetFileBody(file.Id))
                        };
                    
                        uploadList.Add(uploadFileModel);
                    }
                }

                // Sends the whole page in one call, even if every file in it was skipped.
                await _dataStore.Cloud.UploadFiles(collectionOnServer.Id, uploadList);

                // The same list is reused for each page, so it is cleared after each upload.
                uploadList.Clear();

                ReportProgress(localFilesBatch.Item2.Count);

                // Pauses 0.1 seconds between pages, but not after the last one.
                if (pageIndex != pageCount - 1)
                {
                    await Task.Delay(TimeSpan.FromSeconds(0.1));
                }
            }
        }
    }

    /// <summary>
    /// Holds the checked-file totals that GetBranchStatistics returns for a subtree.
    /// </summary>
    internal struct BranchStatistics
    {
        public int FilesCount { get; set; }
        public long FilesSize { get; set; }
    }

    /// <summary>
    /// A node of the pruned tree built by GetOnlyNodesToBackup and consumed by BackupToServer and
    /// UploadFiles.
    /// </summary>
    internal class BackupCollectionModel
    {
        public Guid? ParentCollectionId { get; set; }

        public Guid? CollectionId { get; set; }

        public string CollectionName { get; set; }

        public bool IncludeFiles { get; set; }

        public int FilesCount { get; set; }
        
        public long FilesSize { get; set; }

        public BackupCollectionModel[] Children { get; set; }
    }

    /// <summary>
    /// The JSON shape of backup.settings. Save overwrites the file, and Load reads it back through
    /// the shared deserialize helper.
    /// </summary>
    internal class BackupSettings
    {
        public DateTime? LastSuccessfullBackup { get; set; }

        public BackupFolderSettings[] FilesSystemFolders { get; set; }

        public static void Save(string path, BackupSettings backupSettings)
        {
            var body = JsonConvert.SerializeObject(backupSettings, Formatting.Indented);
            File.WriteAllText(path, body);
        }

        public static BackupSettings Load(string path)
        {
            return JsonConverterHelper.Deserialize<BackupSettings>(File.ReadAllText(path));
        }
    }

    /// <summary>
    /// One entry per tree node, where a null CollectionId stands for the root.
    /// </summary>
    internal struct BackupFolderSettings
    {
        public Guid? CollectionId { get; set; }
        public bool IsChecked { get; set; }
        public bool IsExpanded { get; set; }
    }
}
