/*
 * Defines the array and object nodes of a JSON tree. JSONArray keeps an ordered list of child
 * nodes, and JSONClass maps string keys to child nodes. Reads out of range do not throw: the array
 * returns a lazy creator and the object's positional indexer returns null. Serialize writes a type
 * tag and a count, then each child recursively; the object also writes each key before its node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
namespace SimpleJSON {
	public class JSONArray : JSONNode, IEnumerable {
		private List<JSONNode> m_List = new List<JSONNode>();
		public override JSONNode this[int aIndex] {
			get {
				// A read out of range returns a JSONLazyCreator tied to this array rather than
				// throwing.
				if (aIndex<0 || aIndex >= m_List.Count)
					return new JSONLazyCreator(this);
				return m_List[aIndex];
			}
			set {
				// A write to any index out of range, including a negative one, appends, so the
				// value may not land at the index given.
				if (aIndex<0 || aIndex >= m_List.Count)
					m_List.Add(value);
				else
					m_List[aIndex] = value;
			}
		}
		public override JSONNode this[string aKey] {
			// The key is ignored: a read always yields a lazy creator, and a write appends.
			get { return new JSONLazyCreator(this); }
			set { m_List.Add(value); }
		}
		public override int Count {
			get { return m_List.Count; }
		}

		public override void Add(string aKey, JSONNode aItem) {
			m_List.Add(aItem);
		}
		public override JSONNode Remove(int aIndex) {
			if (aIndex < 0 || aIndex >= m_List.Count)
				return null;
			JSONNode tmp = m_List[aIndex];
			m_List.RemoveAt(aIndex);
			return tmp;
		}
		public override JSONNode Remove(JSONNode aNode) {
			m_List.Remove(aNode);
			return aNode;
		}

		public override IEnumerable<JSONNode> Childs {
			get {
				foreach (JSONNode N in m_List)
					yield return N;
			}
		}
		public IEnumerator GetEnumerator() {
			foreach (JSONNode N in m_List)
				yield return N;
		}

		public override string ToString() {
			string tmp = "[ ";
			foreach (JSONNode N in m_List) {
				// The prefix "[ " has length 2, so the separator is added only after the first
				// element has been written.
				if (tmp.Length > 2)
					tmp += ", ";
				tmp += N.ToString();
			}
			tmp += " ]";
			return tmp;
		}
		public override string ToString(string aPrefix) {
			string tmp = "[ ";
			foreach (JSONNode N in m_List) {
				if (tmp.Length > 3)
					tmp += ", ";
				tmp += "\n" + aPrefix + "   ";
				tmp += N.ToString(aPrefix + "   ");
			}
			tmp += "\n" + aPrefix + "]";
			return tmp;
		}

		public override void Serialize(System.IO.BinaryWriter aWriter) {
			aWriter.Write((byte)JSONBinaryTag.Array);
			aWriter.Write(m_List.Count);
			for (int i = 0; i < m_List.Count; i++) {
				m_List[i].Serialize(aWriter);
			}
		}
	}
	// End of JSONArray

	public class JSONClass : JSONNode, IEnumerable {
		private Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();

		public override JSONNode this[string aKey] {
			get {
				if (m_Dict.ContainsKey(aKey))
					return m_Dict[aKey];
				else
					return new JSONLazyCreator(this, aKey);
			}
			set {
				if (m_Dict.ContainsKey(aKey))
					m_Dict[aKey] = value;
				else
					m_Dict.Add(aKey, value);
			}
		}
		public override JSONNode this[int aIndex] {
			get {
				// Positional access uses ElementAt, which walks the dictionary on every call.
				if (aIndex < 0 || aIndex >= m_Dict.Count)
					return null;
				return m_Dict.ElementAt(aIndex).Value;
			}
			set {
				if (aIndex < 0 || aIndex >= m_Dict.Count)
					return;
				string key = m_Dict.ElementAt(aIndex).Key;
				m_Dict[key] = value;
			}
		}

		public override IEnumerable<string> Keys
		{
			get {
				foreach (var key in m_Dict.Keys)
					yield return key;
			}
		}

		public override int Count {
			get { return m_Dict.Count; }
		}


		public override void Add(string aKey, JSONNode aItem) {
			// A duplicate key replaces the existing value. A null or empty key gets a fresh GUID
			// key, so the item is still stored.
			if (!string.IsNullOrEmpty(aKey)) {
				if (m_Dict.ContainsKey(aKey))
					m_Dict[aKey] = aItem;
				else
					m_Dict.Add(aKey, aItem);
			} else
				m_Dict.Add(Guid.NewGuid().ToString(), aItem);
		}

		public override JSONNode Remove(string aKey) {
			if (!m_Dict.ContainsKey(aKey))
				return null;
			JSONNode tmp = m_Dict[aKey];
			m_Dict.Remove(aKey);
			return tmp;
		}

		public override JSONNode Remove(int aIndex) {
			if (aIndex < 0 || aIndex >= m_Dict.Count)
				return null;
			var item = m_Dict.ElementAt(aIndex);
			m_Dict.Remove(item.Key);
			return item.Value;
		}

		public override JSONNode Remove(JSONNode aNode) {
			try {
				// First throws when no value matches; the catch turns that into a null result.
				var item = m_Dict.Where(k => k.Value == aNode).First();
				m_Dict.Remove(item.Key);
				return aNode;
			} catch {
				return null;
			}
		}

		public override IEnumerable<JSONNode> Childs {
			get {
				foreach (KeyValuePair<string, JSONNode> N in m_Dict)
					yield return N.Value;
			}
		}
		public IEnumerator GetEnumerator() {
			foreach (KeyValuePair<string, JSONNode> N in m_Dict)
				yield return N;
		}

		public override string ToString() {
			string tmp = "{";
			foreach (KeyValuePair<string, JSONNode> N in m_Dict) {
				if (tmp.Length > 2)
					tmp += ", ";
				tmp += "\"" + JSONNode.Escape(N.Key)+ "\":" + N.Value.ToString();
			}
			tmp += "}";
			return tmp;
		}
		public override string ToString(string aPrefix) {
			string tmp = "{ ";
			foreach (KeyValuePair<string, JSONNode> N in m_Dict) {
				if (tmp.Length > 3)
					tmp += ", ";
				tmp += "\n" + aPrefix + "   ";
				tmp += "\"" + JSONNode.Escape(N.Key) + "\" : " + N.Value.ToString(aPrefix + "   ");
			}
			tmp += "\n" + aPrefix + "}";
			return tmp;
		}

		public override void Serialize(System.IO.BinaryWriter aWriter) {
			aWriter.Write((byte)JSONBinaryTag.Class);
			aWriter.Write(m_Dict.Count);
			foreach (string K in m_Dict.Keys) {
				// Each key string comes just before its node, following the tag and the count.
				aWriter.Write(K);
				m_Dict[K].Serialize(aWriter);
			}
		}
	}
}
