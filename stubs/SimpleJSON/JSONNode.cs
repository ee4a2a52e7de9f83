// Replacement for the SimpleJSON library (old flavour: JSONNode/JSONClass/JSONArray/JSONData): the members the app calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }
    }

    /// <summary>
    /// Any JSON value. Reading a missing key or index gives JSONNode.Missing, which compares equal to
    /// null and reads as "", 0, false and no children.
    /// </summary>
    public class JSONNode
    {
        internal static readonly JSONNode Missing = new JSONNode();

        /// <summary>
        /// Assigning through a missing key is silently dropped in this stub, so node["a"]["b"] = x
        /// stores nothing when "a" is absent, unlike SimpleJSON, whose missing-key node adds itself
        /// to its parent on assignment.
        /// </summary>
        public virtual JSONNode this[string aKey] { get { return Missing; } set { } }
        public virtual JSONNode this[int aIndex] { get { return Missing; } set { } }
        public virtual string Value { get { return ""; } }
        public virtual int Count { get { return 0; } }
        public virtual IEnumerable<JSONNode> Childs { get { yield break; } }

        public virtual void Add(string aKey, JSONNode aItem) { }
        public void Add(JSONNode aItem) { Add("", aItem); }

        public int AsInt
        {
            get
            {
                int i;
                if (int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return i;
                double d = AsDouble;
                return d >= int.MinValue && d <= int.MaxValue ? (int)d : 0;
            }
        }

        public double AsDouble
        {
            get
            {
                double d;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0.0;
            }
        }

        public bool AsBool
        {
            get
            {
                string v = Value;
                // Only "true" in any case, or "1", reads as true here, unlike SimpleJSON, which
                // uses bool.TryParse and otherwise treats any non-empty value as true.
                return string.Equals(v, "true", StringComparison.OrdinalIgnoreCase) || v == "1";
            }
        }

        /// <summary>Null when this is not an array (a missing key included).</summary>
        public JSONArray AsArray { get { return this as JSONArray; } }

        /// <summary>JSON text; a missing node writes null.</summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        internal virtual void Write(StringBuilder sb) { sb.Append("null"); }

        internal static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        static bool IsNull(object o)
        {
            return o == null || ReferenceEquals(o, Missing);
        }

        public static bool operator ==(JSONNode a, object b)
        {
            if (IsNull(a) && IsNull(b)) return true;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == obj;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static implicit operator JSONNode(string s)
        {
            return new JSONData(s);
        }

        /// <summary>A missing node converts to null.</summary>
        public static implicit operator string(JSONNode d)
        {
            return d == null ? null : d.Value;
        }

        /// <summary>Empty or blank text gives the missing node; bad text throws FormatException.</summary>
        public static JSONNode Parse(string aJSON)
        {
            if (string.IsNullOrWhiteSpace(aJSON)) return Missing;
            Parser p = new Parser(aJSON);
            JSONNode node = p.ReadValue();
            p.SkipSpace();
            if (p.pos < aJSON.Length) throw p.Fail("text after the value");
            return node;
        }

        class Parser
        {
            readonly string s;
            internal int pos;

            internal Parser(string text) { s = text; }

            internal Exception Fail(string what)
            {
                return new FormatException("JSON Parse: " + what + " at " + pos);
            }

            internal void SkipSpace()
            {
                while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++;
            }

            char Next()
            {
                SkipSpace();
                if (pos >= s.Length) throw Fail("unexpected end");
                return s[pos];
            }

            void Expect(char c)
            {
                if (Next() != c) throw Fail("expected '" + c + "'");
                pos++;
            }

            internal JSONNode ReadValue()
            {
                char c = Next();
                if (c == '{')
                {
                    pos++;
                    JSONClass obj = new JSONClass();
                    if (Next() == '}') { pos++; return obj; }
                    while (true)
                    {
                        if (Next() != '"') throw Fail("expected a key");
                        string key = ReadString();
                        Expect(':');
                        obj.Add(key, ReadValue());
                        c = Next();
                        pos++;
                        if (c == '}') return obj;
                        if (c != ',') throw Fail("expected ',' or '}'");
                    }
                }
                if (c == '[')
                {
                    pos++;
                    JSONArray arr = new JSONArray();
                    if (Next() == ']') { pos++; return arr; }
                    while (true)
                    {
                        arr.Add(ReadValue());
                        c = Next();
                        pos++;
                        if (c == ']') return arr;
                        if (c != ',') throw Fail("expected ',' or ']'");
                    }
                }
                if (c == '"') return new JSONData(ReadString());
                int start = pos;
                while (pos < s.Length && (char.IsLetterOrDigit(s[pos]) || s[pos] == '-' || s[pos] == '+' || s[pos] == '.')) pos++;
                string word = s.Substring(start, pos - start);
                if (word == "null") return Missing;
                if (word == "true" || word == "false") return new JSONData(word, true);
                double d;
                if (word.Length == 0 || !(char.IsDigit(word[0]) || word[0] == '-')
                    || !double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                {
                    pos = start;
                    throw Fail("unexpected token");
                }
                return new JSONData(word, true);
            }

            string ReadString()
            {
                pos++;
                StringBuilder sb = new StringBuilder();
                while (true)
                {
                    if (pos >= s.Length) throw Fail("unterminated string");
                    char c = s[pos++];
                    if (c == '"') return sb.ToString();
                    if (c != '\\') { sb.Append(c); continue; }
                    if (pos >= s.Length) throw Fail("unterminated string");
                    c = s[pos++];
                    switch (c)
                    {
                        case '"': case '\\': case '/': sb.Append(c); break;
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'u':
                            int code;
                            if (pos + 4 > s.Length || !int.TryParse(s.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                                throw Fail("bad \\u escape");
                            sb.Append((char)code);
                            pos += 4;
                            break;
                        default: throw Fail("bad escape");
                    }
                }
            }
        }
    }

    /// <summary>A JSON object; keys keep their order, and adding an existing key replaces its value.</summary>
    public class JSONClass : JSONNode
    {
        readonly List<KeyValuePair<string, JSONNode>> _items = new List<KeyValuePair<string, JSONNode>>();

        int IndexOf(string aKey)
        {
            for (int i = 0; i < _items.Count; i++)
                if (_items[i].Key == aKey) return i;
            return -1;
        }

        public override JSONNode this[string aKey]
        {
            get { int i = IndexOf(aKey); return i < 0 ? Missing : _items[i].Value; }
            set { Add(aKey, value); }
        }

        public override JSONNode this[int aIndex]
        {
            get { return aIndex >= 0 && aIndex < _items.Count ? _items[aIndex].Value : Missing; }
            set { if (aIndex >= 0 && aIndex < _items.Count) _items[aIndex] = new KeyValuePair<string, JSONNode>(_items[aIndex].Key, value); }
        }

        public override int Count { get { return _items.Count; } }

        public override IEnumerable<JSONNode> Childs
        {
            get { foreach (var kv in _items) yield return kv.Value; }
        }

        public override void Add(string aKey, JSONNode aItem)
        {
            var kv = new KeyValuePair<string, JSONNode>(aKey, aItem ?? Missing);
            int i = IndexOf(aKey);
            if (i < 0) _items.Add(kv); else _items[i] = kv;
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('{');
            for (int i = 0; i < _items.Count; i++)
            {
                if (i > 0) sb.Append(',');
                WriteString(sb, _items[i].Key);
                sb.Append(':');
                _items[i].Value.Write(sb);
            }
            sb.Append('}');
        }
    }

    /// <summary>A JSON array; Add(key, node) ignores the key.</summary>
    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> _list = new List<JSONNode>();

        public override JSONNode this[int aIndex]
        {
            get { return aIndex >= 0 && aIndex < _list.Count ? _list[aIndex] : Missing; }
            set { if (aIndex >= 0 && aIndex < _list.Count) _list[aIndex] = value ?? Missing; else _list.Add(value ?? Missing); }
        }

        public override int Count { get { return _list.Count; } }

        public override IEnumerable<JSONNode> Childs { get { return _list; } }

        public IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        public override void Add(string aKey, JSONNode aItem)
        {
            _list.Add(aItem ?? Missing);
        }

        public JSONNode Remove(int aIndex)
        {
            if (aIndex < 0 || aIndex >= _list.Count) return null;
            JSONNode node = _list[aIndex];
            _list.RemoveAt(aIndex);
            return node;
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < _list.Count; i++)
            {
                if (i > 0) sb.Append(',');
                _list[i].Write(sb);
            }
            sb.Append(']');
        }
    }

    /// <summary>A string, number or bool, kept as its text; numbers and bools are written unquoted.</summary>
    public class JSONData : JSONNode
    {
        readonly string _data;
        readonly bool _bare;

        public JSONData(string aData) { _data = aData ?? ""; }
        public JSONData(int aData) : this(aData.ToString(CultureInfo.InvariantCulture), true) { }
        internal JSONData(string aData, bool bare) { _data = aData; _bare = bare; }

        public override string Value { get { return _data; } }

        internal override void Write(StringBuilder sb)
        {
            // Numbers and bools are written unquoted in this stub, unlike old SimpleJSON, which
            // quotes every JSONData value.
            if (_bare) sb.Append(_data); else WriteString(sb, _data);
        }
    }
}
