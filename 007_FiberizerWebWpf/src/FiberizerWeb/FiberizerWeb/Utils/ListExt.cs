/*
 * Provides FindIndex overloads that return the index of the first element matching a predicate, or
 * -1 if none matches. The shorter overloads forward to the three-argument form with the whole
 * list, or with the rest of the list from startIndex.
 */
using System;
using System.Collections.Generic;

namespace FiberizerWeb.Utils
{
    public static class ListExt
    {
        public static int FindIndex<T>(this List<T> list, Predicate<T> match)
        {
            return list.FindIndex(0, list.Count, match);
        }

        public static int FindIndex<T>(this List<T> list, int startIndex, Predicate<T> match)
        {
            return list.FindIndex(startIndex, list.Count - startIndex, match);
        }

        public static int FindIndex<T>(this List<T> list, int startIndex, int count, Predicate<T> match)
        {
            // The unsigned cast turns a negative startIndex into a huge value, so a single
            // comparison rejects both negative and too-large starts.
            if ((uint) startIndex > (uint) list.Count)
                throw new ArgumentOutOfRangeException(nameof(startIndex));
            // For example, with 5 items, startIndex 3 and count 3, the check is 3 > 2, so it
            // throws.
            if (count < 0 || startIndex > list.Count - count)
                throw new ArgumentOutOfRangeException(nameof(count));
            if (match == null)
                throw new ArgumentNullException(nameof(match));
            var num = startIndex + count;
            for (var index = startIndex; index < num; ++index)
            {
                if (match(list[index]))
                    return index;
            }

            return -1;
        }
    }
}
