using System;
using System.Collections.Generic;

namespace ObtaTra {
	/// <remarks>
	/// JSONArray is an ordered collection of values. It extends the List class and can be used in the same way
	/// There are a number of methods added that will serialise data in a variaty of formats
	/// </remarks>
	public class JSONArray : List<object> {

		/// <summary>
		/// Private constructor that takes a JSONTokener
		/// </summary>
		/// <param name="readFrom">JSONTokener that will be used to create the JSONArray</param>
		JSONArray(JSONTokener readFrom)
		{
			// Only a top-level JSON array fills this list; any other parsed value (an object or a
			// scalar) leaves it empty without an error. The check is an exact type match, so a
			// subclass of JSONArray would also be ignored.
			object parsed = readFrom.nextValue();
			if(parsed.GetType()==typeof(JSONArray)) {
				foreach(var i in (JSONArray)parsed){
					this.Add(i);
				}
			}
		}
		/// <summary>
		/// Constructor that takes a string value of JSON data
		/// </summary>
		/// <param name="json">The JSON string</param>
		public JSONArray(string json)
			:this(new JSONTokener(json))
		{
		}

		/// <summary>
		/// Empty contructor.
		/// </summary>
		public JSONArray()
		{
		}

		/// <summary>
		/// Adds the value to the end of the list
		/// </summary>
		/// <param name="neoValue">Neo value.</param>
		public void addValue(object neoValue) {
			this.Add(neoValue);
		}

		/// <summary>
		/// Clears the JSON Array.
		/// </summary>
		public void clear() {
			this.Clear();
		}

		/// <summary>
		/// Gets the number of items in the object, the same as the count property
		/// </summary>
		/// <returns>The number of items in the array</returns>
		public int length() {
			return this.Count;
		}
		/// <summary>
		/// Gets an item by index and converts it to a string
		/// </summary>
		/// <returns>A string of the item in the index requested</returns>
		/// <param name="index">The requested index.</param>
		public string getString(int index) {
			// A negative index passes this check and the indexer throws
			// ArgumentOutOfRangeException; an index past the end returns null instead.
			if(index < this.Count) {
				object val = this[index];
				return val.ToString ();
			}
			return null;
		}

		/// <summary>
		/// Gets the float value of the index passed into the function.
		/// </summary>
		/// <returns>The float value of the index.</returns>
		/// <param name="index">The index to get the float value.</param>
		public float getFloat(int index) {
			if(index < this.Count) {
				object val = this[index];
				return (float)Convert.ToDouble(val.ToString());
			}
			throw new InvalidOperationException("Value for Index:" + index + " does not exists");
		}

		/// <summary>
		/// Gets the int value of the index passed into the function.
		/// </summary>
		/// <returns>The int value of the index.</returns>
		/// <param name="index">The index to get the int value.</param>
		public int getInt(int index) {
			if(index < this.Count) {
				object val = this[index];
				// Text with a fractional part, for example "2.5", throws a FormatException here
				// instead of being truncated.
				return Convert.ToInt32(val.ToString());
			}
			throw new InvalidOperationException("Value for Index:" + index + " does not exists");
		}

		/// <summary>
		/// Gets the JSON Object value of the index passed into the function.
		/// </summary>
		/// <returns>The JSON Object value of the index.</returns>
		/// <param name="index">The index to get the JSON Object value.</param>
		public JSONObject getJSONObject(int index) {
			if(index < this.Count) {
				object val = this[index];
				if(val is JSONObject) {
					return (JSONObject)val;
				} else if(val == null) {
					return null;
				} else {
					// A non-object entry is re-parsed from its text, so a string holding JSON
					// object text becomes a new JSONObject that is not stored back in the list.
					JSONObject obj = new JSONObject ( val.ToString() );
					if ( obj != null) {
						return obj;
					} else {
						throw new InvalidOperationException("Value for Index:" + index + "(" + val + ") can not be converted to JSONObject");
					}
				}
			}
			throw new InvalidOperationException("Value for Index:" + index + " does not exists");
		}

		/// <summary>
		/// Gets the JSON Array value of the index passed into the function.
		/// </summary>
		/// <returns>The JSON Array value of the index.</returns>
		/// <param name="index">The index to get the JSON Array value.</param>
		public JSONArray getJSONArray(int index) {
			if(index < this.Count) {
				object val = this[index];
				if(val is JSONArray) {
					return (JSONArray)val;
				} else if(val == null) {
					return null;
				} else {
					// As with objects, a string entry is re-parsed into a new, detached array.
					// Text that is not an array gives an empty array, not an error.
					JSONArray obj = new JSONArray ( val.ToString() );
					if ( obj != null) {
						return obj;
					} else {
						throw new InvalidOperationException("Value for Index:" + index + " can not be converted to JSONArray");
					}
				}
			}
			throw new InvalidOperationException("Value for Index:" + index + " does not exists");
		}

		/// <summary>
		/// Gets the number of items in the object, the same as the length() function
		/// </summary>
		/// <returns>The number of items in the array</returns>
		public int getCount() {
			return this.Count;
		}

		/// <summary>
		/// Determines whether the specified index is null.
		/// </summary>
		/// <returns><c>true</c> if the specified index is null; otherwise, <c>false</c>.</returns>
		/// <param name="index">The index to check</param>
		public bool isNull(int index) {
			if(index < this.Count){
				object val = this[index];
				return (val == null);
			}
			// An index past the end counts as null, so isNull is true both for a stored null and
			// for a missing entry.
			return true;
		}

		/// <summary>
		/// Converts the JSON data to string, usefull for debugging purposes.
		/// </summary>
		/// <returns>The JSON data as a string.</returns>
		public string convertToString() {
			System.Text.StringBuilder sb = new System.Text.StringBuilder ();
			
			sb.Append ( "[");
			
			bool first = true;
			foreach ( object obj in this ) {
				if (first == false ) {
					sb.Append ( "," );
				}
				if ( obj is JSONArray ) {
					JSONArray arr = (JSONArray)obj;
					sb.Append ( arr.ToString () );
				} else if ( obj is JSONObject ) {
					JSONObject o = (JSONObject)obj;
					sb.Append ( o.ToString () );
				} else if ( obj is string ) {
					sb.Append ( "\"" );
					sb.Append ( JSONObject.escape((string)obj) );
					sb.Append ( "\"" );
				} else if ( obj != null ) {
					// Booleans are lowered to JSON's true or false; numbers are written with a point.
					sb.Append ( obj is bool ? obj.ToString().ToLower() : Convert.ToString(obj, System.Globalization.CultureInfo.InvariantCulture) );
				} else {
					// One null entry makes the whole result null rather than writing a JSON null,
					// so callers must handle a null string here. Use isNull to find such entries
					// first.
					return null;
				}
				first = false;
			}
			
			sb.Append ( "]");
			
			return sb.ToString ();
		}

		/// <summary>
		/// Converts the JSON data to string, usefull for debugging purposes.
		/// </summary>
		/// <returns>The JSON data as a string.</returns>
		public override string ToString() {
			return convertToString ();
		}
	}
}
