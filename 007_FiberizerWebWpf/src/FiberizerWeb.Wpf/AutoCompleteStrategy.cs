/*
 * Case-insensitive subsequence test for autocomplete. It returns true when every character of
 * subString, apart from spaces and commas, appears in modelString in the same order, though not
 * necessarily side by side.
 */
using System.Linq;

namespace FiberizerWeb.Utils
{
    public static class AutoCompleteStrategy
    {
        private static readonly char[] ExcludeSymbols = { ' ', ',' };
        public static bool IntellisenceSubstringSearch(string modelString, string subString)
        {
            var modelS = modelString.ToLowerInvariant();
            var modelLength = modelS.Length;
            var i = 0;
            // Example: "f r" against "Fiber" finds f at index 0, then r at index 4, so the result
            // is true. An empty or all-excluded subString also returns true.
            foreach (var t in subString.ToLowerInvariant().Where(x=>!ExcludeSymbols.Contains(x)))
            {
                do
                {
                    if (modelLength <= i)
                    {
                        return false;
                    }
                }
                while (modelS[i++] != t);
            }
            return true;
        }
    }
}
