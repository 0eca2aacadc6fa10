using System.Text.Json;

namespace Elvavex.Helpers
{
    public static class JsonHelper
    {
        /// <summary>
        /// Deserializes json as T, or as the type named by its "$type" property when that type
        /// derives from T.
        /// </summary>
        public static T DeserializeDerived<T>(string json)
        {
            using (var document = JsonDocument.Parse(json))
            {
                var root = document.RootElement;
                var type = typeof(T);
                if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty("$type", out var typeName) && typeName.ValueKind == JsonValueKind.String)
                {
                    var derived = ReflectionHelper.FindType(typeName.GetString());
                    if (derived != null && type.IsAssignableFrom(derived))
                        type = derived;
                }
                return (T)root.Deserialize(type);
            }
        }

        /// <summary>
        /// A deep copy made by a System.Text.Json round trip of the item's runtime type.
        /// </summary>
        public static T Clone<T>(this T item)
        {
            if (item == null) return item;
            var type = item.GetType();
            return (T)JsonSerializer.Deserialize(JsonSerializer.Serialize(item, type), type);
        }
    }
}
