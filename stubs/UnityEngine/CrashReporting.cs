// Stand-in for the Unity engine: Unity's crash reporting service (logs its start).
namespace UnityEngine.CrashLog
{
	public static class CrashReporting
	{
		public static void Init(string cloudProjectId, string releaseVersion = "", string customerId = "")
		{
			Debug.Log("CrashReporting.Init " + cloudProjectId + " " + releaseVersion + " " + customerId);
		}
	}
}
