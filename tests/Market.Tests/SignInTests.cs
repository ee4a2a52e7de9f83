/*
 * Covers the account flows. These are sign-in with id and password, the block check and character
 * load that follow it, the second login channel, and sign-out with the remembered id. They also
 * include the SDK test screen, resuming the SDK session at start, and push notifications.
 * app.Reply sets the JSON answer for an API path, and files under app.Dir hold the default
 * answers. app.Server.LastForm returns the last form posted to a path, or null if none was posted.
 */
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using MSDK;
using UnityEngine;
using WELVIVIK;
using Xunit;

namespace Market.Tests
{
	public class SignInTests
	{
		const string Login = "StaticUI/Login(Clone)/";
		const string Set = "StaticUI/Setting(Clone)/_Offset/";

		/// <summary>
		/// The access_token value the app posts: the three Account fields joined by commas. A
		/// signed-out account would give two bare commas.
		/// </summary>
		static string Auth()
		{
			Account a = Account.Get;
			return a.AccessToken + "," + a.NPID + "," + a.CyletixSN;
		}

		static void OpenLogin(App app)
		{
			app.Tap("StaticUI/SideMenu/_CharacterInfo/_btnLogin");
		}

		static void CloseAlert(App app)
		{
			app.Tap("StaticUI/Alret_OneButton(Clone)/btnPositive");
		}

		[Fact]
		public void SignsInWithIdAndPasswordAfterCheckingBoth()
		{
			using (App app = new App())
			{
				app.Start();
				OpenLogin(app);
				// The empty id input shows its default text, yet counts as empty.
				Assert.Equal(Localization.Get("idnemail"), app.Find<UIInput>(Login + "_iptID").label.text);
				// Only the password is filled, so the login must stop at the id check.
				app.Type(Login + "_iptPassWord", "secret");
				app.Tap(Login + "btnLogin");
				Assert.Equal(Localization.Get("ask_inputid"), app.Alert());
				CloseAlert(app);
				app.Type(Login + "_iptID", "tester");
				// Typing an empty string clears the password again for the second check.
				app.Type(Login + "_iptPassWord", "");
				app.Tap(Login + "btnLogin");
				Assert.Equal(Localization.Get("ask_inputpass"), app.Alert());
				CloseAlert(app);
				app.Run(1f);
				Assert.False(Account.IsLogin());
				// Neither refused attempt reached the server, since no block-check form was
				// posted.
				Assert.Null(app.Server.LastForm("api/CheckBlock"));

				// The block check answers an HTTP error: its alert, the loading toast gone, signed out.
				string checkBlock = System.IO.Path.Combine(app.Dir, "data/api/CheckBlock.json");
				string reply = System.IO.File.ReadAllText(checkBlock);
				System.IO.File.Delete(checkBlock);
				app.Type(Login + "_iptPassWord", "secret");
				app.Tap(Login + "btnLogin");
				app.Until(() => app.Alert() != null, "the error alert");
				Assert.False(LoadingToast.IsShowing);
				Assert.False(Account.IsLogin());
				CloseAlert(app);
				System.IO.File.WriteAllText(checkBlock, reply);

				// The login button works again.
				app.Tap(Login + "btnLogin");
				// Sign-in counts as done once the LOGIN data, which holds the character list,
				// exists.
				app.Until(() => DataStructs.Get<object>(RequestTag.LOGIN) != null, "the characters");
				Assert.True(Account.IsLogin());
				Assert.Equal("tester", Account.Get.AccountName);
				Assert.Equal("tester", PrefsUserData.GetSaveAccountName());
				// The same comma-joined token is posted to all three paths of the sign-in.
				foreach (string path in new[] { "api/CheckBlock", "api/LoginAPI", "api" })
					Assert.Equal(Auth(), app.Server.LastForm(path)["access_token"]);
				// The default character answer starts with Aria and Kyle, the characters the
				// social tests pick by name.
				Assert.Equal(new[] { "Aria", "Kyle" }, DataStructs.Get<List<GameCharacter>>(RequestTag.LOGIN).Select(c => c.Name).Take(2));
				Assert.False(CharacterManager.Instance.IsBlock);
				// After sign-in the popup closes and the whisper socket opens without any further
				// tap.
				app.Until(() => GameObject.Find("StaticUI/Login(Clone)") == null, "the popup to close");
				app.Until(() => !TalkChatManager.Instance.IsNullOrClose(), "the whisper socket");
			}
		}

