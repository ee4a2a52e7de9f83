// Stand-in for the Unity engine: Resources, loaded from the files under Player.ResourcesPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();

		internal static void Clear()
		{
			foreach (Object o in _cache.Values) Engine.Destroy(o);
			_cache.Clear();
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type systemTypeInstance)
		{
			string dir = Path.Combine(Player.ResourcesPath, Path.GetDirectoryName(path) ?? "");
			string name = Path.GetFileName(path);
			if (!Directory.Exists(dir)) return null;
			string file = Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal)
				.FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
			if (file == null) return null;
			// Asking for TextAsset always yields the file's raw bytes, even for a file that
			// otherwise loads as a GameObject, and caches them under a key of their own, so one
			// file can come back both ways.
			bool text = systemTypeInstance == typeof(TextAsset);
			string key = (text ? "T:" : "A:") + Path.GetFullPath(file);
			if (!_cache.TryGetValue(key, out Object asset) || !asset)
			{
				byte[] bytes = File.ReadAllBytes(file);
				asset = !text && file.EndsWith(".json", StringComparison.OrdinalIgnoreCase) && Views.IsView(bytes) ? Views.Build(bytes) : new TextAsset(bytes);
				asset.name = Path.GetFileNameWithoutExtension(file);
				_cache[key] = asset;
			}
			if (asset is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance)) return go.GetComponent(systemTypeInstance);
			return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
		}

		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
		public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }

		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			string dir = Path.Combine(Player.ResourcesPath, path);
			if (!Directory.Exists(dir)) return new Object[0];
			return Directory.GetFiles(dir, "*", System.IO.SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
				.Select(f => Path.ChangeExtension(Path.GetRelativePath(Player.ResourcesPath, f), null))
				.Distinct().Select(p => Load(p, systemTypeInstance)).Where(o => o != null).ToArray();
		}
	}
}
