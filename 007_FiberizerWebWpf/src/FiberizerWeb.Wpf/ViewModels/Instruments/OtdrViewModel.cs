/*
 * Wraps an OTDR API model for the instruments list and keeps Id, Name and Model in step through
 * UpdateOtdr. File paging and file-position queries go to the data store, keyed by the model's
 * optical module serial number and mainframe id. GenerateSorAsync runs a two-dialog
 * test-measurement flow: the first dialog picks a file name and measurement parameters, and the
 * second dialog receives the mapped parameters; on success the new file is selected in the files
 * panel. Edit and Remove hand off to the shared OTDR/RTU operations object. Collaborators come
 * from the IoC container when each instance is created.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Caliburn.Micro;
using FiberizerApi.Shared.Models;
using FiberizerShared;
using Fiberizer.Common;
using Fiberizer.Dal.Models;
using FiberizerWeb.Infrastructure;
using Languages;
using FiberizerWeb.Utils;
using FiberizerWeb.LorvarelService;
using FiberizerWeb.ViewModels.Dialogs;
using FiberizerWeb.ViewModels.Files;
using FiberizerWeb.ViewModels.UIOps;
using SchemeEditor.ViewModels;

namespace FiberizerWeb.ViewModels
{
    [DebuggerDisplay("Name = {Name}, Id = {Id}")]
    public class OtdrViewModel : InstrumentViewModel
    {
        private ApiOtdr _model;

        /// <summary>
        /// Assigning the same reference again raises no change notification.
        /// </summary>
        public ApiOtdr Model
        {
            get => _model;
            set
            {
                if (_model == value)
                    return;
                _model = value;
                NotifyOfPropertyChange(() => Model);
            }
        }

        /// <summary>
        /// These initializers run for each new instance before the constructor body, so the IoC
        /// container must be set up before any OtdrViewModel is created.
        /// </summary>
        private readonly OtdrRtuOperations _otdrRtuOps = IoC.Get<OtdrRtuOperations>();
        private readonly IWindowManager _windowManager = IoC.Get<IWindowManager>();
        private readonly CollectionsPanelViewModel _collectionsPanel = IoC.Get<CollectionsPanelViewModel>();
        private readonly ProjectToolbarViewModel _projectToolbarViewModel = IoC.Get<ProjectToolbarViewModel>();
        private readonly FilesPanelViewModel _filesPanel = IoC.Get<FilesPanelViewModel>();

        public OtdrViewModel(ApiOtdr otdr)
        {
            UpdateOtdr(otdr);
        }

        /// <summary>
        /// Name is derived from the model as mainframe id + "#" + serial number, so editing either
        /// value renames the entry.
        /// </summary>
        public void UpdateOtdr(ApiOtdr otdr)
        {
            Id = otdr.Id;
            Name = otdr.FullName();
            Model = otdr;
        }

        public override bool CanShowFiles => true;
        public override bool CanGetFilePosition => true;

        /// <summary>
        /// The data store call takes the serial number first and the mainframe id second, and
        /// FromApiResult converts its result into the paging shape the files panel expects.
        /// </summary>
        public override async Task<PagingFilesResult> GetFiles(GetFilesInfo info, FileQuerySettings querySettings) =>
            FromApiResult(await DataStore.Current.GetOtdrFiles(Model.OpticalModuleSerialNumber, Model.MainframeId, info, querySettings));

        /// <summary>
        /// Query settings are built by the files panel at call time, so the position is computed
        /// with the panel's current settings.
        /// </summary>
        public override async Task<int> GetFilePosition(Guid fileId) =>
            await DataStore.Current.GetFilePositionInOtdr(Model.OpticalModuleSerialNumber, Model.MainframeId, fileId,
                IoC.Get<FilesPanelViewModel>().CreateFileQuerySettings());

        public async Task GenerateSorAsync()
        {
            // selectedTag is null when the selected collection is not a tag, and then a null id is
            // passed in the file-name lookup.
            var selectedTag = _collectionsPanel.SelectedCollection as TagViewModel;
            var fileNames = await DataStore.Current.GetFileNamesWithExtension(selectedTag?.Id, "sor");
            // The dialog's wavelength choices are limited to the wavelengths in the OTDR model's
            // parameters.
            var measurementParameters = new MeasurementParametersViewModel
            {
                SchemeDefinedWavelengths = Model.Parameters.Select(x=> x.Wavelength).ToArray()
            };
            using (measurementParameters.Initialize())
            {
                var generateSorDialogVm = (GenerateSorDialogViewModel)new GenerateSorDialogViewModel()
                {
                    // The existing .sor names feed NameAlreadyUsedRule, so the default name, such
                    // as "<Name> <localized test-measurement text>", is rejected if that file
                    // already exists.
                    Name = Name + " " + Strings.IDS_test_measurement,
                    Otdrs = new OtdrViewModel[] { this },
                    MeasurementParameters = measurementParameters,
                    SelectBestParametersPanelIsEnabled = false
                }.AddNameValidationRule(new NameProhibitedSymbolRule(), new NameProhibitedOnWindowsRule(), new NameAlreadyUsedRule(fileNames));
                using (generateSorDialogVm.Initialize())
                {
                    await _windowManager.ShowDialogAsync(generateSorDialogVm);
                    // Cancelling the first dialog ends the flow; nothing is mapped or measured.
                    if (!generateSorDialogVm.IsOkPressed)
                        return;

                    var fwMeasurementParameters = FiberizerWebMapper.Map<MeasurementParametersViewModel, MeasurementParameters>(generateSorDialogVm.MeasurementParameters);
                    // SamplingResolution is cleared after mapping, so the trace request never
                    // carries the value chosen in the dialog.
                    fwMeasurementParameters.SamplingResolution = null;
                    var generateTraceDialogVm = new GenerateTraceDialogViewModel
                    {
                        ResultingSorName = generateSorDialogVm.Name,
                        MeasurementParameters = fwMeasurementParameters,
                        OtdrId = Id,
                        ProjectId = _projectToolbarViewModel.SelectedProject.Id
                    };
                    await _windowManager.ShowDialogAsync(generateTraceDialogVm);
                    if (generateTraceDialogVm.IsOkPressed)
                    {
                        var result = generateTraceDialogVm.Result;
                        // A file is selected only when the trace reports success and returns a
                        // non-empty file id.
                        if (result.IsOk && result.SorFileId != Guid.Empty)
                        {
                            await _filesPanel.SelectFileAsync(selectedTag, result.SorFileId);
                            // The file is re-selected from the panel's items by id, and the
                            // checked items are then cleared so that only the new file is
                            // highlighted.
                            _filesPanel.SelectedFile = _filesPanel.Items.SingleOrDefault(fileVm => fileVm.Id == result.SorFileId);
                            _filesPanel.ClearCheckedItems();
                        }
                    }
                }
            }
        }

        public async Task Remove()
        {
            await _otdrRtuOps.DeleteOtdr(this);
        }

        public override async Task Edit()
        {
            // A null result means the edit produced no update, and the view model is then left
            // unchanged.
            var updated = await _otdrRtuOps.EditOtdr(Model);
            if (updated != null)
            {
                UpdateOtdr(updated);
                // The entry is re-sorted among the instruments because UpdateOtdr may have changed
                // Name.
                _collectionsPanel.MyInstruments.Childs.UpdatePosition(this, NameComparer);
            }
        }

        /// <summary>
        /// One mapper is shared by all instances and built once from the mapping profile.
        /// </summary>
        private static readonly IMapper FiberizerWebMapper = new MapperConfiguration(cfg => cfg.AddProfile<FiberizerWebMappingProfile>()).CreateMapper();
    }
}
