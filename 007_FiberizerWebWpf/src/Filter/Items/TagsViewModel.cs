/*
 * Holds a filter over a tree of checkable tags built from the collections panel's tags. Change
 * rebuilds that tree, keeps the earlier checks by matching ids, and lets a dialog edit a clone,
 * which replaces the tree only on OK. Clear unchecks everything. Update is the single path that
 * swaps the root and then raises notifications for the panel text, IsNotSet and
 * FilterInputChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.Utils;
using FiberizerWeb.ViewModels.MoveDialog;

namespace FiberizerWeb.ViewModels.Filter.Items
{
    public class TagsViewModel : PropertyChangedBase, INotifyFilterInputChanged
    {
        private CheckableTagViewModel _rootTag;
        private readonly IWindowManager _windowManager;
        
        public TagsViewModel()
        {
            SetRootTag();
            _windowManager = IoC.Get<IWindowManager>();
        }

        /// <summary>
        /// Uses the given tree as it is and leaves the window manager unset;
        /// DesignTimeTagsViewModel calls this constructor.
        /// </summary>
        internal TagsViewModel(CheckableTagViewModel root)
        {
            _rootTag = root;
        }
        
        /// <summary>
        /// Joins the names of the topmost checked tags, for example "Tag1, Tag2".
        /// </summary>
        public string PanelAsString => string.Join(", ", GetSelectedTags().Select(tag => tag.Name));

        public bool IsNotSet => !GetSelectedTags().Any();

        private string _description;
        public string Description
        {
            get { return _description; }
            set
            {
                if (value == _description) return;
                _description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }
        
        public event EventHandler FilterInputChanged;

        #region Implementation of INotifyFilterInputChanged

        public bool HasErrors => false;

        #endregion
        
        
        public async Task Change()
        {
            // Only fully checked nodes count here, because IsChecked == true leaves out both false
            // and null.
            var initialCheck = Flatten(_rootTag)
                .Where(x => x.IsChecked == true)
                .Select(x => x.Id)
                .ToList();
            
            // Rebuilds the tree from the collections panel, so the dialog shows the current set of
            // tags.
            SetRootTag();
            
            // Checks from before are applied again by id, and any id missing from the new tree is
            // dropped.
            SetInitialCheck(_rootTag, initialCheck);
            
            // The dialog edits a copy, so Cancel leaves _rootTag exactly as it was before.
            var rootClone = _rootTag.CloneRecursively();

            var selectTagsDialogViewModel = new SelectTagsDialogViewModel
            {
                Items = new[] { rootClone  }
            };

            await _windowManager.ShowDialogAsync(selectTagsDialogViewModel);
            
            if (!selectTagsDialogViewModel.IsOkPressed) return;
            
            Update(rootClone);
        }

        public void Clear()
        {
            // Every node is unchecked and collapsed, and Update then raises the notifications even
            // though the root does not change.
            Flatten(_rootTag)
                .Apply(x =>
                {
                    x.IsChecked = false;
                    x.IsExpanded = false;
                });
            
            Update(_rootTag);
        }

        internal void Update(CheckableTagViewModel newRoot)
        {
            _rootTag = newRoot;
            
            NotifyOfPropertyChange(() => PanelAsString);
            NotifyOfPropertyChange(() => IsNotSet);
            FilterInputChanged.Raise(this);
        }

        private void SetRootTag()
        {
            var tags = IoC.Get<CollectionsPanelViewModel>();
            _rootTag = CheckableTagViewModelConverter.ConvertRecursively(tags.MyTags);
        }

        /// <summary>
        /// Walks the tree depth-first, yielding each parent before its children.
        /// </summary>
        private static IEnumerable<CheckableTagViewModel> Flatten(CheckableTagViewModel root)
        {
            yield return root;

            foreach (var c in root.Children)
                foreach (var d in Flatten(c))
                    yield return d;
        }
        
        public IEnumerable<CheckableTagViewModel> GetSelectedTags()
        {
            return GetSelectedTags(_rootTag);
        }
        
        /// <summary>
        /// Stops at the first checked node on each branch, so a checked parent is returned and its
        /// children are not. With MyTags unchecked and Tag1 checked, only Tag1 comes back.
        /// </summary>
        private static IEnumerable<CheckableTagViewModel> GetSelectedTags(
            CheckableTagViewModel root)
        {
            if (root.IsChecked == true)
            {
                yield return root;
            }
            else
            {
                foreach (var c in root.Children)
                    foreach (var d in GetSelectedTags(c))
                        yield return d;
            }
        }
        
        public void SetInitialCheck(
            List<Guid> ids)
        {
            SetInitialCheck(_rootTag, ids);
        }

        /// <summary>
        /// A node whose id is listed gets CheckUncheck(true, true) and its children are not visited
        /// here. Any other node is unchecked, and the search goes on into its children.
        /// </summary>
        public static void SetInitialCheck(
            CheckableTagViewModel root, 
            List<Guid> ids)
        {
            if (ids.Contains(root.Id))
            {
                root.CheckUncheck(true, true);
            }
            else
            {
                root.IsChecked = false;

                foreach (var c in root.Children)
                {
                    SetInitialCheck(c, ids);
                }
            }
        }
    }
}
