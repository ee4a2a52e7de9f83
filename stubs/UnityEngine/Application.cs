// Stand-in for the Unity engine: Application (an Android device; scenes come from Player.RegisterScene).
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isMobilePlatform { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static string version { get { return "1.0.0"; } }
		public static string dataPath { get { return AppContext.BaseDirectory; } }
		public static bool runInBackground;
		public static int targetFrameRate = -1;

		public static string persistentDataPath
		{
			get
			{
				Directory.CreateDirectory(Player.PersistentDataPath);
				return Player.PersistentDataPath;
			}
		}

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			Player.Message("OnApplicationQuit", null);
			PlayerPrefs.Save();
			Player.Quit = true;
		}

		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

		public static void LoadLevel(string name) { Player.LoadScene(name); }
		public static void LoadLevel(int index) { Player.LoadScene(index); }
		public static AsyncOperation LoadLevelAsync(string name) { return Player.LoadScene(name); }
		public static AsyncOperation LoadLevelAsync(int index) { return Player.LoadScene(index); }
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13
	}
}
