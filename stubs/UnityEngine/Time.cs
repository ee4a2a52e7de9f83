// Stand-in for the Unity engine: Time (game time advances Player.Step each frame).
namespace UnityEngine
{
	public static class Time
	{
		public static float time { get { return Player._time; } }
		public static float deltaTime { get { return Player.Step; } }
		public static float unscaledTime { get { return Player._time; } }
		public static float unscaledDeltaTime { get { return Player.Step; } }
		public static float realtimeSinceStartup { get { return Player._time; } }
		public static float timeScale = 1f;
		public static int frameCount { get { return Player._frameCount; } }
	}
}
