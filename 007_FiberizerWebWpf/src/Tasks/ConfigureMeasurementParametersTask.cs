/*
 * Gets the measurement parameters for one fiber and reuses the last confirmed answer while the
 * setup stays the same. GetMeasurementParametersAsync first gathers the real OTDRs from the
 * instruments panel. It returns the cached result without any dialog when four checks pass: a
 * cached collection exists, the cable-instance file id matches, the fiber type id matches, and the
 * cached OTDR is still in that list. Otherwise it shows the multi-wavelength dialog and stores the
 * confirmed choices as the new cache. It also carries the dialog's own state over to the next
 * dialog. Callers set ProtoFiber, CableInstanceFileId and the naming properties before calling,
 * and ClearCache forces the dialog next time.
 */
using Caliburn.Micro;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.LorvarelService;
using FiberizerWeb.ViewModels;
using FiberizerWeb.ViewModels.Dialogs;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace FiberizerWeb.Tasks
{
    public class ConfigureMeasurementParametersTask
    {
        public FiberizerApi.Shared.Models.ApiFiberType ProtoFiber { get; set; }
        public String ProposedFileName { get; set; }
        public String HeaderSuffix { get; set; }
        public Guid CableInstanceFileId { get; set; }
        public String FiberKey { get; set; }
        /// <summary>
        /// These cache fields are written only after the dialog is confirmed, or reset by
        /// ClearCache, so they always describe one earlier confirmed setup.
        /// </summary>
        public Guid? CachedOtdrId { get; private set; }
        public Guid? CachedCableInstanceFileId { get; private set; }
        public Guid? CachedFiberTypeId { get; set; }
        public FiberizerWeb.LorvarelService.MeasurementParameters[] CachedMeasurementParametersCollection { get; private set; }
        public ConfigureMeasurementParametersTask(CollectionsPanelViewModel collectionsPanelViewModel, IWindowManager windowManager)
        {
            this._collectionsPanel = collectionsPanelViewModel;
            this._windowManager = windowManager;
        }
        public void ClearCache()
        {
            this.CachedCableInstanceFileId = null;
            this.CachedOtdrId = null;
            this.CachedFiberTypeId = null;
            this.CachedMeasurementParametersCollection = null;
        }
        public async Task<MeasurementParametersAndData?> GetMeasurementParametersAsync()
        {
            // Only OTDRs whose model IsReal are offered in the dialog and accepted as a cache
            // match, so a cached OTDR that is no longer present forces the dialog again.
            var otdrs = _collectionsPanel.MyInstruments.Children.OfType<OtdrViewModel>().Where(x => x.Model.IsReal).ToList();

            //если кеш не пустой и был получен по тому же сетапу (otdr, cableInstanceFileId, fiberTypeId и оптрефлектрометр нашелся).
            if (this.CachedMeasurementParametersCollection != null && this.CachedOtdrId != null
                && this.CachedCableInstanceFileId == this.CableInstanceFileId && this.CachedFiberTypeId == ProtoFiber.Id
                && otdrs.Any(x => x.Model.Id == this.CachedOtdrId))
            {
                // On a cache hit the file name comes from the current ProposedFileName, not from
                // the name typed in the earlier dialog.
                return new MeasurementParametersAndData
                {
                    SorName = this.ProposedFileName,
                    OtdrId = this.CachedOtdrId!.Value,
                    MeasurementParametersCollection = this.CachedMeasurementParametersCollection
                };
            }

            // The dialog is initialized with the state saved from the previous dialog; on the
            // first call that state is null.
            var dialogVm = new MeasureOnManyWavelengthsDialogViewModel
            {
                Otdrs = otdrs,
                HeaderSuffix = this.HeaderSuffix,
                Name = this.ProposedFileName,
                ApiFiberParams = this.ProtoFiber.Parameters
            }
            .Initialize(this._dialogViewModelCache);

            using (dialogVm)
            {
                try
                {
                    await _windowManager.ShowDialogAsync(dialogVm);
                    // Cancelling returns null and leaves any earlier cache untouched.
                    if (dialogVm.IsOkPressed == false)
                        return null;

                    this.CachedCableInstanceFileId = this.CableInstanceFileId;
                    this.CachedFiberTypeId = this.ProtoFiber.Id;
                    // Once OK is pressed a selected OTDR is required, because its Id is read
                    // without a null check.
                    this.CachedOtdrId = dialogVm.SelectedOtdr!.Id;
                    this.CachedMeasurementParametersCollection = dialogVm.GetResultingMeasurementParametersCollection();

                    return new MeasurementParametersAndData
                    {
                        SorName = dialogVm.Name,
                        OtdrId = this.CachedOtdrId!.Value,
                        MeasurementParametersCollection = this.CachedMeasurementParametersCollection
                    };
                }
                finally
                {
                    // This runs on OK, on cancel and on exceptions, so the dialog state is always
                    // saved before the using block disposes the dialog.
                    this._dialogViewModelCache = dialogVm.GetDialogViewModelCache();
                }
            }
        }
        private MeasureOnManyWavelengthsDialogViewModel.DialogViewModelCache? _dialogViewModelCache;
        private readonly CollectionsPanelViewModel _collectionsPanel;
        private readonly IWindowManager _windowManager;
    }

    /// <summary>
    /// Holds the outcome of configuring an OTDR: whether it was confirmed, the parameter view
    /// model, the chosen OTDR id and the SOR file name.
    /// </summary>
    class ConfigureOtdrResult
    {
        public bool IsOk { get; set; }
        public SchemeEditor.ViewModels.MeasurementParametersViewModel MeasurementParametersViewModel { get; set; } = null!;
        public Guid SelectedOtdrId { get; set; }
        public String SorName { get; set; } = null!;
    }
}
