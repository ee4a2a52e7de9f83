using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Market.Tests
{
	/// <summary>
	/// One run of the app as the device runs it: the game server stand-in on a copy of its sample data,
	/// scene 0 built by the player, and the frame loop stepped by the test.
	/// </summary>
	public sealed class App : IDisposable
	{
		/// <summary>The port the settings point at.</summary>
		public static readonly int Port = int.Parse(Regex.Match(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources/Config/KO_KR/Context.json")), @"127\.0\.0\.1:(\d+)").Groups[1].Value);

		/// <summary>The app's static fields as a new process has them; each run starts from these.</summary>
		static readonly KeyValuePair<FieldInfo, object>[] Statics = typeof(SInitialization).Assembly.GetTypes()
			.Where(t => !t.IsGenericTypeDefinition)
			.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			.Where(f => !f.IsInitOnly && !f.IsLiteral)
			.Select(f => new KeyValuePair<FieldInfo, object>(f, f.GetValue(null))).ToArray();

		public readonly string Dir = Path.Combine(Path.GetTempPath(), "market-test-" + Guid.NewGuid().ToString("N"));
		public readonly GameServer.Server Server;
		/// <summary>Every log line of this run: web pages the SDK opens, OpenURL, analytics, exceptions.</summary>
		public readonly System.Collections.Generic.List<string> Log = new System.Collections.Generic.List<string>();

		public App()
		{
			string from = Path.Combine(AppContext.BaseDirectory, "data");
			foreach (string file in Directory.GetFiles(from, "*", System.IO.SearchOption.AllDirectories))
			{
				string to = Path.Combine(Dir, "data", Path.GetRelativePath(from, file));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				if (file.EndsWith(".json")) File.WriteAllText(to, File.ReadAllText(file).Replace("127.0.0.1:18650", "127.0.0.1:" + Port));
				else File.Copy(file, to);
			}
			Server = new GameServer.Server(Path.Combine(Dir, "data"), Port);
			Server.Start();
			UnityEngine.Player.Reset();
			UnityEngine.Player.OnLog += OnLog;
			foreach (KeyValuePair<FieldInfo, object> f in Statics) f.Key.SetValue(null, f.Value);
			DataStructs.Clear();
			UnityEngine.Player.PersistentDataPath = Path.Combine(Dir, "persist");
			MarketPlayer.Scene0.Register();
			Application.LoadLevel(0);
		}

		/// <summary>Sets the server's reply for a path (relative to the data folder, without ".json").</summary>
		public void Reply(string path, string json)
		{
			string file = Path.Combine(Dir, "data", path + ".json");
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, json.Replace('\'', '"'));
		}

		/// <summary>Removes the server's reply for a path (as Reply names it), so it answers 404.</summary>
		public void NoReply(string path) { File.Delete(Path.Combine(Dir, "data", path + ".json")); }

		/// <summary>Steps frames until done holds (an object it looks for may not be there yet), or fails.</summary>
		public void Until(Func<bool> done, string what)
		{
			if (!UnityEngine.Player.RunUntil(() => { try { return done(); } catch (Exception) { return false; } }, 20) && !done())
				lock (Log) Assert.Fail("timed out waiting for " + what + "; the log's end:\n" + string.Join("\n", Log.Skip(Math.Max(0, Log.Count - 15))));
		}

		public void Run(float seconds) { UnityEngine.Player.Run(seconds); }

		/// <summary>The active scene object at path ("StaticUI/..."), or below one found by name.</summary>
		public GameObject Find(string path)
		{
			GameObject go = GameObject.Find(path);
			Assert.True(go != null, "no object " + path);
			return go;
		}

		public T Find<T>(string path) where T : Component { return Find(path).GetComponent<T>(); }

		/// <summary>The text of the label at path.</summary>
		public string Text(string path) { return Find<UILabel>(path).text; }

		/// <summary>The text of the label at child below c.</summary>
		public static string Label(Component c, string child) { return c.transform.Find(child).GetComponent<UILabel>().text; }

		/// <summary>The toast's current text.</summary>
		public string ToastText() { return Find<UILabel>("StaticUI/Toast/Label").text; }

		/// <summary>The path of the open window's root with a trailing "/", or null.</summary>
		public static string Win(UIDS id) { CWindow w = CWindow.Get(id); return w == null ? null : PathOf(w.transform.parent) + "/"; }

		static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }

		/// <summary>The back key, then a second of frames.</summary>
		public void Back()
		{
			UnityEngine.Player.PressKey(KeyCode.Escape);
			Run(1f);
		}

		/// <summary>The OnClick a touch sends, then a few frames.</summary>
		public void Tap(string path) { Tap(Find(path)); }

		public void Tap(GameObject go)
		{
			go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			Run(0.5f);
		}

		public void Type(string path, string text) { Find<UIInput>(path).value = text; }

		/// <summary>The open alert's message, or null.</summary>
		public string Alert()
		{
			CAlret a = UnityEngine.Object.FindObjectOfType(typeof(CAlret)) as CAlret;
			return a ? a.transform.Find("_lbMessage")?.GetComponent<UILabel>()?.text : null;
		}

		/// <summary>Runs the start sequence to the main screen, taking the resource update when offered.</summary>
		public void Start(bool toMain = true)
		{
			Run(0.2f);
			Until(() => Alert() != null || Main() != null, "the update alert");
			if (Main() == null) Tap("StaticUI/Alret_TwoButton(Clone)/btnPositive");
			if (!toMain) return;
			Until(() => Main() != null && Main().IsShowing, "the main window");
			Run(1.5f);
		}

		public CWindow Main() { return CWindow.Get(UIDS.Main); }

		/// <summary>Signs in from the side menu's login button with an id and password.</summary>
		public void SignIn(string id = "tester", string password = "secret")
		{
			Tap("StaticUI/SideMenu/_CharacterInfo/_btnLogin");
			Type("StaticUI/Login(Clone)/_iptID", id);
			Type("StaticUI/Login(Clone)/_iptPassWord", password);
			Tap("StaticUI/Login(Clone)/btnLogin");
			Until(() => Account.IsLogin() && DataStructs.Get<object>(BestHTTP.RequestTag.LOGIN) != null, "the sign-in");
			Run(1f);
		}

		void OnLog(string line) { lock (Log) Log.Add(line); }

		/// <summary>Whether a log line contains text.</summary>
		public bool Logged(string text) { lock (Log) return Log.Exists(l => l.Contains(text)); }

		public void Dispose()
		{
			UnityEngine.Player.OnLog -= OnLog;
			try { UnityEngine.Player.Reset(); }
			finally
			{
				Server.Dispose();
				try { Directory.Delete(Dir, true); } catch (IOException) { }
			}
		}
	}
}
