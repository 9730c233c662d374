/*
 * Looks up dictionary values without throwing on a missing key, returning either the type's
 * default or a supplied fallback. A key that is present but stores null still returns null, not
 * the fallback.
 */
using System.Collections.Generic;

namespace FiberizerWeb.Utils
{
    public static class DictionaryExt
    {
        public static TValue GetOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> source, TKey key)
        {
            if (!source.ContainsKey(key))
            {
                return default(TValue);
            }
            return source[key];
        }

        public static TValue GetOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> source, TKey key, TValue @default)
        {
            if (!source.ContainsKey(key))
            {
                return @default;
            }
            return source[key];
        }
    }
}