		[Fact]
		public void ABlockedAccountOrAFailedCharacterLoadSignsOut()
		{
			using (App app = new App())
			{
				app.Start();
				// The block check fails: blocked, signed out of the SDK too, nothing more is asked.
				app.Reply("api/CheckBlock", "{'ErrorCode':62,'ErrorMessage':'Blocked account'}");
				OpenLogin(app);
				app.Type(Login + "_iptID", "tester");
				app.Type(Login + "_iptPassWord", "secret");
				app.Tap(Login + "btnLogin");
				app.Until(() => app.Alert() == "Blocked account", "the block alert");
				Assert.True(CharacterManager.Instance.IsBlock);
				Assert.False(Account.IsLogin());
				// After this sign-out the token is an empty string, not null.
				Assert.Equal("", Account.Get.AccessToken);
				// No form reached the login API or the character request, so the flow stopped at
				// the block check.
				Assert.Null(app.Server.LastForm("api/LoginAPI"));
				Assert.Null(app.Server.LastForm("api"));
				CloseAlert(app);
				app.Until(() => GameObject.Find("StaticUI/Login(Clone)") == null, "the popup to close");
				bool resumed = true;
				// resumed starts true. The check below can only pass if the SDK answers EnterToy
				// with a non-zero ErrorCode, meaning its own session ended too.
				MSDKGateWay.Instance.EnterToy((s, r) => resumed = r.ErrorCode == 0);
				app.Run(0.2f);
				Assert.False(resumed);

				// The block check passes but the characters can't be had: the account is cleared.
				app.Reply("api/CheckBlock", "{'ErrorCode':0,'ErrorMessage':''}");
				// The block check passes, but the character request answers an error, and the
				// alert shows the localized system_error text.
				app.Reply("api", "{'ErrorCode':67,'ErrorMessage':'system_error'}");
				OpenLogin(app);
				app.Type(Login + "_iptID", "tester");
				app.Type(Login + "_iptPassWord", "secret");
				app.Tap(Login + "btnLogin");
				app.Until(() => app.Alert() == Localization.Get("system_error"), "the error alert");
				Assert.False(CharacterManager.Instance.IsBlock);
				Assert.False(Account.IsLogin());
				Assert.Null(DataStructs.Get<object>(RequestTag.LOGIN));

				// The SDK's sign-in ends before the user info is asked: signed out, the loading toast gone.
				CloseAlert(app);
				app.Until(() => GameObject.Find("StaticUI/Login(Clone)") == null, "the popup to close");
				OpenLogin(app);
				app.Type(Login + "_iptID", "tester");
				app.Type(Login + "_iptPassWord", "secret");
				// SendMessage calls OnClick without running frames, and the SDK logout follows at
				// once. The sign-in is therefore cut off while still in progress.
				app.Find(Login + "btnLogin").SendMessage("OnClick");
				MSDKGateWay.Instance.Logout((s, r) => { });
				app.Run(0.5f);
				Assert.False(Account.IsLogin());
				Assert.False(LoadingToast.IsShowing);
			}
		}

		[Fact]
		public void SignsInWithTheNaverChannel()
		{
			using (App app = new App())
			{
				app.Start();
				OpenLogin(app);
				// This button needs no typed id. It leaves AccountName empty, yet the token must
				// be complete.
				app.Tap(Login + "btnNaverLogin");
				app.Until(() => DataStructs.Get<object>(RequestTag.LOGIN) != null, "the characters");
				Assert.True(Account.IsLogin());
				Assert.Equal("", Account.Get.AccountName);
				// Two bare commas would mean all three Account fields are empty.
				Assert.NotEqual(",,", Auth());
				Assert.Equal(Auth(), app.Server.LastForm("api")["access_token"]);
				app.Until(() => GameObject.Find("StaticUI/Login(Clone)") == null, "the popup to close");
			}
		}

