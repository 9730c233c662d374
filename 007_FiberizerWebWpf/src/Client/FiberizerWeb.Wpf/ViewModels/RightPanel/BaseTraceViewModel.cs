/*
 * Holds one RTU port's base trace reference for the add-RTU right panel, and lets the user upload
 * a checked SOR file to the port, fetch the port's trace into storage, or jump to the referenced
 * file. Upload and download each run one SignalR hub call inside an auto-closing
 * RtuDialogViewModel, and act only while the overlapping right panel is an AddRtuViewModel. On
 * success they set the id, name and checked flag together, then clear the files panel's checks and
 * refresh it. InitializeAsync reconciles a preset id with the selected collection and returns the
 * same instance so it can be chained after construction.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Caliburn.Micro;
using FiberizerWeb.ViewModels.Dialogs;
using FiberizerWeb.ViewModels.Files;
using Microsoft.AspNet.SignalR.Client;

namespace FiberizerWeb.ViewModels.RightPanel
{
    public sealed class BaseTraceViewModel : PropertyChangedBase
    {
        /// <summary>
        /// Starts true, so a fresh instance counts as checked until InitializeAsync or a transfer
        /// decides otherwise.
        /// </summary>
        private bool _baseSorFileWasChecked = true;
        private Guid? _baseSorFileId;
        private string _baseSorFileName;
        private bool _canUpload;

        /// <summary>
        /// Sent as the first argument of both hub calls and built into the proposed download file
        /// name.
        /// </summary>
        public int PortIndex { get; set; }

        public Guid? BaseSorFileId
        {
            get => _baseSorFileId;
            set
            {
                if (_baseSorFileId == value)
                    return;

                _baseSorFileId = value;
                NotifyOfPropertyChange(() => BaseSorFileId);
                // The navigate guard depends on this id, so it is re-raised here to keep the bound
                // action's enabled state current.
                NotifyOfPropertyChange(() => CanNavigateToSorFileAsync);
            }
        }

        public string BaseSorFileName
        {
            get => _baseSorFileName;
            set
            {
                if (_baseSorFileName == value)
                    return;

                _baseSorFileName = value;
                NotifyOfPropertyChange(() => BaseSorFileName);
            }
        }

        public bool BaseSorFileWasChecked
        {
            get => _baseSorFileWasChecked;
            set
            {
                if (_baseSorFileWasChecked == value)
                    return;

                _baseSorFileWasChecked = value;
                NotifyOfPropertyChange(() => BaseSorFileWasChecked);
                NotifyOfPropertyChange(() => CanNavigateToSorFileAsync);
            }
        }

        /// <summary>
        /// Caliburn.Micro's guard for NavigateToSorFileAsync; for example, it becomes false after
        /// InitializeAsync finds the file missing from the collection.
        /// </summary>
        public bool CanNavigateToSorFileAsync
        {
            get
            {
                if (!BaseSorFileWasChecked)
                    return false;
                return BaseSorFileId.HasValue;
            }
        }

        public async Task NavigateToSorFileAsync()
        {
            // .Value relies on the guard above, which enables the action only when an id is
            // present.
            var fileId = BaseSorFileId.Value;
            var filesPanel = IoC.Get<FilesPanelViewModel>();
            var collectionsPanel = IoC.Get<CollectionsPanelViewModel>();

            // Selecting inside the collection first loads the list, so the lookup below can find
            // the item; SingleOrDefault sets SelectedFile to null if no item has this id.
            await filesPanel.SelectFileAsync(collectionsPanel.SelectedCollection, fileId);

            filesPanel.SelectedFile = filesPanel.Items.SingleOrDefault(fileVm => fileVm.Id == fileId);
        }

        public bool CanUpload
        {
            get => _canUpload;
            set
            {
                if (_canUpload == value)
                    return;

                _canUpload = value;
                NotifyOfPropertyChange(() => CanUpload);
            }
        }

        public async Task UploadFileAsync()
        {
            var rightPanelManager = IoC.Get<RightPanelManagerViewModel>();
            var currentRightPanel = rightPanelManager.OverlapRightPanelViewModel;
            // With any other panel overlapping, the method returns without showing a dialog or
            // changing state.
            if (!(currentRightPanel is AddRtuViewModel addRtuVm))
            {
                return;
            }
            var filesPanel = IoC.Get<FilesPanelViewModel>();
            // First throws InvalidOperationException when no SOR file is checked.
            var sorFileVm = filesPanel.CheckedItems.OfType<SorFileViewModel>().First();

            // Captured by both lambdas; set when the hub answers false or the dialog reports a
            // command failure.
            bool hasFailed = false;
            var getLastMeasurementDialogVm = new RtuDialogViewModel()
            {
                HeaderText = "Uploading base trace to Rtu",
                RtuId = addRtuVm.RtuSettingsTabViewModel.Id,
                RtuBaseAddress = addRtuVm.RtuSettingsTabViewModel.Address,
                IsAutoClose = true,
                SignalRCommands = new List<RtuDialogViewModel.SignalRCommand>
                {
                    new RtuDialogViewModel.SignalRCommand
                    {
                        AsyncMethod = async (IHubProxy hubProxy) =>
                        {
                            if (!await hubProxy.Invoke<bool>("SetPortBaseTraceAsync", PortIndex, sorFileVm.Id))
                                hasFailed = true;
                        },
                        OnFailure = () => { hasFailed = true; }
                    }
                }
            };

            var windowManager = IoC.Get<IWindowManager>();
            await windowManager.ShowDialogAsync(getLastMeasurementDialogVm);
            // A dialog not closed with OK, or any failure, leaves the stored reference unchanged.
            if (getLastMeasurementDialogVm.IsOkPressed == false || hasFailed)
                return;
            // These setters raise change notifications, so the navigate guard re-evaluates with
            // the new id.
            BaseSorFileId = sorFileVm.Id;
            BaseSorFileName = sorFileVm.Name;
            BaseSorFileWasChecked = true;
            filesPanel.ClearCheckedItems();
            await filesPanel.RefreshItemsAsync();
        }

        public async Task DownloadFileAsync()
        {
            var rightPanelManager = IoC.Get<RightPanelManagerViewModel>();
            var currentRightPanel = rightPanelManager.OverlapRightPanelViewModel;
            if (!(currentRightPanel is AddRtuViewModel addRtuVm))
            {
                return;
            }
            var proposedSorFileName = $"base trace for port {PortIndex}";
            // Guid.Empty means no result: it stays empty unless the hub call completes, and the
            // check after the dialog relies on this.
            Guid sorFileId = Guid.Empty;
            var getLastMeasurementDialogVm = new RtuDialogViewModel()
            {
                HeaderText = "Getting base trace from Rtu",
                RtuId = addRtuVm.RtuSettingsTabViewModel.Id,
                RtuBaseAddress = addRtuVm.RtuSettingsTabViewModel.Address,
                IsAutoClose = true,
                SignalRCommands = new List<RtuDialogViewModel.SignalRCommand>
                {
                    new RtuDialogViewModel.SignalRCommand
                    {
                        AsyncMethod = async (IHubProxy hubProxy) =>
                        {
                            sorFileId = await hubProxy.Invoke<Guid>("GetAndSavePortBaseTraceAsync", PortIndex, proposedSorFileName);
                        }
                    }
                }
            };

            var windowManager = IoC.Get<IWindowManager>();
            await windowManager.ShowDialogAsync(getLastMeasurementDialogVm);
            // Unlike upload, this path has no failure callback, so an empty id is the only failure
            // signal.
            if (getLastMeasurementDialogVm.IsOkPressed == false || sorFileId == Guid.Empty)
                return;
            BaseSorFileId = sorFileId;
            BaseSorFileName = proposedSorFileName;
            BaseSorFileWasChecked = true;
            var filesPanel = IoC.Get<FilesPanelViewModel>();
            filesPanel.ClearCheckedItems();
            await filesPanel.RefreshItemsAsync();
        }

        public async Task<BaseTraceViewModel> InitializeAsync()
        {
            // Guid.Empty is treated the same as no id.
            if (BaseSorFileId != null && BaseSorFileId != Guid.Empty)
            {
                var dataStore = IoC.Get<DataStore>();
                var collectionsPanel = IoC.Get<CollectionsPanelViewModel>();
                // A negative position means the file is not in the selected collection, so the
                // whole reference is dropped.
                if (await collectionsPanel.GetFilePositionInTag(collectionsPanel.SelectedCollection, BaseSorFileId.Value) < 0)
                {
                    BaseSorFileWasChecked = false;
                    BaseSorFileId = null;
                    BaseSorFileName = null;
                }
                else
                {
                    // Reads the file from the current store only to get its display name.
                    var baseSorFile = await dataStore.Current.GetFile(BaseSorFileId.Value, true, true);
                    BaseSorFileName = baseSorFile.Name;
                    BaseSorFileWasChecked = true;
                }
            }
            else
            {
                // With no id, navigation is disabled by clearing the flag, while the id is left as
                // null or empty.
                BaseSorFileWasChecked = false;
                BaseSorFileName = null;
            }

            return this;
        }

    }
}
