using System;
using System.Reflection;
using UnityEngine;

namespace MarketPlayer
{
	/// <summary>
	/// Builds scene 0 ("SInitialization"): the objects that scene holds and the code looks up.
	/// Serialized references that are not set here are wired by the engine stand-in by field name.
	/// </summary>
	public static class Scene0
	{
		static readonly string[] SideToggles = { "tgHome", "tgNotice", "tgMyChar", "tgShop", "tgSendGold", "tgLatter",
			"tgFriend", "tgGuild", "tgSetting", "tgCommunity", "tgUcc", "tgTradeBoard", "tgMegaphone" };
		static readonly string[] SideLinks = { "FaceBook", "Youtobe", "Twitter", "Comment", "LookARound", "DevNote" };

		public static void Register()
		{
			UnityEngine.Player.RegisterScene(0, "SInitialization", Build);
		}

		public static void Build()
		{
			// Built inactive, so every Awake runs once the values below are set, as when a scene loads.
			GameObject ui = New("StaticUI", null, typeof(UIPanel), typeof(SceneManager));
			ui.SetActive(false);
			New("MainTitle", ui, typeof(UIPanel), typeof(MainTitle));

			// SideMenu.Awake takes the first CWindow below it: the window is made first, under the field's name.
			GameObject side = New("SideMenu", ui, typeof(UIPanel));
			New("_Window", side, typeof(CWindow)).Set("UID", UIDS.SideMenu).Set("IsStartVisible", false).Set("OnShowNotify", side).Set("OnHideNotify", side);
			SideMenu menu = side.AddComponent<SideMenu>();
			UIToggle[] toggles = new UIToggle[SideToggles.Length];
			for (int i = 0; i < toggles.Length; i++)
			{
				toggles[i] = New(SideToggles[i], side, typeof(UIToggle)).GetComponent<UIToggle>();
				toggles[i].group = 1;
				toggles[i].startsActive = i == 0;
				EventDelegate del = new EventDelegate(menu, "OnToggle");
				del.parameters[0].obj = toggles[i];
				toggles[i].onChange.Add(del);
			}
			menu.Set("_SideToggles", toggles);
			// Each link button calls the menu's OnClick<link>.
			foreach (string link in SideLinks)
				New("btn" + link, side, typeof(UIButton)).GetComponent<UIButton>().onClick.Add(new EventDelegate(menu, "OnClick" + link));
			// The card's login button calls the card's OnClickLogin, as the scene wires it.
			Transform card = side.transform.Find("_CharacterInfo");
			card.Find("_btnLogin").GetComponent<UIButton>().onClick.Add(new EventDelegate(card.GetComponent<SideMenuCharacterInfomaion>(), "OnClickLogin"));

			GameObject intro = New("Intro", ui, typeof(UIPanel), typeof(AudioSource), typeof(SInitialization));
			New("Window", intro, typeof(CWindow)).Set("UID", UIDS.Intro).Set("OnShowNotify", null);

			New("Label", New("Toast", ui, typeof(Toast)), typeof(UILabel)).transform.parent.tag = "Toast";
			// The loading toast's collider blocks input only while ShowOnCollider has it up.
			New("LoadingToast", ui, typeof(UIPanel), typeof(LoadingToast)).transform.Find("_Collider").GetComponent<Collider>().enabled = false;
			ui.SetActive(true);
		}

		static GameObject New(string name, GameObject parent, params Type[] components)
		{
			GameObject go = new GameObject(name);
			if (parent != null) go.transform.parent = parent.transform;
			foreach (Type t in components) go.AddComponent(t);
			return go;
		}

		static Component Set(this GameObject go, string field, object value)
		{
			foreach (Component c in go.GetComponents<Component>())
				if (c.Set(field, value) != null) return c;
			throw new MissingFieldException(go.name, field);
		}

		static Component Set(this Component c, string field, object value)
		{
			for (Type t = c.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (f != null) { f.SetValue(c, value); return c; }
			}
			return null;
		}
	}
}
