/*
 * Translates resource keys by reading the public static property of Strings whose name matches the
 * key. Each result is stored in a static dictionary, so reflection runs only once per key.
 */
using System.Collections.Generic;
using System.Reflection;
using Languages;

namespace FiberizerWeb.Shared.Infrastructure
{
    public static class StringsExtentions
    {
        private static readonly Dictionary<string, string> CachedTranslations = new Dictionary<string, string>();
        private static readonly StringResources StringResources = new StringResources();

        private static StringResources GetStringResources()
        {
            return StringResources;
        }

        public static string GetTranslation(this Strings container, string key)
        {
            if (!CachedTranslations.ContainsKey(key))
            {
                var prop = typeof(Strings).GetProperty(key, BindingFlags.Static | BindingFlags.Public);
                // A key with no matching property is cached as itself, so an unknown key "Foo"
                // translates to "Foo".
                CachedTranslations[key] = prop != null ? (string)prop.GetValue(null, null) : key;
            }
            return CachedTranslations[key];
        }

        public static string Translate(this string word)
        {
            // Null or empty input returns an empty string, which also keeps a null key out of the
            // dictionary, where it would throw.
            if (string.IsNullOrEmpty(word))
                return string.Empty;

            return GetTranslation(GetStringResources().Strings, word);            
        }
    }
}
