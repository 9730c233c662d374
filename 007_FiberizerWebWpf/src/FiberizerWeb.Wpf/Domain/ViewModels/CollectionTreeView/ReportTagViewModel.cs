/*
 * Represents one report template in the collections tree and drives its lifecycle: listing its
 * files, deleting and renaming it through the collections panel, downloading the template to disk,
 * and opening it for viewing or editing. LoadData fetches the template body as a byte array,
 * caches it in _source and wraps it in a new ReportViewModel. ReloadFromSource and Discard rebuild
 * that wrapper from the cache, while Save pushes the wrapper's bytes to the server and then makes
 * them the new cache. LoadData must run before ReloadFromSource, Discard or Save, since those read
 * _source or ReportViewModel.
 */
namespace FiberizerWeb.ViewModels
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    using Caliburn.Micro;

    using FiberizerApi.Shared.Models;

    using FiberizerShared;

    using FiberizerWeb.Abstract;
    using FiberizerWeb.AbstractUi.Document;
    using FiberizerWeb.DocumentManagement.Documents;
    using FiberizerWeb.ViewModels.Dialogs;
    using FiberizerWeb.ViewModels.Files;

    using Fiberizer.Common;
    using Fiberizer.Dal.Models;

    public class ReportTagViewModel : CollectionViewModel, IFileEditor, IHaveName
    {
        #region Dependencies

        /// <summary>
        /// Resolved from the container on every access, whereas the services below are resolved
        /// once when the node is created.
        /// </summary>
        public ShellViewModel Shell => IoC.Get<ShellViewModel>();
        private readonly IExceptionHandler _exceptionHandler = IoC.Get<IExceptionHandler>();
        private readonly IMessageBoxService _messageBoxService = IoC.Get<IMessageBoxService>();
        private readonly IWindowManager _windowManager = IoC.Get<IWindowManager>();
        private readonly CollectionsPanelViewModel _collectionsPanel = IoC.Get<CollectionsPanelViewModel>();
        private readonly ISaveFileTask _saveFileTask = IoC.Get<ISaveFileTask>();

        #endregion

        private bool _isEnabled = true;

        public ReportViewModel ReportViewModel { get; set; }

        public ApiReportType ReportType { get; set; }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                // Raises the change notification only on a real change, so assigning the same
                // value is silent.
                if (value == _isEnabled)
                {
                    return;
                }

                _isEnabled = value;
                NotifyOfPropertyChange(() => IsEnabled);
            }
        }

        public override bool CanShowFiles => true;

        public override bool CanGetFilePosition => true;

        public override async Task<PagingFilesResult> GetFiles(GetFilesInfo info, FileQuerySettings querySettings)
        {
            // Lists files of this one report, scoped by its Id; RootReportTagViewModel asks for
            // files across all reports instead.
            return FromApiResult(await DataStore.Current.GetReportFiles(Id, info, querySettings));
        }

        public override async Task<int> GetFilePosition(Guid fileId)
        {
            // Uses the files panel's current query settings, so the position is computed under the
            // same filtering and ordering the panel uses.
            return await DataStore.Current.GetFilePositionInReport(Id, fileId, IoC.Get<FilesPanelViewModel>().CreateFileQuerySettings());
        }

        public string Version { get; set; }
        public string Locale { get; set; }

        public bool IsDefault { get; set; }

        public async Task Remove()
        {
            // Compares with true, so both a declined answer and a null answer cancel the deletion.
            if (await _messageBoxService.AskDelete(string.Format(Languages.Strings.IDS_Are_you_sure_you_want_to_delete_X, Name),
                                    Languages.Strings.IDS_Remove_report) != true)
            {
                return;
            }

            await _exceptionHandler.RunSafelySave(async () =>
                     {
                         await _collectionsPanel.DeleteReport(Id);
                         
                         // Once the report is deleted its node is gone, so selection moves to the
                         // MyReports node.
                         _collectionsPanel.MyReports.IsSelected = true;
                     });
        }

        public async Task Rename()
        {
            // The duplicate-name rule gets the names of every other report under MyReports,
            // leaving this one out so that keeping the current name is not flagged as taken.
            var renameReportDialogViewModel = new RenameDialogViewModel(Languages.Strings.IDS_Rename_report, Name)
                .AddNameValidationRule(new NameProhibitedOnWindowsRule(),
                                       new NameProhibitedSymbolRule(),
                                       new NameAlreadyUsedRule(_collectionsPanel.MyReports.Childs.Where(x => x != this).Select(x => x.Name).ToList()))
                .Initialize();

            await _windowManager.ShowDialogAsync(renameReportDialogViewModel);

            // The rename is sent only when the dialog was confirmed; cancelling leaves Name
            // untouched.
            if (renameReportDialogViewModel.IsOkPressed)
            {
                await _exceptionHandler.RunSafelySave(async () =>
                    {
                        await _collectionsPanel.RenameReport(this, renameReportDialogViewModel.Name);
                    });
            }
        }

        public async Task Download()
        {
            await _exceptionHandler.RunSafely(BusyIndicatorState.Downloading, async () =>
                  {
                      ExcelFileViewModel fileViewModel = new ExcelFileViewModel();
                      // The save-file task is set up with the Excel filter, the Excel extension
                      // and the report name as the default file name; the template bytes are
                      // fetched only inside the callback, once the task supplies an output stream.
                      _saveFileTask.ForFilter(fileViewModel.Filter)
                            .ForDefaultExt(fileViewModel.Extension)
                            .ForDefaultFileName(Name)
                            .ForOutputStreamExecuteAsyncFunction(async stream =>
                            {
                                byte[] xls = await DataStore.Current.GetReportTemplateTagBody(Id);
                                // BinaryWriter.Write(byte[]) writes the raw bytes with no length
                                // prefix, and disposing the writer also closes the output stream.
                                using (var binaryWriter = new System.IO.BinaryWriter(stream))
                                {
                                    binaryWriter.Write(xls);
                                }
                            })
                            ;
                      await _saveFileTask.ExecuteAsync();
                  });
        }


        public async Task ShowTemplate()
        {
            await ShowOrEditTemplate(false);
        }

        public async Task EditTemplate()
        {
            await ShowOrEditTemplate(true);
        }
        public async Task ShowOrEditTemplate(bool edit)
        {
            await _exceptionHandler.RunSafely(BusyIndicatorState.Loading, async () =>
                                                {
                                                    // Clears the file selection before loading, so the
                                                    // panel shows the report document and not a
                                                    // previously selected file.
                                                    Shell.FilesPanel.ClearSelection();
                                                    await Shell.FilesPanel.LoadReportDocument(this, edit);
                                                });
        }

        byte[] _source;

        public async Task LoadData()
        {          
            // The fetched bytes become the baseline that Discard returns to.
            _source = await DataStore.Current.GetReportTemplateTagBody(Id);
            // Default reports are opened read-only through DisableEditing.
            ReportViewModel = new ReportViewModel(this, this)
            {
                Data = _source,
                DisableEditing = IsDefault
            };
        }

        public void ReloadFromSource()
        {
            // Rebuilds from the cached bytes without a server round trip, so any unsaved edits
            // held by the previous ReportViewModel are dropped.
            ReportViewModel = new ReportViewModel(this, this)
            {
                Data = _source,
                DisableEditing = IsDefault
            };
        }

        public void Discard()
        {
            ReloadFromSource();
            // The new wrapper has to be handed to the files panel, or the panel would keep showing
            // the old edited instance; NotifyIsEditing is then called on the new instance.
            Shell.FilesPanel.LoadExcelDocument(ReportViewModel);
            ReportViewModel.NotifyIsEditing();
        }

        public async Task Save()
        {
            byte[] data = ReportViewModel.Data;
            await DataStore.Current.UpdateReportBody(Id, data);
            // The cache is replaced only after the update returns, so if UpdateReportBody throws,
            // Discard still reverts to the last saved bytes.
            _source = data;
        }

        /// <summary>
        /// Save As is not offered for report templates, and calling it throws
        /// NotSupportedException.
        /// </summary>
        public Task<bool> SaveAs() => throw new System.NotSupportedException();
    }
}
