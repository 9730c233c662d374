using System.Text.RegularExpressions;

namespace Fiberizer.Common
{
    /// <summary>
    /// A sort key that orders names naturally ("trace 2" before "trace 10") and case-insensitively under an ordinal comparison:
    /// lower case, every number padded with zeros to 10 digits, at most 400 characters (NameForNaturalSort).
    /// </summary>
    public static class NaturalSortEncoder
    {
        private const int MaxLength = 400;

        public static string Encode(string name)
        {
            var key = Regex.Replace((name ?? "").ToLowerInvariant(), @"\d+", m => m.Value.TrimStart('0').PadLeft(10, '0'));
            return key.Length > MaxLength ? key.Substring(0, MaxLength) : key;
        }
    }
}
