// Stand-in for the Unity engine: MonoBehaviour (coroutines and Invoke run by the Player loop).
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool _started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!_go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(this, routine);
			Player._coroutines.Add(c);
			c.Step();
			return c;
		}

		public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in Player._coroutines) if (c._owner == this && c._root == routine) c._done = true; }
		public void StopCoroutine(Coroutine routine) { if (routine != null && routine._owner == this) routine._done = true; }

		public void Invoke(string methodName, float time) { Player._invokes.Add(new Player.Invocation { owner = this, method = methodName, due = Time.time + time }); }
	}
}
