// Stand-in for the Unity engine: QualitySettings (nothing is rendered; the values are kept).
namespace UnityEngine
{
	public static class QualitySettings
	{
		public static int vSyncCount = 1;
		static int _level;

		public static int GetQualityLevel() { return _level; }
		public static void SetQualityLevel(int index) { _level = index; }
	}
}
