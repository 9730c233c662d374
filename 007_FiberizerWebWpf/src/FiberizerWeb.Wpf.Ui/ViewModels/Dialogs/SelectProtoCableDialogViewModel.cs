/*
 * Lets the user pick one cable type from a list passed to Initialize, narrowed by a
 * case-insensitive search text. Each change to Filter rebuilds FilteredCableTypes from the full
 * list and tries to keep the current selection. Ok is enabled only while a type is selected, and a
 * double-click accepts the dialog the same way.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Fiberizer.Common;
using FiberizerWeb.FiberizerWebDataOperationsService;

namespace FiberizerWeb.ViewModels.Dialogs
{
    public class SelectProtoCableDialogViewModel : ScreenDialogViewModel
    {
        /// <summary>
        /// Full unfiltered list, set only by Initialize; ApplyFilter reads it, so Initialize must
        /// run before Filter is assigned.
        /// </summary>
        private List<CableType> _cableTypes;

        private CableType _selectedCableType;
        private ObservableCollection<CableType> _filteredCableTypes;

        private string _filter;

        /// <summary>
        /// Returns this so a caller can create and fill the dialog in one expression.
        /// </summary>
        public SelectProtoCableDialogViewModel Initialize(List<CableType> cableTypes)
        {
            _cableTypes = cableTypes;
            ApplyFilter();

            return this;
        }

        public CableType SelectedCableType
        {
            get => _selectedCableType;
            set
            {
                if (_selectedCableType == value)
                    return;
                _selectedCableType = value;
                NotifyOfPropertyChange(() => SelectedCableType);
                // Ties Ok to the selection: setting null disables it, and any non-null type
                // enables it.
                CanOk = _selectedCableType != null;
            }
        }

        public ObservableCollection<CableType> FilteredCableTypes
        {
            get => _filteredCableTypes;
            set
            {
                if (_filteredCableTypes == value)
                    return;
                _filteredCableTypes = value;
                NotifyOfPropertyChange(() => FilteredCableTypes);
            }
        }

        public string Filter
        {
            get => _filter;
            set
            {
                if (_filter == value)
                    return;
                _filter = value;
                NotifyOfPropertyChange(() => Filter);
                ApplyFilter();
            }
        }

        public void SelectOnDoubleClick()
        {
            // Ignores double-clicks when nothing is selected, mirroring the CanOk rule from the
            // selection setter.
            if (!CanOk)
                return;

            ForceOk();
        }

        private void ApplyFilter()
        {
            var previousSelectedItem = _selectedCableType;

            IEnumerable<CableType> filteredTypes;
            // A null or empty filter shows every type; otherwise a type is kept when its
            // DisplayName contains the filter in any case, so "fib" keeps "Fiber 12".
            if (!string.IsNullOrEmpty(Filter))
            {
                filteredTypes = _cableTypes.Select(cableType => new
                                           {
                                               cableType,
                                               loweredFilter = Filter.ToLowerInvariant()
                                           })
                                           .Where(a => a.cableType.DisplayName.ToLowerInvariant().Contains(a.loweredFilter))
                                           .Select(a => a.cableType);
            }
            else
            {
                filteredTypes = _cableTypes;
            }
             
            // A new collection is built on every filter change instead of editing the old one, so
            // the bound list always receives a fresh object.
            FilteredCableTypes = new ObservableCollection<CableType>(filteredTypes);
            // A selected type that no longer matches is not cleared here, so SelectedCableType and
            // CanOk can still refer to an item the list does not show.
            if (previousSelectedItem != null && FilteredCableTypes.Contains(previousSelectedItem))
            {
                // The restore is queued through the dispatcher instead of assigned directly, so it
                // runs after this method returns; the value is the same object, so the setter's
                // equality check skips it unless the selection was cleared in between.
                FiberizerWeb.App.Current.DispatcherBeginInvoke(() =>
                                     {
                                         SelectedCableType = previousSelectedItem;
                                     });
            }
        }
    }
}
