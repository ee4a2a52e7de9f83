// Stand-in for the Unity engine: QualitySettings (nothing is rendered).
namespace UnityEngine
{
	public static class QualitySettings
	{
		public static int vSyncCount = 1;

		public static void SetQualityLevel(int index) { }
	}
}
