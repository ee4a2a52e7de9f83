// Stand-in for the Unity engine: the player's frame loop, scenes and the engine's object lists.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
	public static class Player
	{
		/// <summary>
		/// Game time moves by this fixed amount on each Frame call, however much real time passes,
		/// so Time.deltaTime stays constant; in Unity it is the measured length of the frame.
		/// </summary>
		public static float Step = 1f / 30;
		public static bool Quit;
		public static Action<string> OnLog;
		public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
		public static string PersistentDataPath = Path.Combine(AppContext.BaseDirectory, "PersistentData");

		internal class Invocation { public MonoBehaviour owner; public string method; public float due; }

		internal static readonly List<GameObject> _objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> _coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> _invokes = new List<Invocation>();
		internal static float _time;
		internal static int _frameCount;
		internal static readonly HashSet<KeyCode> _keys = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> _keysNext = new HashSet<KeyCode>();
		static readonly ConcurrentQueue<Action> _posted = new ConcurrentQueue<Action>();
		static readonly List<KeyValuePair<Object, float>> _destroys = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
		static readonly Dictionary<int, string> _sceneNames = new Dictionary<int, string>();
		static string _pendingScene;
		static AsyncOperation _pendingOp;

		public static IEnumerable<GameObject> SceneObjects { get { return _objects.Where(g => g.transform.parent == null && !g._asset).ToArray(); } }

		public static void Post(Action a) { _posted.Enqueue(a); }

		// the app goes to the background (true) or comes back (false)
		public static void Pause(bool paused) { Message("OnApplicationPause", paused); }

		internal static void Message(string name, object arg)
		{
			foreach (MonoBehaviour mb in _behaviours.ToArray())
				if (mb._awoken && !mb._destroyed && mb._go.Live) Engine.Call(mb, name, arg, arg != null);
		}

		public static void PressKey(KeyCode k) { lock (_keysNext) _keysNext.Add(k); }

		public static void RegisterScene(int index, string name, Action build)
		{
			_sceneNames[index] = name;
			_scenes[name] = build;
		}

		internal static AsyncOperation LoadScene(string name)
		{
			if (name == null || !_scenes.ContainsKey(name))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				return null;
			}
			_pendingScene = name;
			return _pendingOp = new AsyncOperation();
		}

		internal static AsyncOperation LoadScene(int index) { _sceneNames.TryGetValue(index, out string name); return LoadScene(name ?? "#" + index); }

		public static void Frame()
		{
			lock (_keysNext) { _keys.UnionWith(_keysNext); _keysNext.Clear(); }
			for (int n = _posted.Count; n > 0 && _posted.TryDequeue(out Action a); n--) Guard(a);
			if (_pendingScene != null)
			{
				string name = _pendingScene;
				AsyncOperation op = _pendingOp;
				_pendingScene = null;
				foreach (GameObject g in SceneObjects) if (!g._keep) Engine.Destroy(g);
				Guard(_scenes[name]);
				op.isDone = true;
			}
			foreach (MonoBehaviour mb in _behaviours.ToArray())
				if (!mb._started && mb._awoken && mb.enabled && mb._go.Live) { mb._started = true; Engine.Call(mb, "Start"); }
			Each("Update");
			foreach (Invocation i in _invokes.ToArray())
			{
				if (i.due > _time || !i.owner._go.Live) continue;
				_invokes.Remove(i);
				Engine.Call(i.owner, i.method);
			}
			Coroutines(false);
			Each("LateUpdate");
			Coroutines(true);
			foreach (var d in _destroys.ToArray())
				if (d.Value <= _time) { _destroys.Remove(d); Engine.Destroy(d.Key); }
			_time += Step;
			_frameCount++;
			_keys.Clear();
		}

		static void Each(string message)
		{
			foreach (MonoBehaviour mb in _behaviours.ToArray())
				if (mb._started && mb.enabled && !mb._destroyed && mb._go.Live) Engine.Call(mb, message);
		}

		static void Coroutines(bool endOfFrame)
		{
			foreach (Coroutine c in _coroutines.ToArray())
				if (!c._done && c.Ready(endOfFrame)) c.Step();
			_coroutines.RemoveAll(c => c._done);
		}

		static void Guard(Action a)
		{
			try { a(); }
			catch (Exception e) { Debug.LogException(e); }
		}

		public static void Run(float seconds)
		{
			for (int n = (int)Math.Round(seconds / Step); n > 0; n--) Frame();
		}

		public static bool RunUntil(Func<bool> done, float realSeconds = 10)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(realSeconds);
			while (!done() && DateTime.UtcNow < end)
			{
				Frame();
				Thread.Sleep(1);
			}
			return done();
		}

		internal static void DestroyLater(Object obj, float t) { _destroys.Add(new KeyValuePair<Object, float>(obj, _time + t)); }
		internal static void DestroyNow(Object obj) { Engine.Destroy(obj); }

		public static void Reset()
		{
			foreach (GameObject g in _objects.Where(g => g.transform.parent == null).ToArray()) Engine.Destroy(g);
			_objects.Clear();
			_behaviours.Clear();
			_coroutines.Clear();
			_invokes.Clear();
			_destroys.Clear();
			while (_posted.TryDequeue(out _)) { }
			_scenes.Clear();
			_sceneNames.Clear();
			_pendingScene = null;
			lock (_keysNext) _keysNext.Clear();
			_keys.Clear();
			Resources.Clear();
			PlayerPrefs.Clear();
			_time = 0f;
			_frameCount = 0;
			Quit = false;
		}
	}
}
