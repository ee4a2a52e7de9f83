// Stand-in for the Unity engine: which fields of a component Unity serializes (public or [SerializeField]).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	static class Serialized
	{
		static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();

		internal static FieldInfo[] Fields(Type type)
		{
			if (_fields.TryGetValue(type, out FieldInfo[] found)) return found;
			var list = new List<FieldInfo>();
			// Field types are not checked beyond delegates, so a public Dictionary field is
			// listed, though Unity does not serialize dictionaries.
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0
						&& !typeof(Delegate).IsAssignableFrom(f.FieldType))
						list.Add(f);
			return _fields[type] = list.ToArray();
		}

		internal static bool IsRef(Type t) { return t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t); }
	}
}
