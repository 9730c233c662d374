using System;
using System.Collections.ObjectModel;
using System.Linq;
using Caliburn.Micro;

namespace FiberizerWeb.ViewModels.MoveDialog
{
    // A collection in the tree of a move/copy/select dialog: a copy of a tree node that can be checked
    // (three-state: a parent shows null when only some of its children are checked).
    public class CheckableTagViewModel : PropertyChangedBase
    {
        private bool? _isChecked = false;
        private bool _isExpanded;
        private bool _isSelected;

        public CheckableTagViewModel()
        {
            Children = new ObservableCollection<CheckableTagViewModel>();
        }

        public Guid Id { get; set; }

        public string Name { get; set; }

        public CheckableTagViewModel Parent { get; set; }

        // The tree node this one was made from.
        public CollectionViewModel SourceCollection { get; set; }

        public ObservableCollection<CheckableTagViewModel> Children { get; }

        public bool? IsChecked
        {
            get { return _isChecked; }
            set { CheckUncheck(value, true); }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded == value)
                    return;
                _isExpanded = value;
                NotifyOfPropertyChange(() => IsExpanded);
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
            }
        }

        // Sets the check; down to the children when asked, and the parents' states follow.
        public void CheckUncheck(bool? value, bool updateChildren)
        {
            SetChecked(value, updateChildren);
            Parent?.UpdateFromChildren();
        }

        private void SetChecked(bool? value, bool updateChildren)
        {
            if (updateChildren && value.HasValue)
                foreach (var child in Children)
                    child.SetChecked(value, true);
            if (_isChecked == value)
                return;
            _isChecked = value;
            NotifyOfPropertyChange(() => IsChecked);
        }

        private void UpdateFromChildren()
        {
            if (Children.Count == 0)
                return;
            bool? state = Children.All(c => c.IsChecked == true) ? true
                        : Children.All(c => c.IsChecked == false) ? (bool?)false : null;
            if (_isChecked != state)
            {
                _isChecked = state;
                NotifyOfPropertyChange(() => IsChecked);
            }
            Parent?.UpdateFromChildren();
        }

        // A deep copy of this node and its children (parents linked in the copy).
        public CheckableTagViewModel CloneRecursively()
        {
            var clone = new CheckableTagViewModel
            {
                Id = Id,
                Name = Name,
                SourceCollection = SourceCollection,
                _isChecked = _isChecked,
                _isExpanded = _isExpanded,
                _isSelected = _isSelected,
            };
            foreach (var child in Children)
            {
                var c = child.CloneRecursively();
                c.Parent = clone;
                clone.Children.Add(c);
            }
            return clone;
        }
    }
}
