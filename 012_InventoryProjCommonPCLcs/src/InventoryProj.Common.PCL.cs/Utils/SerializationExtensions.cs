/*
 * Converts objects to UTF-8 JSON bytes and back through JsonConverterHelper, so its output
 * settings and null-string fallback apply.
 */
using System.Text;

namespace InventoryProj.Common.PCL.Utils {
    public static class SerializationExtensions {
        public static T DeserializeFromBytesJson<T>(this byte[] data) {
            // A null array throws on data.Length before the helper's null fallback is reached.
            return JsonConverterHelper.Deserialize<T>(Encoding.UTF8.GetString(data, 0, data.Length), null);
        }


        public static byte[] SerializeToBytesJson<T>(this T t) {
            var value = JsonConverterHelper.Serialize(t);
            return Encoding.UTF8.GetBytes(value);
        }
    }
}