		[Fact]
		public void SignsOutFromSettingsAndTheLoginPopupKeepsTheId()
		{
			using (App app = new App())
			{
				app.Start();
				app.SignIn();
				string auth = Auth();
				app.Tap("StaticUI/SideMenu/tgSetting");
				// The stored id is shown masked: tester appears as te**er, with its middle letters
				// starred.
				Assert.Equal("te**er", app.Find<UILabel>(Set + "_lbLoginID").text);
				app.Tap(Set + "_btnLoginNout");
				// Until waits for both the local sign-out and the logout post. The extra 0.5 s
				// lets the return to the main screen finish.
				app.Until(() => !Account.IsLogin() && app.Server.LastForm("api/LogoutAPI") != null, "the sign-out");
				app.Run(0.5f);
				// The logout post carries the token from before sign-out. It was captured in auth
				// because the account is emptied afterwards.
				Assert.Equal(auth, app.Server.LastForm("api/LogoutAPI")["access_token"]);
				Assert.Equal("", Account.Get.AccessToken);
				Assert.Null(DataStructs.Get<object>(RequestTag.LOGIN));
				Assert.Equal("", PrefsUserData.GetSelectedCharacterCID());
				Assert.Null(app.Alert());
				// Back on the main screen, the settings window closed.
				Assert.True(app.Find<UIToggle>("StaticUI/SideMenu/tgHome").value);
				Assert.Null(GameObject.Find("StaticUI/Setting(Clone)"));

				// A guest has no settings entry; the login popup comes back with the remembered id.
				Assert.Null(GameObject.Find("StaticUI/SideMenu/tgSetting"));
				OpenLogin(app);
				// The id was saved at sign-in and the save toggle is still on, so the popup fills
				// it in.
				Assert.Equal("tester", app.Find<UIInput>(Login + "_iptID").value);
				UIToggle save = app.Find<UIToggle>(Login + "_toggleSaveID");
				Assert.True(save.value);
				// Unchecking the save toggle clears both the flag and the stored name at once, so
				// the popup reopens empty.
				app.Tap(save.gameObject);
				Assert.False(PrefsUserData.IsSaveAccountName());
				Assert.Equal("", PrefsUserData.GetSaveAccountName());
				app.Tap(Login + "_btnClose");
				app.Until(() => GameObject.Find("StaticUI/Login(Clone)") == null, "the popup to close");
				OpenLogin(app);
				Assert.Equal("", app.Find<UIInput>(Login + "_iptID").value);
				Assert.False(app.Find<UIToggle>(Login + "_toggleSaveID").value);
			}
		}

		[Fact]
		public void TheSignInTestScreenAndLoginInfo()
		{
			using (App app = new App())
			{
				app.Start();
				// The SDK test screen; its buttons are called as methods here.
				SCertification cert = new GameObject("SCertification").AddComponent<SCertification>();
				app.Run(0.1f);
				cert.OnCyletixLogin();
				app.Until(() => Account.IsLogin(), "the test sign-in");
				cert.OnGetUserInfo();
				app.Until(() => app.Server.LastForm("api") != null, "the user info post");
				// After the test sign-in, the user-info post's token has three non-empty
				// comma-separated parts.
				Assert.Equal(3, app.Server.LastForm("api")["access_token"].Split(',').Count(p => p.Length > 0));
				cert.OnLogout();
				app.Until(() => !Account.IsLogin(), "the test sign-out");

				app.SignIn();
				// The login-info toast shows the token and cid; the cid label and its value have
				// no space between them.
				new GameObject("TestLoginInfo").AddComponent<TestLoginInfo>().OnClickLogininfo();
				string toast = app.Find("StaticUI/Toast").GetComponentInChildren<UILabel>().text;
				Assert.Contains("token : " + Account.Get.AccessToken, toast);
				Assert.Contains("cid" + CharacterManager.Instance.SeletedCharacter.CIDSTR, toast);

				// The user info post fails (no server): no exception.
				app.Server.Dispose();
				cert.OnGetUserInfo();
				Player.RunUntil(() => false, 1);
				Assert.False(app.Logged("at SCertification"));
			}
		}

