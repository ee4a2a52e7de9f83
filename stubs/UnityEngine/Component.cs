// Stand-in for the Unity engine: Component.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject _go;
		internal bool _awoken;

		public GameObject gameObject { get { return _go; } }
		public Transform transform { get { return _go.transform; } }
		public string tag { get { return _go.tag; } set { _go.tag = value; } }
		public override string name { get { return _go != null ? _go.name : base.name; } set { if (_go != null) _go.name = value; else base.name = value; } }

		/// <summary>
		/// A plain string comparison here, while Unity logs an error for a tag that is not defined.
		/// </summary>
		public bool CompareTag(string t) { return _go.tag == t; }

		public Component GetComponent(Type type) { return _go.GetComponent(type); }
		public T GetComponent<T>() { return _go.GetComponent<T>(); }
		public T[] GetComponents<T>() { return _go.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return _go.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return _go.GetComponentsInChildren<T>(); }
		public T GetComponentInParent<T>() { return _go.GetComponentInParent<T>(); }

		public void SendMessage(string methodName, object value) { _go.SendMessage(methodName, value); }
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
