using System;
using System.Collections.Generic;
using System.Linq;

namespace Brasazo.SharedCommons.Lists
{
	public static class ListExt
	{
		/// <summary>Binary search of a sorted list by a key; compare(key, item) as in List.BinarySearch. Returns the index or its bitwise complement.</summary>
		public static int BinarySearch<TKey, T>(this IList<T> list, TKey key, Func<TKey, T, int> compare)
		{
			int lo = 0, hi = list.Count - 1;
			while (lo <= hi)
			{
				int mid = lo + (hi - lo) / 2;
				int c = compare(key, list[mid]);
				if (c == 0)
					return mid;
				if (c > 0) lo = mid + 1;
				else hi = mid - 1;
			}
			return ~lo;
		}

		public static bool AreOrdered<T>(this IEnumerable<T> items) where T : IComparable<T>
		{
			return items.AreOrdered((x, y) => x.CompareTo(y));
		}

		/// <summary>Whether each item is not greater than the next one.</summary>
		public static bool AreOrdered<T>(this IEnumerable<T> items, Func<T, T, int> compare)
		{
			var list = items.ToList();
			return list.Zip(list.Skip(1), compare).All(c => c <= 0);
		}
	}
}