		[Fact]
		public void AStartResumesTheSdkSignInOrFallsBackToGuest()
		{
			using (App app = new App())
			{
				app.Start();
				app.SignIn();
				string auth = Auth();

				// The SDK still holds the sign-in: the next start keeps the account.
				Application.LoadLevel(0);
				app.Until(() => app.Main() != null && app.Main().IsShowing, "the main window");
				Assert.True(Account.IsLogin());
				Assert.Equal(auth, Auth());

				// The SDK's sign-in ended: the start goes on as a guest.
				MSDKGateWay.Instance.Logout((s, r) => { });
				app.Run(0.2f);
				Application.LoadLevel(0);
				app.Until(() => app.Main() != null && app.Main().IsShowing, "the main window");
				Assert.False(Account.IsLogin());
				Assert.Equal("", Account.Get.AccessToken);

				// Any other SDK answer to EnterToy: cleared, its message shown, OK quits.
				app.SignIn();
				// The result goes to the last MSDKRelayCaster on the gateway's object. Player.Post
				// hands OnResult to the player loop instead of calling it from the test directly.
				MSDKRelayCaster relay = ((Component)MSDKGateWay.Instance).GetComponents<MSDKRelayCaster>().Last();
				// An EnterToy result with a different error code; its errorText becomes the alert
				// message.
				NPResult fail = new NPResult { errorCode = 9, errorText = "Toy unavailable", requestTag = NPRequestTypeTag.NPRequestTypeEnterToy,
					resultJson = SimpleJSON.JSON.Parse("{\"errorCode\":9,\"errorText\":\"Toy unavailable\"}") };
				Player.Post(() => relay.OnResult(fail));
				app.Run(0.2f);
				Assert.Equal("Toy unavailable", app.Alert());
				Assert.False(Account.IsLogin());
				// Quit is still false while the alert shows and turns true only after OK is
				// pressed.
				Assert.False(Player.Quit);
				CloseAlert(app);
				Assert.True(Player.Quit);
			}
		}

		[Fact]
		public void APushShowsItsToastAndReconnectsTheWhisperSocket()
		{
			using (App app = new App())
			{
				// No pending whispers on connect, so only the pushes show toasts.
				app.NoReply("whisper");
				app.Start();
				app.SignIn();
				app.Until(() => !TalkChatManager.Instance.IsNullOrClose(), "the whisper socket");
				System.Func<string> toast = () =>
				{
					GameObject t = GameObject.Find("StaticUI/AlramToast(Clone)");
					return t ? t.GetComponentInChildren<UILabel>().text : null;
				};

				// The socket is closed first so the test can see the push reopen it.
				TalkChatManager.Instance.CloseConnection();
				app.Until(() => TalkChatManager.Instance.IsNullOrClose(), "the socket to close");
				// With meta Type 2 the toast fills alram_talk_chat_message with FromName and the
				// message text.
				NPAccount.DeliverNotification("{\"message\":\"Hi there\",\"meta\":{\"Type\":2,\"FromName\":\"Bob\",\"FromID\":\"7\",\"ToID\":\"8\"}}");
				// One frame is enough for the toast to appear.
				Player.Frame();
				Assert.Equal(string.Format(Localization.Get("alram_talk_chat_message"), "Bob", "Hi there"), toast());
				app.Until(() => !TalkChatManager.Instance.IsNullOrClose(), "the socket to reopen");

				// With meta Type 4 the message text is shown as it is. The toast is gone 2.5 s
				// later, past its 2 s time.
				NPAccount.DeliverNotification("{\"message\":\"Joined the guild\",\"meta\":{\"Type\":4,\"FromName\":\"Bob\"}}");
				app.Run(0.2f);
				Assert.Equal("Joined the guild", toast());
				// One toast object only, so a new push replaces rather than stacks.
				Assert.Single(GameObject.FindObjectsOfType(typeof(AlramToast)));
				app.Run(2.5f);
				Assert.Null(toast());

				// Other types, or no meta, show nothing.
				NPAccount.DeliverNotification("{\"message\":\"Left\",\"meta\":{\"Type\":7}}");
				NPAccount.DeliverNotification("{\"message\":\"Plain\"}");
				app.Run(0.2f);
				Assert.Null(toast());
			}
		}
	}
}
