/*
 * Reads enums from JSON without failing on unknown input. A string token is matched against the
 * enum names ignoring case. An integer token is accepted only if AllowIntegerValues is set and the
 * number is a defined value. Anything unmatched falls back: Nullable targets get null, and other
 * targets get the member named Unknown, or an exception if no such member exists.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FiberizerApi.Shared
{
    /// <summary>
    /// Enum Converter for enum deserialize
    /// Supported cases: value or index for Enum or index, for integer
    /// </summary>
    public class TolerantEnumConverter : StringEnumConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
                                        JsonSerializer serializer)
        {
            var isNullable = IsNullableType(objectType);
            var enumType = isNullable ? Nullable.GetUnderlyingType(objectType) : objectType;

            string[] s = Enum.GetNames(enumType);

            if (reader.TokenType == JsonToken.String)
            {
                var enumText = reader.Value.ToString();

                if (!string.IsNullOrEmpty(enumText))
                {
                    // Empty strings skip the lookup and fall through to the fallback. For enum {
                    // Unknown, Ok }, the text "ok" returns Ok.
                    var enumName = s.FirstOrDefault(n => string.Equals(n, enumText, StringComparison.OrdinalIgnoreCase));

                    if (enumName != null)
                    {
                        return Enum.Parse(enumType, enumName, true);
                    }
                }
            }
            else if (reader.TokenType == JsonToken.Integer)
            {
                // Integer input is rejected outright, not sent to the fallback, when integer
                // values are disabled on the base converter.
                if (!AllowIntegerValues)
                {
                    throw new InvalidOperationException("Integer values is not allowed.");
                }

                var i = Convert.ToInt32(reader.Value);

                // An undefined number such as 7 for enum { Unknown = 0, Ok = 1 } is not parsed and
                // drops through to the fallback below.
                if (((int[])Enum.GetValues(enumType)).Contains(i))
                {
                    return Enum.Parse(enumType, i.ToString(), true);
                }
            }

            // Reached for null tokens, unmatched text and undefined numbers. With enum { Unknown,
            // Ok }, the text "broken" becomes Unknown.
            if (!isNullable)
            {
                var enumName = s.FirstOrDefault(n => string.Equals(n, "Unknown", StringComparison.OrdinalIgnoreCase));
                if (enumName == null)
                {
                    throw new InvalidOperationException("Unexpected token when parsing enum.");
                }

                return Enum.Parse(enumType, enumName, true);
            }

            // Only Nullable targets reach this point, so unmatched input becomes null.
            return null;
        }

        private bool IsNullableType(Type type)
        {
            if (type == null) throw new ArgumentNullException("type");
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);
        }

    }
}
