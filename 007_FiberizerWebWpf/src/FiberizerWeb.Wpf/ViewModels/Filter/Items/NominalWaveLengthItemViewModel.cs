/*
 * Holds one nominal wavelength picked from a fixed list of values, starting at 1310, and raises
 * FilterInputChanged each time the choice changes. Duplicate checks run in two steps:
 * StartUniquenessValidation removes this item's duplicate-value error, then ValidateDifferent adds
 * that error to both items when their selected values are equal.
 */
using Caliburn.Micro;
using FiberizerWeb.Utils;
using System;
using System.Collections.ObjectModel;

namespace FiberizerWeb.ViewModels.Filter.Items
{
    public class NominalWaveLengthItemViewModel : ValidatableViewModelBase, INotifyFilterInputChanged, IUnique<NominalWaveLengthItemViewModel>
    {
        private double _selectedItem;

        public ObservableCollection<double> Items { get; set; }

        public double SelectedItem
        {
            get => _selectedItem;
            set
            {
                // Assigning the current value again returns early, so neither the property
                // notification nor the filter event fires.
                if (_selectedItem == value)
                    return;
                _selectedItem = value;
                NotifyOfPropertyChange(() => SelectedItem);
                FilterInputChanged.Raise(this);
            }
        }

        public NominalWaveLengthItemViewModel()
        {
            SelectedItem = 1310;
            Items = new ObservableCollection<double> {850, 1270, 1300, 1310, 1490, 1550, 1577, 1625, 1650};
        }

        public event EventHandler FilterInputChanged;

        public void ValidateDifferent(NominalWaveLengthItemViewModel item)
        {
            // The comparison uses exact double equality, and both this item and the other one
            // receive the error, so each side of a matching pair is marked.
            if (SelectedItem.Equals(item.SelectedItem))
            {
                AddError(() => SelectedItem, Languages.Strings.IDS_The_same_value_already_exists);
                item.AddError(() => SelectedItem, Languages.Strings.IDS_The_same_value_already_exists);
            }
        }

        public void StartUniquenessValidation()
        {
            RemoveError(() => SelectedItem, Languages.Strings.IDS_The_same_value_already_exists);
        }
    }
}
