// Stand-in for the Unity engine: Input (no device; keys come from Player.PressKey).
namespace UnityEngine
{
	public static class Input
	{
		public static bool GetKeyUp(KeyCode key) { return Player._keys.Contains(key); }
	}

	public enum KeyCode
	{
		Escape = 27
	}
}
