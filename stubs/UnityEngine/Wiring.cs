// Stand-in for the Unity engine: the references a scene or prefab would hold, found by field name.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	static class Wiring
	{
		const int MaxDepth = 2;

		// skip: the fields a view sets itself (null there stays null)
		internal static void Wire(Component c, int depth, ICollection<string> skip = null)
		{
			foreach (FieldInfo f in Serialized.Fields(c.GetType()))
			{
				if (skip != null && skip.Contains(f.Name)) continue;
				object v = f.GetValue(c);
				if (v != null && !(v is Object o && !o)) continue;
				Type t = f.FieldType;
				if (Serialized.IsRef(t)) f.SetValue(c, Find(c, f.Name, t, depth));
				else if (t.IsArray && t.GetArrayRank() == 1 && Serialized.IsRef(t.GetElementType())) f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Serialized.IsRef(t.GetGenericArguments()[0])) f.SetValue(c, Activator.CreateInstance(t));
			}
		}

		/// <summary>
		/// A null reference field gets an object of that name, found below the owner or made as its
		/// child, up to MaxDepth; Unity leaves unassigned references null.
		/// </summary>
		static Object Find(Component owner, string name, Type type, int depth)
		{
			GameObject go = Descendant(owner.transform, name);
			if (go == null)
			{
				if (depth >= MaxDepth || (type != typeof(GameObject) && type.IsAbstract)) return null;
				go = new GameObject(name);
				go.layer = owner.gameObject.layer;
				go.transform.SetParent(owner.transform, false);
			}
			if (type == typeof(GameObject)) return go;
			Component c = go.GetComponent(type);
			if (c == null && !type.IsAbstract && depth < MaxDepth) c = Engine.Add(go, type, depth + 1);
			return c;
		}

		// breadth first, below t
		static GameObject Descendant(Transform t, string name)
		{
			var queue = new Queue<Transform>(t._children);
			while (queue.Count > 0)
			{
				Transform x = queue.Dequeue();
				if (x.name == name) return x.gameObject;
				foreach (Transform ch in x._children) queue.Enqueue(ch);
			}
			return null;
		}
	}
}
