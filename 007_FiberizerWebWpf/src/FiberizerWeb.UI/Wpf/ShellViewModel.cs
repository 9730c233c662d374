/*
 * Handles the shell's file commands: download, generating OxScheme, SOR and link-map files,
 * compare-many preview, event templating, map display, bulk SOR editing, analysis, rename, and
 * copy/paste. Caliburn.Micro treats each Can-prefixed property as the guard for the action of the
 * same name, and most guards read the checked items of FilesPanel. The actions that create or
 * rename a file follow one pattern: collect existing names in the selected collection, propose an
 * unused name, show a dialog through WindowManager, and on OK call DataStore.Current inside
 * ExceptionHandler with a busy state. After that they select the resulting file and clear the
 * check marks.
 */
using System;
using Caliburn.Micro;
using C1.WPF.PdfViewer;
using FiberizerShared;
using FiberizerWeb.Abstract;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.Map;
using FiberizerWeb.Map.C1MultiScaleTileSources;
using FiberizerWeb.Models;
using FiberizerWeb.ViewModels.Dialogs;
using FiberizerWeb.ViewModels.Files;
using Languages;
using Brasazo.SharedCommons.Mvvm;
using Brasazo.SharedCommons.Wpf;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AutoMapper;
using FiberizerWeb.Shared.Tasks;
using FiberizerApi.Shared.Models;
using SchemeEditor.ViewModels;
using SchemeEditorShared.V2;
using InventoryProj.Common.PCL.Utils;

namespace FiberizerWeb.ViewModels
{
    public partial class ShellViewModel : Screen, IShell
    {
        /// <summary>
        /// Downloads every checked file through the download task, and does nothing when no item is
        /// checked.
        /// </summary>
        public void DownloadFile()
        {
            if (!FilesPanel.IsAnyItemChecked)
            {
                return;
            }

            IoC.Get<IDownloadFilesTask>()
                .ForFiles(GetCheckedDownloadableFileViewModels())
                .Execute();
        }

        /// <summary>
        /// Single-file variant for one row; it skips the checked-items test and downloads just the
        /// given file.
        /// </summary>
        public void DownloadFile(FileViewModel fileVm)
        {
            IoC.Get<IDownloadFilesTask>()
                .ForFiles(new List<FileViewModel> {fileVm})
                .Execute();
        }

        /// <summary>
        /// The task is resolved before the busy scope starts. The server builds the zip, and the
        /// whole byte array is held in memory before the save dialog's stream receives it in one
        /// write. For example, collectionName "Route A" proposes "Route A.zip".
        /// </summary>
        public async Task DownloadCollection(Guid collectionId, string collectionName)
        {
            var saveFileTask = IoC.Get<ISaveFileTask>();

            await ExceptionHandler.RunSafely(BusyIndicatorState.Downloading, async () =>
            {
                var zip = await DataStore.Current.ZipCollection(collectionId);
                await saveFileTask.ForFilter("Zip|*.zip").ForDefaultExt(".zip").ForDefaultFileName(collectionName + ".zip")
                    .ForOutputStreamExecuteAsyncFunction(s => s.WriteAsync(zip, 0, zip.Length)).ExecuteAsync();
            });
        }

        /// <summary>
        /// Needs at least two checked items, all SOR. Two SOR files plus one bidir file gives
        /// false, and a single SOR file also gives false.
        /// </summary>
        public bool CanCompareManyPreview
        {
            get
            {
                if (FilesPanel.Items == null)
                {
                    return false;
                }

                if (FilesPanel.CheckedItems.Count >= 2)
                {
                    return FilesPanel.CheckedItems.All(x => x is SorFileViewModel);
                }

                return false;
            }
        }

