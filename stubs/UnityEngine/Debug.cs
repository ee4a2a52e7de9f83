// Stand-in for the Unity engine: Debug (the console log; a development build).
using System;

namespace UnityEngine
{
	public static class Debug
	{
		static readonly object _lock = new object();

		/// <summary>
		/// Always true here, while Unity returns true only in the editor or in development builds.
		/// </summary>
		public static bool isDebugBuild { get { return true; } }

		static void Write(string prefix, object message)
		{
			string line = prefix + (message == null ? "Null" : message.ToString());
			Action<string> onLog;
			lock (_lock)
			{
				Console.Out.WriteLine(line);
				onLog = Player.OnLog;
			}
			if (onLog != null) onLog(line);
		}

		public static void Log(object message) { Write("[Log] ", message); }
		public static void LogFormat(string format, params object[] args) { Write("[Log] ", string.Format(format, args)); }
		public static void LogWarning(object message) { Write("[Warning] ", message); }
		public static void LogError(object message) { Write("[Error] ", message); }
		public static void LogException(Exception exception) { Write("[Exception] ", exception); }
	}
}
