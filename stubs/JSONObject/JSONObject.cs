// Stand-in for the JSONObject library (used by the level files and the version check): a small working JSON
// reader and writer. Text that is not JSON gives a NULL object; text after the first value is left unread, as
// the library's parser stops there; numbers are read as doubles, i is their whole part.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    static readonly JsonSerializerOptions quoting = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    Type type;
    readonly List<JSONObject> list = new List<JSONObject>();
    readonly List<string> keys = new List<string>();
    double number;
    bool flag;
    public string str;

    JSONObject() { }

    public JSONObject(Type t) { type = t; }

    public JSONObject(string text)
    {
        try
        {
            Utf8JsonReader reader = new Utf8JsonReader(Encoding.UTF8.GetBytes(text ?? ""), new JsonReaderOptions { AllowTrailingCommas = true });
            using (JsonDocument doc = JsonDocument.ParseValue(ref reader)) Read(doc.RootElement);
        }
        catch (JsonException) { type = Type.NULL; list.Clear(); keys.Clear(); }
    }

    void Read(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                type = Type.OBJECT;
                foreach (JsonProperty p in e.EnumerateObject()) { keys.Add(p.Name); list.Add(From(p.Value)); }
                break;
            case JsonValueKind.Array:
                type = Type.ARRAY;
                foreach (JsonElement c in e.EnumerateArray()) list.Add(From(c));
                break;
            case JsonValueKind.String: type = Type.STRING; str = e.GetString(); break;
            case JsonValueKind.Number: type = Type.NUMBER; number = e.GetDouble(); break;
            case JsonValueKind.True: case JsonValueKind.False: type = Type.BOOL; flag = e.GetBoolean(); break;
            default: type = Type.NULL; break;
        }
    }

    static JSONObject From(JsonElement e)
    {
        JSONObject o = new JSONObject();
        o.Read(e);
        return o;
    }

    public long i { get { return (long)number; } }
    public int Count { get { return list.Count; } }
    public JSONObject this[int index] { get { return list[index]; } }
    public JSONObject this[string key] { get { return GetField(key); } }

    public bool HasField(string name) { return keys.Contains(name); }

    public JSONObject GetField(string name)
    {
        int k = keys.IndexOf(name);
        return k < 0 ? null : list[k];
    }

    public void SetField(string name, string value) { SetField(name, value == null ? new JSONObject(Type.NULL) : new JSONObject(Type.STRING) { str = value }); }
    public void SetField(string name, int value) { SetField(name, new JSONObject(Type.NUMBER) { number = value }); }

    public void SetField(string name, JSONObject value)
    {
        int k = keys.IndexOf(name);
        if (k >= 0) list[k] = value;
        else { keys.Add(name); list.Add(value); }
    }

    public void RemoveField(string name)
    {
        int k = keys.IndexOf(name);
        if (k < 0) return;
        keys.RemoveAt(k);
        list.RemoveAt(k);
    }

    /// <summary>Adds an element to an array.</summary>
    public void Add(JSONObject obj) { list.Add(obj); }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        Write(this, sb);
        return sb.ToString();
    }

    static void Write(JSONObject o, StringBuilder sb)
    {
        if (o == null) { sb.Append("null"); return; }
        switch (o.type)
        {
            case Type.OBJECT:
            case Type.ARRAY:
                sb.Append(o.type == Type.OBJECT ? '{' : '[');
                for (int k = 0; k < o.list.Count; k++)
                {
                    if (k > 0) sb.Append(',');
                    if (o.type == Type.OBJECT) sb.Append(JsonSerializer.Serialize(o.keys[k], quoting)).Append(':');
                    Write(o.list[k], sb);
                }
                sb.Append(o.type == Type.OBJECT ? '}' : ']');
                break;
            case Type.STRING: sb.Append(JsonSerializer.Serialize(o.str, quoting)); break;
            case Type.NUMBER: sb.Append(o.number.ToString("R", CultureInfo.InvariantCulture)); break;
            case Type.BOOL: sb.Append(o.flag ? "true" : "false"); break;
            default: sb.Append("null"); break;
        }
    }
}
