/*
 * Wraps Newtonsoft JSON with the shared JsonSettings settings, adding FilesJsonConverter to the
 * settings used for deserialization.
 */
using FiberizerApi.Shared;
using Newtonsoft.Json;

namespace FiberizerWeb.ServiceClients.WebApi
{
    public class WebApiSerializer
    {
        private readonly JsonSerializerSettings _jsonSerializerSettings;

        public WebApiSerializer()
        {
            _jsonSerializerSettings = JsonSettings.SerializerSettings;
            _jsonSerializerSettings.Converters.Add(new FilesJsonConverter());
        }
        public T DeserializeJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, _jsonSerializerSettings);
        }

        public string SerializeToJson(object value)
        {
            // Serialization passes JsonSettings.SerializerSettings directly instead of the stored
            // field.
            return JsonConvert.SerializeObject(value, JsonSettings.SerializerSettings);
        }
    }
}
