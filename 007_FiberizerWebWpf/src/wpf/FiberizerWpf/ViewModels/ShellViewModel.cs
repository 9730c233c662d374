/*
 * Handles shell commands for net routes, prototypes, the settings panel, cloud projects, file
 * uploads and download availability. Each command first asks the user through a message box,
 * dialog, wizard or right panel, and returns early on cancel. It then calls DataStore.Current or
 * DataStore.Cloud inside an ExceptionHandler wrapper. After the store call returns, it runs a
 * public On* method that applies the same change to local state: the _cloudProjects list, the
 * CollectionsPanel tree or the infrastructure graph. The On* methods touch only that local state,
 * so they can also be called on their own. Uploads are split into size-based chunks, and the busy
 * indicator shows the percentage done.
 */
using AutoMapper;
using Caliburn.Micro;
using Fiberizer.Common;
using Fiberizer.Dal.Models;
using FiberizerApi.Shared.Models;
using FiberizerShared;
using FiberizerWeb.Abstract;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.ServiceClients.WebApi;
using FiberizerWeb.Shared.ViewModels.Settings;
using FiberizerWeb.Tasks;
using FiberizerWeb.ViewModels.Api;
using FiberizerWeb.ViewModels.Dialogs;
using FiberizerWeb.ViewModels.Files;
using FiberizerWeb.ViewModels.RightPanel;
using FiberizerWeb.ViewModels.UIOps;
using InventoryProj.Common.PCL.Utils;
using Languages;
using Brasazo.SharedCommons.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FiberizerWeb.ViewModels
{
    public partial class ShellViewModel : Screen, IShell
    {
        /// <summary>
        /// Any open overlap panel is closed before the confirmation appears. A route with a null
        /// Name is shown as "New Route" in the prompt.
        /// </summary>
        public async Task RemoveRoute(NetRouteViewModel netRouteVm)
        {
            RightPanelManagerViewModel.CloseIfOpenOverlapRightPanel();

            var ask = await MessageBoxService.AskDelete(
                String.Format(Strings.IDS_Are_you_sure_you_want_to_delete_X, netRouteVm.Name ?? "New Route"), Strings.IDS_Remove_net_route);
            if (!ask)
                return;

            var routeIds = new List<Guid> { netRouteVm.Id };
            // OnRemoveNetRoutes runs in the same guarded block and only after DeleteNetRoutes
            // returns, so a store failure leaves the tree and graph untouched.
            await ExceptionHandler.RunSafelySave(async () =>
            {
                await DataStore.Current.DeleteNetRoutes(routeIds);
                OnRemoveNetRoutes(routeIds);
            });

            CollectionsPanel.MyNetRoutes.IsSelected = true;
        }

        /// <summary>
        /// Ids with no matching child are skipped. For a match, the view model leaves the
        /// MyNetRoutes tree and its Route leaves the graph's NetRoutes, keeping the two in step.
        /// SingleOrDefault throws if two children share an id.
        /// </summary>
        public void OnRemoveNetRoutes(List<Guid> routeIds)
        {
            foreach (var routeId in routeIds)
            {
                var netRouteVm = CollectionsPanel.MyNetRoutes.Childs.SingleOrDefault(x => x.Id == routeId);
                if (netRouteVm != null)
                {
                    CollectionsPanel.MyNetRoutes.RemoveChild(netRouteVm);
                    _infrastructureProvider.Graph.NetRoutes.Remove(netRouteVm.Route);
                }
            }
        }

        /// <summary>
        /// The task comes from the IoC container and does its own interaction. Only a non-null
        /// Result is added to the collections panel.
        /// </summary>
        public async Task AddProtoCable()
        {
            var task = IoC.Get<AddProtoCableTask>();
            await task.RunAsync();
            if (task.Result != null)
            {
                CollectionsPanel.AddNewProtoCable(task.Result);
            }
        }

        /// <summary>
        /// The panel edits a fresh default ApiFiberType. A false return from ShowOverlapRightPanel
        /// ends the command with nothing saved.
        /// </summary>
        public async Task AddProtoFiberAsync()
        {
            var defaultProtoFiber = new ApiFiberType();
            var vm = new AddProtoFiberViewModel(defaultProtoFiber, false);
            if (!await RightPanelManagerViewModel.ShowOverlapRightPanel(vm, true))
                return;

            var newProtoFiber = vm.GetProtoFiber();
            await ExceptionHandler.RunSafelySave(async () =>
            {
                // The fiber type is stored first. The instance returned by the store, with its Id,
                // then goes into the prototype map and the panel, so local state never holds a
                // type the store rejected.
                var apiFiberType = await DataStore.Current.AddFiberType(newProtoFiber);
                _infrastructureProvider.Infrastructure.Prototypes.FiberTypes.Add(apiFiberType.Id, apiFiberType);

                CollectionsPanel.AddNewProtoFiber(apiFiberType);
            });
        }

        /// <summary>
        /// Works as a toggle: if the settings panel is already the overlap panel, this call closes
        /// it instead of opening a second one.
        /// </summary>
        public async Task ShowSettings()
        {
            if (RightPanelManagerViewModel.OverlapRightPanelViewModel is SettingsRightPanelViewModel)
            {
                RightPanelManagerViewModel.CloseIfOpenOverlapRightPanel();
                return;
            }

            var vm = new SettingsRightPanelViewModel(_settingsVm);
            await RightPanelManagerViewModel.ShowOverlapRightPanel(vm, autoClose: true);
        }

        public async Task ShowOtdrSettings()
        {
            await ShowSelectedSettings(_settingsVm.OtdrSettings);
        }

        public async Task ShowFiberizerCloudSignInSettings()
        {
            await ShowSelectedSettings(_settingsVm.FcSettings);
        }

        /// <summary>
        /// Clears IsSelected on every part before marking the chosen one, so only that part shows
        /// as selected. Unlike ShowSettings, it always opens the panel and never closes it.
        /// </summary>
        private async Task ShowSelectedSettings(SettingsPartViewModel settingPart)
        {
            foreach (var part in _settingsVm.Parts)
                part.IsSelected = false;

            _settingsVm.SelectedPart = settingPart;
            _settingsVm.SelectedPart.IsSelected = true;

            var vm = new SettingsRightPanelViewModel(_settingsVm);
            await RightPanelManagerViewModel.ShowOverlapRightPanel(vm, autoClose: true);
        }

        public async Task AddProject()
        {
            // The name rule gets a snapshot of the current cloud project names, so the dialog
            // rejects a name already in use.
            var newNameDialogViewModel = new NewDialogViewModel(Strings.IDS_Create_project)
            {
                Name = string.Empty
            }
            .AddNameValidationRule(new NameAlreadyUsedRule(_cloudProjects.Select(x => x.Name).ToList()));

            await WindowManager.ShowDialogAsync(newNameDialogViewModel);
            if (newNameDialogViewModel.IsOkPressed)
            {
                await ExceptionHandler.RunSafelySave(async () =>
                {
                    var apiProject = await DataStore.Cloud.AddProject(newNameDialogViewModel.Name);
                    OnAddProject(apiProject);
                });
            }
        }

        /// <summary>
        /// Maps the API project to a view model and calls SetMeProperty on the store before adding
        /// it to _cloudProjects. Calling this twice for the same project adds it twice.
        /// </summary>
        public void OnAddProject(ApiProject apiProject)
        {
            var project = FiberizerWebMapper.Map<ApiProjectViewModel>(apiProject);
            DataStore.Current.SetMeProperty(project);

            _cloudProjects.Add(project);
        }

        /// <summary>
        /// The name field of the generic new-name dialog holds the user to invite. No validation
        /// rule is attached, so any text goes to InviteUser.
        /// </summary>
        public async Task InviteUser(ApiProjectViewModel apiProject)
        {
            var newNameDialogViewModel = new NewDialogViewModel(Strings.IDS_Invite_user)
            {
                Name = string.Empty,
                OkText = Strings.IDS_Invite
            };

            await WindowManager.ShowDialogAsync(newNameDialogViewModel);
            if (newNameDialogViewModel.IsOkPressed)
            {
                await ExceptionHandler.RunSafelySave(async () =>
                {
                    var member = await DataStore.Cloud.InviteUser(apiProject.Id, newNameDialogViewModel.Name);
                    OnAddTeamMember(apiProject.Id, member);
                });
            }
        }

        /// <summary>
        /// An unknown project id is ignored. NotifyTeam is called after the Team list changes so
        /// views bound to the team refresh.
        /// </summary>
        public void OnAddTeamMember(Guid projectId, ApiProjectTeamMember member)
        {
            var project = _cloudProjects.SingleOrDefault(x => x.Id == projectId);
            if (project != null)
            {
                project.Team.Add(member);
                project.NotifyTeam();
            }
        }

        public async Task LeaveUser(ApiProjectViewModel apiProject, ApiProjectTeamMember member)
        {
            var ask = await MessageBoxService.AskDelete(Strings.IDS_RemoveUserAsk, Strings.IDS_Remove_user);
            if (!ask)
                return;

            // Unlike the other cloud commands, this uses RunSafely with the Loading busy state.
            await ExceptionHandler.RunSafely(BusyIndicatorState.Loading, async () =>
            {
                await DataStore.Cloud.LeaveUser(apiProject.Id, member.UserName);
                OnLeaveUser(apiProject.Id, member.UserName);
            });
        }

        /// <summary>
        /// The user name is matched without regard to case, so "Bob" removes "bob". If either the
        /// project or the member is missing, nothing changes.
        /// </summary>
        public void OnLeaveUser(Guid projectId, string userName)
        {
            var project = _cloudProjects.SingleOrDefault(x => x.Id == projectId);
            if (project != null)
            {
                var member = project.Team.SingleOrDefault(x => string.Equals(x.UserName, userName, StringComparison.OrdinalIgnoreCase));
                if (member != null)
                {
                    project.Team.Remove(member);
                    project.NotifyTeam();
                }
            }
        }

        public async Task DeleteProject(ApiProjectViewModel projectVm)
        {
            var ask = await MessageBoxService.AskDelete(
                String.Format(Strings.IDS_Are_you_sure_you_want_to_delete_X, projectVm.Name), Strings.IDS_Remove_project);
            if (!ask)
                return;

            await ExceptionHandler.RunSafelySave(async () =>
            {
                await DataStore.Cloud.DeleteProject(projectVm.Id);
                OnDeleteProject(projectVm.Id);
            });
        }

        /// <summary>
        /// If the deleted project is selected in the toolbar, a default project is selected first,
        /// before it leaves _cloudProjects.
        /// </summary>
        public void OnDeleteProject(Guid projectId)
        {
            var project = _cloudProjects.SingleOrDefault(x => x.Id == projectId);
            if (project != null)
            {
                if (project == ProjectToolbarViewModel.SelectedProject)
                {
                    SelectDefaultCloudProject();
                }

                _cloudProjects.Remove(project);
            }
        }

        public async Task ResetProject(ApiProjectViewModel projectVm)
        {
            var ask = await MessageBoxService.AskReset(
                String.Format(Strings.IDS_Are_you_sure_you_want_to_reset_X, projectVm.Name), Strings.IDS_Reset_project);
            if (!ask)
                return;

            await ExceptionHandler.RunSafelySave(async () =>
            {
                await DataStore.Cloud.ResetProject(projectVm.Id);
                OnResetProject(projectVm.Id);
            });
        }

        /// <summary>
        /// Only the project selected in the toolbar is reloaded. Resetting any other project
        /// changes nothing locally.
        /// </summary>
        public void OnResetProject(Guid projectId)
        {
            var project = _cloudProjects.SingleOrDefault(x => x.Id == projectId);
            var selected = ProjectToolbarViewModel.SelectedProject;
            if (project != null && project == selected)
            {
                ReloadProject();
            }
        }

        public async Task RenameProject(ApiProjectViewModel projectVm)
        {
            // The project's own name is removed from the taken list, so confirming the unchanged
            // name passes the uniqueness rule. List.Remove drops only the first equal entry.
            var projectNames = _cloudProjects.Select(x => x.Name).ToList();
            projectNames.Remove(projectVm.Name);

            var renameDialogVm
                = new RenameDialogViewModel(Strings.IDS_Rename_project, projectVm.Name)
                .AddNameValidationRule(new NameAlreadyUsedRule(projectNames))
                .Initialize();

            await WindowManager.ShowDialogAsync(renameDialogVm);
            if (renameDialogVm.IsOkPressed)
            {
                await ExceptionHandler.RunSafelySave(async () =>
                {
                    await DataStore.Cloud.RenameProject(projectVm.Id, renameDialogVm.Name);
                    OnRenameProject(projectVm.Id, renameDialogVm.Name);
                });
            }
        }

        public void OnRenameProject(Guid projectId, string name)
        {
            var project = _cloudProjects.SingleOrDefault(x => x.Id == projectId);
            if (project != null)
            {
                project.Name = name;
            }
        }

        /// <summary>
        /// Needs a TagViewModel selected in the collections panel; with none, the command does
        /// nothing. Each wizard pair is buffered into an AB and a BA upload model.
        /// </summary>
        public async Task UploadBidirFiles()
        {
            var selectedTag = CollectionsPanel.SelectedCollection as TagViewModel;
            if (selectedTag == null)
                return;

            var bidirWizardViewModel = new BidirWizardViewModel(MessageBoxService);
            await WindowManager.ShowDialogAsync(bidirWizardViewModel);

            if (bidirWizardViewModel.IsOkPressed == false)
                return;

            await ExceptionHandler.RunSafely(BusyIndicatorState.None, async () =>
            {
                var bidirFiles = bidirWizardViewModel.BidirPairs.Select(bidirPair =>
                    new UploadBidirFileModel
                    {
                        AB = UploadFilesValidator.BufferFile(bidirPair.FirstSorName.FileInfo),
                        BA = UploadFilesValidator.BufferFile(bidirPair.SecondSorName.FileInfo),
                    })
                    .ToList();

                var targetTagId = selectedTag.Id;

                var result = await DivideAndUploadBidirFiles(targetTagId, bidirFiles);
                // Item3 of the result holds skipped files, and Item2 holds the first AB wavelength
                // collection, which is selected and expanded afterwards.
                if (result.Item3.Count != 0)
                {
                    var skippedFilesDialogViewModel = new SkippedFilesDialogViewModel(result.Item3);
                    await WindowManager.ShowDialogAsync(skippedFilesDialogViewModel);
                }
                FilesPanel.ClearSelection();

                // The selection runs on a task started here and not awaited, so the command can
                // finish before the collection is expanded.
                Task.Factory.StartNew(() =>
                {
                    CollectionsPanel.SelectAndExpandCollection(result.Item2);
                });
            });
        }

        /// <summary>
        /// Returns early if the open dialog yields null or validation yields null. Without a
        /// selected tag, selectedTag is null and DoUploadFiles passes a null target id. Omitted
        /// files are reported only after the upload has finished.
        /// </summary>
        public async Task UploadFiles()
        {
            var allFiles = OpenFileDialogsEx.OpenAll();
            if (allFiles == null)
                return;

            var fileInfos = allFiles.ToList();

            var validator = new UploadFilesValidator(fileInfos);
            var discFiles = validator.ValidateAndShowErrors(MessageBoxService);
            if (discFiles == null)
                return;

            var selectedTag = CollectionsPanel.SelectedCollection as TagViewModel;
            await DoUploadFiles(discFiles, selectedTag);

            validator.ShowErrorIfSomeFileWereOmmited(MessageBoxService);
        }

        /// <summary>
        /// The log uses structured placeholders for the tag name and full file names. Item1 of the
        /// upload result is the file to select in the tag, and Item2 holds skipped files, shown in
        /// a dialog only when there are any.
        /// </summary>
        public async Task DoUploadFiles(List<UploadFileModel> discFiles, TagViewModel selectedTag)
        {
            if (discFiles == null)
                return;

            await ExceptionHandler.RunSafely(BusyIndicatorState.None, async () =>
            {
                _applicationLogger.Information(
                    "Uploading into {@tag} the files: {@files}",
                    selectedTag?.Name,
                    discFiles.Select(f => f.FullName()).ToArray());
                var result = await DivideAndUploadFiles(selectedTag?.Id, discFiles);
                await SelectFileInTag(selectedTag, result.Item1);

                if (result.Item2.Count != 0)
                {
                    var skippedFilesDialogViewModel = new SkippedFilesDialogViewModel(result.Item2);
                    await WindowManager.ShowDialogAsync(skippedFilesDialogViewModel);
                }
            });
        }

        /// <summary>
        /// Uploads each PDF alone into a temporary root collection, renames any SOR files it
        /// produces to avoid clashes with existingSorFiles, then moves everything to the target
        /// tag. Returns the skipped files from every upload.
        /// </summary>
        private async Task<List<SkippedFile>> UploadPdfFiles(UploadFileModel[] pdfFiles, List<string> existingPdfFiles, List<string> existingSorFiles, Guid? targetTagId)
        {
            var skippedFiles = new List<SkippedFile>();
            var rootTag = CollectionsPanel.MyTags;
            var tags = rootTag.Childs;

            var tempFolderBaseName = "Temp";
            // Picks a temporary name that no root tag uses, ignoring case. If tags "Temp" and
            // "Temp (0)" exist, the first free candidate is "Temp (1)". First throws if all 1000
            // numbered names are taken.
            if (tags.Any(t => t.Name.Equals(tempFolderBaseName, StringComparison.InvariantCultureIgnoreCase)))
            {
                tempFolderBaseName = Enumerable.Range(0, 1000).Select(i => $@"Temp ({i})").First(x => tags.All(t => !t.Name.Equals(x, StringComparison.InvariantCultureIgnoreCase)));
            }
            var temp = await DataStore.Current.AddCollection(tempFolderBaseName, null, fsSync: true);
            // The finally block deletes the temporary collection even when an upload, rename or
            // move throws.
            try
            {
                foreach (var pdfFile in pdfFiles)
                {
                    // Each PDF gets a new Id and a name made unique against existingPdfFiles
                    // before upload.
                    pdfFile.Id = Guid.NewGuid();
                    pdfFile.Name = NewCollectionNameAlgoritm.GenerateNewName(pdfFile.Name, existingPdfFiles);

                    var uploadFilesResult = await DataStore.Current.UploadFiles(temp.Id, new List<UploadFileModel> { pdfFile });
                    skippedFiles.AddRange(uploadFilesResult.SkippedFiles);

                    // Reads page 1 of up to 100 files sorted by Name. The previous pass moved its
                    // files out, so the listing holds only what this PDF produced.
                    var files2 = (await DataStore.Current.GetCollectionFiles(temp.Id, new GetFilesInfo(1, 100), new FileQuerySettings(null, "Name"))).Item2;
                    foreach (var file in files2.Where(f => f.Type == @"sor"))
                    {
                        var oldName = file.Name;
                        file.Name = NewCollectionNameAlgoritm.GenerateNewName(file.Name, existingSorFiles);
                        // RenameFile is called only when the generated name differs, which avoids
                        // a store call for names that are already unique.
                        if (oldName != file.Name)
                        {
                            await DataStore.Current.RenameFile(file.Id, file.Name);
                        }
                    }

                    await DataStore.Current.MoveFiles(files2.Select(f => f.Id).ToList(), targetTagId);
                }
            }
            finally
            {
                await DataStore.Current.DeleteCollection(temp.Id, fsSync: true);
            }
            return skippedFiles;
        }

        /// <summary>
        /// Expects at least one pair: the result uses the last pair's AB Id and a first-collection
        /// id from some chunk. The tuple holds the last AB Id, the first AB wavelength collection
        /// and the skipped files.
        /// </summary>
        private async Task<System.Tuple<Guid, Guid, List<SkippedFile>>> DivideAndUploadBidirFiles(Guid? collectionId, List<UploadBidirFileModel> bidirFiles)
        {
            BusyIndicator.SetUploadingState(null);
            // Ids are assigned on the client before chunking, so the returned AB Id is known
            // without reading it back from the server.
            bidirFiles.ForEach(x =>
            {
                x.AB.Id = Guid.NewGuid();
                x.BA.Id = Guid.NewGuid();
            });
            // Chunks are sized by the combined zipped length of both files, so a pair is never
            // split across requests.
            var chunks = bidirFiles.DivideForChunks(x => x.AB.ZippedData.Length + x.BA.ZippedData.Length).ToList();

            var skippedFiles = new List<SkippedFile>();
            Guid? firstAbWavelenCollection = null;
            for (int i = 0; i < chunks.Count; i++)
            {
                var uploadFilesResult = await DataStore.Current.UploadBidirFiles(collectionId, chunks[i]);
                // Keeps the first non-null collection id reported across the chunks; later chunks
                // do not replace it.
                if (firstAbWavelenCollection == null)
                    firstAbWavelenCollection = uploadFilesResult.FirstAbWavelenCollection;

                skippedFiles.AddRange(uploadFilesResult.SkippedFiles);

                //add files to VM model
                var resultCollections = new WebApiSerializer().DeserializeJson<List<ApiCollection>>(uploadFilesResult.UploadedApiCollectionsJson);
                // Each chunk's uploaded collections arrive as JSON, are deserialized and added to
                // the view model right away, so the tree grows as chunks finish.
                _collectionOps.OnAddCollections(resultCollections);

                // Integer progress after each chunk: with 3 chunks, 100·1/3 gives 33%, then 66%,
                // then 100%.
                BusyIndicator.SetUploadingState(string.Format("{0}%", Convert.ToInt32(100 * (i + 1) / chunks.Count)));
            }

            return new Tuple<Guid, Guid, List<SkippedFile>>(bidirFiles.Last().AB.Id, firstAbWavelenCollection.Value, skippedFiles);
        }

        /// <summary>
        /// False when the files panel has no items, or when no checked item is one of the
        /// downloadable file types.
        /// </summary>
        public bool CanDownloadFile
        {
            get
            {
                if (FilesPanel.Items == null)
                    return false;
                var fileCheckedItems = GetCheckedDownloadableFileViewModels();
                if (fileCheckedItems.Count == 0)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Gathers checked items of seven file types. The list is grouped by type in the order SOR,
        /// PDF, Ox scheme, Excel, fiberscope, optical tester, link map, not in the order they were
        /// checked. Checked items of any other type are left out.
        /// </summary>
        private List<FileViewModel> GetCheckedDownloadableFileViewModels()
        {
            var checkedItems = FilesPanel.CheckedItems;
            var sors = checkedItems.OfType<SorFileViewModel>();
            var pdfs = checkedItems.OfType<PdfFileViewModel>();
            var oxes = checkedItems.OfType<OxSchemeFileViewModel>();
            var excels = checkedItems.OfType<ExcelFileViewModel>();
            var fiberscopes = checkedItems.OfType<FiberscopeFileViewModel>();
            var opticalTesters = checkedItems.OfType<OpticalTesterFileViewModel>();
            var linkMaps = checkedItems.OfType<LinkMapFileViewModel>();
            var fileVms = sors.Concat<FileViewModel>(pdfs).Concat(oxes).Concat(excels).Concat(fiberscopes).Concat(opticalTesters).Concat(linkMaps).ToList();

            return fileVms;
        }
    }
}
