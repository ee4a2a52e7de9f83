/*
 * Drives the running app through its shell. It covers the settings window and the preferences its
 * toggles write, the pages and store link its buttons open, and the server switch. It also covers
 * alerts, toasts and the back key, the window stack, and the user agent sent with HTTP requests.
 * Each test builds its own App inside a using block, starts it, and signs in where the settings
 * window is needed. Run and Until let the app's frames pass before an assertion looks at the UI
 * tree under StaticUI.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using BestHTTP;
using UnityEngine;
using Xunit;

namespace Market.Tests
{
	public class ShellTests
	{
		/// <summary>
		/// Prefix shared by every settings control. The "(Clone)" suffix is Unity's name for an
		/// instantiated prefab, so these paths only resolve while the Setting window exists.
		/// </summary>
		const string Set = "StaticUI/Setting(Clone)/_Offset/";

		/// <summary>
		/// Opens settings from the side menu and asserts at once that the Setting window is
		/// showing. A failure then shows up here and not at a later Find under Set.
		/// </summary>
		static void OpenSettings(App app)
		{
			app.Tap("StaticUI/SideMenu/tgSetting");
			Assert.True(CWindow.Get(UIDS.Setting).IsShowing);
		}

		/// <summary>
		/// Current state of a settings toggle whose path is relative to Set.
		/// </summary>
		static bool On(App app, string toggle) { return app.Find<UIToggle>(Set + toggle).value; }

		[Fact]
		public void SettingsWriteEveryToggleAndShowItOnTheNextOpen()
		{
			using (App app = new App())
			{
				app.Start();
				app.SignIn();
				OpenSettings(app);
				Assert.Equal("1.0.204", app.Find<UILabel>("StaticUI/Setting(Clone)/_lbAppVersion").text);
				// Right after sign-in, the three push toggles and the master toggle all start on.
				Assert.True(On(app, "tgLetter") && On(app, "tgTrade") && On(app, "tgEvent") && On(app, "_allToggle"));

				// All three push toggles off turn the master off; the master on turns them all on.
				foreach (string t in new[] { "tgLetter", "tgTrade", "tgEvent" }) app.Tap(Set + t);
				// Each push toggle writes its own preference, so after the three taps all three
				// getters read false.
				Assert.False(PrefsApplicationData.GetIsLetterAlram() || PrefsApplicationData.GetIsTradeAlram() || PrefsApplicationData.GetIsEventAlram());
				Assert.False(On(app, "_allToggle"));
				app.Tap(Set + "_allToggle");
				Assert.True(PrefsApplicationData.GetIsLetterAlram() && PrefsApplicationData.GetIsTradeAlram() && PrefsApplicationData.GetIsEventAlram());
				Assert.True(On(app, "tgTrade"));
				// Trade is turned off again so the reopen check below sees a mix: letter and event
				// on, trade off.
				app.Tap(Set + "tgTrade");

				// Whisper: each toggle its key, the whisper master both.
				app.Tap(Set + "_ToggleWisperALL");
				// The whisper master starts on, and its tap clears both whisper keys: the push one
				// and the friends-only one.
				Assert.False(PrefsApplicationData.GetIsWhisperAlram() || PrefsApplicationData.GetIsWhisperOnlyFriend());
				app.Tap(Set + "tgOnlyFriend");
				Assert.True(PrefsApplicationData.GetIsWhisperOnlyFriend());
				// One whisper child turned on is enough for the whisper master to show as on
				// again.
				Assert.True(On(app, "_ToggleWisperALL"));

				app.Tap(Set + "_ToggleAutoGuildChat");
				app.Tap(Set + "_ToggleGuildChatAlram");
				app.Tap(Set + "_tgEntryOnSound");
				app.Tap(Set + "_ToggleQulityLow");
				// Choosing low quality raises a one-button alert with the qulity_set_low_tip text.
				// The alert is dismissed before the stored values are read.
				Assert.Equal(Localization.Get("qulity_set_low_tip"), app.Alert());
				app.Tap("StaticUI/Alret_OneButton(Clone)/btnPositive");
				Assert.False(PrefsApplicationData.GetIsAutoGuildChat() || PrefsApplicationData.GetIsGuildChatPush() || PrefsApplicationData.GetIsEntryOnSound());
				Assert.True(PrefsApplicationData.GetIsQualityLow());

				// Closed and opened again, the window shows what was written.
				app.Tap("StaticUI/SideMenu/tgHome");
				// The home tab destroys the settings window, so the reopen below builds it fresh
				// from the stored preferences.
				Assert.Null(GameObject.Find("StaticUI/Setting(Clone)"));
				OpenSettings(app);
				// tgWhisperPush is expected off because the whisper master cleared it and only
				// tgOnlyFriend was turned back on.
				string[] on = { "tgLetter", "tgEvent", "tgOnlyFriend", "_ToggleQulityLow" };
				string[] off = { "tgTrade", "tgWhisperPush", "_ToggleAutoGuildChat", "_ToggleGuildChatAlram", "_tgEntryOnSound" };
				Assert.All(on, t => Assert.True(On(app, t), t));
				Assert.All(off, t => Assert.False(On(app, t), t));
				Assert.True(PrefsApplicationData.GetIsLetterAlram() && PrefsApplicationData.GetIsEventAlram() && !PrefsApplicationData.GetIsTradeAlram());
				Assert.True(PrefsApplicationData.GetIsWhisperOnlyFriend() && !PrefsApplicationData.GetIsWhisperAlram());

				// Low quality takes effect at the next start: 30 frames a second.
				Assert.Equal(45, Application.targetFrameRate);
				// Loading scene 0 reruns the start. Until waits for the main window so the start
				// has finished before the rate is read.
				Application.LoadLevel(0);
				app.Until(() => app.Main() != null && app.Main().IsShowing, "the main window");
				Assert.Equal(30, Application.targetFrameRate);
			}
		}

		[Fact]
		public void SettingsOpenTheirWebPagesThroughTheSdk()
		{
			using (App app = new App())
			{
				app.Start();
				app.SignIn();
				OpenSettings(app);
				// The expected URLs are read from the Context singleton, so the test follows the
				// app's own configuration.
				Context c = Context.Instance;
				// Each row holds a button name, the localization key of the page title, and the
				// URL the log line must contain.
				string[][] pages = {
					new[] { "btnFAQ", "FAQ", c.URL_WEB_FAQ }, new[] { "btnCustomCenter", "customer_center", c.URL_CUSTOMER_CENTER },
					new[] { "btnGameTerms", "game_terms", c.URL_GAME_TERMS }, new[] { "btnCyletixTerms", "cyletix_mobile_terms", c.URL_CYLETIX_MOBILE_TERMS } };
				foreach (string[] p in pages)
				{
					app.Tap(Set + p[0]);
					// The button name is the assertion message, so a failure says which button
					// logged nothing.
					Assert.True(app.Logged(string.Format("[Toy] web page \"{0}\": {1}", Localization.Get(p[1]), p[2])), p[0]);
				}
				Account a = Account.Get;
				// Pages that need the account get a post body. It holds the three Account fields
				// joined by commas, then the selected character's CIDSTR as cid.
				string post = string.Format(" post access_token={0},{1},{2}&cid={3}", a.AccessToken, a.NPID, a.CyletixSN, CharacterManager.Instance.SeletedCharacter.CIDSTR);
				app.Tap(Set + "btnSecurityInit");
				Assert.True(app.Logged(string.Format("[Toy] web page \"{0}\": {1}{2}", Localization.Get("security_code_reset"), c.URL_SECURITY_INIT, post)));
				app.Tap(Set + "_coupon/btnCoupon");
				Assert.True(app.Logged(string.Format("[Toy] web page \"{0}\": {1}{2}", Localization.Get("input_cupon"), c.URL_IPT_COUPON, post)));
				app.Tap(Set + "btnEvaluation");
				// The review button goes through Application.OpenURL with the AndroidStore value,
				// not through a web page.
				Assert.True(app.Logged("Application.OpenURL: " + c.AndroidStore));
				app.Tap(Set + "btnPushSetting");
				// The push settings button is judged only by the log line its result leaves.
				Assert.True(app.Logged("OnPushResult0"));

				// Without a character the pages that need one only say so.
				CharacterManager.Instance.UnSeletedCharaacter();
				// With both the selected character and the LOGIN data gone, the security reset
				// only raises the not_character_login alert.
				DataStructs.Remove(RequestTag.LOGIN);
				app.Tap(Set + "btnSecurityInit");
				Assert.Equal(Localization.Get("not_character_login"), app.Alert());
			}
		}

		[Fact]
		public void TheServerSwitchReloadsTheStartOnTheChosenServer()
		{
			using (App app = new App())
			{
				app.Start();
				// OnClickStaege switches to the stage server. Run gives the switch a moment before
				// Until waits for the main window to come back.
				SettingServer server = new GameObject("SettingServer").AddComponent<SettingServer>();
				server.OnClickStaege();
				app.Run(0.1f);
				app.Until(() => app.Main() != null && app.Main().IsShowing, "the main window on stage");
				// The state enum and the log line both name the server, and the missing alert
				// shows the restart raised no error.
				Assert.Equal(Context.States.STAGE, Context.Instance._CurrentState);
				Assert.True(app.Logged("Current ServerSTAGE"));
				Assert.Null(app.Alert());

				new GameObject("SettingServer").AddComponent<SettingServer>().OnClickLiveTest();
				// Until waits for both the log line and the main window. The next switch therefore
				// begins only after this restart has finished.
				app.Until(() => app.Logged("Current ServerLIVE_TEST") && app.Main() != null && app.Main().IsShowing, "the main window on live test");
				new GameObject("SettingServer").AddComponent<SettingServer>().OnClickLive();
				app.Until(() => app.Logged("Current ServerLIVE") && app.Main() != null && app.Main().IsShowing, "the main window on live");
				Assert.Equal(Context.States.LIVE, Context.Instance._CurrentState);
			}
		}

		[Fact]
		public void AlertsToastsAndTheBackKey()
		{
			using (App app = new App())
			{
				app.Start();
				// Both values are written by the alert's listener; answer stays null until the
				// listener has run.
				bool? answer = null;
				string post = null;
				// show builds an alert through the builder chain and forces its show animation. It
				// then runs 0.2 s so the alert is visible before it is tapped. The listener copies
				// the yes/no flag and the PostString of the clicked alert.
				Func<PrefabTypes, CAlret> show = type =>
				{
					CAlret a = CAlret.CreateAlret(type).SetMessage("Sure?").SetTitle("Title").SetPostString("p1")
						.SetEventListener((go, yes) => { answer = yes; post = go.GetComponent<CAlret>().PostString; });
					a.GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);
					app.Run(0.2f);
					return a;
				};
				show(PrefabTypes.Alret_TwoButton);
				Assert.Equal("Sure?", app.Alert());
				// The negative button passes false together with the alert's PostString "p1", and
				// the alert is gone afterwards.
				app.Tap("StaticUI/Alret_TwoButton(Clone)/btnNegative");
				Assert.Equal(false, answer);
				Assert.Equal("p1", post);
				Assert.Null(app.Alert());
				show(PrefabTypes.Alret_TwoButton);
				app.Tap("StaticUI/Alret_TwoButton(Clone)/btnPositive");
				Assert.Equal(true, answer);
				// The back key closes only the newest of two alerts.
				CAlret first = show(PrefabTypes.Alret_TwoButton);
				CAlret one = show(PrefabTypes.Alret_OneButton);
				// Resetting answer means the check below can only pass if the back key itself
				// called a listener.
				answer = null;
				Player.PressKey(KeyCode.Escape);
				app.Run(0.1f);
				Assert.Equal(false, answer);
				// A destroyed Unity object compares as false. So False(one) means the newer
				// one-button alert is gone, and True(first) means the older alert still exists.
				Assert.False(one);
				Assert.True(first);
				Assert.False(CAlret.Current);
				app.Tap("StaticUI/Alret_TwoButton(Clone)/btnPositive");
				// CreateAlretDefalut gives a one-button alert titled with the localized Notice
				// text.
				CAlret.CreateAlretDefalut("Saved");
				Assert.Equal(Localization.Get("Notice"), app.Find<UILabel>("StaticUI/Alret_OneButton(Clone)/_lbTitle").text);
				app.Tap("StaticUI/Alret_OneButton(Clone)/btnPositive");

				// Toast: the text, then gone after its time; a second one replaces the text.
				app.Run(3f);
				Toast.Show(1f, "First");
				Toast.Show(1f, "Second");
				UILabel toast = app.Find("StaticUI/Toast").GetComponentInChildren<UILabel>();
				Assert.Equal("Second", toast.text);
				app.Run(0.5f);
				// Worked through: at 0.5 s the fade target is 1, so the toast is shown. At 1.5 s,
				// past its 1 s time, the target is 0 and it fades out.
				Assert.True(app.Find<TweenAlpha>("StaticUI/Toast").to == 1f);
				app.Run(1f);
				Assert.True(app.Find<TweenAlpha>("StaticUI/Toast").to == 0f);

				// Loading toast: the back key closes it and runs the newest action; the blocking one stays 10 s.
				bool hidden = false, old = false;
				LoadingToast.Show(() => old = true);
				LoadingToast.Show(() => hidden = true);
				Assert.True(LoadingToast.IsShowing);
				Player.PressKey(KeyCode.Escape);
				app.Run(0.1f);
				Assert.False(LoadingToast.IsShowing);
				Assert.True(hidden && !old);
				// ShowOnCollider ignores the back key. It is still showing at 9 s and gone by 10.5
				// s, which brackets its 10 s time.
				LoadingToast.ShowOnCollider();
				Player.PressKey(KeyCode.Escape);
				app.Run(9f);
				Assert.True(LoadingToast.IsShowing);
				app.Run(1.5f);
				Assert.False(LoadingToast.IsShowing);

				// Alarm toast: one at a time, gone after 2 s.
				AlramToast.Show("One");
				AlramToast.Show("Two");
				app.Run(0.1f);
				Assert.Equal("Two", app.Find("StaticUI/AlramToast(Clone)").GetComponentInChildren<UILabel>().text);
				// Exactly one AlramToast object exists, so the second Show replaced the first
				// instead of stacking.
				Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(AlramToast)));
				app.Run(2.2f);
				Assert.Null(GameObject.Find("StaticUI/AlramToast(Clone)"));
			}
		}

		[Fact]
		public void TheWindowStackPushesPopsAndClears()
		{
			using (App app = new App())
			{
				app.Start();
				// Windows are created under the scene's UI container, the same parent the app's
				// own windows use.
				GameObject ui = SceneManager.Instance._UIContainer;
				// At start the main window is the only stack entry, so IsFirstWindow is true.
				Assert.Equal(UIDS.Main, CWindow.PeekCurrentWindow().UID);
				Assert.True(CWindow.IsFirstWindow());

				// CreateWindow builds Setting and pushes it. Get and GetCurrentWindowEqualByUID
				// then return this instance, and IsFirstWindow turns false.
				CWindow setting = CWindow.CreateWindow(ui, UIDS.Setting);
				Assert.Same(setting, CWindow.Get(UIDS.Setting));
				Assert.Same(setting, CWindow.GetCurrentWindowEqualByUID(UIDS.Setting));
				Assert.False(CWindow.IsFirstWindow());
				// A popup is not a back step.
				CWindow login = CWindow.CreateWindow(ui, UIDS.Login);
				Assert.Equal(UIDS.Setting, CWindow.PeekCurrentWindow().UID);
				// The same window again replaces the old one.
				CWindow again = CWindow.CreateWindow(ui, UIDS.Setting);
				// The first Setting instance has been destroyed, and only one Setting component
				// remains.
				Assert.False(setting);
				Assert.Same(again, CWindow.Get(UIDS.Setting));
				Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(Setting)));
				// PopCurrentWindow returns the top entry, the replacement window, and takes it off
				// the stack.
				Assert.Same(again, CWindow.PopCurrentWindow().Window);

				// After a manual push, Clear empties the stack and destroys the window it held,
				// yet the main window survives.
				CWindow.PushWindow(new CWindows(UIDS.Setting, again));
				SceneDepthStack.Instance.Clear();
				Assert.Null(CWindow.PeekCurrentWindow());
				Assert.False(again);
				Assert.True(app.Main());

				// Login was never on the stack. DestroyWindowByUID makes Get return null for it,
				// while the login object itself still exists.
				CWindow.DestroyWindowByUID(UIDS.Login);
				Assert.Null(CWindow.Get(UIDS.Login));
				Assert.True(login);
			}
		}

		[Fact]
		public void TheUserAgentHasTheAppsFormAndStaysTheSame()
		{
			string ua = HTTPHelper.UserAgent;
			// Expected shape: a first token, the version digits, AOS or IOS, and a base64 block,
			// each separated by one space.
			Match m = Regex.Match(ua, @"^\S+ (\d+) (AOS|IOS) (\S+)$");
			Assert.True(m.Success, ua);
			// The digits are the app version with its dots removed, so 1.0.204 gives 10204.
			Assert.Equal(CurrentApplicationVersion.version.Replace(".", ""), m.Groups[1].Value);
			Assert.Equal("10204", m.Groups[1].Value);
			Assert.Equal("AOS", m.Groups[2].Value);
			// 14-digit time, platform and 4 digits: 21 bytes, one AES block of padding on top.
			Assert.Equal(32, Convert.FromBase64String(m.Groups[3].Value).Length);
			// A second read must return the identical string.
			Assert.Equal(ua, HTTPHelper.UserAgent);
		}
	}
}
