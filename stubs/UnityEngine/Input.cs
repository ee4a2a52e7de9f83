// Stand-in for the Unity engine: Input (no device; keys come from Player.PressKey).
namespace UnityEngine
{
	public static class Input
	{
		public static bool GetKeyUp(KeyCode key) { return Player._keys.Contains(key); }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Home = 278, End = 279, Menu = 319
	}
}
