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
    }
}
