/*
 * Wraps one RTU's API record for the instruments tree and runs user actions against it. Its file
 * list and file positions come from DataStore, keyed by the optical module serial number and the
 * mainframe id. GenerateSorAsync collects measurement parameters in one dialog, runs a SignalR
 * measurement call in a second dialog, and then selects the resulting file. SetPortsStatus applies
 * a batch of port statuses to the ports in Model. When the add/edit RTU panel is open for this
 * RTU, it also copies the new dates onto that panel's port rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using Caliburn.Micro;
using Fiberizer.Common;
using Fiberizer.Dal.Models;
using FiberizerApi.Shared.Models;
using FiberizerShared;
using FiberizerWeb.ViewModels.Dialogs;
using FiberizerWeb.ViewModels.RightPanel;
using FiberizerWeb.ViewModels.UIOps;
using Languages;
using Microsoft.AspNet.SignalR.Client;
using RtuApi.Shared.Models;

namespace FiberizerWeb.ViewModels
{
    public class RtuViewModel : InstrumentViewModel
    {
        private readonly OtdrRtuOperations _otdrRtuOps = IoC.Get<OtdrRtuOperations>();
        private readonly IWindowManager _windowManager = IoC.Get<IWindowManager>();
        private readonly CollectionsPanelViewModel _collectionsPanel = IoC.Get<CollectionsPanelViewModel>();

        private readonly FilesPanelViewModel _filesPanel = IoC.Get<FilesPanelViewModel>();
        private readonly RightPanelManagerViewModel _rightPanelManagerViewModel = IoC.Get<RightPanelManagerViewModel>();

        private ApiRtu _model;
        public ApiRtu Model
        {
            get { return _model; }
            set
            {
                // Compares references, so assigning a fresh ApiRtu with identical contents still
                // raises the change.
                if (ReferenceEquals(_model, value))
                    return;
                _model = value;
                NotifyOfPropertyChange(() => Model);
            }
        }

        /// <summary>
        /// Null until SetPortsStatus runs; after that it is true only when every reported port was
        /// ok.
        /// </summary>
        private bool? _lastStatusOk;
        public bool? LastStatusOk
        {
            get { return _lastStatusOk; }
            set
            {
                if (value == _lastStatusOk)
                    return;
                _lastStatusOk = value;
                NotifyOfPropertyChange(() => LastStatusOk);
            }
        }

        /// <summary>
        /// Id, Name and Model are all taken from apiRtu through UpdateRtu.
        /// </summary>
        public RtuViewModel(ApiRtu apiRtu)
        {
            UpdateRtu(apiRtu);
        }

        public override bool CanShowFiles => true;
        public override bool CanGetFilePosition => true;

        public override async Task<PagingFilesResult> GetFiles(GetFilesInfo info, FileQuerySettings querySettings)
        {
            // The RTU's files are found by its optical module serial number and mainframe id, not
            // by Id.
            var apiResult = await DataStore.Current.GetOtdrFiles(Model.OpticalModuleSerialNumber, Model.MainframeId, info, querySettings);
            return FromApiResult(apiResult);
        }

        public override async Task<int> GetFilePosition(Guid fileId)
        {
            return await DataStore.Current.GetFilePositionInOtdr(Model.OpticalModuleSerialNumber, Model.MainframeId, fileId, IoC.Get<FilesPanelViewModel>().CreateFileQuerySettings());
        }

        public async Task GenerateSorAsync()
        {
            // Initialize(_model) returns the object used as the parameters dialog, and the using
            // block disposes it after both dialogs finish; the default SOR name is the RTU name
            // plus a localized suffix.
            using (var rtuMeasurementParametersDialogVm = new RtuMeasurementParametersDialogViewModel()
            {
                Name = $"{Name} {Strings.IDS_test_measurement}"
            }.Initialize(_model))
            {
                await _windowManager.ShowDialogAsync(rtuMeasurementParametersDialogVm);
                if (!rtuMeasurementParametersDialogVm.IsOkPressed)
                {
                    return;
                }

                // Read after OK, so any name the user typed replaces the default.
                var resultingSorName = rtuMeasurementParametersDialogVm.Name;
                var result = Guid.Empty;
                var rtuMeasurementDialogVm = new RtuDialogViewModel()
                {
                    HeaderText = $"Generating '{resultingSorName}'",
                    RtuId = Id,
                    RtuBaseAddress = Model.Address,
                    IsAutoClose = true,
                };

                // Assigned after construction because the command's lambda calls AddMessageOnUi on
                // rtuMeasurementDialogVm, which cannot be referenced inside its own initializer.
                rtuMeasurementDialogVm.SignalRCommands =
                    new List<RtuDialogViewModel.SignalRCommand>
                    {
                        new RtuDialogViewModel.SignalRCommand
                        {
                            AsyncMethod = async hubProxy =>
                            {
                                // One request with one Id is built before the loop and resent
                                // unchanged on every attempt; when no port was chosen, 0 is sent.
                                var apiMeasurementRequest = new ApiMeasurementRequest
                                {
                                    Id = Guid.NewGuid(),
                                    Port = rtuMeasurementParametersDialogVm.Port ?? 0,
                                    OtdrParameters = rtuMeasurementParametersDialogVm.GetResult()
                                };
                                // Try repeatedly (10 times) if device is busy
                                for (var i = 0; i < 10; i++)
                                {
                                    // Returns resulting SOR id
                                    result = await hubProxy.Invoke<Guid>(
                                            "MeasureRtuAsync", resultingSorName, apiMeasurementRequest);

                                    // The one-second pause follows every call, including a
                                    // successful one; an empty Guid means no SOR was produced, and
                                    // each miss is reported in the dialog.
                                    await Task.Delay(TimeSpan.FromSeconds(1));

                                    if (result != Guid.Empty)
                                    {
                                        break;
                                    }

                                    rtuMeasurementDialogVm.AddMessageOnUi(SignalrMessage.OkMessage("connection or device is busy"));
                                }
                            }
                        }
                    };

                await _windowManager.ShowDialogAsync(rtuMeasurementDialogVm);
                // If all ten calls return empty, result stays empty and nothing is selected.
                if (rtuMeasurementDialogVm.IsOkPressed && result != Guid.Empty)
                {
                    await _filesPanel.SelectFileAsync(_collectionsPanel.SelectedCollection, result);
                    // SingleOrDefault gives null when the new file is not among the loaded Items,
                    // which leaves no file selected.
                    _filesPanel.SelectedFile =
                        _filesPanel.Items.SingleOrDefault(fileVm => fileVm.Id == result);

                    _filesPanel.ClearCheckedItems();
                }
            }
        }

        /// <summary>
        /// Caliburn.Micro uses this Can-prefixed property as the guard for GenerateSorAsync. It
        /// requires an address and at least one laser unit, and UpdateRtu raises its change because
        /// both come from Model.
        /// </summary>
        public bool CanGenerateSorAsync => 
            !string.IsNullOrEmpty(Model.Address) && Model.LaserUnits != null && Model.LaserUnits.Any();

        public void UpdateRtu(ApiRtu apiRtu)
        {
            Id = apiRtu.Id;
            Name = apiRtu.Name;
            Model = apiRtu;

            NotifyOfPropertyChange(() => CanGenerateSorAsync);
        }

        public async Task Remove()
        {
            await _otdrRtuOps.DeleteRtu(this);
        }

        public override async Task Edit()
        {
            // A null result leaves this view model unchanged.
            var apiRtu = await _otdrRtuOps.EditRtu(Model);
            if (apiRtu != null)
            {
                UpdateRtu(apiRtu);

                // If name changed need to update sorted order
                _collectionsPanel.MyInstruments.Childs.UpdatePosition(this, NameComparer);
            }
        }

        public void SetPortsStatus(System.Collections.Generic.List<ApiRtuPortStatus> ports)
        {
            // All returns true on an empty list, so an empty batch sets LastStatusOk to true.
            LastStatusOk = ports.All(x => x.Status == "ok");

            // Model ports are numbered from zero and statuses from one, so status Port 1 pairs
            // with PortNumber 0. Statuses with no matching port are dropped, and when two statuses
            // hit one port, the later one in ports wins for the date field it writes.
            var joinedResult = Model.Ports.Join(
                ports,
                x => x.PortNumber,
                x => x.Port - 1,
                (apiRtuPort, apiRtuPortStatus) => new { Port = apiRtuPort, PortStatus = apiRtuPortStatus });

            // Materialized once, because the deferred Join is enumerated again by Any and Select
            // below.
            var lstJoinedResult = joinedResult.ToList();

            foreach (var joinedRes in lstJoinedResult)
            {
                if (joinedRes.PortStatus.Status == "ok")
                {
                    joinedRes.Port.LastSucceeded = joinedRes.PortStatus.MeasurementDate;
                }
                else
                {
                    joinedRes.Port.LastFailed = joinedRes.PortStatus.MeasurementDate;
                }
                // Every matched port goes back to idle, whatever its result.
                joinedRes.Port.State = "idle";
            }

            if (lstJoinedResult.Any())
            {
                // Only the overlapping right panel is checked, and only when it is an
                // AddRtuViewModel whose settings tab shows this RTU's Id.
                var addRtuViewModel = _rightPanelManagerViewModel.OverlapRightPanelViewModel as AddRtuViewModel;
                if (addRtuViewModel != null && addRtuViewModel.RtuSettingsTabViewModel.Id == Id)
                {
                    // Rows are matched by Index to the zero-based PortNumber, and only the two
                    // dates are copied; State stays on the model.
                    var res = addRtuViewModel.RtuMonitoringTabViewModel.Ports.Join(lstJoinedResult.Select(x => x.Port),
                        x => x.Index,
                        x => x.PortNumber,
                        (rtuPortVm, apiRtuPort) => new
                        {
                            ViewModel = rtuPortVm,
                            Model = apiRtuPort
                        });

                    foreach (var x in res)
                    {
                        x.ViewModel.LastFailed = x.Model.LastFailed;
                        x.ViewModel.LastSucceeded = x.Model.LastSucceeded;
                    }
                }
            }
        }
    }
}
