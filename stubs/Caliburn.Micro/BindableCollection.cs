// Stands in for Caliburn.Micro's IObservableCollection<T> and BindableCollection<T>: an ObservableCollection
// whose changes happen on the UI thread.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Caliburn.Micro
{
    public interface IObservableCollection<T> : IList<T>, INotifyPropertyChanged, INotifyCollectionChanged
    {
    }

    public class BindableCollection<T> : ObservableCollection<T>, IObservableCollection<T>
    {
        public BindableCollection()
        {
        }

        public BindableCollection(IEnumerable<T> collection) : base(collection)
        {
        }

        protected override void InsertItem(int index, T item) => Execute.OnUIThread(() => base.InsertItem(index, item));

        protected override void SetItem(int index, T item) => Execute.OnUIThread(() => base.SetItem(index, item));

        protected override void RemoveItem(int index) => Execute.OnUIThread(() => base.RemoveItem(index));

        protected override void MoveItem(int oldIndex, int newIndex) => Execute.OnUIThread(() => base.MoveItem(oldIndex, newIndex));

        protected override void ClearItems() => Execute.OnUIThread(() => base.ClearItems());
    }
}
