/*
 * Drives the main screen through the in-process App harness. Each test builds an App, queues
 * canned JSON replies by request path with Reply, calls Start, and then taps, drags or presses
 * back. It asserts on the live UI tree found by scene path, on the log, on the saved prefs and on
 * the DataStructs cache. Before SignIn the screen runs as a guest; signing in adds the character
 * pages, the character-only side-menu entries and the per-character server-notice request. A Reply
 * made after Start changes what the next request to that path receives, which is how later rounds
 * are staged.
 */
using System.Linq;
using BestHTTP;
using UnityEngine;
using Xunit;

namespace Market.Tests
{
	/// <summary>The main screen, its character pages, ticker, banner, side menu, back key and server-notice cache.</summary>
	public class MainScreenTests
	{
		/// <summary>
		/// Root path of the main panel; every other main-screen path here is built on it, so a
		/// renamed prefab breaks all of these lookups together.
		/// </summary>
		const string MainPanel = "StaticUI/Main(Clone)/MainPanel";
		/// <summary>
		/// Ends with a slash so a zero-padded page index such as "00" or "01" can be appended
		/// directly to reach one character page.
		/// </summary>
		const string Pager = MainPanel + "/_CharacterPage/_PanelPrefab(Clone)/Pager/";


		/// <summary>
		/// GameObject.Find only finds active objects, so the parent must be showing; Transform.Find
		/// also reaches inactive children, which is what lets this report a hidden child as false
		/// instead of failing to find it.
		/// </summary>
		static bool Active(string path, string child) { return GameObject.Find(path).transform.Find(child).gameObject.activeSelf; }

		/// <summary>
		/// A positive x (30) opens the side menu and a negative one (-30) leaves it shut, as the
		/// side-menu test checks. The one second run lets the menu settle before the caller
		/// asserts.
		/// </summary>
		static void Drag(App app, float x)
		{
			app.Find(MainPanel + "/DragArea").SendMessage("OnDrag", new Vector2(x, 0));
			app.Run(1f);
		}


		/// <summary>
		/// Null until the first server-notice fetch after sign-in has finished, so callers poll it
		/// with Until rather than reading it straight away.
		/// </summary>
		static SEventAlrams ServerNotices() { return DataStructs.Get<SEventAlrams>(RequestTag.SERVER_NOTICE); }

		/// <summary>
		/// For example, Web("Quiet week", "/x") gives the line: [Toy] web page "Quiet week": /x.
		/// Callers append " post access_token=" or a cid when the page is expected to be posted.
		/// </summary>
		static string Web(string title, string url) { return "[Toy] web page \"" + title + "\": " + url; }

		[Fact]
		public void AGuestSeesTheTickerAndBannerAndSigningInShowsTheCharacters()
		{
			using (App app = new App())
			{
				// Queued before Start so the first ticker fetch gets these three notices, one of
				// them with a plain category and no colour tag.
				app.Reply("m/Notice", "{'result':true,'Response':[{'Title':'Server maintenance on Thursday','Link':'/Notice/1','Category':'[FF0000][공지][-]'},"
					+ "{'Title':'New items in the market','Link':'/Notice/2','Category':'[00FF00][이벤트][-]'},{'Title':'Quiet week','Link':'/Notice/3','Category':'공지'}],'category':[{'Name':'All','Id':0}]}");
				app.Start();
				Transform ticker = app.Find(MainPanel + "/_NoticeWindow/_Panel/_Offset").transform;
				// The labels are sorted so the check does not depend on the order the ticker lays
				// out its rows.
				string[] notices = ticker.GetComponentsInChildren<NoticeItem>().Select(n => n.transform.Find("lbNotice").GetComponent<UILabel>().text).OrderBy(t => t).ToArray();
				// A title over 24 characters is cut; a category with no colour tag still fills its row.
				Assert.Equal(new[] { "New items in the market", "Quiet week", "Server maintenance on Th.." }, notices);
				// No event reply is queued here, so the two banners and their two dots come from
				// the App's default data; with any banner present, the default banner stays
				// hidden.
				Assert.Equal(2, app.Find(MainPanel + "/_EventBanner/BannerPanel/_Offset").transform.childCount);
				Assert.Equal(2, app.Find(MainPanel + "/_EventBanner/_DotOffset").transform.childCount);
				Assert.False(Active(MainPanel, "_EventBanner/_spDefalultBanner"));
				// A guest has no character pages and only the guest entries of the side menu.
				Assert.False(Active(MainPanel, "_CharacterPage"));
				Assert.False(Active("StaticUI/SideMenu", "tgMyChar"));
				Assert.True(Active("StaticUI/SideMenu", "tgNotice"));
				Assert.Equal(Localization.Get("heroes_plus_title"), app.Text("StaticUI/SideMenu/_CharacterInfo/_lbTitle"));
				// LastForm is null for a path that was never posted, which proves a guest sends no
				// server-notice request.
				Assert.Null(app.Server.LastForm("api/ServerNotice"));

				app.SignIn();
				Assert.Equal("Aria", app.Text(Pager + "00/_lbNickName"));
				Assert.Equal("Kyle", app.Text(Pager + "01/_lbNickName"));
				// With nothing saved the middle character is chosen, saved and shown.
				Assert.Equal("1002", PrefsUserData.GetSelectedCharacterCID());
				// The chosen page's nickname is fully opaque and the other page's is faded to
				// zero.
				Assert.Equal(1f, app.Find<UILabel>(Pager + "01/_lbNickName").alpha);
				Assert.Equal(0f, app.Find<UILabel>(Pager + "00/_lbNickName").alpha);
				Assert.Equal("Kyle", app.Text("StaticUI/SideMenu/_CharacterInfo/_lbTitle"));
				Assert.True(Active("StaticUI/SideMenu", "tgMyChar"));
				// The notice fetch after sign-in is asynchronous; the string only names what is
				// being waited for.
				app.Until(() => ServerNotices() != null, "the server notices");
				Assert.Equal(1002, ServerNotices().CID);
				// Form values are strings, so the CID is compared as "1002".
				Assert.Equal("1002", app.Server.LastForm("api/ServerNotice")["cid"]);
			}
		}

