/*
 * Backs the panel that adds or edits a route's A and B names and its optional RTU connection. The
 * edit constructor loads both names and the current connection from the collections panel and
 * keeps that connection in `OriginalCollection`, so `ConnectionChanged` can report whether it was
 * replaced or removed. `ConnectRtu` opens a dialog that picks a new connection, and
 * `DisconnectRtu` clears it. OK depends only on both names being non-empty, so a route can be
 * saved with no RTU connected.
 */
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using FiberizerApi.Shared.Models;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.ViewModels.Dialogs;

namespace FiberizerWeb.ViewModels.RightPanel
{
    public class AddOrEditRouteViewModel : OverlapRightPanelViewModel
    {
        public string OkTextId { get; set; }

        private readonly IWindowManager _windowManager = IoC.Get<IWindowManager>();
        private readonly CollectionsPanelViewModel _collectionsPanel = IoC.Get<CollectionsPanelViewModel>();

        private string _nameB;
        private string _nameA;
        private ApiRtuRouteConnection _connection;

        public string NameA
        {
            get { return _nameA; }
            set
            {
                if (value == _nameA)
                {
                    return;
                }
                _nameA = value;
                NotifyOfPropertyChange(() => CanOk);
            }
        }
        public string NameB
        {
            get { return _nameB; }
            set
            {
                if (value == _nameB)
                {
                    return;
                }
                _nameB = value;
                NotifyOfPropertyChange(() => NameB);
                NotifyOfPropertyChange(() => CanOk);
            }
        }

        public ApiRtuRouteConnection OriginalCollection { get; set; }

        public ApiRtuRouteConnection Connection
        {
            get { return _connection; }
            set
            {
                if (Equals(value, _connection))
                {
                    return;
                }
                _connection = value;
                NotifyOfPropertyChange(() => Connection);
                NotifyOfPropertyChange(() => RtuName);
                NotifyOfPropertyChange(() => CanOk);
            }
        }

        /// <summary>
        /// Compared against the value captured by the edit constructor; in add mode both start out
        /// null.
        /// </summary>
        public bool ConnectionChanged => OriginalCollection != Connection;

        public string RtuName
        {
            get
            {
                if (Connection == null)
                {
                    return null;
                }
                var rtuViewModels = _collectionsPanel.MyInstruments.Childs.OfType<RtuViewModel>();
                // `Single` throws unless exactly one RTU in `MyInstruments` has the connection's
                // `RtuId`.
                var rtuViewModel = rtuViewModels.Single(x => x.Id == Connection.RtuId);
                return rtuViewModel.Name;
            }
        }

        public AddOrEditRouteViewModel()
        {
            OkTextId = "IDS_Add";
        }

        public AddOrEditRouteViewModel(RouteViewModel routeViewModel)
        {
            OkTextId = "IDS_Edit";
            NameA = routeViewModel.Model.NameA;
            NameB = routeViewModel.Model.NameB;
            Connection = _collectionsPanel.GetRtuRouteConnection(routeViewModel.Id);
            // Captured after `Connection` is assigned, so `ConnectionChanged` starts out false.
            OriginalCollection = Connection;
        }

        public async Task ConnectRtu()
        {
            var rtus = _collectionsPanel.MyInstruments.Childs.OfType<RtuViewModel>().ToList();
            var vm = new AddRtuRouteConnectionViewModel(rtus, NameA, NameB);
            await _windowManager.ShowDialogAsync(vm);
            // A cancelled dialog leaves the previous connection in place.
            if (vm.IsOkPressed)
            {
                Connection = vm.GetResult();
            }
        }

        public async Task DisconnectRtu()
        {
            Connection = null;
        }

        /// <summary>
        /// `Connection` is not part of this check.
        /// </summary>
        public override bool CanOk
        {
            get
            {
                return new[]
                {
                    !string.IsNullOrEmpty(NameA),
                    !string.IsNullOrEmpty(NameB),
                }.All(x => x);
            }
        }
    }
}
