/*
 * Keeps an editable list of server connections for a dialog, with add and remove commands whose
 * availability follows the rows' state. CanAdd is true only when no row reports errors and every
 * row has a non-empty name and server URL. The subscription set up in the constructor re-evaluates
 * CanAdd whenever a row's HasErrors changes. Selecting a row updates the grid's read-only state
 * and CanRemove, so default rows can be neither edited nor removed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using Caliburn.Micro;
using Fiberizer.Common;
using FiberizerWeb.Abstract;
using Languages;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;

namespace FiberizerWeb.ViewModels.Dialogs
{
    public class FceListDialogViewModel : ScreenDialogViewModel
    {
        /// <summary>
        /// Starts at 0, so the first row counts as selected until the index is set; -1 means no row
        /// is selected.
        /// </summary>
        private int _currentIndexInTable;

        public FceListDialogViewModel(IEnumerable<ConnectionInfoViewModel> connections)
        {
            BusyIndicator = IoC.Get<IBusyIndicator>();
            Connections = new ObservableCollection<ConnectionInfoViewModel>();
            Connections.AddRange(connections);
            // The returned handle is stored in _subscription.
            _subscription = Connections.Track().WatchItemPropertyChangeNotifyPerItem(
                c => c.HasErrors, 
                c => NotifyOfPropertyChange(() => CanAdd));
            CanOk = true;
        }


        public IBusyIndicator BusyIndicator { get; private set; }
        public ObservableCollection<ConnectionInfoViewModel> Connections { get; set; }
        public DataGrid UiDataGrid { get; set; }
        public ConnectionInfoViewModel CurrentConnection { get; set; }
        readonly IMessageBoxService _messageBoxService = IoC.Get<IMessageBoxService>();
        IDisposable _subscription;

        public int CurrentIndexInTable
        {
            get { return _currentIndexInTable; }
            set
            {
                if (_currentIndexInTable != value)
                {
                    _currentIndexInTable = value;
                    // UiDataGrid must be assigned before the index changes, because it is written
                    // here; with no selection, or a default row selected, the grid becomes
                    // read-only.
                    UiDataGrid.IsReadOnly = CurrentIndexInTable == -1
                        ? true
                        : Connections[CurrentIndexInTable].IsDefault;
                    NotifyOfPropertyChange(() => CanRemove);
                    NotifyOfPropertyChange(() => CurrentIndexInTable);
                }
            }
        }

        public bool CanAdd
        {
            get
            {
                var hasNoErrors = Connections.All(x => x.HasErrors == false);
                if (hasNoErrors)
                {
                    var everythingIsEntered = Connections.All(x => x.Name.StringValue.IsNullOrEmpty() == false && x.ServerUrl.StringValue.IsNullOrEmpty() == false);
                    return everythingIsEntered;
                }
                return false;
            }
        }

        public void Add()
        {
            Connections.Add(new ConnectionInfoViewModel
            {
                ServerUrl = new ServerUrlViewModel(false),
                Name = new NameViewModel(false)
            });
            // Initialize receives the whole collection, including the new row itself.
            Connections.Last().Initialize(Connections);
            // Selecting the new row also sets the grid's editability for it and refreshes
            // CanRemove.
            CurrentIndexInTable = Connections.Count - 1;
            // The new row has an empty name and URL, so this normally turns CanAdd off until both
            // are filled in.
            NotifyOfPropertyChange(() => CanAdd);
        }

        public bool CanRemove => CurrentIndexInTable == -1 ? false : !Connections[CurrentIndexInTable].IsDefault;

        public async void Remove()
        {
            // The index is copied before the confirmation is awaited, since the selection can
            // change while the question is shown.
            int localCopy = CurrentIndexInTable;
            if (! await _messageBoxService.AskDelete(string.Format(Strings.IDS_Are_you_sure_you_want_to_delete_X, Connections[localCopy].Name.StringValue),
                    Strings.IDS_Remove_FCE_server))
                return;
            Connections.RemoveAt(localCopy);
            // Selects the new last row: with three rows, removing any one leaves two and selects
            // index 1; an emptied list gives -1.
            CurrentIndexInTable = Connections.Count == 0 ? -1 : Connections.Count - 1;
            NotifyOfPropertyChange(() => CanAdd);
        }
    }
}
