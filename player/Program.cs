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
			GameObject go = words.Length > 1 ? GameObject.Find(words[1]) : null;
			switch (words[0])
			{
				case "quit": return false;
				case "screen": Console.Write(Screen()); break;
				case "back": UnityEngine.Player.PressKey(KeyCode.Escape); break;
				case "tap" when go != null: go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver); break;
				case "type" when go != null && go.GetComponent<UIInput>() != null:
					go.GetComponent<UIInput>().value = words.Length > 2 ? words[2] : ""; break;
				default: Console.WriteLine("? screen | tap <path> | type <path> <text> | back | quit"); break;
			}
			return true;
		}

		/// <summary>Each active object's path with its label text, toggle and input state.</summary>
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
			UILabel label = t.GetComponent<UILabel>();
			UIToggle toggle = t.GetComponent<UIToggle>();
			UIInput input = t.GetComponent<UIInput>();
			if (hidden) { }
			else if (input != null) sb.AppendLine(path + " [input] " + input.value);
			else if (toggle != null) sb.AppendLine(path + (toggle.value ? " [x]" : " [ ]"));
			else if (label != null && !string.IsNullOrEmpty(label.text)) sb.AppendLine(path + " \"" + label.text + "\"");
			else if (t.GetComponent<UIButton>() != null) sb.AppendLine(path + " [button]");
			for (int i = 0; i < t.childCount; i++) Print(t.GetChild(i), path + "/" + t.GetChild(i).name, sb, hidden);
		}
	}
}
