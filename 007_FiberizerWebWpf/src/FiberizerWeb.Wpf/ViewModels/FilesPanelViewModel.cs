/*
 * Drives a file-list panel: it pages through the files of the selected collection, tracks which
 * files are checked and how they are grouped, and opens the selected file in a matching document
 * view model on the right panel. Changing the collection, sort order, page size or page, or
 * raising the action filter's update flag, all lead to RefreshItemsAsync, which replaces Items.
 * The Items setter then restores check marks and reselects a remembered file id. Selecting a file
 * first runs BeforeSelectedNewDocument to deactivate markers, save a dirty scheme and persist UI
 * parameters, then DoLoadDocument picks a loader by the file's runtime type. Check changes flow
 * from each item's IsChecked through a collection tracker into CurrentCheckedItems, and
 * GroupCheckedItems moves that set into CheckedGroups.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using C1.WPF.PdfViewer;
using Fiberizer.Common;
using Fiberizer.Common.Fiberscope;
using Fiberizer.Common.Monads;
using Fiberizer.Dal;
using Fiberizer.Dal.Models;
using FiberizerApi.DAL.Models.FileType;
using FiberizerApi.Shared.Models.LinkMap;
using FiberizerShared;
using FiberizerWeb.Abstract;
using FiberizerWeb.AbstractUi.Document;
using FiberizerWeb.DocumentManagement.Documents;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.Utils;
using FiberizerWeb.ViewModels.Dialogs;
using FiberizerWeb.ViewModels.Files;
using FiberizerWeb.ViewModels.Filter;
using Brasazo.OtdrDataFormat;
using Brasazo.SharedCommons.Miscellanea;
using Brasazo.SharedCommons.Mvvm;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using SchemeEditor.ViewModels;
using ExifLib;

namespace FiberizerWeb.ViewModels
{
    /// <summary>
    /// Implements ISchemeEditorPart so the scheme editor can ask this panel to close, save or
    /// generate traces for the current selection. Close and Save cast SelectedFile directly to
    /// OxSchemeFileViewModel, so they require a scheme file to be selected.
    /// </summary>
    public class FilesPanelViewModel : PropertyChangedBase, ISchemeEditorPart
    {
        private readonly IApplicationLogger _applicationLogger;
        /// <summary>
        /// File that StartEdit asked to edit before it was loaded. CheckRequireEdit applies edit
        /// mode once loading finishes if this is still the selected file, and it clears the field
        /// in every case.
        /// </summary>
        private FileViewModel _requireEditFileViewModel;
        /// <summary>
        /// Watches IsChecked on every item of Items and calls CheckUncheckFile for each change. The
        /// Items setter repoints its Values to each new collection.
        /// </summary>
        private CollectionTracker<FileViewModel> _filesTracker;
        /// <summary>
        /// Held in a field so the subscription stays alive; it only re-raises change notifications
        /// for the wrapper properties when the shared settings change elsewhere.
        /// </summary>
        private CompositionObserver<UserCloudSettings> _trackUserCloudSettings;
        /// <summary>
        /// A non-null subscription means _mpoViewTiles holds a valid tile set for the multi-image
        /// fiberscope view. LoadFiberscopeViewModel disposes both when the panel's collection
        /// changes or when a file outside the tiles is opened.
        /// </summary>
        private IDisposable _mpoViewSubscription;
        /// <summary>
        /// Shared by every FiberscopeViewModel built from the cache, and indexed by each image's
        /// 1-based index minus one.
        /// </summary>
        private FiberscopeTileViewModel[] _mpoViewTiles;
        private FileViewModel _selectedCheckedItem;
        private bool _showCheckedItems;
        private bool _filterShow;
        private SorFileViewModel _referenceTrace;
        /// <summary>
        /// Id to reselect when Items next arrives. ChangeSelectedFile and SelectFileAsync set it;
        /// ClearSelection and ChangeSelectedRelatedFile clear it.
        /// </summary>
        private Guid? _selectedFileId;
        private FileViewModel _selectedFile;
        private FileViewModel _selectedRelatedFile;
        /// <summary>
        /// Main-list file whose relations are listed in RelatedFiles. It stays set while a related
        /// file is selected, so GotoParent can return to it.
        /// </summary>
        private FileViewModel _relatedParentFile;
        private SchemeViewModel _schemeViewModel;
        private DocumentViewModel _documentViewModel;
        private PdfViewModel _pdfViewModel;
        private ReportViewModel _reportViewModel;
        private FiberscopeViewModel _fiberscopeViewModel;
        private OpticalTesterViewModelBase _opticalTesterViewModel;
        private DocumentManagement.Documents.VScout.LinkMapViewModelBase _linkMapViewModel;
        private CollectionViewModel _selectedCollection;
        private ObservableCollection<FileViewModel> _items;
        private ObservableCollection<FileViewModel> _relatedFiles;
        private CompositionObserver<ActionFilterParametersViewModel> _actionFilterObserver;

        public IExceptionHandler ExceptionHandler { get; }
        public IBusyIndicator BusyIndicator { get; }
        public LoadingManager LoadingManager { get; }
        public DataStore DataStore { get; }
        public IMessageBoxService MessageBoxService { get; }
        public UserCloudSettings UserCloudSettings { get; }
        public CollectionsPanelViewModel CollectionsPanel { get; }
        public RightPanelManagerViewModel RightPanelManagerViewModel { get; }

        /// <summary>
        /// While set, UpdateFlag changes from ActionFilterParameters start no reload.
        /// ResetActionFilter sets it so that clearing criteria and replacing locations do not
        /// reload once per change.
        /// </summary>
        private readonly Flag _suspendActionFilterUpdating = new Flag();

        /// <summary>
        /// The checked-item collections are created before Init, so RestoreCheck, CheckUncheckFile
        /// and the count properties never see them as null.
        /// </summary>
        public FilesPanelViewModel(IExceptionHandler exceptionHandler,
            IBusyIndicator busyIndicator,
            LoadingManager loadingManager,
            DataStore dataStore,
            IMessageBoxService messageBoxService,
            UserCloudSettings userCloudSettings,
            CollectionsPanelViewModel collectionsPanel,
            RightPanelManagerViewModel rightPanelManagerViewModel,
            IApplicationLogger applicationLogger)
        {
            ExceptionHandler = exceptionHandler;
            BusyIndicator = busyIndicator;
            LoadingManager = loadingManager;
            DataStore = dataStore;
            MessageBoxService = messageBoxService;
            UserCloudSettings = userCloudSettings;
            CollectionsPanel = collectionsPanel;
            RightPanelManagerViewModel = rightPanelManagerViewModel;
            _applicationLogger = applicationLogger;
            CurrentCheckedItems = new ObservableCollection<FileViewModel>();
            CheckedGroups = new ObservableCollection<ObservableCollection<FileViewModel>>();

            Init();
        }

        /// <summary>
        /// Creates a new ActionFilterParametersViewModel and wires three observers. Items is still
        /// null when the constructor calls this, so the tracker starts empty, and the Items setter
        /// later points it at each loaded page.
        /// </summary>
        public void Init()
        {
            ActionFilterParameters = new ActionFilterParametersViewModel();
            // The handler ignores its model argument and reloads the whole page. RefreshItemsAsync
            // is started without awaiting, so load errors are reported by the exception handler
            // inside it.
            _actionFilterObserver = CompositionObserver.TrackProp(ActionFilterParameters)
                                                       .RegisterHandler(x => x.UpdateFlag, model =>
                                                       {
                                                           if (!_suspendActionFilterUpdating)
                                                           {
                                                               RefreshItemsAsync();
                                                           }
                                                       });

            // These handlers only re-raise notifications for the wrapper properties. They do not
            // reload; the wrapper setters start the reload when the change comes from this view
            // model.
            _trackUserCloudSettings = CompositionObserver.TrackProp(UserCloudSettings)
                    .RegisterHandler(e => e.PageSize, e => NotifyOfPropertyChange(() => PageSize))
                    .RegisterHandler(e => e.OrderBy, e => NotifyOfPropertyChange(() => OrderBy))
                    .RegisterHandler(e => e.OrderAscending, e => NotifyOfPropertyChange(() => OrderAscending));

            _filesTracker = CollectionTracker
                    .Track(Items)
                    .WatchItemPropertyChangeNotifyPerItem(
                        i => i.IsChecked,
                        CheckUncheckFile);
        }

        /// <summary>
        /// A new collection always starts on page 1, gets a fresh action filter and hides the
        /// checked-items list. CurrentCheckedItems and CheckedGroups are kept, so checks made in
        /// one collection survive switching to another.
        /// </summary>
        public CollectionViewModel SelectedCollection
        {
            get => _selectedCollection;
            set
            {
                if (Equals(value, _selectedCollection)) return;
                _selectedCollection = value;

                // Writes the field rather than PageIndex. The setter would check range against the
                // previous collection's NumberOfPages and start a second reload.
                _pageIndex = 1;
                NotifyOfPropertyChange(() => PageIndex);

                NotifyOfPropertyChange(() => SelectedCollection);
                NotifyOfPropertyChange(() => FilterEnabled);

                ResetActionFilter();
                RefreshItemsAsync();
                ShowCheckedItems = false;
            }
        }

        /// <summary>
        /// Hides the filter panel, clears its criteria and refills the candidate locations. For a
        /// cable collection these are only the locations whose Cables list contains the cable id.
        /// Otherwise all locations are used, or an empty list when Infrastructure is null.
        /// </summary>
        private void ResetActionFilter()
        {
            // All changes happen under suspension so the UpdateFlag handler stays quiet. The
            // SelectedCollection setter reloads once right after this returns.
            using(_suspendActionFilterUpdating.Set())
            {
                FilterShow = false;
                ActionFilterParameters.ResetFilter();

                var infrastructureProvider = IoC.Get<FiberizerWebDataOperationsService.InfrastructureProvider>();
                if (SelectedCollection is CableViewModel cable)
                {
                    ActionFilterParameters.Locations = infrastructureProvider.Graph.Locations.Values
                                                                           .Where(x => x.Cables.Contains(cable.Id))
                                                                           .ToList();
                }
                else
                {
                    ActionFilterParameters.Locations = infrastructureProvider.Infrastructure?.Graph.Locations.Values
                                                                           .ToList() ?? new List<Location>();
                }
            }
        }

        #region Order

        /// <summary>
        /// Stored in the user settings rather than locally, so the order persists with them. A
        /// change reloads the current page but keeps the page index.
        /// </summary>
        public OrderBy OrderBy
        {
            get => UserCloudSettings.OrderBy;
            set
            {
                if (value == UserCloudSettings.OrderBy)
                    return;
                UserCloudSettings.OrderBy = value;
                NotifyOfPropertyChange(() => OrderBy);
                RefreshItemsAsync();
            }
        }

        public bool OrderAscending
        {
            get => UserCloudSettings.OrderAscending;
            set
            {
                if (value == UserCloudSettings.OrderAscending)
                    return;
                UserCloudSettings.OrderAscending = value;
                NotifyOfPropertyChange(() => OrderAscending);
                RefreshItemsAsync();
            }
        }

        #endregion
        #region Paging, Filtration

        /// <summary>
        /// Null is accepted; RefreshItemsAsync sets null while loading. The order of steps matters:
        /// check marks are restored on the new items, then the tracker is repointed, then the view
        /// is notified and reselection is deferred.
        /// </summary>
        public ObservableCollection<FileViewModel> Items
        {
            get => _items;
            private set
            {
                if (Equals(value, _items))
                    return;
                _items = value;
                
                // RestoreCheck runs before _filesTracker is repointed, so the tracker takes over
                // the new items only after their check marks are set.
                RestoreCheck();
                _filesTracker.Values = Items;

                NotifyOfPropertyChange(() => Items);

                if (Items != null && Items.Any())
                {
                    // Deferred through the dispatcher so the view binds the new list before
                    // SelectedFile changes. The conditions are checked again inside because
                    // another refresh may have replaced Items first. If the id is not on this
                    // page, SingleOrDefault returns null, the SelectedFile setter ignores it, and
                    // the selection stays as it was.
                    App.Current.DispatcherBeginInvoke(new Action(() =>
                    {
                        if (_selectedFileId.HasValue && Items != null && System.Linq.Enumerable.Any(Items))
                        {
                            SelectedFile = System.Linq.Enumerable.SingleOrDefault(Items,
                                                                                  y => y.Id == _selectedFileId.Value);
                        }
                    }));
                }

                // Items is replaced after every page move, and these flags depend on _pageIndex
                // and NumberOfPages, so they are re-raised here once the reload is done.
                NotifyOfPropertyChange(() => CanGoToTheFirstPage);
                NotifyOfPropertyChange(() => CanGoToThePreviousPage);
                NotifyOfPropertyChange(() => CanGoToTheNextPage);
                NotifyOfPropertyChange(() => CanGoToTheLastPage);
            }
        }

        /// <summary>
        /// Has no equality check, so every assignment raises a notification, even the same or a
        /// null collection.
        /// </summary>
        public ObservableCollection<FileViewModel> RelatedFiles
        {
            get => _relatedFiles;
            set
            {
                _relatedFiles = value;
                NotifyOfPropertyChange(() => RelatedFiles);
            }
        }

        /// <summary>
        /// First publishes null and then the new value. A list that sets the same item again
        /// therefore still sees a change. A non-null item starts a document load without awaiting
        /// it and does not change SelectedFile. Null clears the whole selection.
        /// </summary>
        public FileViewModel SelectedCheckedItem
        {
            get => _selectedCheckedItem;
            set
            {
                _selectedCheckedItem = null;
                NotifyOfPropertyChange(() => SelectedCheckedItem);
                _selectedCheckedItem = value;

                if (_selectedCheckedItem != null)
                {
                    LoadDocumentAsync(_selectedCheckedItem);
                }
                else
                {
                    ClearSelection();
                }

                NotifyOfPropertyChange(() => SelectedCheckedItem);
            }
        }

        /// <summary>
        /// Flattened copy: current checks first, then each saved group in CheckedGroups order,
        /// newest group first. A file checked in more than one place appears once per place.
        /// </summary>
        public List<FileViewModel> CheckedItems => CurrentCheckedItems.Concat(CheckedGroups.SelectMany(x => x)).ToList();
        /// <summary>
        /// True only when files are checked and no group has been saved yet. In that case
        /// GetAllCheckedGroups splits the current checks by file type itself.
        /// </summary>
        public bool CanApplyShortcutCheckedGrouping()
        {
            return CurrentCheckedItems.Count > 0 && CheckedGroups.Count == 0;
        }

        /// <summary>
        /// Example of the shortcut: current checks {sor A, pdf B, sor C} with no saved groups give
        /// two lists, {A, C} and {B}, one per runtime type. Otherwise the current checks become one
        /// list, if there are any, followed by each saved group unchanged and without splitting by
        /// type.
        /// </summary>
        public List<List<FileViewModel>> GetAllCheckedGroups()
        {
            if (CanApplyShortcutCheckedGrouping())
            {
                return CurrentCheckedItems.ToLookup(x => x.GetType())
                                          .Select(byTypeGroup => byTypeGroup.ToList())
                                          .ToList();
            }

            var checkedGroups = new List<List<FileViewModel>>();
            if(CurrentCheckedItems.Count > 0)
            {
                checkedGroups.Add(CurrentCheckedItems.ToList());
            }
            checkedGroups.AddRange(CheckedGroups.Select(group => group.ToList()));
            return checkedGroups;
        }

        public bool IsItemCheckedInCurrent => CurrentCheckedItems.Count > 0;
        public bool IsAnyItemChecked => CurrentCheckedItems.Count > 0 || CheckedGroups.Count > 0;
        /// <summary>
        /// Lists saved group sizes only, for example groups of 3 and 5 items give "/3/5". It is
        /// empty when there are no groups, and current checks are not counted.
        /// </summary>
        public string CheckedGroupItemsStr
        {
            get
            {
                string ret = string.Empty;
                foreach (ObservableCollection<FileViewModel> group in CheckedGroups)
                {
                    ret += "/{0}".FormatWith(group.Count);
                }

                return ret;
            }
        }
        public bool ShowCheckedItems
        {
            get => _showCheckedItems;
            set
            {
                if (_showCheckedItems == value)
                    return;

                _showCheckedItems = value;
                NotifyOfPropertyChange(() => ShowCheckedItems);
            }
        }

        /// <summary>
        /// Unchecks only the items on the current page. Each change reaches CheckUncheckFile
        /// through the tracker and removes that file from CurrentCheckedItems. Files checked on
        /// other pages stay there, so callers clear the list explicitly afterwards.
        /// </summary>
        private void ClearItemsSelection()
        {
            if (Items != null)
            {
                foreach (FileViewModel fileViewModel in Items)
                {
                    fileViewModel.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Setting Items to null also repoints the tracker to null. Checks and the file selection
        /// are left alone.
        /// </summary>
        public void ClearItems()
        {
            Items = null;
            RelatedFiles = null;
        }

        /// <summary>
        /// Unchecks the visible items first so their page state matches. Then it empties both
        /// lists, which also drops checks from other pages and all saved groups.
        /// </summary>
        public void ClearCheckedItems()
        {
            ClearItemsSelection();
            CurrentCheckedItems.Clear();
            CheckedGroups.Clear();
            ShowCheckedItems = false;

            NotifyOfPropertyChange(() => IsAnyItemChecked);
            NotifyOfPropertyChange(() => IsItemCheckedInCurrent);
            NotifyOfPropertyChange(() => CheckedGroupItemsStr);
        }

        /// <summary>
        /// Runs synchronously; the returned task is already complete. The new group goes in at
        /// index 0, so CheckedGroups is ordered newest first.
        /// </summary>
        public async Task GroupCheckedItems()
        {
            // The snapshot is taken before ClearItemsSelection. Unchecking through the tracker
            // would otherwise remove the files from CurrentCheckedItems before they were copied.
            CheckedGroups.Insert(0, CurrentCheckedItems.ToObservableCollection());
            ClearItemsSelection();
            CurrentCheckedItems.Clear();

            NotifyOfPropertyChange(() => IsAnyItemChecked);
            NotifyOfPropertyChange(() => IsItemCheckedInCurrent);
            NotifyOfPropertyChange(() => CheckedGroupItemsStr);
        }

        /// <summary>
        /// The source is either CurrentCheckedItems or one of CheckedGroups. For the current list,
        /// the matching page item is unchecked too, which requires Items to be non-null. Removing
        /// the file from the source afterwards leaves it unchanged if the tracker already removed
        /// it.
        /// </summary>
        public void DeselectChecked(FileViewModel fileViewModel, ObservableCollection<FileViewModel> source)
        {
            bool isCurrent = source == CurrentCheckedItems;
            if (isCurrent)
            {
                var file = Items.SingleOrDefault(x => x.Id == fileViewModel.Id);
                if (file != null)
                {
                    file.IsChecked = false;
                }
            }

            source.Remove(fileViewModel);
            // A group emptied here is removed from CheckedGroups. The current list stays in place
            // even when empty, and the checked list is hidden once nothing is checked anywhere.
            if (!isCurrent && source.Count == 0)
            {
                CheckedGroups.Remove(source);
            }
            if (!IsAnyItemChecked)
            {
                ShowCheckedItems = false;
            }

            NotifyOfPropertyChange(() => IsAnyItemChecked);
            NotifyOfPropertyChange(() => IsItemCheckedInCurrent);
            NotifyOfPropertyChange(() => CheckedGroupItemsStr);
        }

        /// <summary>
        /// Matches by Id rather than by reference, because a reloaded page holds new instances of
        /// the same files. A file is added only when missing and removed only when present, so
        /// repeated notifications cannot create duplicates.
        /// </summary>
        private void CheckUncheckFile(FileViewModel fileViewModel)
        {
            bool check = fileViewModel.IsChecked;

            FileViewModel checkedFile = CurrentCheckedItems.SingleOrDefault(f => f.Id == fileViewModel.Id);
            if (checkedFile != null)
            {
                if (!check)
                {
                    CurrentCheckedItems.Remove(checkedFile);
                }
            }
            else
            {
                if (check)
                {
                    CurrentCheckedItems.Add(fileViewModel);
                }
            }

            NotifyOfPropertyChange(() => IsAnyItemChecked);
            NotifyOfPropertyChange(() => IsItemCheckedInCurrent);
            NotifyOfPropertyChange(() => CheckedGroupItemsStr);

            NotifyOfPropertyChange(() => CanCheckAll);
            NotifyOfPropertyChange(() => CheckAllImageSource);
        }

        /// <summary>
        /// For each remembered check whose id is on the new page, marks the new instance checked
        /// and swaps it into CurrentCheckedItems. Later page edits then act on the same object.
        /// Example: remembered ids {1, 7}, and the page holds 7: entry 7 is replaced and entry 1
        /// keeps its old instance.
        /// </summary>
        private void RestoreCheck()
        {
            if (Items == null)
                return;
            for (int i = 0; i < CurrentCheckedItems.Count; i++)
            {
                var checkFile = Items.SingleOrDefault(f => f.Id == CurrentCheckedItems[i].Id);
                if (checkFile != null)
                {
                    checkFile.IsChecked = true;
                    CurrentCheckedItems[i] = checkFile;
                }
            }

            NotifyOfPropertyChange(() => CanCheckAll);
            NotifyOfPropertyChange(() => CheckAllImageSource);

            NotifyOfPropertyChange(() => IsAnyItemChecked);
            NotifyOfPropertyChange(() => IsItemCheckedInCurrent);
            NotifyOfPropertyChange(() => CheckedGroupItemsStr);
        }

        /// <summary>
        /// Visible only while a related file, not a main-list file, is selected.
        /// </summary>
        public Visibility GotoParentVisibility => SelectedRelatedFile != null ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Requires _relatedParentFile to be set. ChangeSelectedFile sets it, selecting a related
        /// file keeps it, and ClearSelection nulls it.
        /// </summary>
        public async Task GotoParent()
        {
            await GoToRelatedFile(_relatedParentFile.Id);
        }

        /// <summary>
        /// The page index is 1-based, and the page size comes from the shared user settings.
        /// </summary>
        public GetFilesInfo CreateGetFilesInfo(CancellationToken ct)
        {
            return new GetFilesInfo(PageIndex, UserCloudSettings.PageSize, ct);
        }

        /// <summary>
        /// Builds the server sort string. Example: Type descending gives "Type desc,Name desc", and
        /// Name ascending gives "Name". Any other OrderBy value throws ArgumentException, which
        /// inside RefreshItemsAsync is handled by RunSafely. No file type filter is applied.
        /// </summary>
        public FileQuerySettings CreateFileQuerySettings()
        {
            string orderBy;
            switch (OrderBy)
            {
                case OrderBy.Name:
                    orderBy = "Name";
                    break;
                case OrderBy.DateEdit:
                    orderBy = "LastModified";
                    break;
                case OrderBy.Type:
                    orderBy = "Type";
                    break;
                default:
                    throw new ArgumentException($"Unknown argument = {OrderBy}");
            }

            orderBy += !OrderAscending ? " desc" : string.Empty;

            if (OrderBy == OrderBy.Type)
                orderBy += ",Name" + (!OrderAscending ? " desc" : string.Empty);
            
            var queryStrings = new FileQuerySettings((FileTypeFilter)null, orderBy);
            return queryStrings;
        }

        /// <summary>
        /// Empties Items and RelatedFiles at once so the view clears while loading. The files come
        /// from one of three sources: the collection itself when CanShowFiles, an empty result for
        /// the collection named "IDS_My_filters", or all files from the data store. Nothing is
        /// loaded without a selected collection.
        /// </summary>
        public async Task RefreshItemsAsync()
        {
            Items = null;
            RelatedFiles = null;

            await ExceptionHandler.RunSafely(LoadingManagerState.LoadingFiles,
            async ct =>
            {
                if (SelectedCollection == null)
                {
                    return;
                }
                PagingFilesResult pagingFilesResult;

                if (SelectedCollection.CanShowFiles)
                {
                    pagingFilesResult = await SelectedCollection.GetFiles(CreateGetFilesInfo(ct), CreateFileQuerySettings());
                }
                else if (SelectedCollection.Name == "IDS_My_filters")
                {
                    // Count 0 makes Items an empty collection and NumberOfPages 1. The null file
                    // list is never read.
                    pagingFilesResult = new PagingFilesResult(0, null);
                }
                else
                {
                    var apiResult = await DataStore.Current.GetAllFiles(CreateGetFilesInfo(ct), CreateFileQuerySettings());
                    pagingFilesResult = CollectionViewModel.FromApiResult(apiResult);
                }

                // A load cancelled while fetching stops here, before Items is assigned, so it
                // cannot overwrite a newer one.
                if (ct.IsCancellationRequested)
                    return;

                // Count is treated as the total for the query, not just this page, since the page
                // count is derived from it. When it is zero, Files is not touched, so a null Files
                // is allowed.
                int numberOfChildFiles = pagingFilesResult.Count;
                RefreshNumberOfPages(numberOfChildFiles);

                Items = new ObservableCollection<FileViewModel>(
                    numberOfChildFiles == 0
                        ? Enumerable.Empty<FileViewModel>()
                        : pagingFilesResult.Files);

            }, true);
        }

        /// <summary>
        /// Ceiling division with at least one page. Example: 45 files at page size 20 gives 2 with
        /// remainder 5, so 3 pages; 0 files gives 0, raised to 1. PageSize must be positive or the
        /// division throws.
        /// </summary>
        private void RefreshNumberOfPages(int numberOfChildFiles)
        {
            NumberOfPages = numberOfChildFiles / UserCloudSettings.PageSize;
            if (numberOfChildFiles % UserCloudSettings.PageSize != 0)
                NumberOfPages++;

            NumberOfPages = Math.Max(1, NumberOfPages);
        }

        /// <summary>
        /// Returns a task that is already completed with the given result, the same as
        /// Task.FromResult.
        /// </summary>
        public static Task<T> CreateTaskFromResult<T>(T result)
        {
            var tcs = new TaskCompletionSource<T>();
            tcs.SetResult(result);
            return tcs.Task;
        }

        /// <summary>
        /// A new array is built on every read.
        /// </summary>
        public int[] AvailablePageSizes => new[] {10, 20, 30, 50, 100};

        /// <summary>
        /// PageIndex is notified only after the reload finishes, so bound controls show the new
        /// page together with its items.
        /// </summary>
        async Task GoToTheSelectedPage()
        {
            await RefreshItemsAsync();
            NotifyOfPropertyChange(() => PageIndex);
        }

        /// <summary>
        /// A new page size resets to page 1 through the field before reloading, because the old
        /// index may be beyond the new page count.
        /// </summary>
        public int PageSize
        {
            get => UserCloudSettings.PageSize;
            set
            {
                if (value == UserCloudSettings.PageSize)
                    return;
                UserCloudSettings.PageSize = value;
                NotifyOfPropertyChange(() => PageSize);
                _pageIndex = 1;
                NotifyOfPropertyChange(() => PageIndex);
                RefreshItemsAsync();
            }
        }

        int _pageIndex = 1;
        /// <summary>
        /// Accepts 1 to NumberOfPages and throws IndexOutOfRangeException otherwise. The reload is
        /// started without awaiting, and PageIndex is notified only once it completes.
        /// </summary>
        public int PageIndex
        {
            get => _pageIndex;
            set
            {
                if (_pageIndex == value)
                    return;

                if (value < 1 || NumberOfPages < value)
                    throw new IndexOutOfRangeException();

                _pageIndex = value;

                GoToTheSelectedPage();
            }
        }

        /// <summary>
        /// Long while _pageIndex is int; GoToTheLastPage narrows it with a cast.
        /// </summary>
        long _numberOfPages = 1;
        public long NumberOfPages
        {
            get => _numberOfPages;
            set
            {
                if (_numberOfPages == value)
                    return;

                _numberOfPages = value;
                NotifyOfPropertyChange(() => NumberOfPages);
            }
        }

        /// <summary>
        /// Reloads even when already on page 1.
        /// </summary>
        public async Task GoToTheFirstPage()
        {
            _pageIndex = 1;
            await GoToTheSelectedPage();
        }

        /// <summary>
        /// Availability is derived from _pageIndex and NumberOfPages. It is re-raised whenever
        /// Items is replaced, so it lags until the reload completes.
        /// </summary>
        public bool CanGoToTheFirstPage => !(_pageIndex == 1);

        public async Task GoToThePreviousPage()
        {
            if (CanGoToThePreviousPage)
            {
                _pageIndex--;
                await GoToTheSelectedPage();
            }
        }

        public bool CanGoToThePreviousPage => _pageIndex > 1;

        /// <summary>
        /// Reloads even when already on the last page.
        /// </summary>
        public async Task GoToTheLastPage()
        {
            _pageIndex = (int) NumberOfPages;
            await GoToTheSelectedPage();
        }

        public bool CanGoToTheLastPage => !(_pageIndex == NumberOfPages);

        public async Task GoToTheNextPage()
        {
            if (CanGoToTheNextPage)
            {
                _pageIndex++;
                await GoToTheSelectedPage();
            }
        }

        public bool CanGoToTheNextPage => _pageIndex < NumberOfPages;

        #region ActionFilter

        public ActionFilterParametersViewModel ActionFilterParameters { get; set; }
        /// <summary>
        /// Filtering is offered only for cable collections. The SelectedCollection setter raises
        /// this when the collection changes.
        /// </summary>
        public bool FilterEnabled => SelectedCollection is CableViewModel;

        /// <summary>
        /// Returns resource string keys, not display text, so the button label follows FilterShow.
        /// </summary>
        public string FilterStrId => FilterShow ? "IDS_Cancel_filter" : "IDS_Set_filter";

        public bool FilterShow
        {
            get => _filterShow;
            set
            {
                if (value.Equals(_filterShow))
                    return;
                _filterShow = value;
                NotifyOfPropertyChange(() => FilterShow);
                NotifyOfPropertyChange(() => FilterStrId);
            }
        }

        /// <summary>
        /// Closing the panel clears the filter criteria first; opening it only shows the panel.
        /// </summary>
        public void ToggleFilterShow()
        {
            if (FilterShow)
            {
                ActionFilterParameters.ResetFilter();
            }

            FilterShow = !FilterShow;
        }
        #endregion
        #endregion



        /// <summary>
        /// Compared by reference. OnDeleteFiles unsets it when the trace is deleted.
        /// </summary>
        public SorFileViewModel ReferenceTrace
        {
            get => _referenceTrace;
            set
            {
                if (_referenceTrace == value)
                    return;
                _referenceTrace = value;
                NotifyOfPropertyChange(() => ReferenceTrace);
            }
        }

        /// <summary>
        /// A change runs ChangeSelectedFile without awaiting it, so the document is still loading
        /// when the setter returns. Use ClearSelection to deselect.
        /// </summary>
        public FileViewModel SelectedFile
        {
            get => _selectedFile;
            set
            {
                if (_selectedFile == value)
                    return;
                if (value == null)
                    return; // can't set selectedFile to null by setting SelectedFile, 
                            // but over the minor difference of view with "sivm=null" 
                            // there can be unpredictable results

                ChangeSelectedFile(value);
            }
        }

        /// <summary>
        /// Selecting a related file clears SelectedFile but keeps RelatedFiles and the parent, so
        /// the relation list stays visible. ChangeSelectedRelatedFile is started without awaiting
        /// it.
        /// </summary>
        public FileViewModel SelectedRelatedFile
        {
            get => _selectedRelatedFile;
            set
            {
                if (_selectedRelatedFile == value)
                    return;
                if (value == null)
                    return; // can't set selectedFile to null by setting SelectedFile, 
                            // but over the minor difference of view with "sivm=null" 
                            // there can be unpredictable results

                ChangeSelectedRelatedFile(value);
            }
        }

        /// <summary>
        /// Returns the panel to an empty state. Editing documents are taken out of edit mode,
        /// editable schemes become read-only, every document view model is dropped, and the right
        /// panel is cleared.
        /// </summary>
        public void ClearSelection()
        {            
            // Must run while the old selection fields are still set. BeforeSelectedNewDocument
            // does nothing when both are null, so any pending scheme save and UI parameters would
            // be lost.
            BeforeSelectedNewDocument();
            _relatedParentFile = null;
            _selectedFileId = null;
            _selectedFile = null;
            _selectedRelatedFile = null;
            NotifyOfPropertyChange(() => SelectedFile);
            NotifyOfPropertyChange(() => SelectedRelatedFile);
            NotifyOfPropertyChange(() => GotoParentVisibility);
            
            RelatedFiles = null;

            if (DocumentViewModel != null && DocumentViewModel.IsEditing)
            {
                DocumentViewModel.IsEditing = false;
            }
            DocumentViewModel = null;

            PdfViewModel = null;
            FiberscopeViewModel = null;
            OpticalTesterViewModel = null;
            LinkMapViewModel = null;
            SelectedOxSchemeFileViewModel = null;

            if (ReportViewModel != null && ReportViewModel.IsEditing)
            {
                ReportViewModel.IsEditing = false;
            }
            ReportViewModel = null;

            if (SchemeViewModel != null && SchemeViewModel.IsEditable)
            {
                SchemeViewModel.IsReadOnly = true;
            }
            SchemeViewModel = null;

            RightPanelManagerViewModel.SetRightPanel(null);
        }

        /// <summary>
        /// A main-list file also becomes the related parent, and any related selection is cleared.
        /// Relations are loaded before the document. A SOR file whose key events list is empty then
        /// triggers the automatic-analysis offer.
        /// </summary>
        private async Task ChangeSelectedFile(FileViewModel value)
        {
            BeforeSelectedNewDocument();
            _selectedRelatedFile = null;
            _selectedFileId = value.Id;
            _selectedFile = value;
            // Remembered so that after a related file is picked, GotoParent can come back here.
            _relatedParentFile = _selectedFile;
            NotifyOfPropertyChange(() => SelectedRelatedFile);
            NotifyOfPropertyChange(() => SelectedFile);
            NotifyOfPropertyChange(() => GotoParentVisibility);

            LoadRightRelations(SelectedFile);
            await LoadDocumentAsync(SelectedFile);

            var sorFileViewModel = SelectedFile as SorFileViewModel;
            if (sorFileViewModel != null && 
                sorFileViewModel.KeyEventsProvider.KeyEvents.Count == 0)
            {
                await FixKeyEvents(sorFileViewModel);
            }
        }

        /// <summary>
        /// Asks two questions, whether to analyse and then the analysis settings; declining either
        /// stops here. The file is analysed through the data store and its document is reloaded so
        /// the new events appear. The prompt text is formatted for a count of one file.
        /// </summary>
        private async Task FixKeyEvents(SorFileViewModel sorFileViewModel)
        {
            var isOk = await IoC.Get<IMessageBoxService>().AskYesNoAsync(Languages.Strings.IDS_Whould_you_like_to_run_automatic_analysis, Languages.Strings.IDS_This_sor_file_has_no_events);
            if (!isOk)
            {
                return;
            }

            var analyzeTxt = string.Format(Languages.Strings.IDS_AnalyzeAsk_X, 1);
            var settings = IoC.Get<UserCloudSettings>();
            var analyzeSettingsVm = new AnalyzeSettingsDialogViewModel(settings, analyzeTxt) { HideSpan = true  };
            await IoC.Get<IWindowManager>().ShowDialogAsync(analyzeSettingsVm);
            if (!analyzeSettingsVm.IsOkPressed)
                return;

            await IoC.Get<IExceptionHandler>().RunSafely(BusyIndicatorState.Analysing, async () =>
            {
                    await DataStore.Current.AnalyzeFiles(new List<SorFileViewModel>{ sorFileViewModel }, analyzeSettingsVm.GetSettings());
                    await LoadDocumentAsync(sorFileViewModel);
                
            }, false);
        }

        /// <summary>
        /// Keeps _relatedParentFile and RelatedFiles so the relation list and the parent link stay
        /// usable. The related file's own relations are reloaded before its document.
        /// </summary>
        private async Task ChangeSelectedRelatedFile(FileViewModel value)
        {
            BeforeSelectedNewDocument();
            _selectedFileId = null;
            _selectedFile = null;
            _selectedRelatedFile = value;
            NotifyOfPropertyChange(() => SelectedFile);
            NotifyOfPropertyChange(() => SelectedRelatedFile);
            NotifyOfPropertyChange(() => GotoParentVisibility);

            await SelectedRelatedFile.ReloadRightRelations();
            // Checked again after the await, because a ClearSelection during the reload can null
            // the field.
            if (SelectedRelatedFile != null)
            {
                await LoadDocumentAsync(SelectedRelatedFile);
            }
        }

        /// <summary>
        /// Does nothing when no file is selected. With a document view model open, it deactivates
        /// active markers and, if the selected scheme is dirty, starts a save without awaiting it.
        /// The view's UI parameters are then persisted for the outgoing file.
        /// </summary>
        private void BeforeSelectedNewDocument()
        {
            if ((_selectedFile ?? _selectedRelatedFile) == null)
            {
                return;
            }

            if (_documentViewModel != null)
            {
                // Deactivate markers (i10:3407)
                if (_documentViewModel.ActiveMarkersVm != null)
                {
                    _documentViewModel.ActiveMarkersVm.Deactivate();
                }

                // Save Oxford scheme if need (SchemeViewModel.IsDirty == true)
                if (SelectedOxSchemeFileViewModel != null && SelectedOxSchemeFileViewModel.SchemeViewModel.IsDirty)
                {
                    ExceptionHandler.RunSafely(BusyIndicatorState.None,
                        async () =>
                        {
                            await SelectedOxSchemeFileViewModel.Save();
                        }, false);
                }
            }

            SaveToUiParametters();
        }

        /// <summary>
        /// Set by DoLoadDocument for scheme files; cleared when documents are cleaned up or the
        /// file is deleted.
        /// </summary>
        internal OxSchemeFileViewModel SelectedOxSchemeFileViewModel { get; set; }

        /// <summary>
        /// Loads document from file (open file)
        /// </summary>
        /// <param name="fileViewModel"></param>
        public async Task LoadDocumentAsync(FileViewModel fileViewModel)
        {
            // Runs under the file-body loading state. Any exception queues ClearSelection as a
            // separate task that is not awaited, so the panel returns to empty, and is then
            // rethrown for RunSafely to handle.
            await ExceptionHandler.RunSafely(LoadingManagerState.LoadingFileBody,
                async ct =>
                {
                    try
                    {
                        _applicationLogger.Information("Loading file '" + fileViewModel.Name + fileViewModel.Extension + "'");
                        await DoLoadDocument(fileViewModel, ct);
                    }
                    catch (Exception)
                    {
                        // Default state
                        Task.Factory.StartNew(ClearSelection);
                        throw;
                    }
                },
                false);
        }

        /// <summary>
        /// Drops the previous document first, then chooses a loader by runtime type. After each
        /// await, the cancellation check keeps a superseded load from publishing to the panel. An
        /// unsupported type throws NotImplementedException, which LoadDocumentAsync turns into an
        /// empty selection.
        /// </summary>
        async Task DoLoadDocument(FileViewModel fileViewModel, CancellationToken ct)
        {
            CleanupToAvoidMemoryLeak();

            if (fileViewModel is SorFileViewModel)
            {
                var sorFileViewModel = (SorFileViewModel)fileViewModel;
                // The file's current filter state decides how its trace data is loaded.
                bool filtered = sorFileViewModel.GetFilterCurrentState();
                await sorFileViewModel.LoadData(filtered);
                if (!ct.IsCancellationRequested)
                {
                    DocumentViewModel = SingleTraceDocumentViewModel.Create(sorFileViewModel, false);
                    RightPanelManagerViewModel.SetRightPanel(DocumentViewModel);
                }
            }
            else if (fileViewModel is PdfFileViewModel)
            {
                // Build pdf view
                var fileData = await fileViewModel.GetDataAsync();
                if (!ct.IsCancellationRequested)
                {
                    PdfViewModel = new PdfViewModel(fileViewModel, IoC.Get<IFullSizeManager>(), fileData);
                    RightPanelManagerViewModel.SetRightPanel(PdfViewModel);
                }
            }
            else if (fileViewModel is ExcelFileViewModel)
            {
                var excelViewModel = (ExcelFileViewModel)fileViewModel;
                await excelViewModel.LoadData();
                if (!ct.IsCancellationRequested)
                {
                    LoadExcelDocument(excelViewModel.ReportViewModel);
                }
            }
            else if (fileViewModel is OxSchemeFileViewModel)
            {
                var schemeFileViewModel = (OxSchemeFileViewModel)fileViewModel;
                await schemeFileViewModel.LoadData();
                if (!ct.IsCancellationRequested)
                {
                    // Each new scheme opens read-only and clean; edit mode is granted only through
                    // ApplyEditMode or ShouldEditSchemeViewModelOnLoaded.
                    SchemeViewModel = schemeFileViewModel.SchemeViewModel;
                    SchemeViewModel.IsReadOnly = true;
                    SchemeViewModel.IsDirty = false;
                    RightPanelManagerViewModel.SetRightPanel(SchemeViewModel);
                }

                // Assigned outside the cancellation check, so a cancelled load still records the
                // scheme file here.
                SelectedOxSchemeFileViewModel = schemeFileViewModel;
            }
            else if (fileViewModel is BidirFileViewModel)
            {
                var bidirFileViewModel = (BidirFileViewModel)fileViewModel;
                bool filtered = bidirFileViewModel.GetFilterCurrentState();
                await bidirFileViewModel.LoadMeta(filtered);
                if (!ct.IsCancellationRequested)
                {
                    var documentViewModel = new BidirDocumentViewModel(bidirFileViewModel);
                    DocumentViewModel = documentViewModel;
                    // Called after DocumentViewModel is set and before the panel shows it, so the
                    // view appears already synchronised.
                    documentViewModel.SynchAtStart();
                    RightPanelManagerViewModel.SetRightPanel(DocumentViewModel);
                }
            }
            else if (fileViewModel is CompareManyFileViewModel)
            {
                var compareManyFileViewModel = (CompareManyFileViewModel)fileViewModel;
                await compareManyFileViewModel.LoadMeta();
                if (!ct.IsCancellationRequested)
                {
                    DocumentViewModel = new CompareManyDocumentViewModel(compareManyFileViewModel);
                    RightPanelManagerViewModel.SetRightPanel(DocumentViewModel);
                }
            }
            else if (fileViewModel is CableInstanceFileViewModel)
            {
                var cableInstanceFileVm = (CableInstanceFileViewModel)fileViewModel;

                // The cable view model is built from the fetched data only when the load was not
                // cancelled meanwhile.
                var data = await cableInstanceFileVm.GetDataAsync();
                if (!ct.IsCancellationRequested)
                {
                    var viewModel = await cableInstanceFileVm.InitializeCableInstanceViewModelAsync(data);
                    RightPanelManagerViewModel.SetRightPanel(viewModel);
                }
            }
            else if (fileViewModel is FiberscopeFileViewModel)
            {
                var fiberscopeFileVm = (FiberscopeFileViewModel)fileViewModel;

                // Checks cancellation before the fiberscope load. LoadFiberscopeViewModel itself
                // returns null when cancelled during its own awaits.
                if (!ct.IsCancellationRequested)
                {
                    FiberscopeViewModel = await LoadFiberscopeViewModel(fiberscopeFileVm, ct);
                    RightPanelManagerViewModel.SetRightPanel(FiberscopeViewModel);
                }
            }
            else if (fileViewModel is OpticalTesterFileViewModel)
            {
                var oltsVm = (OpticalTesterFileViewModel)fileViewModel;
                await oltsVm.LoadData();
                if (!ct.IsCancellationRequested)
                {
                    LoadOpticalTesterDocument(oltsVm.OpticalTesterViewModel);
                }
            }
            else if (fileViewModel is LinkMapFileViewModel)
            {
                var linkMapFileViewModel = (LinkMapFileViewModel)fileViewModel;
                await linkMapFileViewModel.LoadData();
                if (!ct.IsCancellationRequested)
                {
                    LoadLinkMap(linkMapFileViewModel.LinkMapViewModel);
                }
            }
            else
            {
                throw new NotImplementedException(fileViewModel.GetType().Name + " type is not supported");
            }

            // Runs after every supported branch: any overlapping right panel is closed, then a
            // pending edit request from StartEdit is applied.
            RightPanelManagerViewModel.CloseIfOpenOverlapRightPanel();
            
            CheckRequireEdit();
        }

        // Fix C1PdfViewer.dll memory leak
        private void CleanupToAvoidMemoryLeak()
        {
            // Every document view model is released before the next one is built, so nothing from
            // the previous file stays referenced here.
            DocumentViewModel = null;

            // Only when a PDF view was open, a static non-public field of the viewer library's
            // internal PdfObject type is cleared by reflection. The null-conditional calls make
            // this do nothing if the type or field is not in the loaded assembly.
            if (PdfViewModel != null)
            {
                // Get C1PdfViewer.dll assembly
                var assembly = typeof(C1PdfViewer).Assembly;

                // Get PdfObject class
                var type = assembly.GetType("C1.WPF.PdfViewer.PdfObject");

                // Get _parsingErrorAction from PdfObject
                FieldInfo fi = type?.GetField("_parsingErrorAction", BindingFlags.Static | BindingFlags.NonPublic);

                // Set memory leak field to null
                fi?.SetValue(null, null);
            }

            PdfViewModel = null;
            FiberscopeViewModel = null;
            OpticalTesterViewModel = null;
            LinkMapViewModel = null;
            SelectedOxSchemeFileViewModel = null;
            ReportViewModel = null;
            SchemeViewModel = null;
        }

        /// <summary>
        /// Index 0 in the image's fiberscope data means a single image, returned without tiles.
        /// Otherwise it builds a tile grid from matching images of the panel's selected collection,
        /// each placed by its 1-based index, and caches it. The next fiberscope file that is
        /// already among the tiles reuses the cache. Cancellation returns null.
        /// </summary>
        private async Task<FiberscopeViewModel> LoadFiberscopeViewModel(FiberscopeFileViewModel fiberscopeFileVm, CancellationToken ct)
        {            
            var fileData = await fiberscopeFileVm.GetDataAsync();
            if (ct.IsCancellationRequested)
                return null;

            try
            {
                // The cache is invalid when the opened file is not among its tiles, so the
                // subscription and tiles are discarded and rebuilt.
                if (_mpoViewSubscription != null && !_mpoViewTiles.Any(t => t.FileId == fiberscopeFileVm.Id))
                {
                    _mpoViewSubscription.Dispose();
                    _mpoViewSubscription = null;
                    _mpoViewTiles = null;
                }

                if (_mpoViewSubscription == null)
                {
                    var fiberscopeViewModel = new FiberscopeViewModel(fiberscopeFileVm, IoC.Get<IFullSizeManager>(), fileData);

                    var fiberscopeData = fiberscopeViewModel.FiberscopeData;
                    if (fiberscopeData.Index == 0)
                    {
                        return fiberscopeViewModel;
                    }

                    // Reads only the first 48 image files of CollectionsPanel.SelectedCollection,
                    // which is the panel's selection and not this class's SelectedCollection; the
                    // opened file itself is excluded. Images beyond those 48 never become tiles.
                    var mpoFilesIds = (await CollectionsPanel.SelectedCollection.GetFiles(new GetFilesInfo(1, 48, ct), new FileQuerySettings(new FileTypeFilter(new[] { FileType.PngJpegGif }))))
                        .Files
                        .OfType<FiberscopeFileViewModel>()
                        .Where(f => f.Id != fiberscopeFileVm.Id)
                        .ToArray();

                    // Fetches every candidate in parallel and parses the fiberscope data from each
                    // JPEG's EXIF description. A candidate is rejected only when job, cable and
                    // fiber ids all differ from the opened file's. Example: same job, other cable
                    // and fiber is kept. If the token is cancelled before a continuation runs,
                    // WhenAll throws TaskCanceledException, caught below.
                    var tasks = mpoFilesIds.Select(f =>
                                                       f.GetDataAsync().ContinueWith(t =>
                                                       {
                                                           var bytes = t.Result;
                                                           var tileFiberscopeData = FiberscopeDataHelpers.ParseFiberscopeData(ExifReader.ReadJpeg(bytes, string.Empty).Description);
                                                           if (tileFiberscopeData.JobId != fiberscopeData.JobId
                                                               && tileFiberscopeData.CableId != fiberscopeData.CableId
                                                               && tileFiberscopeData.FiberId != fiberscopeData.FiberId)
                                                           {
                                                               return null;
                                                           }

                                                           return new { FileId = f.Id, Index = tileFiberscopeData.Index, Bytes = bytes };
                                                       }, ct)).ToArray();
                    await Task.WhenAll(tasks);
                    // Rejected candidates are dropped, and the rest are sorted by index so the
                    // last pair has the largest one.
                    var pairs = tasks.Select(t => t.Result).Where(r => r != null).OrderBy(r => r.Index).ToArray();

                    // Tile count is the larger of the opened file's index and the largest
                    // candidate index. Example: opened index 3 with candidates 1, 2 and 5 gives
                    // five tiles numbered 1 to 5. With no candidates, it is just the opened index.
                    // Indexes must be at least 1.
                    var tiles = new FiberscopeTileViewModel[Math.Max(fiberscopeData.Index, pairs.Length == 0 ? 1 : pairs[pairs.Length - 1].Index)];
                    for (int i = 0; i < tiles.Length; i++)
                        tiles[i] = new FiberscopeTileViewModel { Index = i + 1 };

                    // The opened file fills its own slot first. A candidate with the same index,
                    // written in the loop after it, replaces that slot's images and id.
                    var objTile = tiles[fiberscopeData.Index - 1];
                    objTile.FileId = fiberscopeFileVm.Id;
                    objTile.Original = fiberscopeViewModel.Original;
                    objTile.Analysed = fiberscopeViewModel.Analysed;
                    foreach(var p in pairs)
                    {
                        var tile = tiles[p.Index - 1];
                        var images = FiberscopeViewModel.LoadImages(p.Bytes);
                        tile.FileId = p.FileId;
                        tile.Analysed = images.Analysed;
                        tile.Original = images.Original;
                    }

                    // Check for cancel.
                    if (ct.IsCancellationRequested)
                        return null;

                    // We have asynchronous operations between subscription sets and subscription clear
                    // hence situation of collection changes and consequently OnSelectedFileChanged() handler
                    // invocation within this timespan is possible, breaking the chain:
                    // history of document -> history of file
                    // Solution - subscription clear actions must be placed before collection change action.
                    _mpoViewSubscription = CompositionObserver.TrackProp(CollectionsPanel)
                                                              .RegisterHandler(p => p.SelectedCollection, p =>
                                                              {
                                                                  // Any change of the panel's selected collection
                                                                  // invalidates the cached tiles.
                                                                  _mpoViewSubscription.Dispose();
                                                                  _mpoViewTiles = null;
                                                                  _mpoViewSubscription = null;
                                                              });
                    
                    // Ok then set mpo view tiles.
                    fiberscopeViewModel.Tiles = _mpoViewTiles = tiles;
                    // The opened file's tile starts selected.
                    fiberscopeViewModel.SelectedTile = objTile;
                    return fiberscopeViewModel;
                }
                else
                {
                    // Cache hit: the new view model shares the cached tiles and selects the slot
                    // at its own index minus one.
                    var fiberscopeViewModel = new FiberscopeViewModel(fiberscopeFileVm, IoC.Get<IFullSizeManager>(), fileData);
                    fiberscopeViewModel.Tiles = _mpoViewTiles;
                    fiberscopeViewModel.SelectedTile = _mpoViewTiles[fiberscopeViewModel.FiberscopeData.Index - 1];
                    return fiberscopeViewModel;
                }
            }
            catch (TaskCanceledException)
            {
                return null;
            }
        }

        /// <summary>
        /// Clears the selection, then loads every checked SOR file. Below 20 files or on a single
        /// processor it loads them one by one. Otherwise four Task.Run workers each load one
        /// contiguous quarter; example: 22 files give ranges 0–4, 5–10, 11–15 and 16–21. After the
        /// parallel branch, ConfigureAwait(false) lets the rest continue on another thread.
        /// </summary>
        public async Task PreviewCompareManyDocument()
        {
            ClearSelection();

            var sors = CheckedItems.OfType<SorFileViewModel>().ToList();
            if (sors.Count < 20 || Environment.ProcessorCount == 1)
            {
                foreach (var sor in sors)
                {
                    bool filtered = sor.GetFilterCurrentState();
                    await sor.LoadData(filtered);
                }
            }
            else
            {
                await Task.WhenAll(new List<Task>
                {
                    Task.Run(async () =>
                    {
                        for (int i = 0; i < sors.Count / 4; i++)
                        {
                            bool filtered = sors[i].GetFilterCurrentState();
                            await sors[i].LoadData(filtered);
                        }
                    }),
                    Task.Run(async () =>
                    {
                        for (int i = sors.Count / 4; i < sors.Count / 2; i++)
                        {
                            bool filtered = sors[i].GetFilterCurrentState();
                            await sors[i].LoadData(filtered);
                        }
                    }),
                    Task.Run(async () =>
                    {
                        for (int i = sors.Count / 2; i < 3 * sors.Count / 4; i++)
                        {
                            bool filtered = sors[i].GetFilterCurrentState();
                            await sors[i].LoadData(filtered);
                        }
                    }),
                    Task.Run(async () =>
                    {
                        for (int i = 3 * sors.Count / 4; i < sors.Count; i++)
                        {
                            bool filtered = sors[i].GetFilterCurrentState();
                            await sors[i].LoadData(filtered);
                        }
                    }),
                }).ConfigureAwait(false);
            }
            var compareManyFileViewModel = new CompareManyFileViewModel(Languages.Strings.IDS_Preview, sors);

            DocumentViewModel = new CompareManyDocumentViewModel(compareManyFileViewModel);
            RightPanelManagerViewModel.SetRightPanel(DocumentViewModel);
        }

        /// <summary>
        /// Clears the selection and builds a link map through the data store from the ids of the
        /// checked SOR files. The map is converted with FixWeldingToSplice and shown only on the
        /// right panel; it is not stored in LinkMapViewModel.
        /// </summary>
        public async Task PreviewLinkMapDocument()
        {
            ClearSelection();

            var sorIds = CheckedItems.OfType<SorFileViewModel>().Select(x => x.Id).ToList();
            var linkMap = await
                DataStore.Current.BuildLinkMap(sorIds, 0.2);
            var linkMapFileViewModel = new LinkMapFileViewModel
                                   {
                                       Name = Languages.Strings.IDS_Preview
                                   }.SetLinkMapForPreview(linkMap.FixWeldingToSplice());
            RightPanelManagerViewModel.SetRightPanel(linkMapFileViewModel.LinkMapViewModel);
        }

        /// <summary>
        /// If either trace is foreign, both load with false, otherwise both load with true.
        /// Example: a foreign A-B trace makes filtered true, so both load with false.
        /// </summary>
        public async Task PreviewBidirDocument(SorFileViewModel abTrace, SorFileViewModel baTrace)
        {
            ClearSelection();

            // Make bidir document from A-B and B-A meta data strings
            // Build document
            bool filtered = (abTrace.IsForeign || baTrace.IsForeign);
            await abTrace.LoadData(!filtered);
            await baTrace.LoadData(!filtered);

            var documentViewModel = new BidirDocumentViewModel(new BidirFileViewModel(Languages.Strings.IDS_Preview, abTrace, baTrace));
            DocumentViewModel = documentViewModel;
            documentViewModel.SynchAtStart();

            RightPanelManagerViewModel.SetRightPanel(DocumentViewModel);
        }

        public void LoadExcelDocument(ReportViewModel reportVm)
        {
            ReportViewModel = reportVm;
            RightPanelManagerViewModel.SetRightPanel(ReportViewModel);
        }
  
        /// <summary>
        /// The report's data is loaded before the edit flag is set and the panel shown.
        /// </summary>
        public async Task LoadReportDocument(ReportTagViewModel reportTagViewModel, bool edit)
        {
            await reportTagViewModel.LoadData();
            ReportViewModel = reportTagViewModel.ReportViewModel;
            ReportViewModel.IsEditing = edit;
            RightPanelManagerViewModel.SetRightPanel(ReportViewModel);
        }

        public void LoadOpticalTesterDocument(OpticalTesterViewModelBase opticalVm)
        {
            OpticalTesterViewModel = opticalVm;
            RightPanelManagerViewModel.SetRightPanel(OpticalTesterViewModel);
        }

        public void LoadLinkMap(DocumentManagement.Documents.VScout.LinkMapViewModelBase linkMapViewModel)
        {
            LinkMapViewModel = linkMapViewModel;
            RightPanelManagerViewModel.SetRightPanel(LinkMapViewModel);
        }

        /// <summary>
        /// A clean scheme just becomes read-only and returns true. For a dirty one the user
        /// chooses: Cancel keeps editing and returns false, Discard reloads the file from source
        /// and its document, and Save makes it read-only only if the save succeeded. Any other
        /// dialog result throws.
        /// </summary>
        async Task<bool> ISchemeEditorPart.Close()
        {
            var selectedSchemeFile = (OxSchemeFileViewModel)SelectedFile;
            if (selectedSchemeFile.SchemeViewModel.IsDirty)
            {
                var vm = new SaveOrDiscardViewModel(false);
                await IoC.Get<IWindowManager>().ShowDialogAsync(vm);
                switch (vm.Result)
                {
                    case SaveOrDiscardViewModel.Action.Cancel:
                        return false;
                    case SaveOrDiscardViewModel.Action.DiscardChanges:
                        selectedSchemeFile.ReloadFromSource();
                        await LoadDocumentAsync(selectedSchemeFile);
                        return true;
                    case SaveOrDiscardViewModel.Action.Save:
                        var schemeSaved = await ((ISchemeEditorPart)this).Save();
                        if(schemeSaved)
                            selectedSchemeFile.SchemeViewModel.IsReadOnly = true;
                        return schemeSaved;
                    default:
                        throw new Exception();
                }
            }
            else
            {
                selectedSchemeFile.SchemeViewModel.IsReadOnly = true;
                return true;
            }
        }

        /// <summary>
        /// The result stays false unless the save lambda runs to its end, which also clears the
        /// dirty flag.
        /// </summary>
        async Task<bool> ISchemeEditorPart.Save()
        {
            bool result = false;
            var selectedSchemeFile = (OxSchemeFileViewModel)SelectedFile;
            await ExceptionHandler.RunSafelySave(async () =>
            {
                await selectedSchemeFile.Save();
                selectedSchemeFile.SchemeViewModel.IsDirty = false;
                result = true;
            }, false);

            return result;
        }

        async Task<bool> ISchemeEditorPart.AskAddWavelengthToAllElements(double wavelength)
        {
            var message = string.Format(Languages.Strings.IDS_AddWavelengthAsk, wavelength);
            return await MessageBoxService.AskYesNoAsync(message, Languages.Strings.IDS_Adding_wavelength);
        }

        /// <summary>
        /// Scheme files and link map files generate traces themselves; any other selected type gets
        /// an error message naming the type. SelectedFile must be non-null for that message.
        /// </summary>
        async Task ISchemeEditorPart.GenerateSor()
        {
            var schemeFileViewModel = SelectedFile as OxSchemeFileViewModel;
            if (schemeFileViewModel != null)
            {
                await schemeFileViewModel.GenerateSor();
                return;
            }

            var linkMapFileViewModel = SelectedFile as LinkMapFileViewModel;
            if (linkMapFileViewModel != null)
            {
                await linkMapFileViewModel.GenerateSor();
                return;
            }

            await MessageBoxService.ShowError("Type " + SelectedFile.GetType().Name + " does not support trace modeling", "Trace Modeling");
        }

        /// <summary>
        /// Compares by reference with the file just loaded and applies edit mode without awaiting
        /// it. The request is cleared either way, so a stale request cannot fire on a later load.
        /// </summary>
        private void CheckRequireEdit()
        {
            if (_requireEditFileViewModel == SelectedFile)
            {
                ApplyEditMode();
            }

            _requireEditFileViewModel = null;
        }
        /// <summary>
        /// Always assigns a new non-null collection, empty when the file has no relations,
        /// replacing the previous relation list.
        /// </summary>
        public void LoadRightRelations(FileViewModel fileViewModel)
        {
            var rightRelations = fileViewModel.GetAllRelations();
            RelatedFiles = rightRelations.Any() ? new ObservableCollection<FileViewModel>(rightRelations) : new ObservableCollection<FileViewModel>();
        }

        /// <summary>
        /// One-shot request: the next non-null SchemeViewModel assigned becomes editable, and the
        /// flag is then reset.
        /// </summary>
        public bool ShouldEditSchemeViewModelOnLoaded { get; set; }

        public SchemeViewModel SchemeViewModel
        {
            get => _schemeViewModel;
            set
            {
                if (_schemeViewModel == value)
                    return;
                _schemeViewModel = value;
                NotifyOfPropertyChange(() => SchemeViewModel);

                if (_schemeViewModel != null && ShouldEditSchemeViewModelOnLoaded)
                {
                    _schemeViewModel.IsReadOnly = false;
                    ShouldEditSchemeViewModelOnLoaded = false;
                }
            }
        }

        /// <summary>
        /// Like the other document view model properties below, compares by reference and notifies
        /// only on change. CleanupToAvoidMemoryLeak and ClearSelection null them all before a new
        /// document is shown.
        /// </summary>
        public DocumentViewModel DocumentViewModel
        {
            get => _documentViewModel;
            set
            {
                if (_documentViewModel == value)
                    return;
                _documentViewModel = value;
                NotifyOfPropertyChange(() => DocumentViewModel);
            }
        }

        public PdfViewModel PdfViewModel
        {
            get => _pdfViewModel;
            set
            {
                if (_pdfViewModel == value)
                    return;
                _pdfViewModel = value;
                NotifyOfPropertyChange(() => PdfViewModel);
            }
        }

        public ReportViewModel ReportViewModel
        {
            get => _reportViewModel;
            set
            {
                if (_reportViewModel == value)
                    return;
                _reportViewModel = value;
                NotifyOfPropertyChange(() => ReportViewModel);
            }
        }

        public FiberscopeViewModel FiberscopeViewModel
        {
            get => _fiberscopeViewModel;
            set
            {
                if (_fiberscopeViewModel == value)
                    return;
                _fiberscopeViewModel = value;
                NotifyOfPropertyChange(() => FiberscopeViewModel);
            }
        }

        public OpticalTesterViewModelBase OpticalTesterViewModel
        {
            get => _opticalTesterViewModel;
            set
            {
                if (_opticalTesterViewModel == value)
                    return;
                _opticalTesterViewModel = value;
                NotifyOfPropertyChange(() => OpticalTesterViewModel);
            }
        }

        public DocumentManagement.Documents.VScout.LinkMapViewModelBase LinkMapViewModel
        {
            get => _linkMapViewModel;
            set
            {
                if (_linkMapViewModel == value)
                    return;
                _linkMapViewModel = value;
                NotifyOfPropertyChange(() => LinkMapViewModel);
            }
        }

        /// <summary>
        /// Move to PagingFiles.FileId, and highlight it in collectionView
        /// </summary>
        /// <param name="collection">Tag, with that PagingFiles and FileId</param>
        /// <param name="fileId"></param>
        public async Task SelectFileAsync(CollectionViewModel collection, Guid fileId)
        {
            // Move to PagingFilesResult.FileId
            int pos = await CollectionsPanel.GetFilePositionInTag(collection, fileId);
            // Converts the file's zero-based position to a page. Example: position 45 at page size
            // 20 gives 45 / 20 + 1 = 3. The field is written directly to skip the range check
            // against the old page count.
            _pageIndex = pos / UserCloudSettings.PageSize + 1;
            NotifyOfPropertyChange(() => PageIndex);

            // Remembered so the Items setter selects the file once the refreshed page arrives.
            _selectedFileId = fileId;

            await RefreshItemsAsync();
        }

        #region Related Trace
        public async Task GoToReferenceTrace()
        {
            // Does nothing when no reference trace is set.
            await (ReferenceTrace?.GoToRelatedFile() ?? Task.CompletedTask);
        }

        public void UnsetReferenceTrace()
        {
            ReferenceTrace = null;
        }

        /// <summary>
        /// A file already on the current page is selected directly unless forceReload is true;
        /// without forceReload, Items must be non-null. Otherwise the data store finds the owning
        /// collection. With none, My tags is selected and searched. A different collection is
        /// selected and expanded first. Then the page holding the file is loaded.
        /// </summary>
        public async Task GoToRelatedFile(Guid fileId, bool forceReload = false)
        {
            var item = forceReload ? null : Items.FirstOrDefault(x => x.Id == fileId);
            if (item == null)
            {
                var fileCollection = await DataStore.Current.GetFileCollection(fileId);
                if (fileCollection == null)
                {
                    var myTags = CollectionsPanel.MyTags;
                    myTags.IsSelected = true;
                    await SelectFileAsync(myTags, fileId);
                }
                else
                {
                    if (fileCollection.Id != SelectedCollection.Id)
                    {
                        var newSelectedCollection = CollectionsPanel.FindRecursivelyInRoot(x => x.Id == fileCollection.Id);
                        CollectionsPanel.SelectAndExpandCollection(newSelectedCollection.Id);
                        await SelectFileAsync(newSelectedCollection, fileId);
                    }
                    else
                    {
                        await SelectFileAsync(SelectedCollection, fileId);
                    }
                }
            }
            else
            {
                SelectedFile = item;
            }
        }

        #endregion

        #region Grouping Checked Item
        /// <summary>
        /// Checked files not yet grouped, collected across pages. Entries for other pages keep the
        /// instances from when they were checked.
        /// </summary>
        public ObservableCollection<FileViewModel> CurrentCheckedItems { get; private set; }
        /// <summary>
        /// Saved groups, newest first because GroupCheckedItems inserts at index 0.
        /// </summary>
        public ObservableCollection<ObservableCollection<FileViewModel>> CheckedGroups { get; private set; }
        #endregion

        /// <summary>
        /// An already selected file enters edit mode at once. Otherwise the request is stored and
        /// the file selected, and CheckRequireEdit applies it after the document loads.
        /// </summary>
        public void StartEdit(FileViewModel fileViewModel)
        {
            if (SelectedFile == fileViewModel)
            {
                ApplyEditMode();
            }
            else
            {
                _requireEditFileViewModel = fileViewModel;
                SelectedFile = fileViewModel;
            }
        }

        /// <summary>
        /// Chooses by the selected file's runtime type. For SOR files it assumes the
        /// DocumentViewModel that DoLoadDocument created, a SingleTraceDocumentViewModel, and then
        /// runs the two shoulder checks. Types not listed only get the overlap panel closed.
        /// </summary>
        private async Task ApplyEditMode()
        {
            RightPanelManagerViewModel.CloseIfOpenOverlapRightPanel();

            if (SelectedFile is SorFileViewModel)
            {
                DocumentViewModel.IsEditing = true;
                var singleVm = DocumentViewModel as SingleTraceDocumentViewModel;
                await singleVm.CheckFixShoulders();
                await singleVm.CheckFixMergedEventShoulders();
            }
            else if (SelectedFile is BidirFileViewModel)
            {
                DocumentViewModel.IsEditing = true;
            }
            else if (SelectedFile is OxSchemeFileViewModel)
            {
                ((OxSchemeFileViewModel)SelectedFile).SchemeViewModel.IsReadOnly = false;
            }
            else if (SelectedFile is ExcelFileViewModel)
            {
                ((ExcelFileViewModel)SelectedFile).ReportViewModel.IsEditing = true;
            }
            else if (SelectedFile is OpticalTesterFileViewModel)
            {
                ((OpticalTesterFileViewModel)SelectedFile).OpticalTesterViewModel.IsEditing = true;
            }
            else if (SelectedFile is LinkMapFileViewModel)
            {
                ((LinkMapFileViewModel)SelectedFile).LinkMapViewModel.IsEditing = true;
            }
        }

        public void RightSelect(FileViewModel fileViewModel)
        {
        }

        /// <summary>
        /// Re-raised from CheckUncheckFile and RestoreCheck so the header checkbox follows page
        /// changes.
        /// </summary>
        public bool CanCheckAll => Items != null && Items.Count > 0;
        
        /// <summary>
        /// Returns relative image paths. A partly checked page shows the unchecked image.
        /// </summary>
        public string CheckAllImageSource
        {
            get
            {
                if (!AllItemsOnPageChecked())
                {
                    return "../Images/unchecked.png";
                }

                return "../Images/checked.png";
            }
        }

        /// <summary>
        /// A fully checked page is unchecked; a page with some or no checks is fully checked. Each
        /// change reaches CurrentCheckedItems through the tracker. Items must be non-null.
        /// </summary>
        public void CheckAll()
        {
            //Check if all items checked otherwise there is assumption about click on partially checked state checkbox
            var checkItems = !AllItemsOnPageChecked();

            foreach (var item in Items)
            {
                item.IsChecked = checkItems;
            }
        }

        /// <summary>
        /// A missing or empty page counts as not all checked.
        /// </summary>
        private bool AllItemsOnPageChecked()
        {
            if (Items == null || Items.Count == 0)
            {
                return false;
            }

            return Items.All(x => x.IsChecked);
        }

        /// <summary>
        /// Renames the page item if present, then every checked copy and every relation end that
        /// shares the id.
        /// </summary>
        public void OnRenameFile(Guid fileId, string newName)
        {
            var file = Items.SingleOrDefault(x => x.Id == fileId);
            if (file != null)
                file.Name = newName;

            UpdateInRelations(fileId, x => x.Name = newName);
        }

        /// <summary>
        /// Applies the action to checked files with the id and to both ends of every left and right
        /// relation of each page item. A file reachable in several places gets the action several
        /// times. Items must be non-null.
        /// </summary>
        private void UpdateInRelations(Guid fileId, Action<FileViewModel> updateAction)
        {
            foreach (var checkedFile in CheckedItems.Where(x => x.Id == fileId))
                updateAction(checkedFile);

            foreach (var file in Items)
            {
                foreach (var leftRelation in file.LeftRelations)
                {
                    if (leftRelation.LeftFile.Id == fileId)
                        updateAction(leftRelation.LeftFile);
                    if (leftRelation.RightFile.Id == fileId)
                        updateAction(leftRelation.RightFile);
                }

                foreach (var rightRelation in file.RightRelations)
                {
                    if (rightRelation.LeftFile.Id == fileId)
                        updateAction(rightRelation.LeftFile);
                    if (rightRelation.RightFile.Id == fileId)
                        updateAction(rightRelation.RightFile);
                }
            }
        }

        /// <summary>
        /// Runs in order: page and checks, related files, selection, then reference trace. The
        /// optional reload is started without awaiting it.
        /// </summary>
        public void OnDeleteFiles(List<Guid> fileIds, bool refreshItems = false)
        {
            HandleIfItemsOrCheckedWasRemoved(fileIds);
            HandleIfRelatedFilesWasRemoved(fileIds);
            HandleIfSelectedFileWasRemoved(fileIds);
            HandleIfReferenceTraceWasRemoved(fileIds);

            if (refreshItems)
                RefreshItemsAsync();
        }

        private void HandleIfItemsOrCheckedWasRemoved(List<Guid> fileIds)
        {
            // Removes the matching file from the given list, if there is one.
            Action<IList<FileViewModel>, Guid> removeFile =
                (files, idToRemove) => files.Do(f => f.SingleOrDefault(x => x.Id == idToRemove)
                                                      .Do(x => files.Remove(x)));

            // Removes each deleted id from the page, the current checks and every group. Groups
            // emptied here stay in CheckedGroups, unlike in DeselectChecked.
            foreach (var fileId in fileIds)
            {
                removeFile(Items, fileId);

                removeFile(CurrentCheckedItems, fileId);
                foreach (var group in CheckedGroups)
                {
                    removeFile(group, fileId);
                }

                NotifyOfPropertyChange(() => IsAnyItemChecked);
                NotifyOfPropertyChange(() => IsItemCheckedInCurrent);
                NotifyOfPropertyChange(() => CheckedGroupItemsStr);
            }
        }

        private void HandleIfRelatedFilesWasRemoved(List<Guid> fileIds)
        {
            foreach (var fileId in fileIds)
            {
                // Skipped while RelatedFiles is null; otherwise the matching related file is
                // removed by id.
                RelatedFiles.Do(relatedFiles => 
                    relatedFiles.SingleOrDefault(x => x.Id == fileId)
                                .Do(relatedFile => RelatedFiles.Remove(relatedFile)));
            }
        }

        private void HandleIfReferenceTraceWasRemoved(List<Guid> fileIds)
        {
            if (ReferenceTrace == null) return;

            if (fileIds.Any(x => x == ReferenceTrace.Id))
            {
                UnsetReferenceTrace();
            }
        }

        /// <summary>
        /// The scheme reference is dropped first. If the selected main or related file was deleted,
        /// the whole selection is cleared.
        /// </summary>
        private void HandleIfSelectedFileWasRemoved(List<Guid> fileIds)
        {
            if (SelectedOxSchemeFileViewModel != null && fileIds.Contains(SelectedOxSchemeFileViewModel.Id))
                SelectedOxSchemeFileViewModel = null;

            SelectedFile.If(x => fileIds.Any(y => y == x.Id))
               .Do(_ => ClearSelection());

            SelectedRelatedFile.If(x => fileIds.Any(y => y == x.Id))
               .Do(_ => ClearSelection());
        }

        /// <summary>
        /// Only SOR and bidirectional files with an open document view model are saved. Their view
        /// properties are serialised to XML and compared as strings, and a save starts without
        /// awaiting only when the text changed.
        /// </summary>
        internal void SaveToUiParametters()
        {
            var activeSeletion = _selectedFile ?? _selectedRelatedFile;
            if (activeSeletion == null)
            {
                return;
            }

            // Do not save XML is not dirty (anyway doesn't cure XmlDateTime performance) (i10:3472)
            if (_documentViewModel != null)
            {
                if (activeSeletion is SorFileViewModel || activeSeletion is BidirFileViewModel)
                {
                    var newParams = _documentViewModel.Metainfo.Properties.ToXmlString();
                    if (activeSeletion.UiParameters != newParams)
                    {
                        // newParams and activeSeletion are captured before the save starts, so a
                        // later selection change does not alter what is saved. The value is
                        // applied to the file, mirrored to its copies in relations and checks,
                        // then sent to the server.
                        ExceptionHandler.RunSafely(BusyIndicatorState.None,
                            async () =>
                            {

                                activeSeletion.UiParameters = newParams;
                                this.UpdateInRelations(activeSeletion.Id, x => x.UiParameters = newParams);
                                await activeSeletion.UpdateFileUiParametersAsync();
                            }, false);
                    }
                }
            }
        }
    }
}
