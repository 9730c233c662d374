/*
 * Deserializes an ApiFile by choosing a subclass from the JSON object's "type" property and then
 * filling that instance from the same JSON. ReadJson loads the whole object into a JObject first,
 * so the type can be read before any property is set. The parameterless Create throws, and the
 * overridden ReadJson never calls it.
 */
using System;
using FiberizerApi.Shared.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace FiberizerWeb.ServiceClients.WebApi
{
    public class FilesJsonConverter : CustomCreationConverter<ApiFile>
    {
        public override ApiFile Create(Type objectType)
        {
            throw new NotSupportedException();
        }

        private object Create(Type objectType, JObject jObject)
        {
            var fileType = (string)jObject.Property("type");
            switch (fileType)
            {
                case "sor":
                    return new ApiSorFile();
                case "cableinstance":
                    return new ApiCableInstanceFile();
                case "jpg":
                    return new ApiFiberscopeFile();
                // A missing or unknown type falls back to the base ApiFile.
                default:
                    return new ApiFile();
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jObject = JObject.Load(reader);
            var result = Create(objectType, jObject);
            serializer.Populate(jObject.CreateReader(), result);
            return result;
        }
    }
}