		[Fact]
		public void ChoosingACharacterSavesItResetsTheGuildSocketAndTheScreenFollows()
		{
			using (App app = new App())
			{
				app.Start();
				app.SignIn();
				// Selecting the first page saves CID 1001 over the 1002 chosen at sign-in.
				app.Tap(Pager + "00/_SeleteWidget");
				Assert.Equal("1001", PrefsUserData.GetSelectedCharacterCID());
				Assert.Equal("Aria", app.Text("StaticUI/SideMenu/_CharacterInfo/_lbTitle"));
				// The wait checks the CID and not just non-null, because the cached result for
				// 1002 is still present until the new fetch replaces it.
				app.Until(() => ServerNotices() != null && ServerNotices().CID == 1001, "Aria's server notices");
				Assert.Equal("1001", app.Server.LastForm("api/ServerNotice")["cid"]);

				// The ticker's page carries the chosen character.
				NoticeItem item = app.Find(MainPanel + "/_NoticeWindow/_Panel/_Offset/00").GetComponent<NoticeItem>();
				app.Tap(item.gameObject);
				// Once signed in, the ticker appends the selected CID to its page request; a guest
				// gets no cid (see the next test).
				Assert.True(app.Logged("&cid=1001"));

				// Aria's guild chat is open; choosing Kyle closes it.
				GuildChatManager.Instance.InitSocket(CharacterManager.Instance.SeletedCharacter);
				app.Until(() => GuildChatManager.Instance.IsOpne(), "the guild socket");
				app.Tap(Pager + "01/_SeleteWidget");
				Assert.Equal("1002", PrefsUserData.GetSelectedCharacterCID());
				// Choosing a different character leaves the guild chat manager empty instead of
				// keeping the old socket.
				Assert.True(GuildChatManager.Instance.IsNull());
				Assert.Equal("Kyle", app.Text("StaticUI/SideMenu/_CharacterInfo/_lbTitle"));
			}
		}

