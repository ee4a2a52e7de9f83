// Stand-in for the Unity engine: TextAsset (a file's text and bytes).
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] _bytes;

		public TextAsset() : this(new byte[0]) { }
		internal TextAsset(byte[] bytes) { _bytes = bytes; }

		public byte[] bytes { get { return _bytes; } }
		public string text { get { return new UTF8Encoding(false).GetString(_bytes).TrimStart('\uFEFF'); } }
		public override string ToString() { return text; }
	}
}
