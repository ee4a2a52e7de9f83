// Stand-in for the Unity engine: WWW.EscapeURL and WWWForm (fields kept in order for BestHTTP).
using System.Collections.Generic;
using System.Web;

namespace UnityEngine
{
	public static class WWW
	{
		public static string EscapeURL(string s) { return HttpUtility.UrlEncode(s); }
	}

	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> Fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) { Fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
	}
}
