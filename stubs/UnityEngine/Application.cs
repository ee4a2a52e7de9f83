// Stand-in for the Unity engine: Application (an Android device; scenes come from Player.RegisterScene).
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		/// <summary>
		/// Always Android in this stub, whereas Unity reports the platform the player runs on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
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
		public static AsyncOperation LoadLevelAsync(int index) { return Player.LoadScene(index); }
	}

	public enum RuntimePlatform
	{
		IPhonePlayer = 8, Android = 11
	}
}
