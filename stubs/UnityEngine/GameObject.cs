// Stand-in for the Unity engine: GameObject.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		internal bool _activeSelf = true, _asset, _keep;

		/// <summary>
		/// Any string can be assigned here, while Unity's tag setter throws for a tag that is not
		/// defined in the project.
		/// </summary>
		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			Engine.Add(this, typeof(Transform), -1);
			Player._objects.Add(this);
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get { return (Transform)_components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return _activeSelf; } }
		public bool activeInHierarchy { get { return _activeSelf && (transform._parent == null || transform._parent.gameObject.activeInHierarchy); } }
		internal bool InScene { get { return !transform.root.gameObject._asset; } }
		internal bool Live { get { return !_destroyed && activeInHierarchy && InScene; } }

		public void SetActive(bool value)
		{
			if (value == _activeSelf) return;
			bool was = Live;
			_activeSelf = value;
			Engine.Activation(this, was);
		}

		public Component AddComponent(Type componentType) { return Engine.Add(this, componentType, 0); }
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type) { return _components.FirstOrDefault(c => type.IsInstanceOfType(c)); }
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component[] GetComponents(Type type) { return _components.Where(c => type.IsInstanceOfType(c)).ToArray(); }
		public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }

		public Component GetComponentInChildren(Type type, bool includeInactive) { return InChildren(type, includeInactive).FirstOrDefault(); }
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return InChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }

		public Component GetComponentInParent(Type type) { return InParents(type).FirstOrDefault(); }
		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

		IEnumerable<Component> InChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) yield break;
			foreach (Component c in GetComponents(type)) yield return c;
			foreach (Transform child in transform._children.ToArray())
				foreach (Component c in child.gameObject.InChildren(type, includeInactive)) yield return c;
		}

		IEnumerable<Component> InParents(Type type)
		{
			for (Transform t = transform; t != null; t = t._parent)
				if (t.gameObject.activeInHierarchy)
					foreach (Component c in t.gameObject.GetComponents(type)) yield return c;
		}

		public void SendMessage(string methodName) { Engine.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { Engine.Send(this, methodName, value, true, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { Engine.Send(this, methodName, null, false, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { Engine.Send(this, methodName, value, true, options); }

		static IEnumerable<GameObject> Active { get { return Player._objects.ToArray().Where(g => g.activeInHierarchy && g.InScene); } }

		public static GameObject Find(string name)
		{
			if (name.IndexOf('/') < 0) return Active.FirstOrDefault(g => g.name == name);
			bool rooted = name.StartsWith("/");
			string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
			foreach (GameObject g in Active)
			{
				if (g.name != parts[0] || (rooted && g.transform._parent != null)) continue;
				Transform t = parts.Length > 1 ? g.transform.Find(parts[1]) : g.transform;
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}

		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
		/// <summary>
		/// A tag that is not defined gives null here, unlike Unity, which throws an exception for
		/// it.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) { return Active.FirstOrDefault(g => g.tag == tag); }
	}
}
