using System;
using System.Collections.Generic;
using System.Linq;

namespace Brasazo.SharedCommons.Lists
{
    public static class ListExtensions
    {
        // The items whose key c lies between from and to (the ends too when inclusive), in their order.
        public static IEnumerable<T> InRange<T>(this IEnumerable<T> items, double from, double to, bool inclusive, Func<T, double> c)
        {
            return items.Where(x =>
            {
                var key = c(x);
                return inclusive ? key >= from && key <= to : key > from && key < to;
            });
        }
    }
}
