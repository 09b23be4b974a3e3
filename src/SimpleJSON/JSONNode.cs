/*
 * Base JSON node whose defaults make missing members read as empty text, 0 or false. It converts
 * values between text and numbers in invariant culture and treats lazy placeholders as null in
 * equality. It also escapes text for output and parses JSON text recursively. Parse passes one
 * position by ref through ParseValue, which dispatches on the first character to objects, arrays,
 * strings or bare tokens; after the top value only whitespace may remain.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
namespace SimpleJSON {
	/// <summary>
	/// Base of every node. Containers override the indexers and Add/Remove; values keep their text
	/// and convert it on demand.
	/// </summary>
	public class JSONNode {
		/// <summary>
		/// Plain nodes have no children: reads give null and writes are ignored until a container
		/// overrides them.
		/// </summary>
		public virtual JSONNode this[int aIndex] { get { return null; } set { } }
		public virtual JSONNode this[string aKey] { get { return null; } set { } }
		public virtual string Value { get { return ""; } set { } }
		public virtual int Count { get { return 0; } }

		public virtual void Add(string aKey, JSONNode aItem) {
		}
		public virtual void Add(JSONNode aItem) {
			// Forwards with an empty key, so a container that overrides only the keyed Add gets
			// both.
			Add("", aItem);
		}
		public virtual JSONNode Remove(string aKey) { return null; }
		public virtual JSONNode Remove(int aIndex) { return null; }
		public virtual JSONNode Remove(JSONNode aNode) { return aNode; }

		public virtual IEnumerable<JSONNode> Childs { get { yield break; } }
		public virtual IEnumerable<string> Keys { get { yield break; } }

		public override string ToString() {
			return "JSONNode";
		}
		public virtual string ToString(string aPrefix) {
			return ToString();
		}
		public virtual void Serialize(BinaryWriter aWriter) {
		}

		/// <summary>
		/// Text that is not a number reads as 0.
		/// </summary>
		public virtual int AsInt {
			// Integer text first; otherwise the double value truncated toward zero, e.g. "3.9"
			// gives 3 and "-2.5" gives -2, and non-numeric text gives 0.
			get {
				int v;
				if (int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v))
					return v;
				return (int)AsDouble;
			}
			set { Value = value.ToString(CultureInfo.InvariantCulture); }
		}
		public virtual float AsFloat {
			get { return (float)AsDouble; }
			// The "R" format writes text that parses back to the same value.
			set { Value = value.ToString("R", CultureInfo.InvariantCulture); }
		}
		public virtual double AsDouble {
			get {
				double v;
				// Only invariant-culture numbers parse: "1.5" reads as 1.5, but "1,5" reads as 0
				// because thousands separators are not allowed.
				if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
					return v;
				return 0.0;
			}
			set { Value = value.ToString("R", CultureInfo.InvariantCulture); }
		}
		/// <summary>
		/// "true"/"false" in any case, or a number that is not 0; anything else is false.
		/// </summary>
		public virtual bool AsBool {
			get {
				bool v;
				// bool.TryParse ignores case and surrounding whitespace; failing that, "2" is
				// true, "0" is false and "yes" is false.
				if (bool.TryParse(Value, out v))
					return v;
				return AsDouble != 0.0;
			}
			set { Value = value ? "true" : "false"; }
		}
		/// <summary>
		/// Null unless the node is an array; JSONLazyCreator overrides this to create one.
		/// </summary>
		public virtual JSONArray AsArray { get { return this as JSONArray; } }
		public virtual JSONClass AsObject { get { return this as JSONClass; } }

		public static implicit operator JSONNode(string s) {
			return new JSONData(s);
		}
		/// <summary>
		/// A null node converts to a null string, not "".
		/// </summary>
		public static implicit operator string(JSONNode d) {
			return (d == null) ? null : d.Value;
		}

		/// <summary>
		/// A lazy placeholder equals null; against a string the text is compared; other nodes
		/// compare by reference.
		/// </summary>
		public static bool operator ==(JSONNode a, object b) {
			// E.g. a lazy placeholder == null is true but == "" is false; a JSONData holding "a"
			// equals "a"; two JSONData with equal text but distinct objects are not equal.
			bool aNull = ReferenceEquals(a, null) || a is JSONLazyCreator;
			string s = b as string;
			if (s != null)
				return !aNull && a.Value == s;
			bool bNull = ReferenceEquals(b, null) || b is JSONLazyCreator;
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(JSONNode a, object b) {
			return !(a == b);
		}
		public override bool Equals(object obj) {
			return this == obj;
		}
		public override int GetHashCode() {
			return base.GetHashCode();
		}

		internal static string Escape(string aText) {
			if (aText == null)
				return "";
			StringBuilder sb = new StringBuilder();
			foreach (char c in aText) {
				switch (c) {
					case '\\': sb.Append("\\\\"); break;
					case '\"': sb.Append("\\\""); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					default:
						if (c < ' ')
							sb.Append("\\u").Append(((int)c).ToString("x4"));
						else
							sb.Append(c);
						break;
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Reads one JSON text. Numbers, true, false and null become JSONData holding their text.
		/// </summary>
		public static JSONNode Parse(string aJSON) {
			// E.g. "1 2" throws at position 2, because text remains after the first value.
			int pos = 0;
			JSONNode result = ParseValue(aJSON, ref pos);
			SkipSpace(aJSON, ref pos);
			if (pos < aJSON.Length)
				throw new FormatException("JSON Parse: unexpected text at " + pos);
			return result;
		}

		private static void SkipSpace(string s, ref int pos) {
			while (pos < s.Length && char.IsWhiteSpace(s[pos]))
				pos++;
		}

		private static JSONNode ParseValue(string s, ref int pos) {
			SkipSpace(s, ref pos);
			if (pos >= s.Length)
				throw new FormatException("JSON Parse: unexpected end");
			char c = s[pos];
			if (c == '{') {
				JSONClass obj = new JSONClass();
				pos++;
				SkipSpace(s, ref pos);
				// An empty object returns at once. A trailing comma, as in {"a":1,}, throws,
				// because the value after it is an empty bare token.
				if (pos < s.Length && s[pos] == '}') { pos++; return obj; }
				while (true) {
					SkipSpace(s, ref pos);
					// a member without a key is added as JSONClass.Add does with an empty key
					string key = string.Empty;
					if (pos < s.Length && s[pos] == '\"') {
						key = ParseString(s, ref pos);
						SkipSpace(s, ref pos);
						Expect(s, ref pos, ':');
					}
					obj.Add(key, ParseValue(s, ref pos));
					SkipSpace(s, ref pos);
					if (pos < s.Length && s[pos] == ',') { pos++; continue; }
					Expect(s, ref pos, '}');
					return obj;
				}
			}
			if (c == '[') {
				JSONArray arr = new JSONArray();
				pos++;
				SkipSpace(s, ref pos);
				if (pos < s.Length && s[pos] == ']') { pos++; return arr; }
				while (true) {
					// As with objects, [1,] throws on the empty token after the comma.
					arr.Add(ParseValue(s, ref pos));
					SkipSpace(s, ref pos);
					if (pos < s.Length && s[pos] == ',') { pos++; continue; }
					Expect(s, ref pos, ']');
					return arr;
				}
			}
			if (c == '\"')
				return new JSONData(ParseString(s, ref pos));
			int start = pos;
			// Only space, tab, CR, LF and the four delimiters end a token; e.g. "12]" yields "12".
			while (pos < s.Length && ",:]} \t\r\n".IndexOf(s[pos]) < 0)
				pos++;
			string token = s.Substring(start, pos - start);
			double d;
			// Numbers are kept as their text, so "1e3" stays "1e3" until AsInt or AsDouble
			// converts it. null becomes a JSONData holding "null", which does not compare equal to
			// null.
			if (token != "true" && token != "false" && token != "null" &&
				!double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
				throw new FormatException("JSON Parse: bad token '" + token + "' at " + start);
			return new JSONData(token);
		}

		private static void Expect(string s, ref int pos, char c) {
			if (pos >= s.Length || s[pos] != c)
				throw new FormatException("JSON Parse: '" + c + "' expected at " + pos);
			pos++;
		}

		/// <summary>
		/// Enters with pos on the opening quote and returns with pos just past the closing one. An
		/// unknown escape keeps its character, e.g. \/ gives /, and a backslash at the very end
		/// leaves the loop and throws as unterminated.
		/// </summary>
		private static string ParseString(string s, ref int pos) {
			StringBuilder sb = new StringBuilder();
			pos++;
			while (pos < s.Length) {
				char c = s[pos++];
				if (c == '\"')
					return sb.ToString();
				if (c != '\\') {
					sb.Append(c);
					continue;
				}
				if (pos >= s.Length)
					break;
				char e = s[pos++];
				switch (e) {
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					case 't': sb.Append('\t'); break;
					case 'b': sb.Append('\b'); break;
					case 'f': sb.Append('\f'); break;
					case 'u':
						sb.Append((char)int.Parse(s.Substring(pos, 4), NumberStyles.HexNumber));
						pos += 4;
						break;
					default: sb.Append(e); break;
				}
			}
			throw new FormatException("JSON Parse: unterminated string");
		}
	}
}
