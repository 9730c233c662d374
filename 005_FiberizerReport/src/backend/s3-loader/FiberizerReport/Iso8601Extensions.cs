using System;
using System.Globalization;

namespace Fiberizer.Common
{
    public static class Iso8601Extensions
    {
        // An ISO 8601 date and time ("2019-05-21T10:15:00", with or without offset); null if empty or not one.
        public static DateTime? FromIso8601String(this string value)
        {
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var result) ? result : (DateTime?)null;
        }

        // The date and time as ISO 8601 ("2019-05-21T10:15:00", the offset or Z when the kind says so), as FromIso8601String reads it.
        public static string ToIso8601String(this DateTime value)
        {
            return value.ToString(value.Kind == DateTimeKind.Unspecified ? "yyyy-MM-ddTHH:mm:ss" : "yyyy-MM-ddTHH:mm:ssK", CultureInfo.InvariantCulture);
        }
    }
}
