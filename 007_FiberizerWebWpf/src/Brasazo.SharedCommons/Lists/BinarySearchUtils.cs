using System;
using System.Collections.Generic;

namespace Brasazo.SharedCommons.Lists
{
    // Look-ups in sorted lists: an item by a comparer (ObservableSortedSet), a range by a key (trace points by their X).
    public static class BinarySearchUtils
    {
        // The items whose key lies between from and to (the ends too when inclusive), in their order.
        public static IEnumerable<T> InRange<T>(IList<T> items, double from, double to, bool inclusive, Func<T, double> key)
        {
            int i = LowerBound(items, from, inclusive, key);
            for (; i < items.Count; i++)
            {
                double k = key(items[i]);
                if (inclusive ? k > to : k >= to)
                    yield break;
                yield return items[i];
            }
        }

        // Like Array.BinarySearch over a list sorted by the comparer: the index of an equal item, or the bitwise
        // complement of the index where the item would go.
        public static int BinarySearch<T>(IList<T> items, T item, Func<T, T, int> comparer)
        {
            int lo = 0, hi = items.Count - 1;
            while (lo <= hi)
            {
                int mid = lo + (hi - lo) / 2;
                int c = comparer(items[mid], item);
                if (c == 0)
                    return mid;
                if (c < 0)
                    lo = mid + 1;
                else
                    hi = mid - 1;
            }
            return ~lo;
        }

        // The first index whose key is at least (inclusive) or above (exclusive) the value.
        public static int LowerBound<T>(IList<T> items, double value, bool inclusive, Func<T, double> key)
        {
            int lo = 0, hi = items.Count;
            while (lo < hi)
            {
                int mid = lo + (hi - lo) / 2;
                double k = key(items[mid]);
                if (inclusive ? k < value : k <= value)
                    lo = mid + 1;
                else
                    hi = mid;
            }
            return lo;
        }
    }
}
