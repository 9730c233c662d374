/*
 * Holds one shared Newtonsoft.Json settings object. It is built on the first read of
 * SerializerSettings, and every later read returns that same instance. The settings convert dates
 * to UTC and write indented JSON. They omit null-valued properties and write enums as camel-case
 * strings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace FiberizerApi.Shared
{
    public static class JsonSettings
    {
        private static JsonSerializerSettings _serializerSettings;

        public static JsonSerializerSettings SerializerSettings
        {
            get
            {
                // The settings are created lazily on the first access, then cached in the static
                // field.
                if (_serializerSettings == null)
                {
                    _serializerSettings = CreateSettings();
                }

                return _serializerSettings;
            }
        }

        private static JsonSerializerSettings CreateSettings()
        {
            return new JsonSerializerSettings
            {
                DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                Formatting = Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = new CamelCaseExceptDictionaryKeysResolver(),
                DateFormatString = @"yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffK",
                Converters = {
                    new StringEnumConverter
                    {
                        CamelCaseText = true
                    },
                    new DisableFormattingForIntAndDoubleArrays()
                }
            };
        }
    }
}
