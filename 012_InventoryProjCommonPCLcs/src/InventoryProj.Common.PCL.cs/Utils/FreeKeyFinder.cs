/*
 * Finds unused non-negative keys by scanning 0 to 9999 and skipping those already present.
 */
using System.Collections.Generic;
using System.Linq;
using InventoryProj.Common.PCL.Abstract;

namespace InventoryProj.Common.PCL.Utils {
    public static class FreeKeyFinder {
        public static IEnumerable<int> FreeKeys(IEnumerable<int> keys) {
            // Keys outside 0 to 9999 are ignored. Except also drops duplicates and keeps ascending
            // order.
            return Enumerable.Range(0, 10000).Except(keys);
        }


        public static int NextKey<T>(IDictionary<int, T> dictionary) {
            // Returns the smallest free key, so keys {0, 1, 3} give 2. If all 10000 are taken,
            // First throws InvalidOperationException.
            return FreeKeys(dictionary.Keys).First();
        }
    }
}
