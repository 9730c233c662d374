/*
 * Tells whether a string equals one of several values, case-sensitively.
 */
using System.Linq;

namespace FiberizerShared.Utils
{
    public static class StringUtils
    {
        public static bool IsOneOf(this string value, params string[] values)
        {
            return values.Contains(value);
        }
    }
}
