/*
 * Parses JSON text by recursive descent, with _pos as the single cursor into _text that every
 * method advances. nextValue looks at the first non-blank character: a quote goes to nextString,
 * braces and brackets loop over their members and call nextValue again for each one, and anything
 * else is read as a bare word up to the next delimiter. nextClean skips whitespace and consumes
 * one character, so a caller that only peeked steps _pos back. Errors are built by syntaxError
 * from the cursor position.
 */
using System;
using System.Globalization;
using System.Text;

namespace ObtaTra {
	/// <summary>
	/// Reads JSON text into JSONObject, JSONArray, string, int/long/double, bool or JSONObject.NULLOBJ.
	/// Bad text throws a JSONException.
	/// </summary>
	public class JSONTokener {
		private readonly string _text;
		/// <summary>
		/// Index of the next unread character; it only moves back by one, after an empty-object or
		/// empty-array check.
		/// </summary>
		private int _pos;

		public JSONTokener(string s)
		{
			// Null text is read as empty, so the first nextValue throws "Unexpected end of text".
			_text = s ?? string.Empty;
		}

		/// <summary>
		/// Reads the next value; nested objects and arrays are read whole.
		/// </summary>
		public object nextValue() {
			char c = nextClean();
			switch (c) {
			case '"':
				return nextString();
			case '{':
				JSONObject obj = new JSONObject();
				if (nextClean() == '}')
					return obj;
				// The character read to test for '}' belongs to the first member, so stepping back
				// lets the loop read it again.
				_pos--;
				while (true) {
					if (nextClean() != '"')
						throw syntaxError("A key must be a string");
					string key = nextString();
					if (nextClean() != ':')
						throw syntaxError("Expected ':' after a key");
					obj.put(key, nextValue());
					c = nextClean();
					if (c == '}')
						return obj;
					if (c != ',')
						throw syntaxError("Expected ',' or '}'");
				}
			case '[':
				JSONArray arr = new JSONArray();
				if (nextClean() == ']')
					return arr;
				_pos--;
				while (true) {
					arr.addValue(nextValue());
					c = nextClean();
					if (c == ']')
						return arr;
					if (c != ',')
						throw syntaxError("Expected ',' or ']'");
				}
			}

			// nextClean already consumed the word's first character, so the word starts one
			// position back.
			int start = _pos - 1;
			while (_pos < _text.Length && "{}[],:\" \t\r\n".IndexOf(_text[_pos]) < 0)
				_pos++;
			string word = _text.Substring(start, _pos - start);
			if (word == "null")
				return JSONObject.NULLOBJ;
			if (word == "true")
				return true;
			if (word == "false")
				return false;
			if (word.Length > 0 && (char.IsDigit(word[0]) || word[0] == '-')) {
				int i;
				long l;
				double d;
				// The narrowest type is tried first: "42" is an int, "3000000000" overflows int
				// and becomes a long, and "1.5" fails both and becomes a double. A word such as
				// "1x" fails all three and throws.
				if (int.TryParse(word, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out i))
					return i;
				if (long.TryParse(word, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out l))
					return l;
				if (double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
					return d;
			}
			throw syntaxError("Unexpected token '" + word + "'");
		}

		private char nextClean() {
			while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
				_pos++;
			if (_pos >= _text.Length)
				throw syntaxError("Unexpected end of text");
			return _text[_pos++];
		}

		private string nextString() {
			StringBuilder sb = new StringBuilder();
			while (true) {
				if (_pos >= _text.Length)
					throw syntaxError("Unterminated string");
				char c = _text[_pos++];
				if (c == '"')
					return sb.ToString();
				if (c != '\\') {
					sb.Append(c);
					continue;
				}
				if (_pos >= _text.Length)
					throw syntaxError("Unterminated string");
				c = _text[_pos++];
				switch (c) {
				case 'b': sb.Append('\b'); break;
				case 't': sb.Append('\t'); break;
				case 'n': sb.Append('\n'); break;
				case 'f': sb.Append('\f'); break;
				case 'r': sb.Append('\r'); break;
				case '"':
				case '\\':
				case '/': sb.Append(c); break;
				case 'u':
					int code;
					if (_pos + 4 > _text.Length || !int.TryParse(_text.Substring(_pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
						throw syntaxError("Bad \\u escape");
					sb.Append((char)code);
					_pos += 4;
					break;
				default:
					throw syntaxError("Bad escape");
				}
			}
		}

		private JSONException syntaxError(string message) {
			// The position is usually just past the offending character, because it was read
			// before the check failed.
			return new JSONException(message + " at character " + _pos);
		}
	}
}
