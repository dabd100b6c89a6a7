// Stand-in for TinyJSON: a small working replacement. JSON.Load reads JSON text into a Variant;
// JSON.MakeInto fills a new object's public instance fields from it by name, leaving out fields marked
// [Skip] and fields the data does not name.
using System;
using System.Reflection;
using System.Text.Json;

namespace TinyJSON
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class Skip : Attribute { }

    public class Variant
    {
        internal readonly JsonElement element;
        internal Variant(JsonElement element) { this.element = element; }
    }

    public static class JSON
    {
        static readonly JsonSerializerOptions fieldOptions = new JsonSerializerOptions { IncludeFields = true };

        public static Variant Load(string json)
        {
            using (JsonDocument doc = JsonDocument.Parse(json)) return new Variant(doc.RootElement.Clone());
        }

        public static void MakeInto<T>(Variant data, out T item)
        {
            item = (T)Activator.CreateInstance(typeof(T));
            foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                JsonElement value;
                if (f.IsDefined(typeof(Skip)) || !data.element.TryGetProperty(f.Name, out value)) continue;
                f.SetValue(item, value.Deserialize(f.FieldType, fieldOptions));
            }
        }
    }
}
