/*
 * A JSON array node backed by a List of JSONNode. Indexed writes past the end and keyed writes
 * append, reads past the end return a JSONLazyCreator, and the text and binary writers walk the
 * list in order, calling each child's own writer.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;

namespace SimpleJSON
{
    public class JSONArray : JSONNode, IEnumerable
    {
        private List<JSONNode> m_List = new List<JSONNode>();
        public override JSONNode this[int aIndex]
        {
            get
            {
                // Negative or too-large indexes do not throw; they return a JSONLazyCreator tied
                // to this array.
                if (aIndex < 0 || aIndex >= m_List.Count)
                    return new JSONLazyCreator(this);
                return m_List[aIndex];
            }
            set
            {
                // Any out-of-range index appends: writing index 5 of a two-item array stores the
                // value at index 2.
                if (aIndex < 0 || aIndex >= m_List.Count)
                    m_List.Add(value);
                else
                    m_List[aIndex] = value;
            }
        }
        public override JSONNode this[string aKey]
        {
            // Keys have no meaning for an array: reads give a lazy creator and writes append,
            // ignoring aKey.
            get { return new JSONLazyCreator(this); }
            set { m_List.Add(value); }
        }
        public override int Count
        {
            get { return m_List.Count; }
        }

        public override void Add(string aKey, JSONNode aItem)
        {
            m_List.Add(aItem);
        }

        public override JSONNode Remove(int aIndex)
        {
            // Out of range yields null instead of throwing.
            if (aIndex < 0 || aIndex >= m_List.Count)
                return null;
            JSONNode tmp = m_List[aIndex];
            m_List.RemoveAt(aIndex);
            return tmp;
        }
        public override JSONNode Remove(JSONNode aNode)
        {
            // The argument is returned whether or not it was in the list.
            m_List.Remove(aNode);
            return aNode;
        }

        public override IEnumerable<JSONNode> Children
        {
            get
            {
                foreach (JSONNode N in m_List)
                    yield return N;
            }
        }
        public IEnumerator GetEnumerator()
        {
            foreach (JSONNode N in m_List)
                yield return N;
        }
        public override string ToString()
        {
            string tmp = "[";
            foreach (JSONNode N in m_List)
            {
                if (tmp.Length > 2)
                    tmp += ",";
                tmp += N.ToString();
            }
            tmp += "]";
            return tmp;
        }
        public override string ToString(string aPrefix)
        {
            string tmp = "[ ";
            foreach (JSONNode N in m_List)
            {
                if (tmp.Length > 3)
                    tmp += ", ";
                tmp += "\n" + aPrefix + "   ";
                tmp += N.ToString(aPrefix + "   ");
            }
            tmp += "\n" + aPrefix + "]";
            return tmp;
        }

        public override string ToJSON(int prefix)
        {
            // Indentation is (prefix + 1) * 2 spaces: 2 at prefix 0, 4 at prefix 1.
            string s = new string(' ', (prefix + 1) * 2);
            string tmp = "[ ";
            foreach (JSONNode N in m_List)
            {
                // The opening "[ " is two characters, so no separator precedes the first element;
                // later ones get ", ".
                if (tmp.Length > 3)
                    tmp += ", ";
                tmp += "\n" + s;
                tmp += N.ToJSON(prefix + 1);

            }
            tmp += "\n" + s + "]";
            return tmp;
        }

        public override void Serialize(System.IO.BinaryWriter aWriter)
        {
            // Layout is a tag byte, the element count as a 4-byte Int32 from BinaryWriter, then
            // each child serialized in list order.
            aWriter.Write((byte)JSONBinaryTag.Array);
            aWriter.Write(m_List.Count);
            for (int i = 0; i < m_List.Count; i++)
            {
                m_List[i].Serialize(aWriter);
            }
        }
    }
}
