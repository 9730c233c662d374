using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Fiberizer.Common
{
    public static class CollectionExtensions
    {
        // Inserts the item before the first item that sorts after it.
        public static void AddSorted<T>(this ObservableCollection<T> collection, T item, Func<T, T, int> comparer)
        {
            var index = 0;
            while (index < collection.Count && comparer(collection[index], item) <= 0)
                index++;
            collection.Insert(index, item);
        }

        // Moves an item whose sort key changed to its sorted place.
        public static void UpdatePosition<T>(this ObservableCollection<T> collection, T item, Func<T, T, int> comparer)
        {
            if (collection.Remove(item))
                collection.AddSorted(item, comparer);
        }

        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }

        public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
        {
            return collection == null || collection.Count == 0;
        }

        public static bool EqualsOrdinalIgnoreCase(this string s, string other)
        {
            return string.Equals(s, other, StringComparison.OrdinalIgnoreCase);
        }
    }
}

namespace Fiberizer.Common.Monads
{
    public static class MaybeExtensions
    {
        // Runs the action on the value when there is one; returns the value.
        public static T Do<T>(this T value, Action<T> action) where T : class
        {
            if (value != null)
                action(value);
            return value;
        }

        // The value when it meets the condition, else null.
        public static T If<T>(this T value, Func<T, bool> condition) where T : class
        {
            return value != null && condition(value) ? value : null;
        }
    }
}
