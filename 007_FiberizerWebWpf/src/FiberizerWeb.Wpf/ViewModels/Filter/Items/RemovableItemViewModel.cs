/*
 * Wraps one filter item so that it can be removed from its parent group and can tell whether it
 * sits first in that group's list. IsFirst is re-announced on every change to the parent's Items
 * collection. Remove hands the wrapper to the parent's RemoveItem and then drops the parent link,
 * after which IsFirst is false.
 */
using Caliburn.Micro;

namespace FiberizerWeb.ViewModels.Filter.Items
{
    public class RemovableItemViewModel<TItemViewModel> : PropertyChangedBase where TItemViewModel : class, INotifyFilterInputChanged, IUnique<TItemViewModel>, new()
    {
        private TItemViewModel _item;
        private ItemGroupViewModel<TItemViewModel> _parent;

        public RemovableItemViewModel(ItemGroupViewModel<TItemViewModel> parent, TItemViewModel item)
        {
            Item = item;
            _parent = parent;
            if (_parent != null)
            {
                _parent.Items.CollectionChanged += (sender, args) =>
                {
                    NotifyOfPropertyChange(() => IsFirst);
                };
            }
        }

        public TItemViewModel Item
        {
            get => _item;
            set
            {
                if (_item == value)
                    return;
                _item = value;
                NotifyOfPropertyChange(() => Item);
            }
        }

        public void Remove()
        {
            if (_parent != null)
            {
                _parent.RemoveItem(this);
            }
            // Clearing the parent makes any later Remove call do nothing.
            _parent = null;
        }

        public bool IsFirst => _parent != null && _parent.Items.Count > 0 && _parent.Items[0] == this;
    }
}
