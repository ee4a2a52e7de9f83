/*
 * A string-keyed dictionary that holds parsed JSON values and writes itself back out as JSON text.
 * The string constructor hands the text to JSONTokener and copies the entries of the top-level
 * object it returns. The typed getters read an entry back by converting its ToString() text.
 * ToString calls convertToString, which walks the keys, reaches nested JSONObject and JSONArray
 * values through their own ToString, and escapes keys and strings with escape. NULLOBJ is a shared
 * sentinel that is written as the JSON literal null, while a C# null value stops serialization.
 */
using System.Collections;
using System.Collections.Generic;
using System;

namespace ObtaTra
{

    public class JSONObject : Dictionary<string, object>
    {
        /// <summary>
        /// Sentinel type behind the single NULLOBJ instance. Equals reports true for that instance
        /// or for null, but a plain == null test against it compares references and is false. Its
        /// ToString text "null" is what convertToString writes for it.
        /// </summary>
        private class JSONNull
        {
            public override bool Equals(object o)
            {
                return o == this || o == null;
            }

            public override string ToString()
            {
                return "null";
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        public static readonly System.Object NULLOBJ = new JSONNull();

        public JSONObject()
            : base()
        {

        }

        /// <summary>
        /// Copies the given dictionary's entries into a new JSONObject; the values are the same
        /// references, not deep copies.
        /// </summary>
        public JSONObject(Dictionary<string, object> dictionary)
            : base(dictionary)
        {

        }

        /// <summary>
        /// Reads one value with the tokener and keeps its entries only when that value's runtime
        /// type is exactly JSONObject. Any other top-level value, such as an array, leaves this
        /// object empty without raising an error.
        /// </summary>
        private JSONObject(JSONTokener readFrom) : this()
        {
            System.Object parsed = readFrom.nextValue();
            if (parsed.GetType() == typeof(JSONObject))
            {
                foreach (KeyValuePair<string, object> kvp in (JSONObject)parsed)
                {
                    this.Add(kvp.Key, kvp.Value);
                }
            }
        }

        public JSONObject(string json)
            : this(new JSONTokener(json))
        {
        }

        /// <summary>
        /// Replaces any existing entry for key and returns the value it held, or null when the key
        /// was new, so a duplicate key never throws as Add would. For example, put("a", 2) after
        /// put("a", 1) returns 1.
        /// </summary>
        public Object put(string key, Object neoValue)
        {
            System.Object oldValue = null;

            if (ContainsKey(key))
            {
                oldValue = this[key];
                Remove(key);
            }
            this.Add(key, neoValue);

            return oldValue;
        }

        /// <summary>
        /// Returns null for a missing key; a key that is present but holds null reaches ToString
        /// and throws NullReferenceException.
        /// </summary>
        public string getString(string key)
        {
            if (ContainsKey(key))
            {
                object value = this[key];
                return value.ToString();
            }
            return null;
        }

        public float getFloat(string key)
        {
            if (ContainsKey(key))
            {
                object value = this[key];
                return (float)Convert.ToDouble(value.ToString());
            }
            else
                throw new System.InvalidOperationException("Value for Key:" + key + " does not exists");
        }

        /// <summary>
        /// Goes through the value's text, so only whole-number text converts: a stored 42 gives 42,
        /// but a stored 4.2 gives "4.2" and Convert.ToInt32 throws FormatException.
        /// </summary>
        public int getInt(string key)
        {
            if (ContainsKey(key))
            {
                object value = this[key];
                return Convert.ToInt32(value.ToString());
            }
            else
                throw new System.InvalidOperationException("Value for Key:" + key + " does not exists");
        }

        public double getDouble(string key)
        {
            if (ContainsKey(key))
            {
                object value = this[key];
                return Convert.ToDouble(value.ToString());
            }
            else
                throw new System.InvalidOperationException("Value for Key:" + key + " does not exists");
        }

        /// <summary>
        /// Convert.ToBoolean accepts only "True" or "False" text in any letter case, so a stored
        /// bool converts, while a stored 1 or "yes" throws FormatException.
        /// </summary>
        public bool getBool(string key)
        {
            if (ContainsKey(key))
            {
                object value = this[key];
                return Convert.ToBoolean(value.ToString());
            }
            else
                throw new System.InvalidOperationException("Value for Key:" + key + " does not exists");
        }

        /**
        * Returns a JSONObject which containsthe given key-value.
        * If they key doesn't exist returns null.
        * Requires the key-value be a valid JSON Object.
        * @Param key a key string whose value will be retrieved
        */
        public JSONObject getJSONObject(string key)
        {
            if (ContainsKey(key))
            {
                object value = this[key];
                if (value is JSONObject)
                {
                    return (JSONObject)value;
                }
                else if (value == null)
                {
                    return null;
                }
                else
                {
                    // Any other value is turned into text and parsed again, so a string holding
                    // JSON yields a new JSONObject on each call, and edits to that object are not
                    // stored back under key.
                    JSONObject v = new JSONObject(value.ToString());
                    if (v != null)
                    {
                        return v;
                    }
                    else
                        throw new System.InvalidOperationException("Value for Key:" + key + " can not be converted to JSONObject");
                }
            }
            return null;
        }

        /**
        * Returns a JSONArray which containsthe given key-value.
        * If they key doesn't exist returns null.
        * Requires the key-value be a valid JSON Array.
        * @Param key a key string whose value will be retrieved
        */
        public JSONArray getJSONArray(string key)
        {
            if (ContainsKey(key))
            {
                object value = this[key];
                if (value is JSONArray)
                {
                    return (JSONArray)value;
                }
                else if (value == null)
                {
                    return null;
                }
                else
                {
                    // As in getJSONObject, a non-array value is parsed again from its text into a
                    // new JSONArray on each call.
                    JSONArray v = new JSONArray(value.ToString());
                    if (v != null)
                    {
                        return v;
                    }
                    else
                        throw new System.InvalidOperationException("Value for Key:" + key + " can not be converted to JSONArray");
                }
            }
            return null;
        }

        public System.Collections.ArrayList getKeySet()
        {
            return new System.Collections.ArrayList(base.Keys);
        }

        /**
        * Returns whether or not given key-value exists in dictionary or not.
        * @Param key a key string whose value will be retrieved
        */
        public bool has(string key)
        {
            return ContainsKey(key);
        }

        public int getCount()
        {
            return Count;
        }

        /// <summary>
        /// Returns true both for a missing key and for a stored C# null; a stored NULLOBJ is a real
        /// object, so it gives false.
        /// </summary>
        public bool isNull(string key)
        {
            if (ContainsKey(key))
            {
                System.Object value = this[key];
                return value == null;
            }
            return true;
        }

		/// <summary>
		/// Writes a comma before every entry after the first, in the dictionary's enumeration
		/// order. The type checks must keep their order: JSONObject is itself an IDictionary, so it
		/// has to be tested before the IDictionary branch.
		/// </summary>
		public string convertToString()
        {
            System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
            strBuilder.Append("{");

            bool firstTime = true;

			foreach (string key in Keys)
			{
				if (!firstTime) {
					strBuilder.Append (",");
				}

				System.Object value = this [key];

				strBuilder.Append("\"");
                strBuilder.Append(escape(key));
                strBuilder.Append("\":");

                if (value is JSONArray)
                {
                    JSONArray JA = getJSONArray(key);
                    strBuilder.Append(JA.ToString());
                }
                else if (value is JSONObject)
                {
                    JSONObject JS = getJSONObject(key);
                    strBuilder.Append(JS.ToString());
                }
                else if (value is System.Collections.IDictionary)
                {
                    JSONObject JS = new JSONObject(this[key] as Dictionary<string, object>);
                    strBuilder.Append(JS.ToString());
                }
                else if (value is string)
                {
                    strBuilder.Append("\"");
                    strBuilder.Append(escape(value.ToString()));
                    strBuilder.Append("\"");
                }
                else if (value is Boolean)
                {
                    // Convert.ToString(true) gives "True", so lowering it yields the JSON literal
                    // true.
                    strBuilder.Append(Convert.ToString(value).ToLower());
                }
                else if (value != null)
                {
                    // Numbers are formatted with the invariant culture, so 1.5 is always written
                    // as 1.5 and never as 1,5. NULLOBJ also lands here and writes its ToString
                    // text, null.
                    strBuilder.Append(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                }
                else if (value == null)
                {
                    // A C# null value makes the whole call return null after logging, not partial
                    // text; a JSON null is written only through NULLOBJ.
                    UnityEngine.Debug.Log((value is string) + " NULL CASE " + value);
                    return null;
                }

                firstTime = false;
            }

            strBuilder.Append("}");
            return strBuilder.ToString();
        }

        public override string ToString()
        {
            return convertToString();
        }

        /// <summary>
        /// A quote, backslash or control character in a key or string, escaped as JSON writes it.
        /// </summary>
        internal static string escape(string s)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (char c in s)
            {
                if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                else if (c < ' ') sb.AppendFormat("\\u{0:x4}", (int)c);
                else sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes null values as empty strings, so the instance convertToString never meets a null
        /// and never returns null for this input.
        /// </summary>
        public static string convertToString(Dictionary<string, string> dic)
        {
            JSONObject json = new JSONObject();

            foreach (KeyValuePair<string, string> kv in dic)
            {
                if (kv.Value == null)
                {
                    json[kv.Key] = string.Empty;
                }
                else
                {
                    json[kv.Key] = kv.Value;
                }
            }

            return json.ToString();
        }



    }

}
