/*
 * Handles the shell's paste, bidirectional-trace and report-availability commands. Paste copies
 * the pending Copy selection into the selected project, either through a cross-datastore copier or
 * the current data store, then updates the panels from the result. The GenerateBidir overloads ask
 * for a name in a dialog and hand a BidirSource to GenerateBidir(BidirSource), which creates the
 * file on the data store. The CreateBidirLinks overloads collect SOR names, pair them in a wizard
 * and save the links. UpdateCanGenerateReport sets CanGenerateReport from either the checked file
 * groups or the selected collection, using the Check helpers and
 * GetCheckedItemsPossibleReportType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using FiberizerWeb.Abstract;
using FiberizerWeb.ViewModels.Api;
using FiberizerWeb.ViewModels.UIOps;
using FiberizerApi.Shared.Models;
using Fiberizer.Dal.Models;
using FiberizerWeb.Models;
using FiberizerWeb.Utils;
using FiberizerShared;
using Brasazo.SharedCommons.Mvvm;
using FiberizerWeb.ViewModels.Files;
using InventoryProj.Common.PCL.Utils;

namespace FiberizerWeb.ViewModels
{
    public partial class ShellViewModel : Screen, IShell
    {
        /// <summary>
        /// Relation type value checked in GetCheckedItemsPossibleReportType: FiberView is offered
        /// only when every checked SOR file has at least one left or right relation of this type.
        /// </summary>
        private const int FiberRelationType = 147;

        /// <summary>
        /// Runs inside RunSafely with the Copying busy state. The target is always the currently
        /// selected project, and collectionId becomes the destination collection on the shared Copy
        /// object before either copy path reads it.
        /// </summary>
        public async Task Paste(Guid? collectionId)
        {
            await ExceptionHandler.RunSafely(BusyIndicatorState.Copying, async () =>
            {
                Copy.ToCollection = collectionId;
                var toProjectId = ProjectToolbarViewModel.SelectedProject.Id;
                ApiCopyResult result;

                // Both flags use "== true", so a null _cloudProjects makes them false and the copy
                // falls through to DataStore.Current.
                bool isCopyFromLocalToCloud = ProjectToolbarViewModel.LocalProjects.Any(x => x.Id == Copy.FromProjectId) &&
                                              _cloudProjects?.Any(x => x.Id == toProjectId) == true;
                bool isCopyFromCloudToLocal = _cloudProjects?.Any(x => x.Id == Copy.FromProjectId) == true &&
                                              ProjectToolbarViewModel.LocalProjects.Any(x => x.Id == toProjectId);
                if (isCopyFromCloudToLocal || isCopyFromLocalToCloud)
                {
                    // The cloud-to-local flag tells the copier which direction to move data, and
                    // progress is forwarded to the busy indicator.
                    FileCopierBetweenDatastores copier =
                        new FileCopierBetweenDatastores(DataStore, isCopyFromCloudToLocal,
                            Copy.FromProjectId, toProjectId, BusyIndicator.ReportCopyingProgress);
                    result = await copier.Copy(Copy);
                }
                else
                {
                    result = await DataStore.Current.Copy(Copy);
                }

                // Clearing before re-checking the pasted files leaves only the pasted files
                // checked.
                FilesPanel.ClearCheckedItems();

                if (result.Collections != null && result.Collections.Any())
                {
                    _collectionOps.OnAddCollections(result.Collections);
                    // Every returned collection is added, but only the first one is selected and
                    // expanded; files in the result are then ignored.
                    var collection = result.Collections.First();
                    CollectionsPanel.SelectAndExpandCollection(collection.Id);
                }
                else if (result.Files != null && result.Files.Any())
                {
                    foreach (var fileViewModel in result
                                                .Files.Select(x => ModelProvider.MapPreservingType(x, true))
                                                .ToList())
                    {
                        FilesPanel.CurrentCheckedItems.Add(fileViewModel);
                    }

                    await FilesPanel.RefreshItemsAsync();
                }
            });
        }

        /// <summary>
        /// True only for exactly two checked items, both SOR files; one, three or a mixed pair
        /// disables the command.
        /// </summary>
        public bool CanGenerateBidir => 
            FilesPanel.CheckedItems.Count == 2 && 
            FilesPanel.CheckedItems.All(x => x is SorFileViewModel);

        public async Task GenerateBidir()
        {
            if (!CanGenerateBidir)
                return;
            // Sorting by name fixes which file is the A-B trace, so checking "B.sor" and "A.sor"
            // gives A.sor as abTrace.
            var sorNames = FilesPanel.CheckedItems
                .OfType<SorFileViewModel>()
                .OrderBy(x => x.Name)
                .Select(x => new FileNameViewModel { Id = x.Id, Name = x.Name })
                .ToList();
            var abTrace = sorNames[0];
            var baTrace = sorNames[1];

            // If the selected collection is not a tag, a null id is passed, and the same null goes
            // to GenerateBidir(BidirSource).
            var tagViewModel = CollectionsPanel.SelectedCollection as TagViewModel;
            var existsNames = await DataStore.Current.GetFileNamesWithExtension(tagViewModel?.Id, "bidir");
            
            // existsNames is used twice: once to make the proposed name unique and once as the
            // NameAlreadyUsedRule. A clash in the dialog is then a validation error, not a silent
            // overwrite.
            var bidirGenerateViewModel =
                new Dialogs.BidirGenerateDialogViewModel(abTrace.Name, baTrace.Name)
                {
                    Name = NewCollectionNameAlgoritm.GenerateNewName(
                        Dialogs.BidirNamesProposer.ProposeName(abTrace.Name, baTrace.Name),
                        existsNames)
                };
            bidirGenerateViewModel.AddNameValidationRule(new Dialogs.NameProhibitedSymbolRule(),
                    new Dialogs.NameProhibitedOnWindowsRule(),
                    new Dialogs.NameAlreadyUsedRule(existsNames))
                .Initialize();
            await WindowManager.ShowDialogAsync(bidirGenerateViewModel);
            // Closing the dialog without OK abandons generation with nothing sent to the data
            // store.
            if (!bidirGenerateViewModel.IsOkPressed)
                return;

            await GenerateBidir(new BidirSource {
                Name = bidirGenerateViewModel.Name,
                // swapped as we need send to server a-b and b-a traces.
                ABTraceId = bidirGenerateViewModel.IsInverted ? baTrace.Id : abTrace.Id,
                BATraceId = bidirGenerateViewModel.IsInverted ? abTrace.Id : baTrace.Id
            }
            );
        }

        /// <summary>
        /// The data store returns the new file's id, which is then selected inside the same tag.
        /// The checked items are cleared only after generation and selection succeed inside
        /// RunSafely.
        /// </summary>
        public async Task GenerateBidir(BidirSource bidirSource)
        {
            await ExceptionHandler.RunSafely(BusyIndicatorState.GeneratingBidir, async () =>
            {
                TagViewModel selectedTag = CollectionsPanel.SelectedCollection as TagViewModel;
                var fileId = await DataStore.Current.GenerateBidir(selectedTag?.Id, bidirSource);
                await SelectFileInTag(selectedTag, fileId);
                FilesPanel.ClearCheckedItems();
            });
        }

        /// <summary>
        /// Takes the two traces already ordered by the caller, with no name sorting and no
        /// inversion. The dialog can request a preview instead, in which case no file is created
        /// and the chosen name is not used.
        /// </summary>
        public async Task GenerateBidir(SorFileViewModel abTrace, SorFileViewModel baTrace)
        {
            var tagViewModel = CollectionsPanel.SelectedCollection as TagViewModel;
            var existsNames = await DataStore.Current.GetFileNamesWithExtension(tagViewModel?.Id, "bidir");

            var viewModel = new Dialogs.GenerateBidirViewModel
            {
                Name = NewCollectionNameAlgoritm.GenerateNewName(
                    Dialogs.BidirNamesProposer.ProposeName(abTrace.Name, baTrace.Name),
                    existsNames)
            };
            viewModel.AddNameValidationRule(new Dialogs.NameProhibitedSymbolRule(),
                    new Dialogs.NameProhibitedOnWindowsRule(),
                    new Dialogs.NameAlreadyUsedRule(existsNames))
                .Initialize();

            await WindowManager.ShowDialogAsync(viewModel);
            if (!viewModel.IsOkPressed)
                return;

            if (viewModel.IsPreviewRequested)
            {
                await ExceptionHandler.RunSafely(BusyIndicatorState.GeneratingBidir, async () =>
                {
                    await FilesPanel.PreviewBidirDocument(abTrace, baTrace);
                });
            }
            else
            {
                await GenerateBidir(
                    new BidirSource
                    {
                        Name = viewModel.Name,
                        ABTraceId = abTrace.Id,
                        BATraceId = baTrace.Id
                    });
            }
        }

        /// <summary>
        /// Non-SOR checked items are ignored, so two SOR files plus any other files still enable
        /// link creation.
        /// </summary>
        public bool CanCreateBidirLinks => FilesPanel.CheckedItems.OfType<SorFileViewModel>().Count() >= 2;

        /// <summary>
        /// Passes the checked SOR files, sorted by name, to the wizard without a busy indicator.
        /// </summary>
        public async Task CreateBidirLinks()
        {
            var sorNames = FilesPanel.CheckedItems
                .OfType<SorFileViewModel>()
                .OrderBy(x => x.Name)
                .Select(x => new FileNameViewModel { Id = x.Id, Name = x.Name })
                .ToList();

            await CreateBidirLinks(sorNames);
        }

        /// <summary>
        /// Loads every SOR file name in the tag under the Loading busy state. The wizard dialog is
        /// also shown while that busy state is active.
        /// </summary>
        public async Task CreateBidirLinks(TagViewModel tagViewModel)
        {
            await ExceptionHandler.RunSafely(BusyIndicatorState.Loading, async () =>
            {
                var names = await DataStore.Current.GetSorFileNames(tagViewModel.Id);
                var sorNames = names.Select(x => new FileNameViewModel { Id = x.Id, Name = x.Name });
                await CreateBidirLinks(sorNames);
            });
        }

        /// <summary>
        /// Shared by both CreateBidirLinks entry points. Each wizard pair becomes a BidirSource
        /// with only the two trace ids set and no Name, and all pairs are saved in one
        /// CreateBidirLink call.
        /// </summary>
        async Task CreateBidirLinks(IEnumerable<FileNameViewModel> sorFileNames)
        {
            var bidirWizardViewModel = new Dialogs.BidirWizardViewModel(sorFileNames);
            await WindowManager.ShowDialogAsync(bidirWizardViewModel);

            if (!bidirWizardViewModel.IsOkPressed)
                return;

            var pairs = bidirWizardViewModel.BidirPairs
                .Select(x => new BidirSource { ABTraceId = x.FirstSorName.Id, BATraceId = x.SecondSorName.Id })
                .ToList();

            await (ExceptionHandler.RunSafelySave(DataStore.Current.CreateBidirLink(pairs)));
            // The file list is refreshed once the save call has finished, so new links show up in
            // the panel.
            await FilesPanel.RefreshItemsAsync();
        }

        public bool CanGenerateReport
        {
            get => _canGenerateReport;
            // The setter only raises a change notification when the value actually changes, so
            // repeated false assignments during a check do not cause UI updates.
            set
            {
                if (value == _canGenerateReport)
                    return;

                _canGenerateReport = value;
                NotifyOfPropertyChange(() => CanGenerateReport);
            }
        }

        /// <summary>
        /// Resets the flag to false first, so the command stays disabled while the async checks
        /// run. Each call creates a new token source and stores it in _ctsForCanGenerateReport. The
        /// Check helpers receive its token and return false once it is cancelled.
        /// </summary>
        private async Task UpdateCanGenerateReport()
        {
            CanGenerateReport = false;

            var cts = _ctsForCanGenerateReport = new CancellationTokenSource();
            if (FilesPanel.Items == null)
            {
                CanGenerateReport = false;
                return;
            }

            // With nothing checked, the decision comes from the selected collection. A leaf
            // collection tries VScout and then MpoView; a collection with children tries
            // OLTS/Brasator in those children.
            var selectedCheckedItemsGroups = FilesPanel.GetAllCheckedGroups();
            if (selectedCheckedItemsGroups.Count == 0)
            {
                //Files not selected - check ability generate report for selected collection
                var selectedCollection = FilesPanel.SelectedCollection;
                var children = selectedCollection?.Children?.ToArray();
                bool canGenReport;
                // A null collection, null children and an empty child list all count as zero
                // children.
                if ((children?.Length ?? 0) == 0)
                {
                    canGenReport = await CheckVScoutReport(selectedCollection, cts.Token);
                    if (!canGenReport)
                        canGenReport = await CheckMpoViewReport(selectedCollection, cts.Token);
                }
                else
                {
                    //OLTS/Brasator
                    canGenReport = await CheckOltsBrasatorReport(selectedCollection, cts.Token);
                }

                // Only a positive result is written; otherwise the false set at the start remains.
                if (canGenReport)
                    CanGenerateReport = true;
            }
            else
            {
                // Every checked group must pass. A group fails if its kinds are mixed (None) or if
                // none of its possible report types has a report tag in MyReports. For example, a
                // SOR group yields Scout, VScout and MpoView, and with only a LinkMap report tag
                // all three are missing, so the result is false.
                foreach (var checkedItemsGroup in selectedCheckedItemsGroups)
                {
                    var reportTypes = await GetCheckedItemsPossibleReportType(checkedItemsGroup);
                    if (reportTypes.Any(rt => rt == ApiReportType.None))
                    {
                        CanGenerateReport = false;
                        return;
                    }
                    if (reportTypes.All(rt => CollectionsPanel.MyReports.Childs.All(reportTag => reportTag.ReportType != rt)))
                    {
                        CanGenerateReport = false;
                        return;
                    }
                }
                CanGenerateReport = true;
            }
        }

        /// <summary>
        /// The loop steps up four parents. depth reaches 4 only if the selected tag, its parent,
        /// grandparent and great-grandparent are all non-null, and tag then holds the fourth
        /// ancestor, which must be a JobsTagViewModel. A non-tag selection starts with a null tag
        /// and returns false at once.
        /// </summary>
        private static async Task<bool> CheckVScoutReport(CollectionViewModel selectedCollection, CancellationToken ct)
        {
            var tag = selectedCollection as TagViewModel;
            int depth = 0;
            for (; depth < 4 && tag != null; depth++, tag = tag.Parent)
            {
            }

            if (depth != 4)
                return false;
            if (!(tag is JobsTagViewModel))
                return false;

            var filesResult = await selectedCollection.GetFiles(new GetFilesInfo(1, 2), new FileQuerySettings(
                new FiberizerApi.DAL.Models.FileType.FileTypeFilter(new[] { FiberizerApi.DAL.Models.FileType.FileType.Scout })));
            if (ct.IsCancellationRequested)
                return false;

            // Requires exactly one Scout file, so zero or several fail.
            return filesResult.Count == 1;
        }

        /// <summary>
        /// Downloads each MpoView file in turn and parses the EXIF description of the JPEG as
        /// fiberscope data. It returns true at the first file that has a non-empty JobId, CableId
        /// and FiberId, and false when no file qualifies or cancellation is seen after a download.
        /// </summary>
        private static async Task<bool> CheckMpoViewReport(CollectionViewModel selectedCollection, CancellationToken ct)
        {
            var filesResult = await selectedCollection.GetFiles(new GetFilesInfo(1, 48), new FileQuerySettings(
                new FiberizerApi.DAL.Models.FileType.FileTypeFilter(new[] { FiberizerApi.DAL.Models.FileType.FileType.MpoView })));
            if (ct.IsCancellationRequested)
                return false;
            if (filesResult.Count == 0)
                return false;

            foreach (FileViewModel mpoFile in filesResult.Files)
            {
                byte[] fileData = await mpoFile.GetDataAsync();
                if (ct.IsCancellationRequested)
                    return false;

                var reader = ExifLib.ExifReader.ReadJpeg(fileData, string.Empty);
                var fiberscopeData = Fiberizer.Common.Fiberscope.FiberscopeDataHelpers.ParseFiberscopeData(reader.Description);
                if (!string.IsNullOrEmpty(fiberscopeData?.JobId) &&
                    !string.IsNullOrEmpty(fiberscopeData.CableId) &&
                    !string.IsNullOrEmpty(fiberscopeData.FiberId))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Queries the children in order and stops at the first child that holds any OltsBrasator
        /// file; no children gives false.
        /// </summary>
        private static async Task<bool> CheckOltsBrasatorReport(CollectionViewModel selectedCollection, CancellationToken ct)
        {
            foreach (CollectionViewModel child in selectedCollection.Children)
            {
                var filesResult = await child.GetFiles(new GetFilesInfo(1, 1), new FileQuerySettings(
                    new FiberizerApi.DAL.Models.FileType.FileTypeFilter(new[] { FiberizerApi.DAL.Models.FileType.FileType.OltsBrasator })));
                if (ct.IsCancellationRequested)
                    return false;
                if (filesResult.Count != 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A group qualifies only if all its files are of one kind. An empty group takes the first
        /// branch, because All is true on an empty list.
        /// </summary>
        private static async Task<List<ApiReportType>> GetCheckedItemsPossibleReportType(List<FileViewModel> files)
        {
            var result = new List<ApiReportType>(4);

            // Массив файлов однотипный
            if (files.All(x => x is FiberscopeFileViewModel))
            {
                result.Add(ApiReportType.FiberScope);
            }
            else if (files.All(x => x is OpticalTesterFileViewModel))
            {
                // All format checks start together and are awaited with WhenAll, so reading Result
                // afterwards does not block.
                Task<bool>[] checkFormatTasks =
                    files.OfType<OpticalTesterFileViewModel>().Select(async x => await x.IsNewFormat()).ToArray();
                await Task.WhenAll(checkFormatTasks);
                if (checkFormatTasks.All(x => x.Result))
                {
                    result.Add(ApiReportType.BrasatorOlts);
                }
                else if (checkFormatTasks.All(x => !x.Result))
                {
                    result.Add(ApiReportType.OlmOls);
                    result.Add(ApiReportType.ExfoOls);
                }
            }
            else if (files.All(x => x is SorFileViewModel))
            {
                result.Add(ApiReportType.Scout);
                result.Add(ApiReportType.VScout);
                result.Add(ApiReportType.MpoView);
                // FiberView is added only if every SOR file has at least one left or right
                // relation of FiberRelationType; a single SOR file without one removes FiberView
                // for the whole group.
                if (files.OfType<SorFileViewModel>().All(sor =>
                    sor.LeftRelations.Concat(sor.RightRelations).Any(relation =>
                        relation.Type == FiberRelationType)))
                {
                    result.Add(ApiReportType.FiberView);
                }
            }
            else if (files.All(x => x is LinkMapFileViewModel))
            {
                result.Add(ApiReportType.LinkMap);
            }
            else
            {
                // Mixed file kinds give None, which makes UpdateCanGenerateReport disable
                // reporting straight away.
                result.Add(ApiReportType.None);
            }

            return result;
        }
    }
}