        /// <summary>
        /// A null file view model makes this a no-op.
        /// </summary>
        public async Task GenerateOxScheme(FileViewModel fileViewModel)
        {
            if (fileViewModel == null)
            {
                return;
            }

            // If the selected collection is not a TagViewModel, selectedTag is null and a null
            // collection id is passed on to the data store.
            var selectedTag = CollectionsPanel.SelectedCollection as TagViewModel;
            var fileNames = await DataStore.Current.GetFileNamesWithExtension(selectedTag?.Id, "oxscheme");

            // The proposed name is checked against existing oxscheme names so the default does not
            // collide. The same list feeds NameAlreadyUsedRule, which rejects a name the user
            // changes to one already taken.
            var generateOxSchemeViewModel = new NewDialogViewModel(Strings.IDS_Generate_network_scheme)
            {
                Name = NewCollectionNameAlgoritm.GenerateNewName(fileViewModel.Name, fileNames, false), 
                OkText = Strings.IDS_Generate
            }.AddNameValidationRule(new NameProhibitedSymbolRule(), new NameProhibitedOnWindowsRule(), new NameAlreadyUsedRule(fileNames))
            .Initialize();

            await WindowManager.ShowDialogAsync(generateOxSchemeViewModel);

            // Cancelling the dialog leaves everything unchanged; nothing is sent to the server.
            if (!generateOxSchemeViewModel.IsOkPressed)
                return;

            await ExceptionHandler.RunSafely(BusyIndicatorState.GeneratingNetworkScheme, async () =>
             {
                // The server returns the new file's id, and SelectFileInTag uses it to select the
                // generated scheme in the collection.
                var fileId = await DataStore.Current.GenerateOxScheme(selectedTag?.Id, generateOxSchemeViewModel.Name, fileViewModel.Id);
                await SelectFileInTag(selectedTag, fileId);
                FilesPanel.ClearCheckedItems();
             });
        }

        /// <summary>
        /// Unlike GenerateOxScheme, this has no null check on fileViewModel.
        /// </summary>
        public async Task GenerateSor(FileViewModel fileViewModel)
        {
            var selectedTag = CollectionsPanel.SelectedCollection as TagViewModel;
            var fileNames = await DataStore.Current.GetFileNamesWithExtension(selectedTag?.Id, "sor");
            
            // The prerequisites task builds the measurement parameters from the source file.
            // Because of the using declaration, they are disposed only when the method exits,
            // after the dialog and the server call.
            using var measurementParametersViewModel = 
                await IoC.Get<GenerateSorPrerequisitesCheckTask>().For(fileViewModel).GetMeasurementParametersViewModel();

            // The OTDR choices are the OtdrViewModel children under MyInstruments in the
            // collections panel.
            GenerateSorDialogViewModel generateSorDialogViewModel = (GenerateSorDialogViewModel)new GenerateSorDialogViewModel
            {
                FileId = fileViewModel.Id,
                Name = NewCollectionNameAlgoritm.GenerateNewName(fileViewModel.Name, fileNames, false), 
                MeasurementParameters = measurementParametersViewModel,
                Otdrs = CollectionsPanel.MyInstruments.Children.OfType<OtdrViewModel>().ToArray()
            }.AddNameValidationRule(new NameProhibitedSymbolRule(), new NameProhibitedOnWindowsRule(), new NameAlreadyUsedRule(fileNames));

            // The scope returned by Initialize is disposed whether the user confirms or cancels.
            using (generateSorDialogViewModel.Initialize())
            {
                await WindowManager.ShowDialogAsync(generateSorDialogViewModel);

                if (!generateSorDialogViewModel.IsOkPressed)
                    return;

                await ExceptionHandler.RunSafely(BusyIndicatorState.GeneratingSor, async () =>
                {
                    // The dialog-edited parameters are mapped to the API MeasurementParameters
                    // model and sent with the chosen OTDR id.
                    var sorFileId = await DataStore.Current.GenerateSor(selectedTag?.Id, generateSorDialogViewModel.Name, fileViewModel.Id, 
                        FiberizerWebMapper.Map<MeasurementParametersViewModel, MeasurementParameters>(measurementParametersViewModel),
                        generateSorDialogViewModel.SelectedOtdr.Id);

                    await SelectFileInTag(selectedTag, sorFileId);
                    FilesPanel.ClearCheckedItems();
                    // Reloads the source file's data after generation, since it now has a
                    // generated SOR.
                    await fileViewModel.LoadData();
                });
            }
        }

        /// <summary>
        /// Same rule as CanCompareManyPreview.
        /// </summary>
        public bool CanCreateCompareMany
        {
            get
            {
                return CanCompareManyPreview;
            }
        }

        public async Task CreateCompareMany()
        {
            await FilesPanel.PreviewCompareManyDocument();
        }

