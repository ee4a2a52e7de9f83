// Stand-in for the Unity engine: prefabs, built from the view JSON files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	static class Views
	{
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly JsonDocumentOptions Options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
		static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

		internal static bool IsView(byte[] json)
		{
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json, Options))
					return doc.RootElement.ValueKind == JsonValueKind.Object && doc.RootElement.TryGetProperty("components", out _);
			}
			catch (JsonException) { return false; }
		}

		// objects and components first (no messages: the prefab is an asset), then values, then the wiring of null fields
		internal static GameObject Build(byte[] json)
		{
			using (JsonDocument doc = JsonDocument.Parse(json, Options))
			{
				var values = new List<KeyValuePair<Component, JsonElement>>();
				GameObject root = Node(doc.RootElement, null, values);
				foreach (var v in values) Set(v.Key, v.Value, root);
				// Reference fields that the view does not name and that are still null get objects
				// from Wiring, found or made by field name; a Unity prefab leaves unassigned
				// references null.
				foreach (GameObject g in Engine.Subtree(root, false).ToList())
					foreach (Component c in g._components.ToArray())
						Wiring.Wire(c, 0, values.Where(v => v.Key == c).SelectMany(v => v.Value.EnumerateObject()).Select(p => p.Name).ToList());
				return root;
			}
		}

		static GameObject Node(JsonElement e, Transform parent, List<KeyValuePair<Component, JsonElement>> values)
		{
			var go = new GameObject(e.TryGetProperty("name", out JsonElement n) ? n.GetString() : "GameObject");
			if (parent == null) go._asset = true;
			else go.transform.SetParent(parent, false);
			if (e.TryGetProperty("active", out JsonElement a)) go._activeSelf = a.GetBoolean();
			if (e.TryGetProperty("tag", out JsonElement t)) go.tag = t.GetString();
			if (e.TryGetProperty("layer", out JsonElement l)) go.layer = l.GetInt32();
			if (e.TryGetProperty("components", out JsonElement comps))
				foreach (JsonProperty p in comps.EnumerateObject())
				{
					Type type = TypeByName(p.Name);
					if (type == null) { Debug.LogError("View '" + go.name + "': no component type " + p.Name); continue; }
					Component c = go._components.FirstOrDefault(x => x.GetType() == type) ?? Engine.Add(go, type, -1);
					if (c != null) values.Add(new KeyValuePair<Component, JsonElement>(c, p.Value));
				}
			if (e.TryGetProperty("children", out JsonElement children))
				foreach (JsonElement ch in children.EnumerateArray()) Node(ch, go.transform, values);
			return go;
		}

		internal static Type TypeByName(string name)
		{
			if (_types.TryGetValue(name, out Type found) && found != null) return found;
			IEnumerable<Type> types = AppDomain.CurrentDomain.GetAssemblies().SelectMany(asm =>
			{
				try { return asm.GetTypes(); }
				catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null); }
			}).Where(x => typeof(Component).IsAssignableFrom(x)).ToList();
			found = types.FirstOrDefault(x => x.FullName == name) ?? types.FirstOrDefault(x => x.Name == name);
			return _types[name] = found;
		}

		/// <summary>
		/// Any instance field, serialized or not, or any writable property, is set by name, and
		/// setters run; Unity's prefab data restores only serialized fields and calls no setters.
		/// </summary>
		static void Set(Component c, JsonElement values, GameObject root)
		{
			foreach (JsonProperty p in values.EnumerateObject())
			{
				FieldInfo f = null;
				PropertyInfo prop = null;
				for (Type t = c.GetType(); t != null && f == null && prop == null; t = t.BaseType)
				{
					f = t.GetField(p.Name, All);
					if (f == null) prop = t.GetProperty(p.Name, All);
					if (prop != null && !prop.CanWrite) prop = null;
				}
				Type type = f != null ? f.FieldType : prop != null ? prop.PropertyType : null;
				if (type == null) { Debug.LogError("View '" + root.name + "': " + c.GetType().Name + " has no field " + p.Name); continue; }
				try
				{
					object v = Value(p.Value, type, root);
					if (f != null) f.SetValue(c, v); else prop.SetValue(c, v);
				}
				catch (Exception e) { Debug.LogError("View '" + root.name + "': " + c.GetType().Name + "." + p.Name + ": " + e.Message); }
			}
		}

		static object Value(JsonElement v, Type type, GameObject root)
		{
			switch (v.ValueKind)
			{
				case JsonValueKind.Null: return null;
				case JsonValueKind.True:
				case JsonValueKind.False: return v.GetBoolean();
				case JsonValueKind.String:
					if (type.IsEnum) return Enum.Parse(type, v.GetString(), true);
					return Convert.ChangeType(v.GetString(), type, CultureInfo.InvariantCulture);
				case JsonValueKind.Number:
					if (type.IsEnum) return Enum.ToObject(type, v.GetInt64());
					return Convert.ChangeType(v.GetDouble(), type, CultureInfo.InvariantCulture);
				case JsonValueKind.Array:
					Type elem = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
					var items = v.EnumerateArray().Select(x => Value(x, elem, root)).ToList();
					if (type.IsArray)
					{
						Array arr = Array.CreateInstance(elem, items.Count);
						for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
						return arr;
					}
					var list = (IList)Activator.CreateInstance(type);
					foreach (object x in items) list.Add(x);
					return list;
			}
			if (v.TryGetProperty("ref", out JsonElement r))
			{
				GameObject go = At(root, r.GetString());
				return type == typeof(GameObject) ? go : (object)go.GetComponent(type);
			}
			string method = v.GetProperty("method").GetString();
			GameObject at = At(root, v.TryGetProperty("target", out JsonElement tp) ? tp.GetString() : "");
			MonoBehaviour target = at.GetComponents<MonoBehaviour>().FirstOrDefault(mb => HasMethod(mb.GetType(), method));
			if (target == null) throw new ArgumentException("no script on '" + at.name + "' has a method " + method);
			return Activator.CreateInstance(type, target, method);
		}

		static GameObject At(GameObject root, string path)
		{
			if (string.IsNullOrEmpty(path)) return root;
			Transform t = root.transform.Find(path);
			if (t == null) throw new ArgumentException("no object at '" + path + "'");
			return t.gameObject;
		}

		static bool HasMethod(Type type, string name)
		{
			for (Type t = type; t != null; t = t.BaseType) if (t.GetMethods(All).Any(m => m.Name == name)) return true;
			return false;
		}
	}
}
