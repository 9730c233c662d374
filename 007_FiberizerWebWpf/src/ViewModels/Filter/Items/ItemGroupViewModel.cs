/*
 * Holds a list of item view models, each wrapped in a RemovableItemViewModel that points back to
 * this group. Adding or removing an item (un)subscribes its FilterInputChanged, reruns uniqueness
 * validation across all items and raises the group's own FilterInputChanged. A change inside any
 * child does the same. HasErrors combines the children's error state.
 */
using Caliburn.Micro;
using FiberizerWeb.Utils;
using FiberizerWeb.ViewModels.Filter.Items;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FiberizerWeb.ViewModels.Filter
{
    public class ItemGroupViewModel<TItemViewModel> : PropertyChangedBase, INotifyFilterInputChanged
        where TItemViewModel : class, INotifyFilterInputChanged, IUnique<TItemViewModel>, new()
    {
        public ItemGroupViewModel()
        {
            _items = new BindableCollection<RemovableItemViewModel<TItemViewModel>>();
        }

        private IObservableCollection<RemovableItemViewModel<TItemViewModel>> _items;

        public IObservableCollection<RemovableItemViewModel<TItemViewModel>> Items
        {
            get => _items;
            set
            {
                if (_items == value)
                    return;

                _items = value;
                NotifyOfPropertyChange(() => Items);
            }
        }

        /// <summary>
        /// Creates a default item through the new() constraint.
        /// </summary>
        public void AddItem()
        {
            AddItem(new TItemViewModel());
        }

        /// <summary>
        /// The wrapper receives this group so it can later call RemoveItem; the child is subscribed
        /// before validation and the group event run.
        /// </summary>
        public void AddItem(TItemViewModel itemViewModel)
        {
            itemViewModel.FilterInputChanged += OnChildInputChanged;
            Items.Add(new RemovableItemViewModel<TItemViewModel>(this, itemViewModel));

            ValidateChildrenUniqueness();
            FilterInputChanged.Raise(this);
        }

        /// <summary>
        /// Unsubscribing after removal keeps the removed item from triggering revalidation or group
        /// events.
        /// </summary>
        internal void RemoveItem(RemovableItemViewModel<TItemViewModel> item)
        {
            Items.Remove(item);

            item.Item.FilterInputChanged -= OnChildInputChanged;

            ValidateChildrenUniqueness();
            FilterInputChanged.Raise(this);
        }

        private string _description;

        public string Description
        {
            get => _description;
            set
            {
                if (value == _description)
                    return;

                _description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }

        public event EventHandler FilterInputChanged;

        public bool HasErrors
        {
            // True if any item reports errors; an empty group gives false. It is evaluated on each
            // read and not notified here.
            get { return Items.Any(item => item.Item.HasErrors); }
        }

        #region Validation
        /// <summary>
        /// Each item's uniqueness state is reset first, then ValidateDifferent is called on every
        /// item with each earlier one. For three items the pairs are (1,0), (2,0) and (2,1).
        /// </summary>
        private void ValidateChildrenUniqueness()
        {
            foreach (var item in Items)
            {
                item.Item.StartUniquenessValidation();
            }

            for (int curI = 1; curI < Items.Count; curI++)
            {
                ValidateChildUniqueness(Items[curI].Item, 0, curI);
            }
        }

        private void ValidateChildUniqueness(TItemViewModel child, int from, int to)
        {
            for (var i = from; i < to; i++)
            {
                var itemViewModel = Items[i];

                // Skips comparing an instance with itself, which only happens if the same instance
                // sits in the list more than once.
                if (!ReferenceEquals(child, itemViewModel.Item))
                {
                    child.ValidateDifferent(itemViewModel.Item);
                }
            }
        }

        private void OnChildInputChanged(object sender, EventArgs args)
        {
            // The cast relies on the sender being an item this group subscribed to in AddItem.
            var senderItem = (TItemViewModel)sender;

            senderItem.StartUniquenessValidation();
            ValidateChildrenUniqueness();

            FilterInputChanged.Raise(this);
        }
        #endregion
    }
}