        /// <summary>
        /// Requires a reference trace. If it is among the checked SOR files, it is removed from the
        /// list. When nothing else is left, the command is enabled only if the reference has a
        /// Containment relation on either side. When other SOR files remain, it is enabled. If the
        /// reference is not checked, at least one checked SOR file is needed.
        /// </summary>
        public bool CanTemplateFiles
        {
            get
            {
                if (FilesPanel.Items == null)
                {
                    return false;
                }

                if (FilesPanel.ReferenceTrace == null)
                {
                    return false;
                }

                var filesToTemplate = FilesPanel.CheckedItems.OfType<SorFileViewModel>().ToList();
                // Matching is by Id, so the checked view model counts as the reference even if it
                // is a different instance.
                var referenceTraceVm = filesToTemplate.FirstOrDefault(x => x.Id == FilesPanel.ReferenceTrace.Id);

                if (referenceTraceVm != null)
                {
                    filesToTemplate.Remove(referenceTraceVm);

                    if (filesToTemplate.Count == 0)
                    {
                        // Source file is a reference trace and is the only one selected

                        var leftRelationViewModel = referenceTraceVm.RightRelations.SingleOrDefault(x => x.Type.ToRelationType() == RelationType.Containment);
                        var saveParentRelationViewModel = referenceTraceVm.LeftRelations.SingleOrDefault(x => x.Type.ToRelationType() == RelationType.Containment);

                        return leftRelationViewModel != null || saveParentRelationViewModel != null;
                    }
                }
                else
                {
                    // Source file is not a reference trace

                    return filesToTemplate.Count > 0;
                }

                // Reached only when the reference was checked together with at least one other SOR
                // file.
                return true;
            }
        }

        public async Task TemplateFiles()
        {
            // Re-checks the guard's basic conditions, because the method can also be called
            // directly.
            var templateSource = FilesPanel.ReferenceTrace;
            if (templateSource == null) return;

            var filesToTemplate = FilesPanel.CheckedItems.OfType<SorFileViewModel>().ToList();
            if (filesToTemplate.Count == 0) return;

            // The dialog receives every checked SOR file, including the reference if it is
            // checked. From them it produces the direct and inverted trace lists plus other-end
            // and PON info.
            var vm = new EventsTemplateDialogViewModel(templateSource, filesToTemplate);

            await WindowManager.ShowDialogAsync(vm);
            if (!vm.IsOkPressed)
                return;

            await ExceptionHandler.RunSafely(BusyIndicatorState.Templating, async () =>
            {
                await DataStore.Current.TemplateFiles(
                    templateSource.Id,
                    vm.GetDirectTraces(),
                    vm.GetInvertTraces(),
                    vm.GetOtherEndInfo(),
                    vm.GetPonInfo()
                );

                // Templating changes SOR events, so an open SOR-based document is reloaded to show
                // them.
                await ReloadDocumentIfSorDependent();
            });
        }

        /// <summary>
        /// Enabled only when every checked item is SOR and at least one of them has a GPS location.
        /// </summary>
        public bool CanShowOnMap
        {
            get
            {
                if (FilesPanel.Items == null)
                {
                    return false;
                }

                if (FilesPanel.CheckedItems.Count > 0)
                {
                    if (FilesPanel.CheckedItems.All(x => x is SorFileViewModel))
                    {
                        return FilesPanel.CheckedItems.OfType<SorFileViewModel>().Count(x => x.GpsLocation != null) > 0;
                    }
                }

                return false;
            }
        }
        public async Task ShowOnMap()
        {
            // Traces with identical coordinates are grouped into one marker listing their names
            // alphabetically. Three traces at two positions give two markers.
            var sorOnMap = FilesPanel.CheckedItems
                .OfType<SorFileViewModel>().ToList()
                .Where(x => x.GpsLocation != null).ToList()
                .GroupBy(x => new {x.GpsLocation.Latitude, x.GpsLocation.Longitude})
                .Select(x => new SorOnMapViewModel
                {
                    GeoPoint = new Point(x.Key.Longitude, x.Key.Latitude),
                    Names = x.Select(y => y.Name).OrderBy(y => y).ToList()
                })
                .ToList();

            var selectedMapSource = new ExternalOsmSource();

            // Starts from a fixed world-scale view rather than fitting the markers.
            var sorMapViewModel = new SorMapViewModel
            {
                SelectedMapSource = selectedMapSource,
                MapZoom = 1.3,
                Center = new Point(-8, 21),
                SizeScreen = SizeRightPanel,
                SorOnMap = sorOnMap,
            };

            // The selection is cleared before the right panel is replaced by the map.
            FilesPanel.ClearSelection();
            RightPanelManagerViewModel.SetRightPanel(sorMapViewModel);

            // The availability check runs after the map is shown, so the panel appears at once and
            // ServerIsOff is set when the check completes.
            sorMapViewModel.ServerIsOff = await selectedMapSource.IsServerOff();
        }

        /// <summary>
        /// Requires at least one checked item, and every checked item must be SOR.
        /// </summary>
        public bool CanCreateLinkMap
        {
            get
            {
                if (FilesPanel.Items == null)
                {
                    return false;
                }

                if (FilesPanel.CheckedItems.Count > 0)
                {
                    return FilesPanel.CheckedItems.All(x => x is SorFileViewModel);
                }

                return false;
            }
        }

