/*
 * Backs the editing of one ODF record within a location and exposes its name, linked cable name,
 * type list and fiber connections for binding. Initialize must run before type selection: it loads
 * OdfTypes and sets the current type without starting a type change, whereas setting
 * SelectedOdfType runs the change-type task and rebuilds the connections. EditAsync saves a JSON
 * snapshot of every ODF in the location and shows the edit panel. On cancel, each ODF that differs
 * from its snapshot is restored. On confirm, obsolete cable routes are removed and the location is
 * saved. RemoveAsync asks for confirmation, removes the ODF from its location, and then does the
 * same cleanup and save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AbstractUi.Wpf;
using Caliburn.Micro;
using Languages;
using FiberizerWeb.Abstract;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.ViewModels.RightPanel;
using FiberizerWeb.ViewModels.UIOps;
using Fiberizer.Common;
using FiberizerWeb.Utils;
using FiberizerWeb.FiberizerWebDataOperationsService;
using InventoryProj.Common.PCL.Models.v2;
using InventoryProj.Common.PCL.Utils;
using Odf = InventoryProj.Common.PCL.Models.v2.Odf;

namespace FiberizerWeb.ViewModels
{
    public class OdfViewModel : CollectionViewModel
    {
        private Odf _odf;
        private InventoryProj.Common.PCL.Models.Types.OdfType _selectedOdfType;
        private Dictionary<Guid, InventoryProj.Common.PCL.Models.Types.OdfType> _odfTypes;
        private OdfFiberConnections _odfFiberConnections;
        public LocationViewModel LocationViewModel { get; private set; }

        public OdfViewModel(Odf odf, LocationViewModel locationViewModel)
        {
            Odf = odf;
            LocationViewModel = locationViewModel;
        }

        private readonly RightPanelManagerViewModel _rightPanelManagerViewModel = IoC.Get<RightPanelManagerViewModel>();
        private readonly IMessageBoxService _messageBoxService = IoC.Get<IMessageBoxService>();
        private readonly IExceptionHandler _exceptionHandler = IoC.Get<IExceptionHandler>();
        private readonly InfrastructureProvider _infrastructureProvider = IoC.Get<InfrastructureProvider>();

        public Odf Odf
        {
            get => _odf;
            set
            {
                // Only the name-based properties are notified, because they read from the new Odf.
                if (_odf == value)
                    return;
                _odf = value;
                NotifyOfPropertyChange(() => AnotherName);
                NotifyOfPropertyChange(() => DisplayName);
            }
        }

        /// <summary>
        /// Returns null for a missing ODF or for an empty or null name. For example, a name of ""
        /// gives null, which RemoveAsync replaces with "New Odf".
        /// </summary>
        public string DisplayName => Odf == null 
            ? null 
            : !String.IsNullOrEmpty(Odf.Name)
                ? Odf.Name
                : null;

        /// <summary>
        /// The cable is looked up by id in the infrastructure graph, and the result is null when
        /// the ODF has no linked cable.
        /// </summary>
        public string LinkedOpticalFiberName => Odf == null || !Odf.Cable.HasValue
            ? null
            : _infrastructureProvider.Graph.Cables[Odf.Cable.Value].Name;

        /// <summary>
        /// The name is written directly into the shared Odf model, and the getter requires Odf to
        /// be non-null.
        /// </summary>
        public string AnotherName
        {
            get => Odf.Name;
            set
            {
                if (Odf.Name == value)
                    return;
                Odf.Name = value;
                NotifyOfPropertyChange(() => AnotherName);
                NotifyOfPropertyChange(() => DisplayName);
            }
        }

        public InventoryProj.Common.PCL.Models.Types.OdfType SelectedOdfType
        {
            get => _selectedOdfType;
            set
            {
                if (_selectedOdfType == value)
                    return;
                _selectedOdfType = value;
                // The type change is applied to the model before the selection is announced.
                ChangeModel(value);
                NotifyOfPropertyChange(() => SelectedOdfType);
            }
        }

        public Dictionary<Guid, InventoryProj.Common.PCL.Models.Types.OdfType> OdfTypes
        {
            get => _odfTypes;
            set
            {
                if (_odfTypes == value)
                    return;
                _odfTypes = value;
                NotifyOfPropertyChange(() => OdfTypes);
            }
        }

        private void ChangeModel(InventoryProj.Common.PCL.Models.Types.OdfType newOdfType)
        {
            // The change-type task is bound to this view model. Update then rebuilds the fiber
            // connections for the new type.
            IoC.Get<IChangeOdfTypeTask>().Initialize(this).Run(newOdfType);

            Update();
        }

        public OdfViewModel Initialize()
        {
            OdfTypes = _infrastructureProvider.Infrastructure.Prototypes.OdfTypes;
            // The backing field is written directly so that loading the current type does not run
            // ChangeModel. The indexer throws if OdfTypeId is missing from the dictionary.
            _selectedOdfType = OdfTypes[Odf.OdfTypeId];
            NotifyOfPropertyChange(() => SelectedOdfType);
            return this;
        }

        public OdfFiberConnections OdfFiberConnections
        {
            get => _odfFiberConnections;
            set
            {
                if (_odfFiberConnections == value)
                    return;
                _odfFiberConnections = value;
                NotifyOfPropertyChange(() => OdfFiberConnections);
            }
        }

        public void Update()
        {
            // Clearing through the property notifies bindings; an ODF without a cable is left with
            // no connections.
            OdfFiberConnections = null;
            if (!Odf.Cable.HasValue)
                return;
            // The new object is initialized before the notification, so bindings never see a
            // half-built connection set.
            _odfFiberConnections = new OdfFiberConnections(this);
            _odfFiberConnections.Initialize();
            NotifyOfPropertyChange(() => OdfFiberConnections);
        }

        public async Task<bool> EditAsync()
        {
            Update();
            // Every ODF in the location is snapshotted, so a cancel can undo changes the panel
            // made to any of them.
            var backupJsons = LocationViewModel.OdfsViewModel
                .Select(x=> x.Odf)
                .Select(JsonConverterHelper.Serialize)
                .ToList();
            var dialogResult = await _rightPanelManagerViewModel.ShowOverlapRightPanel(new AddOdfViewModel(Initialize()), true);
            if (!dialogResult)
            {
                // Zip pairs view models with snapshots by position, which assumes the location's
                // ODF list keeps the same order and count while the panel is open.
                var failedUpdates = LocationViewModel.OdfsViewModel
                    .Zip(backupJsons, (vm,json)=> new
                    {
                        ViewModel = vm,
                        InitialModel = JsonConverterHelper.Deserialize<Odf>(json)
                    })
                    .Where(x => !x.ViewModel.Odf.Equals(x.InitialModel))
                    .ToList();
                failedUpdates.ForEach(x =>
                {
                    // The snapshot values are copied back into the existing Odf object, and
                    // Initialize then reloads the selected type from the restored OdfTypeId.
                    x.ViewModel.Odf.InitializeFrom(x.InitialModel);
                    x.ViewModel.Initialize();
                });
                NotifyOfPropertyChange(() => DisplayName);
            }
            else
            {
                // Cable routes are cleaned up before the save, so the saved location leaves out
                // routes that no longer apply. The save goes through the exception handler.
                await IoC.Get<IRemoveObsoleteCableRoutesTask>().RunAsync();
                await _exceptionHandler.RunSafelySave(DataStore.Current.UpdateLocation(new[] { LocationViewModel.Location }));
            }

            return dialogResult;
        }

        public async Task RemoveAsync()
        {
            // Any open overlap panel is closed before the confirmation prompt.
            _rightPanelManagerViewModel.CloseIfOpenOverlapRightPanel();
            if (!await _messageBoxService.AskDelete(string.Format(Strings.IDS_Are_you_sure_you_want_to_delete_X, DisplayName ?? "New Odf"), Strings.IDS_Remove_odf))
                return;

            // The ODF is removed only after the user confirms, and the cleanup and save then
            // follow in the same order as in EditAsync.
            LocationViewModel.RemoveOdf(this);
            await IoC.Get<IRemoveObsoleteCableRoutesTask>().RunAsync();
            await _exceptionHandler.RunSafelySave(DataStore.Current.UpdateLocation(new[] { LocationViewModel.Location }));
        }
    }
}
