// Stand-in for the Unity engine: PlayerPrefs, kept in PlayerPrefs.json under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> Int { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> Float { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> String { get; set; } = new Dictionary<string, string>();
		}

		static Store _store;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Store Prefs
		{
			get
			{
				if (_store == null)
					_store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();
				return _store;
			}
		}

		internal static void Clear() { _store = null; }

		static void Remove(string key)
		{
			Prefs.Int.Remove(key);
			Prefs.Float.Remove(key);
			Prefs.String.Remove(key);
		}

		public static void SetInt(string key, int value) { Remove(key); Prefs.Int[key] = value; }
		public static void SetFloat(string key, float value) { Remove(key); Prefs.Float[key] = value; }
		public static void SetString(string key, string value) { Remove(key); Prefs.String[key] = value; }
		public static int GetInt(string key, int defaultValue = 0) { return Prefs.Int.TryGetValue(key, out int v) ? v : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { return Prefs.Float.TryGetValue(key, out float v) ? v : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Prefs.String.TryGetValue(key, out string v) ? v : defaultValue; }
		public static void DeleteAll() { _store = new Store(); }
		/// <summary>
		/// Only this call writes the file, while Unity also writes the prefs to disk when the
		/// application quits.
		/// </summary>
		public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs)); }
	}

	public class PlayerPrefsException : Exception { }
}
