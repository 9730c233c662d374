/*
 * Handles three shell actions: building reports from files, deleting files and moving files
 * between collections. GenerateReport gathers report parts, either from the checked file groups or
 * from the selected collection and its subfolders. It then shows a dialog that checks the report
 * name against existing xlsx and pdf names, and creates one report or one report per file through
 * CreateReport. Removal asks for confirmation, clears the cached bodies of related files, deletes
 * the files through the data store and updates the files panel. The _isGeneratingReport flag stops
 * GenerateReport from running twice at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using ExifLib;
using Fiberizer.Common;
using Fiberizer.Common.Fiberscope;
using Fiberizer.Dal.Models;
using FiberizerApi.DAL.Models.FileType;
using FiberizerApi.Shared.Models;
using FiberizerApi.Shared.Models.OpticalTester;
using FiberizerShared;
using FiberizerShared.ReportGenerator;
using FiberizerWeb.Abstract;
using FiberizerWeb.ViewModels.Dialogs;
using FiberizerWeb.ViewModels.Files;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.Utils;
using FiberizerWeb.ViewModels.MoveDialog;
using InventoryProj.Common.PCL.Utils;
using Languages;
using Brasazo.SharedCommons.Mvvm;
using PropertyObserver = Brasazo.SharedCommons.Mvvm.PropertyObserver;
using Brasazo.SorExaminer.DomainModel.Sor;

namespace FiberizerWeb.ViewModels
{
  public partial class ShellViewModel : Screen, IShell
  {
    public async Task GenerateReport()
    {
      // A second call made while a generation is running returns at once. The flag is cleared in
      // finally, so an exception or an early return never leaves it set.
      if (_isGeneratingReport)
        return;

      try
      {
        _isGeneratingReport = true;

        // This runs on the optical tester view model before any names or parts are gathered.
        var changedOltsFileHandler = IoC.Get<ChangedOltsFileHandler>();
        changedOltsFileHandler.Run(FilesPanel.OpticalTesterViewModel);

        var currentCollection = CollectionsPanel.SelectedCollection as TagViewModel;
        // The collection id is null when the selected collection is not a TagViewModel. Both name
        // lists are fetched once and then reused for the default name, for the validation rules
        // and for per-file naming in CreateReport.
        var xlsxFileNames = await DataStore.Current.GetFileNamesWithExtension(currentCollection?.Id, "xlsx");
        var pdfFileNames = await DataStore.Current.GetFileNamesWithExtension(currentCollection?.Id, "pdf");
        // When exactly one file is checked, its name is the starting report name; otherwise the
        // localized proposal is used.
        var defaultReportName = FilesPanel.CheckedItems.Count == 1 ? FilesPanel.CheckedItems[0].Name : Strings.IDS_ProposeReportName;
        var reportParts = await GenerateReportParts();
        // The store-on-disk strategy choice is offered only when more than one file is checked.
        var generationViewModel = new GenerateReportDialogViewModel(reportParts,
          UserCloudSettings.EnableOtdrPassFail,
          UserCloudSettings.EnableOltsPassFail)
        {
          StoreOnDiskStrategyIsEnabled = FilesPanel.CheckedItems.Count > 1
        };
        // There is one checker per media. The rule picks the checker when it runs, so after a
        // media switch the name is checked against the matching list.
        var xlsxChecker = new NameAlreadyUsedRule(xlsxFileNames);
        var pdfChecker = new NameAlreadyUsedRule(pdfFileNames);
        generationViewModel.AddNameValidationRule(
            new NameProhibitedSymbolRule(),
            new NameProhibitedOnWindowsRule(),
            new NameValidateActionRule
            {
              Predicate = name =>
              {
                // In Single mode the entered name is checked as it stands. Otherwise each checked
                // file's name prefixed to it must pass, so files "A" and "B" with the name "_rep"
                // check "A_rep" and "B_rep".
                var validator = generationViewModel.Media == ReportMedia.Excel ? xlsxChecker : pdfChecker;
                if (generationViewModel.StoreOnDiskStrategy == StoreOnDiskStrategy.Single)
                    return validator.IsTrueFor(name);

                foreach (var fileViewModel in FilesPanel.CheckedItems)
                {
                    if (!validator.IsTrueFor($"{fileViewModel.Name}{name}"))
                        return false;
                }
                return true;
              },
              GetErrorMessageFunc = name =>
              {
                // The error message comes from whichever checker matches the current media.
                var validator = generationViewModel.Media == ReportMedia.Excel ? xlsxChecker : pdfChecker;
                return validator.ErrorMessage;
              },
            })
          .Initialize();
        // The starting name is made unique only against the list for the dialog's initial media; a
        // later media switch re-validates it through the observer below.
        generationViewModel.Name = NewCollectionNameAlgoritm.GenerateNewName(defaultReportName,
          generationViewModel.Media == ReportMedia.Excel ? xlsxFileNames : pdfFileNames);

        // Validate re-runs whenever Media or IsLoadedSetting changes. The using block disposes the
        // observer when the dialog flow ends, including on an early return.
        using (PropertyObserver.CompositionObserver.TrackProp(generationViewModel)
          .RegisterHandler(x => x.Media, x => x.Validate())
          .RegisterHandler(x => x.IsLoadedSetting, x => x.Validate()))
        {
          await WindowManager.ShowDialogAsync(generationViewModel, new Dictionary<string, object>
          {
            {"WindowStyle", WindowStyle.ToolWindow},
            {"ResizeMode", ResizeMode.CanResizeWithGrip},
            {"SizeToContent", SizeToContent.Manual},
            {"Width", 620d},
            {"Height", 600d},
            {"AllowsTransparency", false},
            {"BorderThickness", new Thickness(0)},
          });

          // If the dialog is cancelled, nothing is saved or created.
          if (!generationViewModel.IsOkPressed)
            return;

          // The panel's UI parameters are saved only after the user confirms.
          FilesPanel.SaveToUiParametters();

          await ExceptionHandler.RunSafely(BusyIndicatorState.GeneratingReport, async () =>
          {
            var reportTag = generationViewModel.SelectedReportTag;
            _applicationLogger.Information("Generating report {@reportTemplate}",
              new {reportTag.Name, reportTag.Version, reportTag.Locale});
            // In per-file mode createdFile is the last report created, and that is the file
            // selected afterwards.
            var createdFile = await CreateReport(generationViewModel, xlsxFileNames, pdfFileNames, currentCollection);
            await FilesPanel.SelectFileAsync(currentCollection, createdFile.Id);
          }, false);
        }
      }
      catch (Exception e)
      {
        // Exceptions are logged here and not rethrown to the caller.
        _applicationLogger.Error(e, "Exception during report generation");
      }
      finally
      {
        _isGeneratingReport = false;
      }
    }

    private async Task<ApiFile> CreateReport(GenerateReportDialogViewModel generationViewModel, List<string> xlsxFileNames, List<string> pdfFileNames, TagViewModel currentCollection)
    {
      var lorvarelSettings = IoC.Get<LorvarelSettings>();
      
      // Single mode creates one report from all parts. The distance unit is passed as its integer
      // value.
      if (generationViewModel.StoreOnDiskStrategy == StoreOnDiskStrategy.Single)
      {
        return await DataStore.Current.CreateReport(currentCollection?.Id, generationViewModel.Name,
          generationViewModel.Media, generationViewModel.Parts, (int)lorvarelSettings.DistanceUnit, lorvarelSettings.Locale);
      }

      // file keeps the last created report. It stays null if there are no parts or every part has
      // no files.
      ApiFile file = null;
      var usedFileNames = generationViewModel.Media == ReportMedia.Excel ? xlsxFileNames : pdfFileNames;
      foreach (var part in generationViewModel.Parts)
      {
        // Each part is reused for every file by narrowing its Files list to one file per call, so
        // its tags and default values carry over. The finally block restores the original list
        // even if a creation call throws.
        var partFilesCopy = part.Files.ToArray();
        try
        {
          foreach (var fileViewModel in partFilesCopy)
          {
            part.Files.Clear();
            part.Files.Add(fileViewModel);

            // Each per-file name is the file name followed by the entered name, made unique
            // against the existing names for the chosen media.
            var name = NewCollectionNameAlgoritm.GenerateNewName($"{fileViewModel.Name}{generationViewModel.Name}", usedFileNames, true);
            file = await DataStore.Current.CreateReport(currentCollection?.Id, name, generationViewModel.Media, new List<GenerateReportPart> {part}, (int)lorvarelSettings.DistanceUnit, lorvarelSettings.Locale);
          }
        }
        finally
        {
          part.Files.Clear();
          part.Files.AddRange(partFilesCopy);
        }
      }

      return file;
    }

    private async Task<List<GenerateReportPart>> GenerateReportParts()
    {
      // Checked groups take precedence; the collection-based parts are built only when nothing is
      // checked.
      var checkedGroups = FilesPanel.GetAllCheckedGroups();
      if (checkedGroups.Count > 0)
        return await GetCheckedFilesParts(checkedGroups);

      var parts = new List<GenerateReportPart>();
      var selectedCollection = FilesPanel.SelectedCollection;
      var subfolders = selectedCollection?.Children?.ToArray();
      // With no subfolders, the selected collection itself can yield an MPO view part and a VScout
      // part. Either one is skipped when it comes back null.
      if (subfolders == null || subfolders.Length == 0)
      {
        var part = await GetMpoViewReportPart(selectedCollection);
        if (part != null)
          parts.Add(part);

         part = await GetVScoutReportPart(selectedCollection);
        if (part != null)
          parts.Add(part);

        return parts;
      }

      // With subfolders, at most one combined part is built from the optical tester data found
      // across all of them.
      var singlePart = await GetOltsBrasatorReportPart(subfolders);
      if (singlePart != null)
        parts.Add(singlePart);

      return parts;
    }

    private async Task<GenerateReportPart> GetVScoutReportPart(CollectionViewModel selectedCollection)
    {
      var vScoutPdfFiles = await selectedCollection.GetFiles(new GetFilesInfo(1, 2),
        new FileQuerySettings(new FileTypeFilter(FileType.VScoutPdf)));
      // A null result counts as zero, and the part is built only when exactly one VScout PDF is
      // found. The JSON data files are then added after it.
      if ((vScoutPdfFiles?.Count ?? 0) != 1)
        return null;
      List<FileViewModel> files = new List<FileViewModel>(vScoutPdfFiles.Files);
      vScoutPdfFiles = await selectedCollection.GetFiles(new GetFilesInfo(1, 10),
        new FileQuerySettings(new FileTypeFilter(FileType.VScoutJsonData)));
      files.AddRange(vScoutPdfFiles.Files);

      // Only report templates of the VScout type are offered for this part.
      var reportTags = CollectionsPanel.MyReports.Childs.Where(child => child.ReportType == ApiReportType.VScout)
        .ToList();

      return new GenerateReportPart(files, reportTags);
    }

    private async Task<GenerateReportPart> GetOltsBrasatorReportPart(CollectionViewModel[] subfolders)
    {
      var files = new List<FileViewModel>();
      foreach (var subfolder in subfolders)
      {
        // Optical tester data files from every subfolder are collected into one list.
        var subfolderCcFiles = await subfolder.GetFiles(new GetFilesInfo(1, 1),
          new FileQuerySettings(new FileTypeFilter(FileType.OpticalTesterData)));
        files.AddRange(subfolderCcFiles.Files);
      }

      // Null means no part, and the caller then adds nothing.
      if (files.Count == 0)
        return null;

      var reportTags = CollectionsPanel.MyReports.Childs
        .Where(child => child.ReportType == ApiReportType.OpticalTesterProvBrasator)
        .ToList();

      return new GenerateReportPart(files, reportTags);
    }

    private async Task<List<GenerateReportPart>> GetCheckedFilesParts(List<List<FileViewModel>> checkedGroups)
    {
      var parts = new List<GenerateReportPart>();
      foreach (var checkedGroup in checkedGroups)
      {
        List<FileViewModel> orderedFiles;
        // A single-file group keeps its order. Larger groups are reordered by the data store using
        // the panel's current query settings. ToDictionary requires unique ids, and the indexer
        // throws if a returned id is not in the group.
        if (checkedGroup.Count == 1)
        {
          orderedFiles = checkedGroup;
        }
        else
        {
          var filesMap = checkedGroup.ToDictionary(f => f.Id, f => f);
          var querySettings = FilesPanel.CreateFileQuerySettings();
          var orderedFileIds = await DataStore.Current.OrderFileIds(
            filesMap.Select(kv => kv.Key).ToArray(), querySettings);
          orderedFiles = new List<FileViewModel>(checkedGroup.Count);
          foreach (var fileId in orderedFileIds)
          {
            orderedFiles.Add(filesMap[fileId]);
          }
        }

        // Templates are limited to the report types possible for this group's files.
        var reportTypes = await GetCheckedItemsPossibleReportType(orderedFiles);
        var reportTags = CollectionsPanel.MyReports.Childs
          .Where(child => reportTypes.Contains(child.ReportType))
          .ToList();
        Dictionary<string, string> defaultValues = null;
        // The first file of the ordered group decides which default values are filled in. The
        // group must not be empty.
        var firstFile = orderedFiles[0];
        if (firstFile is FiberscopeFileViewModel)
        {
          // For fiberscope images, the EXIF description of the JPEG is parsed. The tip is "APC"
          // for APC or Angled, "UPC" for any other index, and empty when there is no index.
          var comments = ExifReader.ReadJpeg(await firstFile.GetDataAsync(), string.Empty).Description;
          var fiberscopeData = FiberscopeDataHelpers.ParseFiberscopeData(comments);
          var aggregatedAnalysisShortName = fiberscopeData?.Analysis?.ShortName;
          var tipType = fiberscopeData?.Analysis?.Index;
          var opticalTip = "";
          if (tipType.HasValue)
          {
            opticalTip = tipType == AnalysisParamIndex.APC || tipType == AnalysisParamIndex.Angled ? "APC" : "UPC";
          }
          // Fiberscope templates and defaults are added only when the job, cable and fiber ids are
          // all non-empty. NumberOfStrands counts only the fiberscope files, so 3 of 4 files gives
          // "3". The keys are compared case-insensitively.
          if (!string.IsNullOrEmpty(fiberscopeData?.JobId) && !string.IsNullOrEmpty(fiberscopeData.CableId) && !string.IsNullOrEmpty(fiberscopeData.FiberId))
          {
            reportTags.AddRange(CollectionsPanel.MyReports.Childs.Where(r => r.ReportType == ApiReportType.Fiberscope));
            defaultValues = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase)
            {
              {"JobId", fiberscopeData.JobId},
              {"CableId", fiberscopeData.CableId},
              {"FiberId", fiberscopeData.FiberId},
              {"TraceId", fiberscopeData.TraceId},
              {"AggregatedAnalysisShortName", aggregatedAnalysisShortName},
              {"OpticalTip", opticalTip},
              {"NumberOfStrands", orderedFiles.Count(x => x is FiberscopeFileViewModel).ToString()}
            };
          }
        }
        else if (firstFile is OpticalTesterFileViewModel)
        {
          // For optical tester files, the only default value is the device serial number from the
          // deserialized body of the first file.
          var opticalTesterFileBody = OpticalTesterFileViewModel.DeserializeOpticalTester(await firstFile.GetDataAsync());
          defaultValues = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase)
              {
                { "BrasaTorSerialNum", opticalTesterFileBody.DeviceSerialNumber }
              };
        }
        else if (firstFile is SorFileViewModel)
        {
          // SOR data must be loaded before Data is read for the job, cable and fiber ids.
          var otdrFileViewModel = (SorFileViewModel)firstFile;
          await otdrFileViewModel.LoadData(false);
          var sor = otdrFileViewModel.Data;
          defaultValues = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase)
              {
                { "JobId", sor.Job },
                { "CableId", sor.CableId },
                { "FiberId", sor.FiberId }
              };
        }
        var part = new GenerateReportPart(orderedFiles, reportTags, defaultValues);

        // This applies only to old-format OLTS files. Wavelengths that have no threshold in the
        // user settings are listed: files with 1310 and 1550 and a threshold only for 1310 give
        // "1550", and the value is null when all are defined. Cast throws if any file in the group
        // is not an optical tester file.
        if (firstFile is OpticalTesterFileViewModel oltsFile && (await oltsFile.IsNewFormat()) == false)
        {
          var oltsThresholds = UserCloudSettings.GetOltsThresholds();
          var oltsItems = orderedFiles.Cast<OpticalTesterFileViewModel>().ToList();
          var wavelengthsCollection = await DataStore.Current.GetWavelengthsFromOltsFiles(oltsItems.Select(x => x.Id).ToList());
          var definedWavelengths = oltsThresholds.Keys;
          var notDefinedWavelengths = wavelengthsCollection.Except(definedWavelengths).ToList();
          part.NotDefinedWavelengths = notDefinedWavelengths.Count > 0 ? string.Join(", ", notDefinedWavelengths) : null;
        }

        parts.Add(part);
      }

      return parts;
    }

    /// <summary>
    /// Removing is enabled as soon as one item is checked.
    /// </summary>
    public bool CanRemoveFiles => FilesPanel.CheckedItems.Count > 0;

    public async Task RemoveFile(FileViewModel file)
    {
      await DoRemoveFiles(new List<FileViewModel> {file});
    }

    public async Task RemoveFiles()
    {
      // Checked files are sorted by name before removal.
      var filesToRemove = FilesPanel.CheckedItems.OrderBy(x => x.Name).ToList();
      await DoRemoveFiles(filesToRemove);
    }

    private async Task DoRemoveFiles(List<FileViewModel> filesToRemove)
    {
      var acceptedDelete = false;
      // For one file, the prompt shows the file's name; for several files, it shows their count.
      if (filesToRemove.Count == 1)
      {
        var note = string.Format($"{Strings.IDS_DeleteFileNote_Part1} {Strings.IDS_DeleteFileNote_Part2}");
        acceptedDelete = await MessageBoxService.AskDelete(string.Format(Strings.IDS_Are_you_sure_you_want_to_delete_X, filesToRemove[0].Name), Strings.IDS_Delete_file, note);
      }
      else
      {
        var note = Strings.IDS_DeleteFilesNote;
        acceptedDelete = await MessageBoxService.AskDelete(string.Format(Strings.IDS_Are_you_sure_you_want_to_delete_N_files, filesToRemove.Count), Strings.IDS_Delete_files, note);
      }

      if (!acceptedDelete)
        return;

      // After confirmation and before the server call, the cached bodies of every related file are
      // reset, with each file reset only once, so the caches are cleared even if the removal then
      // fails.
      filesToRemove.SelectMany(fileVm => fileVm.GetAllRelations()).Distinct().ToList().ForEach(relatedFileVm =>
      {
        relatedFileVm.ResetFileBodyCache();
      });

      await ExceptionHandler.RunSafely(BusyIndicatorState.RemovingFiles, async () =>
      {
        _applicationLogger.Information("Removing {@files}",
          filesToRemove.Select(f => f.Name + f.Extension).ToArray());
        // Duplicate ids are removed. The data store and the panel receive the same id list.
        var fileIds = filesToRemove.Select(x => x.Id).Distinct().ToList();
        await DataStore.Current.RemoveFiles(fileIds, true);
        FilesPanel.OnDeleteFiles(fileIds, true);
      }, false);
    }

    public bool CanMoveFile => FilesPanel.CheckedItems.Count > 0;

    public async Task MoveFile()
    {
      // The ids of the checked items are moved.
      await MoveFile(FilesPanel.CheckedItems.Select(x => x.Id).ToList());
    }

    public async Task MoveFile(List<Guid> filesToMove)
    {
      var moveToVm = new MoveToDialogViewModel(Strings.IDS_Move_files)
      {
        Collections = await GetMoveFileDataContext(filesToMove)
      };
      await WindowManager.ShowDialogAsync(moveToVm);
      if (!moveToVm.IsOkPressed)
        return;

      // A null or empty collection id is passed to MoveFiles as null.
      Guid? moveToCollectionId = moveToVm.SelectedCollection.Id;
      if (moveToCollectionId == null || moveToCollectionId == Guid.Empty)
      {
        moveToCollectionId = null;
      }
      await ExceptionHandler.RunSafelySave(async () =>
      {
        await DataStore.Current.MoveFiles(filesToMove, moveToCollectionId);
        // The panel is refreshed only after the move call completes.
        await this.FilesPanel.RefreshItemsAsync();
      }, false);
    }
  }
}
