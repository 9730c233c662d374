/*
 * List extensions: run an action on each item, and index from the end with negative numbers.
 */
using System;
using System.Collections.Generic;

namespace InventoryProj.Common.PCL.Utils {
    public static class ListExtensions {
        public static void ForEach<T>(this List<T> list, Action<T> action) {
            foreach (var i in list) action(i);
        }


        public static T Item<T>(this List<T> list, Int32 index) {
            // -1 gives the last item and -Count the first. Anything beyond either end still throws
            // ArgumentOutOfRangeException.
            if (0 > index) return list[list.Count + index];

            return list[index];
        }
    }
}
