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
    }
}
