/*
 * Helpers that treat an int-to-list dictionary as a multi-map, plus a lookup that returns null
 * instead of throwing.
 */
using System.Collections.Generic;
using System.Linq;

namespace InventoryProj.Common.PCL.Utils {
    public static class DictionaryExtensions {
        public static void AddOrUpdate(this IDictionary<int, IList<int>> dict, int key, int value) {
            if (dict.ContainsKey(key)) {
                dict[key].Add(value);
                return;
            }
            // The first value for a key creates its list. Later calls append, so a value can
            // appear twice under one key.
            dict[key] = new List<int> {value};
        }


        public static void RemoveOrUpdate(this IDictionary<int, IList<int>> dict, int key, int value) {
            if (!dict.ContainsKey(key)) {
                return;
            }

            // List.Remove drops only the first occurrence. A duplicate stays and keeps the key
            // alive.
            dict[key].Remove(value);

            // Drops the key once its list is empty, so these helpers never leave a key mapped to
            // an empty list.
            if (!dict[key].Any()) {
                dict.Remove(key);
            }
        }


        /// <summary>
        /// Returns null for a null dictionary or a missing key. A stored null also comes back as
        /// null, so the two cases look alike.
        /// </summary>
        public static T GetByKey<TKey, T>(this IDictionary<TKey, T> dictionary, TKey key) where T : class {
            if (dictionary == null) {
                return null;
            }
            if (!dictionary.ContainsKey(key)) {
                return null;
            }
            return dictionary[key];
        }
    }
}
