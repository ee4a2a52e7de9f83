using System;

namespace ObtaTra {
	/// <summary>
	/// The JSON Exception Class
	/// </summary>
	public class JSONException : Exception {
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ObtaTra.JSONException"/> class
		/// with a specified error message.
		/// </summary>
		public JSONException(string str)
			:base(str)
		{
		}
	}
}