        public async Task CreateLinkMap()
        {
            var selectedTag = CollectionsPanel.SelectedCollection as TagViewModel;
            var fileNames = await DataStore.Current.GetFileNamesWithExtension(selectedTag?.Id, "lmap");

            // The proposal starts from a localized default name because a link map has no single
            // source file.
            var createLinkMapViewModel = new CreateLinkMapViewModel
                { 
                    Name = NewCollectionNameAlgoritm.GenerateNewName(Strings.IDS_ProposeLinkMapName, fileNames, false)
                };
            createLinkMapViewModel
                .AddNameValidationRule(new NameProhibitedSymbolRule(), new NameProhibitedOnWindowsRule(), new NameAlreadyUsedRule(fileNames))
                .Initialize();

            await WindowManager.ShowDialogAsync(createLinkMapViewModel);
            if (!createLinkMapViewModel.IsOkPressed)
                return;

            await ExceptionHandler.RunSafely(BusyIndicatorState.Loading, async () =>
            {
                // Preview only renders the document and creates no file.
                if (createLinkMapViewModel.IsPreviewRequested)
                {
                    await FilesPanel.PreviewLinkMapDocument();
                    return;
                }

                var traceIds = FilesPanel.CheckedItems
                    .OfType<SorFileViewModel>().Select(x => x.Id).ToList();

                // This fixed value is passed to the server with every link map request.
                const double tolerance = 0.2;

                var linkMapFileId = await DataStore.Current.CreateLinkMap(
                    selectedTag?.Id, createLinkMapViewModel.Name, traceIds.ToList(), tolerance);

                await SelectFileInTag(selectedTag, linkMapFileId);
                FilesPanel.ClearCheckedItems();
            });
        }

        /// <summary>
        /// Unlike the other guards, this one does not test FilesPanel.Items for null.
        /// </summary>
        public bool CanEditOtdrFiles
        {
            get
            {
                if (FilesPanel.CheckedItems.Count != 0)
                {
                    return FilesPanel.CheckedItems.All(f => f is SorFileViewModel);
                }

                return false;
            }
        }

        public async Task EditOtdrFiles()
        {
            // Doubled braces in the interpolated string leave a literal {@sorFiles} placeholder,
            // and the logger fills it from the name-plus-extension array.
            _applicationLogger.Information($"Bulk edit of SOR files: {{@sorFiles}}", FilesPanel.CheckedItems.Select(f => f.Name + f.Extension).ToArray());

            var fileIds = FilesPanel.CheckedItems.Select(f => f.Id).ToList();

            // Stays null unless the load inside ExceptionHandler assigns it, and the method then
            // ends without showing the dialog.
            ApiSorCommonProperties sorCommonProperties = null;
            await ExceptionHandler.RunSafely(BusyIndicatorState.Preparing, async () =>
            {
                sorCommonProperties = await DataStore.Current.GetSorCommonProperties(fileIds);
            });

            if (sorCommonProperties == null) return;

            var dialog = new SorFilesBulkEditDialogViewModel(sorCommonProperties);

            await WindowManager.ShowDialogAsync(dialog);
            if (dialog.IsOkPressed)
            {
                await ExceptionHandler.RunSafely(BusyIndicatorState.Saving, async () =>
                {
                    // Sends back the same properties object that was handed to the dialog, with
                    // the same file ids.
                    await DataStore.Current.SetSorCommonProperties(fileIds, sorCommonProperties);
                });
            }
        }
        
        /// <summary>
        /// Other file types may be checked too; only one SOR file among them is required.
        /// </summary>
        public bool CanAnalyzeFiles
        {
            get
            {
                if (FilesPanel.Items == null)
                {
                    return false;
                }

                return FilesPanel.CheckedItems.OfType<SorFileViewModel>().Count() > 0;
            }
        }

        public async Task AnalyzeFiles()
        {
            // Only the SOR subset of the checked items is analyzed, and its count appears in the
            // confirmation text.
            var sorFiles = FilesPanel.CheckedItems.OfType<SorFileViewModel>().ToList();
            var analyzeSettingsVm = new AnalyzeSettingsDialogViewModel(UserCloudSettings, string.Format(Strings.IDS_AnalyzeAsk_X, sorFiles.Count));

            await WindowManager.ShowDialogAsync(analyzeSettingsVm);
            if (analyzeSettingsVm.IsOkPressed)
            {
                await ExceptionHandler.RunSafely(BusyIndicatorState.Analysing, async () =>
                {
                    await DataStore.Current.AnalyzeFiles(sorFiles, analyzeSettingsVm.GetSettings());
                    await ReloadDocumentIfSorDependent();
                });
            }
        }

