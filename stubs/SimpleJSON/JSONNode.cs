// Stand-in for SimpleJSON: the rest of the library around src/SimpleJSON/JSONArray.cs, small and working.
// JSONNode is the base of every node, JSONData a string or other value, JSONLazyCreator the node an array
// gives for an index it does not hold. JSONNode.Parse reads arrays and values back from JSON text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJSON
{
    public enum JSONBinaryTag { Array, Value }

    public class JSONNode
    {
        public virtual JSONNode this[int aIndex] { get { return null; } set { } }
        public virtual JSONNode this[string aKey] { get { return null; } set { } }
        public virtual int Count { get { return 0; } }
        public virtual void Add(string aKey, JSONNode aItem) { }
        public virtual JSONNode Remove(int aIndex) { return null; }
        public virtual JSONNode Remove(JSONNode aNode) { return aNode; }
        public virtual IEnumerable<JSONNode> Children { get { yield break; } }
        public override string ToString() { return ""; }
        public virtual string ToString(string aPrefix) { return ToString(); }
        public virtual string ToJSON(int prefix) { return ToString(); }
        public virtual void Serialize(BinaryWriter aWriter) { }

        /// <summary>Reads an array (nested arrays and values) or a single value; objects are not supported.</summary>
        public static JSONNode Parse(string aJSON)
        {
            using (JsonDocument doc = JsonDocument.Parse(aJSON)) return From(doc.RootElement);
        }

        static JSONNode From(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Array:
                    JSONArray array = new JSONArray();
                    foreach (JsonElement c in e.EnumerateArray()) array.Add(null, From(c));
                    return array;
                case JsonValueKind.String: return new JSONData(e.GetString());
                case JsonValueKind.Object: throw new FormatException("JSON objects are not supported");
                default: return new JSONData(e.GetRawText());
            }
        }
    }

    public class JSONData : JSONNode
    {
        static readonly JsonSerializerOptions quoting = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        readonly string m_Data;

        public JSONData(string aData) { m_Data = aData; }

        public override string ToString() { return JsonSerializer.Serialize(m_Data, quoting); }

        public override void Serialize(BinaryWriter aWriter)
        {
            aWriter.Write((byte)JSONBinaryTag.Value);
            aWriter.Write(m_Data);
        }
    }

    /// <summary>What an array gives for an index or key it does not hold: an empty node.</summary>
    public class JSONLazyCreator : JSONNode
    {
        public JSONLazyCreator(JSONNode aNode) { }
    }
}
