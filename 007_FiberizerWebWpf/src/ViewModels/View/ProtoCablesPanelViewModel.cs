/*
 * Side panel that lists proto cables from the collections panel's MyProtoCables and filters them
 * by a type selector index and a case-insensitive name text. The source collection is attached
 * lazily the first time the panel becomes visible. After that, any change to the source, the text
 * or the index rebuilds FilteredChildren. Selecting an entry also makes it the collections panel's
 * selected collection.
 */
using Caliburn.Micro;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace FiberizerWeb.ViewModels.Filter
{
    public class ProtoCablesPanelViewModel : PropertyChangedBase
    {
        private readonly CollectionsPanelViewModel _collectionsPanel;

        public ProtoCablesPanelViewModel(CollectionsPanelViewModel collectionsPanel)
        {
            _collectionsPanel = collectionsPanel;
        }

        /// <summary>
        /// Visible in the designer and collapsed at runtime until shown.
        /// </summary>
        private Visibility _visibility = Execute.InDesignMode ? Visibility.Visible : Visibility.Collapsed;

        public Visibility Visibility
        {
            get => _visibility;
            // There is no equality check: every assignment notifies, and setting Visible calls
            // InitChildren, which does work only on its first call.
            set
            {
                _visibility = value;
                if (_visibility == Visibility.Visible)
                {
                    InitChildren();
                }
                NotifyOfPropertyChange(() => Visibility);
            }
        }

        private void InitChildren()
        {
            // This guard keeps the subscription below from being added more than once. The source
            // is kept by reference, so items added to or removed from it reapply the filter.
            if (_items != null)
                return;

            _items = _collectionsPanel.MyProtoCables.InternalChildCollections;

            _items.CollectionChanged += (sender, args) =>
            {
                ApplyFilter();
            };

            ApplyFilter();
        }

        private ObservableCollection<ProtoCableViewModel> _items;

        private string _filter;

        public string Filter
        {
            get => _filter;
            set
            {
                if (_filter == value)
                    return;
                _filter = value;
                NotifyOfPropertyChange(() => this.Filter);

                ApplyFilter();
            }
        }

        private ObservableCollection<ProtoCableViewModel> _filteredChildren;

        public ObservableCollection<ProtoCableViewModel> FilteredChildren
        {
            get => _filteredChildren;
            set
            {
                if (_filteredChildren == value)
                    return;

                _filteredChildren = value;
                NotifyOfPropertyChange(() => FilteredChildren);
            }
        }

        private void ApplyFilter()
        {
            var previousSelectedItem = SelectedItem;
            // Index 0 keeps all entries, 1 keeps those whose ProtoCable.IsCable is false, and any
            // other value keeps those where it is true.
            var valuesFromShowCombobox =
                   ShowComboBoxIndex == 0
                   ? _items
                   : ShowComboBoxIndex == 1
                   ? _items.Where(x => !x.ProtoCable.IsCable)
                   : _items.Where(x => x.ProtoCable.IsCable);

            // Both the filter text and the names are lowered invariantly, so the match is a
            // case-insensitive substring test: "abc" matches "xABCy".
            var loweredFilter = string.IsNullOrEmpty(Filter) ? string.Empty : Filter.ToLowerInvariant();
            // A new collection is created each time, so the setter's reference check always passes
            // and bound views get a fresh list.
            FilteredChildren = new ObservableCollection<ProtoCableViewModel>(
                string.IsNullOrEmpty(Filter)
                ? valuesFromShowCombobox
                : valuesFromShowCombobox.Where(item => item.Name.ToLowerInvariant().Contains(loweredFilter))
            );

            // The previous selection is put back only if it survived filtering. Dispatcher
            // begin-invoke queues the restore until after the current work, including the view's
            // handling of the new FilteredChildren.
            if (previousSelectedItem != null && FilteredChildren.Contains(previousSelectedItem))
            {
                App.Current.DispatcherBeginInvoke(() =>
                {
                    SelectedItem = previousSelectedItem;
                });
            }
        }

        private ProtoCableViewModel _selectedItem;

        public ProtoCableViewModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (_selectedItem == value)
                    return;
                _selectedItem = value;
                // Pushes every selection, including null, to the collections panel, so choosing an
                // entry here changes the app's selected collection.
                _collectionsPanel.SelectedCollection = value;
                NotifyOfPropertyChange(() => SelectedItem);
            }
        }

        private int _showComboBoxIndex = 0;
        public int ShowComboBoxIndex
        {
            get => _showComboBoxIndex;
            set
            {
                if (_showComboBoxIndex == value)
                    return;

                // Stored before ApplyFilter because ApplyFilter reads the index through the
                // property.
                _showComboBoxIndex = value;

                ApplyFilter();
                NotifyOfPropertyChange(() => ShowComboBoxIndex);
            }
        }

        public void Close()
        {
            // Only hides the panel; the source subscription and list stay, so showing it again
            // does not reattach them.
            Visibility = Visibility.Collapsed;
        }
    }
}
