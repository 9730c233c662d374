/*
 * Holds one relation type picked from two options, starting at NotDefinedYet, and raises
 * FilterInputChanged whenever the choice changes. For duplicate checks, StartUniquenessValidation
 * first clears this item's duplicate-value error. ValidateDifferent then adds that error to both
 * items when their selections match.
 */
using Caliburn.Micro;
using FiberizerShared;
using FiberizerWeb.Utils;
using System.Collections.ObjectModel;

namespace FiberizerWeb.ViewModels.Filter.Items
{
    public class RelationTypeItemViewModel : ValidatableViewModelBase, INotifyFilterInputChanged, IUnique<RelationTypeItemViewModel>
    {
        private RelationType _selectedItem;

        public RelationTypeItemViewModel()
        {
            SelectedItem = RelationType.NotDefinedYet;
            Items = new ObservableCollection<RelationType> {RelationType.NotDefinedYet, RelationType.OneToOne};
        }

        public ObservableCollection<RelationType> Items { get; set; }

        public RelationType SelectedItem
        {
            get => _selectedItem;
            set
            {
                // Reassigning the same value returns early, so neither the notification nor the
                // filter event fires.
                if (_selectedItem == value)
                    return;
                _selectedItem = value;
                NotifyOfPropertyChange(() => SelectedItem);
                FilterInputChanged.Raise(this);
            }
        }

        public event System.EventHandler FilterInputChanged;

        public void ValidateDifferent(RelationTypeItemViewModel item)
        {
            // Both sides get the error, so each item of a matching pair shows it.
            if (SelectedItem == item.SelectedItem)
            {
                this.AddError(() => SelectedItem, Languages.Strings.IDS_The_same_value_already_exists);
                item.AddError(() => SelectedItem, Languages.Strings.IDS_The_same_value_already_exists);
            }
        }

        public void StartUniquenessValidation()
        {
            RemoveError(() => SelectedItem, Languages.Strings.IDS_The_same_value_already_exists);
        }
    }
}
