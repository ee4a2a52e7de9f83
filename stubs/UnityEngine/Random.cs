// Stand-in for the Unity engine: Random.
namespace UnityEngine
{
	public static class Random
	{
		static readonly System.Random _rng = new System.Random();

		public static int Range(int min, int max) { lock (_rng) return max <= min ? min : _rng.Next(min, max); }
		/// <summary>
		/// NextDouble stays below 1, so max itself is never returned here, while Unity's float
		/// Range can return max.
		/// </summary>
		public static float Range(float min, float max) { lock (_rng) return min + (float)_rng.NextDouble() * (max - min); }
		public static float value { get { return Range(0f, 1f); } }
	}
}
