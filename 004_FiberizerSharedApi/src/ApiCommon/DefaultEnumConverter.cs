using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FiberizerApi.Shared
{
    /// <summary>
    /// Enum converter that reads a value it does not know (a newer server's) as the enum's default value.
    /// </summary>
    public class DefaultEnumConverter<T> : StringEnumConverter where T : struct
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try
            {
                return base.ReadJson(reader, objectType, existingValue, serializer);
            }
            catch (JsonSerializationException)
            {
                return default(T);
            }
        }
    }
}