        private async Task ReloadDocumentIfSorDependent()
        {
            // Picks the displayed file in this order: selected file, then selected related file,
            // then selected checked item.
            var loadedFile = FilesPanel.SelectedFile ?? FilesPanel.SelectedRelatedFile ?? FilesPanel.SelectedCheckedItem;

            if (loadedFile == null)
            {
                return;
            }

            // Only SOR, bidir and compare-many documents are reloaded, since these are the ones a
            // SOR change affects.
            if (loadedFile is SorFileViewModel || loadedFile is BidirFileViewModel || loadedFile is CompareManyFileViewModel)
            {
                await FilesPanel.LoadDocumentAsync(loadedFile);
            }
        }

        public async Task RenameFile(FileViewModel fileViewModel)
        {
            if (fileViewModel == null)
            {
                return;
            }

            var selectedTag = CollectionsPanel.SelectedCollection as TagViewModel;
            var fileNames = await DataStore.Current.GetFileNamesWithExtension(selectedTag?.Id, fileViewModel.Extension);
            // Removes the current name from the taken names, so confirming it unchanged passes
            // NameAlreadyUsedRule. For example, with files A and B, renaming A only blocks B.
            fileNames.Remove(fileViewModel.Name);

            var renameFileViewModel = new RenameDialogViewModel(Strings.IDS_Rename_file, fileViewModel.Name)
                .AddNameValidationRule(new NameProhibitedSymbolRule(), new NameProhibitedOnWindowsRule(), new NameAlreadyUsedRule(fileNames))
                .Initialize();

            await WindowManager.ShowDialogAsync(renameFileViewModel);

            if (!renameFileViewModel.IsOkPressed)
                return;

            await ExceptionHandler.RunSafelySave(async () =>
            {
                await DataStore.Current.RenameFile(fileViewModel.Id, renameFileViewModel.Name);
                await SelectFileInTag(selectedTag, fileViewModel.Id);
                FilesPanel.ClearCheckedItems();
            });
        }

        public FiberizerApi.Shared.Models.ApiCopy Copy
        {
            get => _copy;
            set
            {
                // Assigning an equal value is skipped, so no change notifications are raised.
                if (Equals(value, _copy)) return;
                _copy = value;

                NotifyOfPropertyChange(() => Copy);
                // CanPaste depends on Copy, so its guard has to be refreshed here as well.
                NotifyOfPropertyChange(() => CanPaste);
            }
        }

        /// <summary>
        /// Any checked cable instance, bidir or compare-many file disables copying for the whole
        /// selection.
        /// </summary>
        public bool CanCopyFiles
        {
            get
            {
                var file = FilesPanel.CheckedItems;

                if (file.Count > 0)
                {
                    return !file.Any(x => x is CableInstanceFileViewModel ||
                                          x is BidirFileViewModel ||
                                          x is CompareManyFileViewModel);
                }

                return false;
            }
        }

        /// <summary>
        /// Paste needs something copied and a selected collection that is either a tag or the root.
        /// </summary>
        public bool CanPaste => Copy != null && (CollectionsPanel.SelectedCollection is TagViewModel || CollectionsPanel.SelectedCollection is RootTagViewModel);
        public void CopyFiles()
        {
            var fileIds = FilesPanel.CheckedItems.Select(x => x.Id).ToList();
            // The copy records the current project id with the file ids, then clears the check
            // marks.
            Copy = FiberizerApi.Shared.Models.ApiCopyBuilder.FromFile(ProjectToolbarViewModel.SelectedProject.Id, fileIds);

            FilesPanel.ClearCheckedItems();
        }

        public void CopyFile(FileViewModel fileVm)
        {
            Copy = FiberizerApi.Shared.Models.ApiCopyBuilder.FromFile(ProjectToolbarViewModel.SelectedProject.Id, fileVm.Id);
        }

        public void CopyCollection(TagViewModel tagVm)
        {
            Copy = FiberizerApi.Shared.Models.ApiCopyBuilder.FromCollection(ProjectToolbarViewModel.SelectedProject.Id, tagVm.Id);
        }

        public async Task Paste()
        {
            // When the root is selected, the target becomes a null collection id.
            await Paste(CollectionsPanel.SelectedCollection is TagViewModel
                ? CollectionsPanel.SelectedCollection.Id
                : (Guid?) null);
        }
    }
}
