/*
 * Wraps Json.NET with fixed settings for writing and an optional converter list for reading.
 */
using System;
using InventoryProj.Common.PCL.Abstract;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace InventoryProj.Common.PCL.Utils {
    public static class JsonConverterHelper {
        public static String Serialize(object obj) {
            var json = obj;
            // Omits null properties and properties equal to their default. For example, an int of
            // 0, false, or an OpticalConnectorType of FcUpc, the enum's zero value, is left out.
            var settings = new JsonSerializerSettings {NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore};
            // Writes enums by name rather than by number.
            settings.Converters = new JsonConverter[] {new StringEnumConverter()};

            return JsonConvert.SerializeObject(json, settings);
        }


        public static T Deserialize<T>(String json, JsonConverter[] converters = null) {
            // A null string becomes "{}", so an object type comes back as a fresh empty instance
            // instead of null.
            return JsonConvert.DeserializeObject<T>(json ?? "{}", converters);
        }
    }
}
