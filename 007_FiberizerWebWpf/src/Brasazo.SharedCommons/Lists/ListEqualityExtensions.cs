using System;
using System.Collections.Generic;

namespace Brasazo.SharedCommons.Lists
{
    public static class ListEqualityExtensions
    {
        // Same length and each pair of items at the same place equal by the given test.
        public static bool Equal<T1, T2>(this IList<T1> first, IList<T2> second, Func<T1, T2, bool> equal)
        {
            if (first.Count != second.Count)
                return false;
            for (int i = 0; i < first.Count; i++)
                if (!equal(first[i], second[i]))
                    return false;
            return true;
        }

        // Same length and each item of the second equal to the item of the first at its place once converted.
        public static bool Equal<TFrom, TTo>(this IList<TFrom> source, IList<TTo> dest, Func<TFrom, TTo> convert)
        {
            return source.Equal(dest, (x, y) => EqualityComparer<TTo>.Default.Equals(convert(x), y));
        }
    }
}
