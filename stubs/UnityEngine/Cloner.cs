// Stand-in for the Unity engine: Instantiate, a deep copy of a hierarchy with its serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	static class Cloner
	{
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly MethodInfo _memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		internal static Object Clone(Object original, Transform parent)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			// Other objects get a shallow memberwise copy here, whereas Unity copies them through
			// serialization, so lists and nested objects are not duplicated.
			if (src == null) return (Object)_memberwise.Invoke(original, null);
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject copy = Tree(src, map, null);
			foreach (var pair in map.ToArray())
				if (pair.Key is Component c && !(c is Transform))
				{
					var d = (Component)pair.Value;
					if (c is Behaviour b) ((Behaviour)d)._enabled = b._enabled;
					foreach (FieldInfo f in Serialized.Fields(c.GetType())) f.SetValue(d, Value(f.GetValue(c), map, 0));
				}
			copy.name = src.name + "(Clone)";
			if (parent != null) copy.transform.SetParent(parent, false);
			copy._asset = false;
			Engine.Activation(copy, false);
			return (Object)map[original];
		}

		// the copy is kept out of the scene (an asset) until its fields are set
		static GameObject Tree(GameObject src, Dictionary<object, object> map, Transform parent)
		{
			var g = new GameObject(src.name);
			if (parent == null) g._asset = true;
			else g.transform.SetParent(parent, false);
			g._activeSelf = src._activeSelf;
			g.tag = src.tag;
			g.layer = src.layer;
			map[src] = g;
			Transform st = src.transform, gt = g.transform;
			map[st] = gt;
			gt.localPosition = st.localPosition;
			gt.localRotation = st.localRotation;
			gt.localScale = st.localScale;
			foreach (Component c in src._components.Skip(1).ToArray()) map[c] = Engine.Create(g, c.GetType());
			foreach (Transform ch in st._children.ToArray()) Tree(ch.gameObject, map, gt);
			return g;
		}

		static object Value(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null || v is string) return v;
			if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
			Type t = v.GetType();
			if (t.IsValueType) return v;
			// Single-target delegates are retargeted onto the copy, although Unity's serializer
			// does not copy delegates.
			if (v is Delegate d)
				return d.Target != null && map.TryGetValue(d.Target, out object target) && d.GetInvocationList().Length == 1
					? Delegate.CreateDelegate(t, target, d.Method) : d;
			if (v is Array a)
			{
				Array n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(Value(a.GetValue(i), map, depth), i);
				return n;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var n = (IList)Activator.CreateInstance(t);
				foreach (object x in (IList)v) n.Add(Value(x, map, depth));
				return n;
			}
			// Nested objects are copied only three levels deep, with all their writable fields,
			// whereas Unity copies serialized fields only.
			if (depth < 3 && !(t.Namespace ?? "").StartsWith("System") && ((t.Attributes & TypeAttributes.Serializable) != 0 || HasTarget(t)))
			{
				object n = _memberwise.Invoke(v, null);
				for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
					foreach (FieldInfo f in b.GetFields(All)) if (!f.IsInitOnly) f.SetValue(n, Value(f.GetValue(v), map, depth + 1));
				return n;
			}
			return v;
		}

		// holds a MonoBehaviour target (EventDelegate-like)
		static bool HasTarget(Type t)
		{
			for (Type b = t; b != null; b = b.BaseType)
				if (b.GetFields(All).Any(f => (f.Name == "mTarget" || f.Name == "target") && typeof(Object).IsAssignableFrom(f.FieldType))) return true;
			return false;
		}
	}
}
