/*
 * Base for items in the collections tree. It holds a name, an id, and selection and expansion
 * state, each with change notification. Setting IsSelected pushes the item into
 * CollectionsPanelViewModel.SelectedCollection. File-paging hooks are off by default and
 * subclasses can override them. Static comparers sort items, and Flatten walks a tree of items
 * into one sequence.
 */
using Fiberizer.Dal.Models;
using FiberizerWeb.ViewModels.Files;
using Languages;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using FiberizerApi.Shared.Models;
using FiberizerShared;
using FiberizerWeb.AbstractUi.Document;
using FiberizerWeb.Models;
using FiberizerWeb.AbstractUi;
using Fiberizer.Common;

namespace FiberizerWeb.ViewModels
{
    [DebuggerDisplay("Name = {Name}, Id = {Id}")]
    public abstract class CollectionViewModel : PropertyChangedBase, IHaveName
    {
        private string _name;
        private bool _isSelected;

        protected DataStore DataStore => IoC.Get<DataStore>();

        /// <summary>
        /// Plain ordinal comparison of Name that ignores case.
        /// </summary>
        public static Func<CollectionViewModel, CollectionViewModel, int> NameComparer = (x, y) => string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Compares the NaturalSortEncoder forms of both names, ignoring case.
        /// </summary>
        public static Func<CollectionViewModel, CollectionViewModel, int> NaturalNameComparer = (x, y) => string.Compare(NaturalSortEncoder.Encode(x.Name), NaturalSortEncoder.Encode(y.Name), StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// When exactly one tag is default, that tag sorts first (x default and y not gives -1);
        /// otherwise the names decide, ignoring case.
        /// </summary>
        public static Func<ReportTagViewModel, ReportTagViewModel, int> ReportNameComparer = (x, y) => (!x.IsDefault || !y.IsDefault) && (x.IsDefault || y.IsDefault) ? x.IsDefault ? -1 : 1 : string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);

        protected CollectionViewModel()
        {
        }

        public virtual IEnumerable<CollectionViewModel> Children => Enumerable.Empty<CollectionViewModel>();

        public Guid Id { get; set; }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name == value) return;
                _name = value;
                NotifyOfPropertyChange(() => Name);
            }
        }

        /// <summary>
        /// When true, the IsSelected setter drops the new value but still raises the notification,
        /// so a bound control reads the unchanged value back.
        /// </summary>
        protected bool DisableSelection { get; set; }

        private bool _isExpanded;
        public bool IsSelected
        {
            get { return _isSelected; }

            set
            {
                if (_isSelected != value)
                {
                    if (!DisableSelection)
                    {
                        _isSelected = value;
                    }
                    NotifyOfPropertyChange(() => IsSelected);
                }
                // Runs on every set, even when the value did not change or was blocked.
                UpdateOwnerSelection();
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded == value) return;
                _isExpanded = value;
                // The subclass hook runs before listeners are notified.
                OnExpanded(_isExpanded);
                NotifyOfPropertyChange(() => IsExpanded);
            }
        }

        protected virtual void OnExpanded(bool expand)
        {
        }

        public System.Windows.Visibility StartupVisibility { get; set; }

        public virtual bool CanShowFiles => false;

        public virtual bool CanGetFilePosition => false;

        /// <summary>
        /// The base throws NotImplementedException, consistent with CanShowFiles being false here.
        /// </summary>
        public virtual Task<PagingFilesResult> GetFiles(GetFilesInfo info, FileQuerySettings querySettings)
        {
            throw new NotImplementedException();
        }

        public virtual Task<int> GetFilePosition(Guid fileId)
        {
            throw new NotImplementedException();
        }

        public static PagingFilesResult FromApiResult(Tuple<int, List<ApiFile>> result)
        {
            // Item1 is the total count and Item2 holds the files, mapped to view models.
            var files = ModelProvider.MapPreservingType(result.Item2);
            return new PagingFilesResult(result.Item1, files);
        }

        private void UpdateOwnerSelection()
        {
            var collectionsPanelViewModel = IoC.Get<CollectionsPanelViewModel>();

            // Assigns only when this item is selected and not already the panel's selection, which
            // avoids a redundant set on every call.
            if (IsSelected && collectionsPanelViewModel != null && collectionsPanelViewModel.SelectedCollection != this)
            {
                collectionsPanelViewModel.SelectedCollection = this;
            }
        }

        /// <summary>
        /// Yields the given items first, then each item's subtree in turn. For roots A and B, where
        /// A has A1, A1 has A11 and B has B1, the order is A, B, A1, A11, B1. Descendants are
        /// enumerated lazily.
        /// </summary>
        public static IEnumerable<CollectionViewModel> Flatten(IEnumerable<CollectionViewModel> roots)
        {
            var l = roots as IList<CollectionViewModel> ?? roots.ToList();
            var children = l.SelectMany(x => Flatten(x.Children));
            return l.Concat(children);
        }
    }

    public class PagingFilesResult
    {
        public PagingFilesResult(int count, IEnumerable<FileViewModel> files)
        {
            Count = count;
            Files = files;
        }

        public int Count { get; private set; }
        public IEnumerable<FileViewModel> Files { get; private set; }
    }
}
