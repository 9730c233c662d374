/*
 * Holds two Json.NET customizations. One is a contract resolver that camel-cases property names
 * but leaves dictionary keys alone. The other is a write-only converter that keeps int and double
 * arrays compact inside indented output.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace FiberizerApi.Shared
{
    /// <summary>
    /// camelCase property names; dictionary keys are written as they are.
    /// </summary>
    public class CamelCaseExceptDictionaryKeysResolver : CamelCasePropertyNamesContractResolver
    {
        protected override JsonDictionaryContract CreateDictionaryContract(Type objectType)
        {
            var contract = base.CreateDictionaryContract(objectType);
            // The identity key resolver replaces the camel-casing the base resolver would apply to
            // keys, so a key "Node1" stays "Node1" and does not become "node1".
            contract.DictionaryKeyResolver = key => key;
            return contract;
        }
    }

    /// <summary>
    /// Writes int and double arrays on one line in indented JSON.
    /// </summary>
    public class DisableFormattingForIntAndDoubleArrays : JsonConverter
    {
        public override bool CanRead => false;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(int[]) || objectType == typeof(double[]);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Serializing apart with Formatting.None and writing the result raw keeps the whole
            // array on one line.
            writer.WriteRawValue(JsonConvert.SerializeObject(value, Formatting.None));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
