/*
 * Keeps an ObservableCollection ordered by a comparison delegate. Every insert ignores the
 * requested index and puts the item where a binary search over the current items places it, and
 * replacing an item moves it when its new value sorts elsewhere. The code treats a non-negative
 * result from BinarySearchUtils.BinarySearch as a found index and a negative one as the bitwise
 * complement of the insertion point.
 */
using System;
using System.Collections.ObjectModel;

namespace Brasazo.SharedCommons.Lists
{
    public class ObservableSortedSet<T> : ObservableCollection<T>
    {
        private readonly Func<T, T, int> _comparer;

        public ObservableSortedSet()
        {
            // The default comparison tries IComparable<T>, then IComparable, on the left operand;
            // a null left operand or a type with neither interface throws on the first comparison.
            _comparer = (x, y) =>
            {
                if (x is IComparable<T> icx)
                    return icx.CompareTo(y);

                if (x is IComparable icu)
                    return icu.CompareTo(y);

                throw new InvalidOperationException("Cannot compare elements!");
            };
        }

        public ObservableSortedSet(Func<T, T, int> comparer)
        {
            _comparer = comparer;
        }

        protected override void InsertItem(int index, T item)
        {
            // An item that compares equal to an existing one is inserted at the found position,
            // next to that item.
            index = BinarySearchUtils.BinarySearch(Items, item, _comparer);

            if (index >= 0)
            {
                base.InsertItem(index, item);
                return;
            }

            base.InsertItem(~index, item);
        }

        protected override void SetItem(int removeIndex, T item)
        {
            int insertIndex = BinarySearchUtils.BinarySearch(Items, item, _comparer);

            // When the new position touches removeIndex, writing in place keeps the order, so no
            // move is needed.
            if (insertIndex == removeIndex || ~insertIndex == removeIndex || ~insertIndex == removeIndex + 1)
            {
                if (Equals(Items[removeIndex], item))
                    return; // no actual change

                base.SetItem(removeIndex, item);
                return;
            }

            if (insertIndex < 0)
            {
                RemoveAt(removeIndex);

                // Example: with items 1,3,5,7, setting index 0 to 6 searches to ~3; removal leaves
                // 3,5,7, the index drops to 2, and the result is 3,5,6,7.
                int outIndex = ~insertIndex;

                if (outIndex > removeIndex)
                    outIndex--;

                base.InsertItem(outIndex, item);
                return;
            }

            throw new ArgumentException("item", "you cannot add the same element twice into this collection");
        }
    }
}
