using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;
using System.Threading;
using UnityEngine;

namespace MarketPlayer
{
	/// <summary>
	/// The Unity player's part: loads scene 0 and runs the frame loop in real time. It is the device's
	/// screen and touch as well: it prints the screen as text and reads typed lines from the console.
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			Scene0.Register();
			Application.LoadLevel(0);
			BlockingCollection<string> lines = new BlockingCollection<string>();
			new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.Add("quit"); }) { IsBackground = true }.Start();
			Stopwatch clock = Stopwatch.StartNew();
			long frames = 0;
			while (!UnityEngine.Player.Quit)
			{
				while (lines.TryTake(out string line))
					if (!Command(line.Trim())) return;
				UnityEngine.Player.Frame();
				frames++;
				int wait = (int)(frames * UnityEngine.Player.Step * 1000 - clock.ElapsedMilliseconds);
				if (wait > 0) Thread.Sleep(wait);
			}
		}

		/// <summary>Runs one typed line; false to stop.</summary>
		public static bool Command(string line)
		{
			string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) return true;
			GameObject go = words.Length > 1 ? Find(words[1]) : null;
			string rest = words.Length > 2 ? words[2] : "";
			string[] d = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			UIPopupList list = go != null ? go.GetComponent<UIPopupList>() : null;
			switch (words[0])
			{
				case "quit": return false;
				case "screen": Console.Write(Screen()); break;
				case "back": UnityEngine.Player.PressKey(KeyCode.Escape); break;
				case "tap" when go != null: go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver); break;
				case "type" when go != null && go.GetComponent<UIInput>() != null: go.GetComponent<UIInput>().value = rest; break;
				case "drag" when go != null && d.Length == 2 && float.TryParse(d[0], out float dx) && float.TryParse(d[1], out float dy):
					Drag(go, new Vector2(dx, dy)); break;
				// Choosing an entry of the open drop-down.
				case "choose" when list != null && list.items.Contains(rest): list.value = rest; break;
				default: Console.WriteLine("? screen | tap <path> | type <path> <text> | drag <path> <dx> <dy> | choose <path> <entry> | back | quit"); break;
			}
			return true;
		}

		/// <summary>
		/// A finger drawn across go over ten frames: go gets OnDrag each frame, and the UIScrollView it sits in
		/// (if any) is pressed, dragged and let go, as a UIDragScrollView on go passes it on.
		/// </summary>
		static void Drag(GameObject go, Vector2 delta)
		{
			UIScrollView view = go.GetComponentInParent<UIScrollView>();
			if (view != null) view.Press(true);
			for (int i = 0; i < 10; i++)
			{
				Vector2 step = new Vector2(delta.x / 10, delta.y / 10);
				go.SendMessage("OnDrag", step, SendMessageOptions.DontRequireReceiver);
				if (view != null) view.Drag(step);
				UnityEngine.Player.Frame();
			}
			if (view != null) view.Press(false);
		}

		/// <summary>The active object at path; a part "name#2" is the second active child so named.</summary>
		static GameObject Find(string path)
		{
			string[] parts = path.Split('/');
			int i = Array.FindIndex(parts, p => p.Contains('#'));
			if (i <= 0) return GameObject.Find(path);
			GameObject go = GameObject.Find(string.Join("/", parts, 0, i));
			for (; i < parts.Length && go != null; i++)
			{
				int hash = parts[i].LastIndexOf('#');
				if (hash < 0 || !int.TryParse(parts[i].Substring(hash + 1), out int n)) { hash = parts[i].Length; n = 1; }
				string name = parts[i].Substring(0, hash);
				Transform t = go.transform;
				go = null;
				for (int c = 0; c < t.childCount && go == null; c++)
					if (t.GetChild(c).gameObject.activeSelf && t.GetChild(c).name == name && --n == 0) go = t.GetChild(c).gameObject;
			}
			return go;
		}

		/// <summary>Each active object's path with its label text, toggle, input and drop-down state.</summary>
		public static string Screen()
		{
			StringBuilder sb = new StringBuilder();
			foreach (GameObject root in UnityEngine.Player.SceneObjects) Print(root.transform, root.name, sb);
			return sb.ToString();
		}

		static void Print(Transform t, string path, StringBuilder sb, bool hidden = false)
		{
			if (!t.gameObject.activeSelf) return;
			// A window that is not showing (off screen, or faded out) is not on the screen; a window opened inside it is.
			CWindow window = null;
			for (int i = 0; i < t.childCount && window == null; i++) window = t.GetChild(i).GetComponent<CWindow>();
			if (window != null) hidden = !window.IsShowing;
			// A widget or panel faded out to alpha 0 is not on the screen, nor is what it holds.
			UIRect rect = t.GetComponent<UIRect>();
			if (rect != null && rect.alpha == 0) hidden = true;
			UILabel label = t.GetComponent<UILabel>();
			UIToggle toggle = t.GetComponent<UIToggle>();
			UIInput input = t.GetComponent<UIInput>();
			UIPopupList list = t.GetComponent<UIPopupList>();
			if (hidden) { }
			else if (input != null) sb.AppendLine(path + " [input] " + input.value);
			else if (list != null) sb.AppendLine(path + " [list] " + list.value + " (" + string.Join(" | ", list.items) + ")");
			else if (toggle != null) sb.AppendLine(path + (toggle.value ? " [x]" : " [ ]"));
			else if (label != null && !string.IsNullOrEmpty(label.text)) sb.AppendLine(path + " \"" + label.text + "\"");
			else if (t.GetComponent<UIButton>() != null) sb.AppendLine(path + " [button]");
			// The second of two active children that share a name is name#2.
			for (int i = 0; i < t.childCount; i++)
			{
				Transform c = t.GetChild(i);
				int n = 1;
				for (int j = 0; j < i; j++) if (t.GetChild(j).gameObject.activeSelf && t.GetChild(j).name == c.name) n++;
				Print(c, path + "/" + c.name + (n > 1 ? "#" + n : ""), sb, hidden);
			}
		}
	}
}