		[Fact]
		public void TheTickerAndTheBannerOpenTheirPages()
		{
			using (App app = new App())
			{
				app.Start();
				// Taps every ticker row as a guest.
				foreach (NoticeItem n in app.Find(MainPanel + "/_NoticeWindow/_Panel/_Offset").GetComponentsInChildren<NoticeItem>())
					app.Tap(n.gameObject);
				// Each expected URL is the mobile web page base plus the escaped notice link.
				string page = Context.Instance.MobileWebPage;
				Assert.True(app.Logged(Web("Server maintenance on Thursday", page + WWW.EscapeURL("/Notice/1")) + " post access_token="));
				Assert.True(app.Logged(Web("New items in the market", page + WWW.EscapeURL("/Notice/2"))));
				// As a guest, no opened page carries a cid.
				Assert.False(app.Logged("&cid="));

				// A mobile event opens its mobile page; another asks first, then opens the browser.
				app.Tap(MainPanel + "/_EventBanner/BannerPanel/_Offset/00");
				Assert.True(app.Logged(Web("Spring event", page + WWW.EscapeURL("/Event/1"))));
				Assert.True(app.Logged("ONCLICK_BANNER"));
				// The second banner is not mobile. It raises a two-button alert first: the
				// negative button opens nothing, and only the positive one hands the URL to
				// Application.OpenURL.
				app.Tap(MainPanel + "/_EventBanner/BannerPanel/_Offset/01");
				Assert.Equal(Localization.Get("event_open_external"), app.Alert());
				app.Tap("StaticUI/Alret_TwoButton(Clone)/btnNegative");
				Assert.False(app.Logged("Application.OpenURL"));
				app.Tap(MainPanel + "/_EventBanner/BannerPanel/_Offset/01");
				app.Tap("StaticUI/Alret_TwoButton(Clone)/btnPositive");
				// App.Port is the harness's local server port, so the external URL points back at
				// it.
				Assert.True(app.Logged("Application.OpenURL: http://127.0.0.1:" + App.Port + "/m/Event/2"));
			}
		}

		[Fact]
		public void ADragOpensTheSideMenuAndItsTogglesAndLinksOpenTheirPages()
		{
			using (App app = new App())
			{
				app.Start();
				app.SignIn();
				// A leftward drag must not open the menu.
				Drag(app, -30);
				Assert.False(SideMenu.IsShowing());
				// The two arrays are parallel: toggles[i] must open uids[i], and the loop indexes
				// both by i, so their lengths must match.
				string[] toggles = { "tgNotice", "tgMyChar", "tgShop", "tgSendGold", "tgLatter", "tgFriend", "tgGuild", "tgSetting", "tgCommunity", "tgUcc", "tgTradeBoard", "tgMegaphone" };
				UIDS[] uids = { UIDS.NoticeNEvent, UIDS.MyInventory, UIDS.TradePlace, UIDS.SendGold, UIDS.Letter, UIDS.FriendList, UIDS.GuildPlace, UIDS.Setting, UIDS.CommunityPlace, UIDS.UccPlace, UIDS.TradeBoard, UIDS.MegaPhone };
				for (int i = 0; i < toggles.Length; i++)
				{
					// Picking an entry closes the menu, so it is dragged open again on every pass.
					Drag(app, 30);
					Assert.True(SideMenu.IsShowing(), toggles[i]);
					app.Tap("StaticUI/SideMenu/" + toggles[i]);
					app.Run(1f);
					Assert.True(CWindow.Get(uids[i]).IsShowing, toggles[i]);
					Assert.False(app.Main().IsShowing, toggles[i]);
					Assert.False(SideMenu.IsShowing(), toggles[i]);
					Assert.Equal(Localization.Get(uids[i].ToString()), app.Text("StaticUI/MainTitle/_lbTitle"));
					// Guards against the title showing the raw enum name; the localized text must
					// differ from its key.
					Assert.NotEqual(uids[i].ToString(), app.Text("StaticUI/MainTitle/_lbTitle"));
				}
				Drag(app, 30);
				// Home brings back the main screen and hides the last window opened in the loop.
				app.Tap("StaticUI/SideMenu/tgHome");
				Assert.True(app.Main().IsShowing);
				Assert.False(CWindow.Get(UIDS.MegaPhone).IsShowing);

				app.Tap("StaticUI/SideMenu/btnComment");
				Assert.True(app.Logged(Web(Localization.Get("leave_comment"), Context.Instance.URL_LEAVE_COMMENT)));
				app.Tap("StaticUI/SideMenu/btnLookARound");
				// The posted token joins the access token, NPID and serial number with commas,
				// then appends the selected CID 1002.
				Assert.True(app.Logged(Web(Localization.Get("mobile_home"), Context.Instance.LookARound) + " post access_token=" + Account.Get.AccessToken + "," + Account.Get.NPID + "," + Account.Get.CyletixSN + "&cid=1002"));
				app.Tap("StaticUI/SideMenu/btnDevNote");
				Assert.True(app.Logged(Web(Localization.Get("dev_note"), Context.Instance.DevNoteWeb)));
				app.Tap("StaticUI/SideMenu/btnYoutobe");
				Assert.True(app.Logged("Application.OpenURL: " + Context.Instance.YouTobeURL));
				app.Tap("StaticUI/SideMenu/btnFaceBook");
				app.Tap("StaticUI/SideMenu/btnTwitter");
				Assert.True(app.Logged("ON_SIDE_FACEBOOK_CLICK") && app.Logged("ON_SIDE_TWITTER_CLICK"));

				// Disabled and enabled again, the menu's clock goes on ticking.
				GameObject side = app.Find("StaticUI/SideMenu");
				// Toggling the menu off and on is what the clock must survive.
				side.SetActive(false);
				side.SetActive(true);
				// Clearing the label and running 1.5 s proves the clock writes its text again at
				// least once after the menu is re-enabled.
				app.Find<UILabel>("StaticUI/SideMenu/_lbClock").text = "";
				app.Run(1.5f);
				Assert.NotEqual("", app.Text("StaticUI/SideMenu/_lbClock"));
			}
		}

