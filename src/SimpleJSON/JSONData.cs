using System.Globalization;
using System.IO;
namespace SimpleJSON {
	/// <summary>
	/// A single value, kept as its text; numbers and bools are written in invariant form.
	/// </summary>
	public class JSONData : JSONNode {
		private string m_Data;
		public override string Value {
			get { return m_Data; }
			set { m_Data = value; }
		}
		public JSONData(string aData) {
			m_Data = aData;
		}
		public JSONData(float aData) {
			AsFloat = aData;
		}
		public JSONData(double aData) {
			AsDouble = aData;
		}
		public JSONData(bool aData) {
			AsBool = aData;
		}
		public JSONData(int aData) {
			AsInt = aData;
		}

		public override string ToString() {
			return "\"" + Escape(m_Data) + "\"";
		}
		public override string ToString(string aPrefix) {
			return ToString();
		}
		public override void Serialize(BinaryWriter aWriter) {
			aWriter.Write((byte)JSONBinaryTag.Value);
			aWriter.Write(m_Data ?? "");
		}
	}
}
