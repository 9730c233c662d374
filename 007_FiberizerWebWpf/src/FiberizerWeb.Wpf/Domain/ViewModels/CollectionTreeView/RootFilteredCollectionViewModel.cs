/*
 * Root tree node that keeps its full child list in InternalChildCollections and exposes, through
 * Children, either a name-filtered view of that list or nothing at all. Replacing the list,
 * changing its contents or changing Filter each re-run ApplyFilter. The first two also notify the
 * tree and table visibility flags. With 100 or more children the node switches to table mode and
 * Children becomes null.
 */
namespace FiberizerWeb.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;

    public class RootFilteredCollectionViewModel<TChild> : CollectionViewModel where TChild : CollectionViewModel
    {
        private ObservableCollection<TChild> _internalChildCollections;
        public ObservableCollection<TChild> InternalChildCollections
        {
            get
            {
                return _internalChildCollections;
            }

            set
            {
                // Unhooks the previous list so that its later changes no longer re-filter this
                // node.
                if (_internalChildCollections != null)
                {
                    _internalChildCollections.CollectionChanged -= OnCollectionChanged;
                }

                _internalChildCollections = value;
                _internalChildCollections.CollectionChanged += OnCollectionChanged;
                ApplyFilter();
                NotifyOfPropertyChange(() => ShouldShowInTreeView);
                NotifyOfPropertyChange(() => ShouldShowInTableView);
            }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ApplyFilter();
            NotifyOfPropertyChange(() => ShouldShowInTreeView);
            NotifyOfPropertyChange(() => ShouldShowInTableView);
        }

        /// <summary>
        /// Threshold example: 99 children show the tree, 100 switch to the table; with no list at
        /// all the tree is shown.
        /// </summary>
        public bool ShouldShowInTableView => _internalChildCollections != null && _internalChildCollections.Count >= 100;

        public bool ShouldShowInTreeView => _internalChildCollections == null || _internalChildCollections.Count < 100;

        private string _filter;
        public string Filter
        {
            get
            {
                return _filter;
            }

            set
            {
                if (_filter == value)
                {
                    return;
                }

                _filter = value;
                NotifyOfPropertyChange(() => Filter);
                ApplyFilter();
            }
        }

        public virtual void ApplyFilter()
        {
            if (InternalChildCollections == null)
            {
                return;
            }

            // Matching is a case-insensitive substring test on Name, so filter "ab" keeps both
            // "CABLE-1" and "Abc". This function runs only when Filter is non-empty.
            Func<ObservableCollection<TChild>> filterFunction = () =>
            {
                string loweredFilter = Filter.ToLowerInvariant();
                return new ObservableCollection<TChild>(InternalChildCollections.Where(child => child.Name.ToLowerInvariant().Contains(loweredFilter)));
            };

            if (ShouldShowInTreeView)
            {
                // With no filter, Children is the internal list itself, so its changes reach the
                // view directly; with a filter it is a snapshot copy rebuilt on each ApplyFilter.
                _children = string.IsNullOrEmpty(Filter) ? InternalChildCollections : filterFunction();
            }
            else
            {
                // In table mode Children is null, so the tree shows no child nodes.
                _children = null;
            }

            NotifyOfPropertyChange(() => Children);
        }

        private ObservableCollection<TChild> _children;
        public override IEnumerable<CollectionViewModel> Children => _children;


        public bool RemoveChild(TChild child)
        {
            var result = InternalChildCollections.Remove(child);
            
            // Re-filters so that the removed child also disappears from a filtered snapshot.
            ApplyFilter();

            return result;
        }
    }
}
