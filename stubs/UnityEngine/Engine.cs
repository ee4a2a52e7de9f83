// Stand-in for the Unity engine: the native side (adding components, activation and destroy messages, SendMessage by name).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	static class Engine
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<(Type, string), MethodInfo[]> _methods = new Dictionary<(Type, string), MethodInfo[]>();

		// wireDepth: -1 no wiring (views wire later), else the wiring depth for placeholders
		internal static Component Add(GameObject go, Type type, int wireDepth)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("AddComponent: '" + type + "' is not a component type");
				return null;
			}
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (r.m_Type0 != null && go.GetComponent(r.m_Type0) == null) Add(go, r.m_Type0, wireDepth);
			Component c = Create(go, type);
			if (wireDepth >= 0) Wiring.Wire(c, wireDepth);
			if (go.Live) Wake(c);
			return c;
		}

		// a new component on go, constructed with its gameObject already set; no messages
		internal static Component Create(GameObject go, Type type)
		{
			var c = (Component)RuntimeHelpers.GetUninitializedObject(type);
			c._go = go;
			type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null).Invoke(c, null);
			go._components.Add(c);
			if (c is MonoBehaviour mb) Player._behaviours.Add(mb);
			return c;
		}

		static void Wake(Component c)
		{
			if (!(c is MonoBehaviour mb) || c._destroyed) return;
			if (!mb._awoken) { mb._awoken = true; Call(mb, "Awake"); }
			if (mb.enabled && mb._go.Live && !mb._destroyed) Call(mb, "OnEnable");
		}

		// called after activeSelf or the parent changed; wasLive = the object was live before
		internal static void Activation(GameObject go, bool wasLive)
		{
			bool live = go.Live;
			if (live == wasLive) return;
			foreach (GameObject g in Subtree(go, true).ToList())
			{
				if (live) { foreach (Component c in g._components.ToArray()) if (g.Live) Wake(c); }
				else Sleep(g);
			}
		}

		static void Sleep(GameObject g)
		{
			foreach (Component c in g._components.ToArray())
			{
				if (!(c is MonoBehaviour mb)) continue;
				foreach (Coroutine co in Player._coroutines) if (co._owner == mb) co._done = true;
				if (mb._awoken && mb.enabled) Call(mb, "OnDisable");
			}
		}

		// the object and its descendants; onlyActive: skip inactive children (and below)
		internal static IEnumerable<GameObject> Subtree(GameObject go, bool onlyActive)
		{
			yield return go;
			foreach (Transform t in go.transform._children.ToArray())
				if (!onlyActive || t.gameObject._activeSelf)
					foreach (GameObject g in Subtree(t.gameObject, onlyActive)) yield return g;
		}

		internal static void Destroy(Object obj)
		{
			if (!Object.Alive(obj)) return;
			if (obj is GameObject go)
			{
				if (go.Live) foreach (GameObject g in Subtree(go, true).ToList()) Sleep(g);
				List<GameObject> all = Subtree(go, false).ToList();
				foreach (GameObject g in all)
					foreach (Component c in g._components.ToArray())
						if (c is MonoBehaviour mb && mb._awoken && !mb._destroyed) Call(mb, "OnDestroy");
				Transform p = go.transform._parent;
				if (p != null) p._children.Remove(go.transform);
				foreach (GameObject g in all)
				{
					foreach (Component c in g._components) Gone(c);
					g._destroyed = true;
					Player._objects.Remove(g);
				}
			}
			else if (obj is Transform) Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
			else if (obj is Component c)
			{
				if (c is MonoBehaviour mb && mb._awoken)
				{
					if (mb.enabled && mb._go.Live) Call(mb, "OnDisable");
					Call(mb, "OnDestroy");
				}
				c._go._components.Remove(c);
				Gone(c);
			}
			else obj._destroyed = true;
		}

		static void Gone(Component c)
		{
			c._destroyed = true;
			if (!(c is MonoBehaviour mb)) return;
			Player._behaviours.Remove(mb);
			Player._invokes.RemoveAll(i => i.owner == mb);
			foreach (Coroutine co in Player._coroutines) if (co._owner == mb) co._done = true;
		}

		static MethodInfo[] Methods(Type type, string name)
		{
			if (_methods.TryGetValue((type, name), out MethodInfo[] found)) return found;
			var list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				list.AddRange(t.GetMethods(Flags).Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition));
			return _methods[(type, name)] = list.ToArray();
		}

		// calls the message on one component; false if it has no such method
		internal static bool Call(Component c, string name, object arg = null, bool hasArg = false)
		{
			MethodInfo[] ms = Methods(c.GetType(), name);
			MethodInfo m = null;
			if (hasArg) m = ms.FirstOrDefault(x => x.GetParameters().Length == 1 && Accepts(x.GetParameters()[0].ParameterType, arg));
			if (m == null) m = ms.FirstOrDefault(x => x.GetParameters().Length == 0);
			if (m == null) return false;
			try
			{
				object r = m.Invoke(c, m.GetParameters().Length == 1 ? new[] { arg } : null);
				if (r is IEnumerator e && c is MonoBehaviour mb && Object.Alive(mb)) mb.StartCoroutine(e);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			return true;
		}

		static bool Accepts(Type p, object arg) { return arg == null ? !p.IsValueType || Nullable.GetUnderlyingType(p) != null : p.IsInstanceOfType(arg); }

		internal static void Send(GameObject go, string name, object arg, bool hasArg, SendMessageOptions options)
		{
			bool found = false;
			if (go.activeInHierarchy)
				foreach (Component c in go._components.ToArray())
					if (c is MonoBehaviour && !c._destroyed) found |= Call(c, name, arg, hasArg);
			if (!found && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver! (" + go.name + ")");
		}
	}
}
