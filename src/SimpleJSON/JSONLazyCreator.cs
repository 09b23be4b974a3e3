namespace SimpleJSON {
	/// <summary>
	/// Stands for a member that is not there: it equals null and reads as 0, false or "", and the
	/// first write (or AsArray/AsObject) creates the container and attaches it to the parent.
	/// </summary>
	public class JSONLazyCreator : JSONNode {
		private JSONNode m_Node = null;
		private string m_Key = null;
		private JSONNode m_Created = null;

		public JSONLazyCreator(JSONNode aNode) {
			m_Node = aNode;
			m_Key = null;
		}
		public JSONLazyCreator(JSONNode aNode, string aKey) {
			m_Node = aNode;
			m_Key = aKey;
		}

		private T Set<T>(T aVal) where T : JSONNode {
			if (m_Created is T)
				return (T)m_Created;
			if (m_Key == null)
				m_Node.Add(aVal);
			else
				m_Node.Add(m_Key, aVal);
			m_Created = aVal;
			return aVal;
		}

		public override JSONNode this[int aIndex] {
			get { return new JSONLazyCreator(this); }
			set { Set(new JSONArray()).Add(value); }
		}
		public override JSONNode this[string aKey] {
			get { return new JSONLazyCreator(this, aKey); }
			set { Set(new JSONClass()).Add(aKey, value); }
		}
		public override void Add(JSONNode aItem) {
			Set(new JSONArray()).Add(aItem);
		}
		public override void Add(string aKey, JSONNode aItem) {
			Set(new JSONClass()).Add(aKey, aItem);
		}
		public override string Value {
			get { return ""; }
			set { Set(new JSONData(value)); }
		}
		public override JSONArray AsArray {
			get { return Set(new JSONArray()); }
		}
		public override JSONClass AsObject {
			get { return Set(new JSONClass()); }
		}
		public override string ToString() {
			return "";
		}
	}
}