		[Fact]
		public void TheBackKeyWalksBackAndADoublePressAtTheStartQuits()
		{
			using (App app = new App())
			{
				// Empty lists let the Notice window open with no rows to wait on.
				app.Reply("m/NoticeList", "{'ErrorCode':0,'Response':[]}");
				app.Reply("m/EventList", "{'ErrorCode':0,'Response':[]}");
				app.Reply("m/PacthNote", "{'ErrorCode':0,'Response':[]}");
				app.Start();
				// The back key closes the side menu, but not under an alert: the alert takes it.
				Drag(app, 30);
				// An alert is raised over the open side menu; the first back press closes only the
				// alert.
				CAlret.CreateAlretSystemError("oops", null);
				app.Run(1f);
				app.Back();
				Assert.Null(app.Alert());
				Assert.True(SideMenu.IsShowing());
				app.Back();
				Assert.False(SideMenu.IsShowing());

				Drag(app, 30);
				app.Tap("StaticUI/SideMenu/tgNotice");
				// Waits until the patch-note list has been requested and the loading toast is gone
				// before checking the window.
				app.Until(() => app.Server.LastForm("m/PacthNote") != null && !LoadingToast.IsShowing, "the lists");
				Assert.True(CWindow.Get(UIDS.NoticeNEvent).IsShowing);
				// Back from a side-menu window returns to the main screen and restores the home
				// toggle and the main title.
				app.Back();
				Assert.True(app.Main().IsShowing);
				Assert.False(CWindow.Get(UIDS.NoticeNEvent).IsShowing);
				Assert.True(app.Find<UIToggle>("StaticUI/SideMenu/tgHome").value);
				Assert.Equal(Localization.Get("Main"), app.Text("StaticUI/MainTitle/_lbTitle"));

				// At the start screen one press warns; a second within 2 s quits, a later one warns again.
				app.Back();
				Assert.Equal(Localization.Get("exit_application"), app.Text("StaticUI/Toast/Label"));
				// After the 2 s run the first press has expired, so the next press only warns
				// again, and the press after it, within 2 s, quits.
				app.Run(2f);
				app.Back();
				Assert.False(Player.Quit);
				app.Back();
				Assert.True(Player.Quit);
			}
		}

		[Fact]
		public void TheServerNoticesAreFetchedAgainEveryDelay()
		{
			using (App app = new App())
			{
				app.Start();
				app.SignIn();
				app.Until(() => ServerNotices() != null, "the server notices");
				// Kept by reference so that Same can detect whether the cache object was replaced.
				SEventAlrams first = ServerNotices();
				app.Reply("api/ServerNotice", "{'ErrorCode':0,'Messages':[{'type':2,'Name':'Guild','lists':[]}]}");
				// Five seconds short of the delay the cache must still hold the first result;
				// Until then waits for the next round.
				app.Run(Context.Instance.DealyEventAlramTime - 5);
				Assert.Same(first, ServerNotices());
				app.Until(() => ServerNotices() != first, "the next round");
				Assert.Equal("Guild", ServerNotices().Node["Messages"][0]["Name"].Value);

				// A failed round keeps what was fetched.
				SEventAlrams second = ServerNotices();
				// A round that fails with an error code must neither replace the cache nor show an
				// alert.
				app.Reply("api/ServerNotice", "{'ErrorCode':5,'ErrorMessage':'busy'}");
				// Runs past one full delay, then one more second, so that the failed round has
				// certainly completed before the checks.
				app.Run(Context.Instance.DealyEventAlramTime + 2);
				app.Run(1f);
				Assert.Same(second, ServerNotices());
				Assert.Null(app.Alert());
			}
		}
	}
}
