// Stand-in for the Unity engine: Time (game time advances Player.Step each frame).
namespace UnityEngine
{
	public static class Time
	{
		public static float time { get { return Player._time; } }
		public static float deltaTime { get { return Player.Step; } }
		public static int frameCount { get { return Player._frameCount; } }
	}
}
