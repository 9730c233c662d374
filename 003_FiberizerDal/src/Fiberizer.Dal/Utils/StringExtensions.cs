using System.Linq;

namespace Fiberizer.Common
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        public static string FormatWith(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        /// <summary>
        /// The string without the given ending (the string itself if it does not end so).
        /// </summary>
        public static string TrimEnd(this string s, string ending)
        {
            return s.EndsWith(ending) ? s.Substring(0, s.Length - ending.Length) : s;
        }

        /// <summary>
        /// The string with the characters a Windows file name cannot hold replaced by '_'.
        /// </summary>
        public static string ToValidFileName(this string s)
        {
            return new string(s.Select(c => c < ' ' || "<>:\"/\\|?*".IndexOf(c) >= 0 ? '_' : c).ToArray());
        }

        /// <summary>
        /// A valid file name that is also a valid folder name (no trailing dots or spaces).
        /// </summary>
        public static string ToValidCollectionName(this string s)
        {
            return s.ToValidFileName().TrimEnd('.', ' ');
        }
    }
}
