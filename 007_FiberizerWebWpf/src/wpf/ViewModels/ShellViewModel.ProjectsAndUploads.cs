/*
 * Switches the shell between the local project and cloud projects, loads the chosen project's
 * collections, and uploads or exports files through whichever data store is current.
 * RefreshDataStoreAfterLoadingProject builds the local project entry and selects it in the
 * toolbar. LoadProject then sets DataStore.Current from that selection before loading collections.
 * On a load failure it shows an error, hands the exception to
 * LogProjectLoadExceptionAndSwitchToDefaultProject and returns. DivideAndUploadFiles and
 * SaveCollectionAsZip both go through DataStore.Current, so they act on the store LoadProject last
 * chose.
 */
using AutoMapper;
using Caliburn.Micro;
using Fiberizer.Common;
using FiberizerReport;
using FiberizerShared;
using FiberizerWeb.Abstract;
using FiberizerWeb.ViewModels.Api;
using FiberizerWeb.ViewModels.Dialogs;
using FiberizerWeb.ViewModels.Files;
using InventoryProj.Common.PCL.Utils;
using Newtonsoft.Json;
using Brasazo.SharedCommons.Mvvm;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace FiberizerWeb.ViewModels
{
    public partial class ShellViewModel : Screen, IShell
    {
        internal async Task RefreshDataStoreAfterLoadingProject()
        {
            // Both reads start before the await so they run concurrently. User settings come from
            // the current store, while the project list always comes from the local store.
            var userSettingsTask = IoC.Get<DataStore>().Current.GetUserSettings();
            var projectsTask = this.DataStore.Local.GetProjects();

            await Task.WhenAll(userSettingsTask, projectsTask);

            // ignore any exceptions
            Task.Run(this.TryConnectToCloud);

            this.UserCloudSettings.Init(userSettingsTask.Result);
            // Single() throws unless the local store returns exactly one project, so the local
            // store must hold one and only one project.
            var localProject = FiberizerWebMapper.Map<ApiProjectViewModel>(projectsTask.Result.Single());
            this.DataStore.Local.SetMeProperty(localProject);
            localProject.Name = Languages.Strings.IDS_Local;
            localProject.IsLocalProject = true;
            // Reads the DataDirectory app setting, which yields null if the key is absent from
            // configuration.
            localProject.FileSystemPath = ConfigurationManager.AppSettings["DataDirectory"];
            this.ProjectToolbarViewModel.LocalProject = localProject;
            this.ProjectToolbarViewModel.SelectedProject = this.ProjectToolbarViewModel.LocalProject;
        }

        internal async Task LoadProject(ProjectToolbarViewModel model)
        {
            FilesPanel.ClearItems();
            FilesPanel.ClearCheckedItems();

            var selectedProject = model.SelectedProject;
            // This is a reference comparison, so only the exact LocalProject instance selects the
            // local store; any other selection, even one with equal data, uses the cloud store.
            var isMasterProject = selectedProject == this.ProjectToolbarViewModel.LocalProject;
            // The store is chosen before loading so that later calls through DataStore.Current,
            // including uploads and zip export, target the selected project's store.
            DataStore.Current = isMasterProject
                ? (IDataStore)DataStore.Local
                : DataStore.Cloud; 

            // Only an anonymous subset of the project's properties is logged, not the whole view
            // model.
            _applicationLogger.Information("Loading project {@selectedProject}", new 
            {
                selectedProject.Name,
                selectedProject.IsLocalProject,
                selectedProject.IsDefault,
                selectedProject.IsOwner,
                selectedProject.Me
            });

            // Catch clauses are ordered from specific to general: connection and timeout failures
            // show an error box, and every other exception falls to the last handler.
            try
            {
                await CollectionsPanel.LoadProject(selectedProject.Id);
            }
            catch (HttpRequestException hre)
            {
                await MessageBoxService.ShowError(Languages.Strings.IDS_FC_connection_problem, Languages.Strings.IDS_Error);
                LogProjectLoadExceptionAndSwitchToDefaultProject(hre);
                return;
            }
            catch (WebException webException)
            {
                await MessageBoxService.ShowError(Languages.Strings.IDS_FC_connection_problem, Languages.Strings.IDS_Error);
                LogProjectLoadExceptionAndSwitchToDefaultProject(webException);
                return;
            }
            catch (TimeoutException timeoutException)
            {
                await MessageBoxService.ShowError(Languages.Strings.IDS_FC_connection_timeout, Languages.Strings.IDS_Error);
                LogProjectLoadExceptionAndSwitchToDefaultProject(timeoutException);
                return;
            }
            catch (Exception unhandledException)
            {
                // Any exception not matched above is reported with the upgrade prompt rather than
                // a connection error.
                await MessageBoxService.ShowUpgradeFiberizerDesktopPlus(MyMessageBoxViewModel.MessageType.OneButton,
              Languages.Strings.IDS_Cannot_connect_project,
              Languages.Strings.IDS_Please_upgrage_your_Fiberizer_Desktop_Plus,
              "https://vendor.example/en-us/Products/Fiberizer-Desktop-Plus");
                LogProjectLoadExceptionAndSwitchToDefaultProject(unhandledException);
                return;
            }

            // This is reached only after a successful load, so a project that failed to load is
            // never saved as the last project.
            UserCloudSettings.LastProjectId = selectedProject.Id;

            // Deselecting here keeps a collection from the previous project from staying selected
            // after the roots are replaced.
            if (CollectionsPanel.SelectedCollection != null)
            {
                CollectionsPanel.SelectedCollection.IsSelected = false;
                CollectionsPanel.SelectedCollection = null;
            }

            this.CollectionsPanel.SetRootsFromModelProvider();

            // The tracker watches the proto cable roots and their InternalChildCollections. Each
            // change re-raises both Can… notifications, so command availability follows edits. The
            // field is reassigned on every load.
            _protoCableTracker = ChainTracking.TrackCollection<RootProtoCableViewModel, ProtoCableViewModel>(
                this.CollectionsPanel.MyProtoCables, x => x.InternalChildCollections).Group(x =>
                {
                    x.WatchCollectionChange().NotifyPerOperation(() => { NotifyOfPropertyChange(() => CanGenerateCableInstanceFromProtoCableAsync); NotifyOfPropertyChange(() => CanGenerateCableInstanceFromProtoModuleAsync); });
                });

            // Raised once now because the freshly loaded roots may already change whether either
            // command can run.
            NotifyOfPropertyChange(() => CanGenerateCableInstanceFromProtoModuleAsync);
            NotifyOfPropertyChange(() => CanGenerateCableInstanceFromProtoCableAsync);
        }

        /// <summary>
        /// Returns the id of the last uploaded file together with the files the store skipped.
        /// </summary>
        private async Task<Tuple<Guid, List<SkippedFile>>> DivideAndUploadFiles(Guid? tagId, List<UploadFileModel> files)
        {
            BusyIndicator.SetUploadingState();

            var similarNamesDictionary = new Dictionary<string, List<string>>();
            foreach (var extension in files.Select(f => f.Extension).Distinct())
            {
                similarNamesDictionary[extension] = await DataStore.Current.GetFileNamesWithExtension(tagId, extension);
            }

            var pdfFileExt = ".pdf";
            var pdfs = files.Where(f => f.Extension.Equals(pdfFileExt)).ToArray();
            var skippedFiles = new List<SkippedFile>();
            // PDFs are removed from the caller's list and uploaded separately. They also get their
            // own name list, taken out of the dictionary.
            if (pdfs.Length > 0)
            {
                foreach (var f in pdfs)
                {
                    files.Remove(f);
                }

                if (similarNamesDictionary.TryGetValue(pdfFileExt, out var pdfNames))
                    similarNamesDictionary.Remove(pdfFileExt);
                else
                    pdfNames = new List<string>(pdfs.Length);

                // Ensures a "sor" entry exists, so the list passed to UploadPdfFiles is the same
                // instance the dictionary holds.
                if (!similarNamesDictionary.TryGetValue("sor", out var otdrNames))
                {
                    otdrNames = new List<string>(pdfs.Length);
                    similarNamesDictionary.Add("sor", otdrNames);
                }

                skippedFiles.AddRange(await UploadPdfFiles(pdfs, pdfNames, otdrNames, tagId));
            }

            foreach (var f in files)
            {
                f.Id = Guid.NewGuid();
                // Each new name is checked against existing names with the same extension. Every
                // remaining extension has a key from the lookup loop above.
                f.Name = NewCollectionNameAlgoritm.GenerateNewName(f.Name, similarNamesDictionary[f.Extension], false);
            }

            // Files are grouped into chunks by their zipped size and uploaded one chunk per
            // request.
            var chunks = files.DivideForChunks(x => x.ZippedData.Length).ToList();

            for (int chunkIndex = 0; chunkIndex < chunks.Count; ++chunkIndex)
            {
                var chunk = chunks[chunkIndex];
                var result = await DataStore.Current.UploadFiles(tagId, chunk, true);
                skippedFiles.AddRange(result.SkippedFiles);
                // Integer division happens before the conversion. With three chunks, progress
                // shows 33%, 66%, then 100%.
                BusyIndicator.SetUploadingState(string.Format("{0}%", Convert.ToInt32(100 * (chunkIndex + 1) / chunks.Count)));
            }

            // Prefers the last non-PDF file and falls back to the last PDF. If no files were
            // passed, fileId is null and .Value throws.
            var fileId = files.LastOrDefault()?.Id
                      ?? pdfs.LastOrDefault()?.Id;
            return new Tuple<Guid, List<SkippedFile>>(fileId.Value, skippedFiles);
        }


        public async Task SaveCollectionAsZip(ISaveFileTask saveFileTask, string collectionName, Guid collectionId)
        {
            // Only configures the dialog and registers the stream callback; nothing is written
            // until ExecuteAsync runs below.
            saveFileTask.ForFilter("Zip Archive (.zip)|*.zip|All Files (*.*)|*.*")
                        .ForDefaultExt(".zip")
                        .ForDefaultFileName(collectionName.ToValidCollectionName())
                        .ForOutputStreamExecuteAsyncFunction(async stream =>
                        {
                            // The whole archive is fetched into memory as a byte array before it
                            // is written.
                            var zippedData = await DataStore.Current.ZipCollection(collectionId);
                            // BinaryWriter auto-closes Stream.
                            using (var writer = new BinaryWriter(stream))
                            {
                                writer.Write(zippedData);
                            }
                        });
            await saveFileTask.ExecuteAsync();
        }
    }
}
