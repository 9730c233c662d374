using System;
using Fiberizer.Common;
using InventoryProj.Common.PCL.Models;
using Newtonsoft.Json;

namespace InventoryProj.Common.PCL.Infrastructure {
    /// <summary>
    /// Writes an optical connector type as its display name ("FC/UPC"); reads a display name, an enum name or a number.
    /// </summary>
    public class OpticalConnectorTypeJsonConverter : JsonConverter {
        public override bool CanConvert(Type objectType) {
            return objectType == typeof(OpticalConnectorType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            writer.WriteValue(((OpticalConnectorType)value).GetDisplayNameValue());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            if (reader.TokenType == JsonToken.Integer) {
                return (OpticalConnectorType)Convert.ToInt32(reader.Value);
            }
            var text = (string)reader.Value;
            return text.GetEnumHavingDisplayName<OpticalConnectorType>()
                   ?? Enum.Parse(typeof(OpticalConnectorType), text, true);
        }
    }
}
