/*
 * Covers the Notice & Event window (events, notices filtered by category, patch notes, paging and
 * pull-to-refresh), the event-alarm panel's news and alarm tabs, and the ticker's empty case.
 * Tests queue JSON replies by path, open the window from the side menu, and read row labels in
 * row-name order. Paging is checked through the "page" and "category" fields of the last posted
 * form. Scroll gestures are sent as "drag" commands to MarketPlayer.Program, naming a target path
 * and an x and y distance.
 */
using System.Linq;
using BestHTTP;
using UnityEngine;
using Xunit;

namespace Market.Tests
{
	/// <summary>The Notice &amp; Event window, the news panel and the event alarms.</summary>
	public class NoticeTests
	{
		const string Window = "StaticUI/NoticeNEvent(Clone)";
		const string Notices = Window + "/_NoticeGroup/_noticeList";
		/// <summary>
		/// Root of the event-alarm panel; once the panel is closed and destroyed, GameObject.Find
		/// on this path returns null.
		/// </summary>
		const string Panel = "StaticUI/EventAlram(Clone)";

		/// <summary>
		/// Braces are doubled because string.Format would otherwise read them as placeholders. The
		/// title is reused in the link, so a row's page ends in /Notice/&lt;title&gt;. For example,
		/// Row("v1.2", …, "Dev", 1) yields CType 1, which the window shows as the uploader
		/// "DEVDev".
		/// </summary>
		static string Row(string title, string category, string date, string name, int type)
		{
			return string.Format("{{'Title':'{0}','Link':'/Notice/{0}','Category':'{1}','OpenDate':'{2}','CName':'{3}','CType':{4}}}", title, category, date, name, type);
		}

		/// <summary>
		/// Builds count rows titled N&lt;from&gt; through N&lt;from+count-1&gt;, all with the same
		/// category, date and writer; for example, Rows(20, 5) gives N20 through N24.
		/// </summary>
		static string Rows(int from, int count)
		{
			return "{'ErrorCode':0,'Response':[" + string.Join(",", Enumerable.Range(from, count).Select(i => Row("N" + i, "[FF0000][A][-]", "2024-03-01", "Rin", 1))) + "]}";
		}

		/// <summary>
		/// Rows are named by zero-padded position (0000, 0001, …), so ordering by name follows list
		/// order. GetComponentsInChildren skips inactive objects by default, so hidden rows are not
		/// counted in the length checks.
		/// </summary>
		static string[] Texts(App app, string list, string label)
		{
			return app.Find(list + "/_List").GetComponentsInChildren<BaseListItem>().OrderBy(r => r.name)
				.Select(r => r.transform.Find(label).GetComponent<UILabel>().text).ToArray();
		}

		static void OpenFromSideMenu(App app)
		{
			// Uses the same rightward drag that opens the side menu on the main screen.
			app.Find("StaticUI/Main(Clone)/MainPanel/DragArea").SendMessage("OnDrag", new Vector2(30, 0));
			app.Run(1f);
			app.Tap("StaticUI/SideMenu/tgNotice");
			// Waits until the patch-note list has been requested and the loading toast is hidden,
			// then runs half a second more before the caller asserts.
			app.Until(() => app.Server.LastForm("m/PacthNote") != null && !LoadingToast.IsShowing, "the three lists");
			app.Run(0.5f);
		}

		[Fact]
		public void TheWindowListsEventsNoticesByCategoryAndPatchesAndARowOpensItsPage()
		{
			using (App app = new App())
			{
				// The summary's <br> tag is dropped without adding a space, which is why the
				// content reads "Bigparty".
				app.Reply("m/EventList", "{'ErrorCode':0,'Response':[{'Title':'Spring event','Link':'http://x/e1','Image':'http://127.0.0.1:" + App.Port + "/m/img/event1.png','OpenDate':'2024-03-01','CloseDate':'','Summary':'Big<br>party','Mno':1,'Link2':'/Event/1','IsMobile':true}]}");
				app.Reply("m/NoticeList", "{'ErrorCode':0,'Response':[" + Row("Patch day", "[FF0000][A][-]", "2024-03-02", "Rin", 1) + "," + Row("Winners", "[00FF00][B][-]", "2024-03-03", "Ann", 2) + "]}");
				app.Reply("m/PacthNote", "{'ErrorCode':0,'Response':[" + Row("v1.2", "[0000FF][P][-]", "2024-03-04", "Dev", 1) + "]}");
				app.Start();
				OpenFromSideMenu(app);
				// The window opens on the notice tab.
				Assert.True(app.Find<UIToggle>(Window + "/_tgNotice").value);
				Assert.Equal(new[] { "Spring event" }, Texts(app, Window + "/_eventList", "_lbTitle"));
				Assert.Equal(new[] { "Bigparty" }, Texts(app, Window + "/_eventList", "_lbContent"));
				// Paging starts at page 1, not 0.
				Assert.Equal("1", app.Server.LastForm("m/EventList")["page"]);
				// Each row says who wrote it, by its own type.
				Assert.Equal(new[] { "[FF0000][A][-] [000000]Patch day", "[00FF00][B][-] [000000]Winners" }, Texts(app, Notices, "_lbNotice"));
				// The uploader prefix comes from CType: 1 gives "DEV" and 2 gives "GM", followed
				// by CName.
				Assert.Equal(new[] { "DEVRin", "GMAnn" }, Texts(app, Notices, "_lbUpLoader"));
				Assert.Equal(new[] { "2024-03-02", "2024-03-03" }, Texts(app, Notices, "_lbDate"));
				// Without a sub-menu choice the list asks for category 0.
				Assert.Equal("0", app.Server.LastForm("m/NoticeList")["category"]);
				Assert.Equal(new[] { "DEVDev" }, Texts(app, Window + "/_patchList", "_lbUpLoader"));

				// The sub-menu has one entry per category; another category reloads the list from page 1.
				NoticeSubMenuItem[] menu = app.Find(Notices + "/_MenuOffset").GetComponentsInChildren<NoticeSubMenuItem>();
				Assert.Equal(new[] { "All", "Notice", "Event" }, menu.Select(m => m.transform.Find("_lbTitle").GetComponent<UILabel>().text));
				// Queued before the tap so the category request gets the single-row reply.
				app.Reply("m/NoticeList", "{'ErrorCode':0,'Response':[" + Row("Sale", "[00FF00][B][-]", "2024-03-05", "Ann", 2) + "]}");
				// The third entry asks for category 2.
				app.Tap(menu[2].gameObject);
				// Waits for both the category-2 request and the list shrinking to one row, which
				// proves the old rows were replaced and not kept.
				app.Until(() => app.Server.LastForm("m/NoticeList")["category"] == "2" && Texts(app, Notices, "_lbUpLoader").Length == 1, "the Event category");
				Assert.Equal("1", app.Server.LastForm("m/NoticeList")["page"]);
				Assert.Equal(new[] { "GMAnn" }, Texts(app, Notices, "_lbUpLoader"));

				// Rows open their pages in the SDK's web view; a tab shows its list.
				app.Tap(app.Find(Notices + "/_List/0000"));
				// The notice row's link is escaped and appended to the mobile web base, and the
				// page is posted with the access token.
				Assert.True(app.Logged("[Toy] web page \"Sale\": " + Context.Instance.MobileWebPage + WWW.EscapeURL("/Notice/Sale") + " post access_token="));
				app.Tap(Window + "/_tgEvent");
				// The current tab is held in a static field, so it is read without going through
				// the window instance.
				Assert.Equal(EventNNotice.TAB.EVENT, EventNNotice.CurrentTab);
				app.Tap(app.Find(Window + "/_eventList/_List/0000"));
				Assert.True(app.Logged("[Toy] web page \"Spring event\": " + Context.Instance.MobileWebPage + WWW.EscapeURL("/Event/1")));

				// A server error shows its message.
				app.Reply("m/NoticeList", "{'ErrorCode':9,'ErrorMessage':'Closed for now'}");
				app.Tap(menu[1].gameObject);
				app.Until(() => app.Alert() != null, "the error");
				Assert.Equal("Closed for now", app.Alert());
			}
		}

		[Fact]
		public void ScrollingFetchesTheNextPageAndAPullRefreshesTheFirst()
		{
			using (App app = new App())
			{
				app.Reply("m/NoticeList", Rows(0, 20));
				app.Reply("m/EventList", "{'ErrorCode':0,'Response':[]}");
				app.Reply("m/PacthNote", "{'ErrorCode':0,'Response':[]}");
				app.Start();
				OpenFromSideMenu(app);
				Assert.Equal(20, Texts(app, Notices, "_lbDate").Length);

				// Scrolling past the 10th row asks page 2 and appends it.
				app.Reply("m/NoticeList", Rows(20, 5));
				// A 1200 upward drag scrolls the 20-row list past its 10th row, which triggers the
				// page-2 request.
				MarketPlayer.Program.Command("drag " + Notices + " 0 1200");
				app.Until(() => Texts(app, Notices, "_lbDate").Length == 25, "page 2");
				Assert.Equal("2", app.Server.LastForm("m/NoticeList")["page"]);
				// Appended rows keep server order, so index 24 is N24.
				Assert.EndsWith("[000000]N24", Texts(app, Notices, "_lbNotice")[24]);

				// Pulling down from the top spins the indicator and reloads page 1 without the loading toast.
				app.Reply("m/NoticeList", Rows(100, 3));
				// A 3000 drag downward from row 0003 pulls the list from the top, which starts the
				// refresh spinner.
				MarketPlayer.Program.Command("drag " + Notices + "/_List/0003 0 -3000");
				app.Run(0.5f);
				Assert.True(app.Find<TweenRotation>(Notices + "/goReflash/Spinner").enabled);
				// The refresh replaces the list with only the three new rows, asks for page 1 and
				// keeps the loading toast hidden.
				app.Until(() => Texts(app, Notices, "_lbDate").Length == 3, "the refresh");
				Assert.False(LoadingToast.IsShowing);
				Assert.Equal("1", app.Server.LastForm("m/NoticeList")["page"]);
				Assert.EndsWith("[000000]N100", Texts(app, Notices, "_lbNotice")[0]);

				// Shown again, the lists load from page 1 and page 2 follows a scroll as before.
				app.Reply("m/NoticeList", Rows(0, 20));
				// Calling OnShowNotify(true) directly reloads every list. The next scroll must
				// then ask page 2 again rather than continue from the earlier paging.
				app.Find<EventNNotice>(Window).OnShowNotify(true);
				app.Until(() => app.Server.LastForm("m/PacthNote") != null && Texts(app, Notices, "_lbDate").Length == 20, "the reload");
				app.Reply("m/NoticeList", Rows(20, 5));
				MarketPlayer.Program.Command("drag " + Notices + " 0 1200");
				app.Until(() => Texts(app, Notices, "_lbDate").Length == 25, "page 2 after the reload");
				Assert.Equal("2", app.Server.LastForm("m/NoticeList")["page"]);
			}
		}

		[Fact]
		public void TheEventListsNextPageHidesTheLoadingToast()
		{
			using (App app = new App())
			{
				// Builds count events titled E<from> onward, with Mno equal to the index and empty
				// links and images.
				System.Func<int, int, string> events = (from, count) => "{'ErrorCode':0,'Response':[" + string.Join(",", Enumerable.Range(from, count)
					.Select(i => "{'Title':'E" + i + "','Link':'','Image':'','OpenDate':'','CloseDate':'','Summary':'','Mno':" + i + ",'Link2':'','IsMobile':true}")) + "]}";
				app.Reply("m/EventList", events(0, 20));
				app.Start();
				OpenFromSideMenu(app);
				// The event tab must be showing for its list to receive the drag.
				app.Tap(Window + "/_tgEvent");
				app.Reply("m/EventList", events(20, 5));
				MarketPlayer.Program.Command("drag " + Window + "/_eventList 0 3000");
				app.Until(() => Texts(app, Window + "/_eventList", "_lbTitle").Length == 25, "page 2");
				Assert.Equal("2", app.Server.LastForm("m/EventList")["page"]);
				// After page 2 of the event list arrives, the loading toast is hidden again.
				Assert.False(LoadingToast.IsShowing);
			}
		}

		[Fact]
		public void TheNewsPanelGroupsHotSpringsAndShowsTheDailyNews()
		{
			using (App app = new App())
			{
				app.Start();
				// Queued after Start but before the panel opens, because opening the panel fetches
				// the hot springs. Two rows are on channel 1 and one is on channel 2, all in the
				// same town.
				app.Reply("api/TodayNews/HotSpring", "{'ErrorCode':0,'Result':[{'Channel':1,'Name':'Bob','TownName':'North','ItemName':'Egg','ItemClass':'egg','RemainingTime':'30'},"
					+ "{'Channel':1,'Name':'Ann','TownName':'North','ItemName':'Leaf','ItemClass':'leaf','RemainingTime':'20'},{'Channel':2,'Name':'Cy','TownName':'North','ItemName':'Rock','ItemClass':'rock','RemainingTime':'10'}]}");
				app.Tap("StaticUI/Main(Clone)/MainPanel/btnEventAlram");
				Assert.True(CWindow.Get(UIDS.EventAlram).IsShowing);
				// The hot-spring cache holds the raw JSON array, so Count is the number of rows
				// received.
				app.Until(() => DataStructs.Get<SimpleJSON.JSONNode>(RequestTag.HOT_SPRING).Count == 3, "the hot springs");
				Assert.Equal("server_pr", app.Server.LastForm("api/TodayNews/HotSpring")["servername"]);
				// One group per channel and town.
				app.Until(() => app.Find(Panel + "/_newsScroll/_NewsOffset").GetComponentsInChildren<HotSpringListItem>().Any(g => App.Label(g, "_lbitemnames") == "Rock,"), "the groups");
				HotSpringListItem[] groups = app.Find(Panel + "/_newsScroll/_NewsOffset").GetComponentsInChildren<HotSpringListItem>();
				Assert.Contains(groups, g => App.Label(g, "_lbPlace") == "North" && App.Label(g, "_lbitemnames") == "Egg,Leaf,");
				Assert.Contains(groups, g => App.Label(g, "_lbPlace") == "North" && App.Label(g, "_lbitemnames") == "Rock,");
				// The same town on different channels must never merge into one group.
				Assert.DoesNotContain(groups, g => App.Label(g, "_lbitemnames") == "Egg,Leaf,Rock,");
				// Once laid out, the refreshed rows stay and the cached list's rows are gone.
				app.Run(3f);
				Transform news = app.Find(Panel + "/_newsScroll/_NewsOffset").transform;
				Assert.Equal(new[] { "Egg,Leaf,", "Rock," }, news.GetComponentsInChildren<HotSpringListItem>().Select(g => App.Label(g, "_lbitemnames")).OrderBy(t => t));
				Assert.Equal(3, news.GetComponentsInChildren<HotSpringTitle>().Length);

				// No daily-news reply is queued yet, so the mission, quest, giant and combat tabs
				// show the App's default data.
				app.Tap(Panel + "/_scrollNewsSubMenu/toggleMission");
				app.Run(1f);
				Assert.Equal("Hunt Wolves [10회]", app.Find<UILabel>(Panel + "/_newsScroll/_NewsOffset/_pfDailyMissionListItem(Clone)/Item/_lbtitle").text);
				// The title stays above its rows.
				Assert.Equal("_pfDailyMissionTitle(Clone)", app.Find(Panel + "/_newsScroll/_NewsOffset").transform.GetChild(0).name);
				app.Tap(Panel + "/_scrollNewsSubMenu/toggleQuest");
				app.Run(1f);
				Assert.Equal("Lost Letter", app.Find<UILabel>(Panel + "/_newsScroll/_NewsOffset/_pfEqualListItem(Clone)/Label").text);
				app.Tap(Panel + "/_scrollNewsSubMenu/toggleGaint");
				app.Run(1f);
				Assert.Equal("Stone Giant", app.Find<UILabel>(Panel + "/_newsScroll/_NewsOffset/_pfEqualListItem(Clone)/Label").text);
				app.Tap(Panel + "/_scrollNewsSubMenu/toggleCombat");
				app.Run(1f);
				Assert.Single(app.Find(Panel + "/_newsScroll/_NewsOffset").GetComponentsInChildren<TodayCombatListItem>());

				// Closing the panel fetches the daily news again into the cache the tabs read.
				app.Reply("api/TodayNews/DailyCombats", "{'ErrorCode':0,'Result':{'TodayCombats':'[]','EqualQuest':'[]','DailyMission':'[]','GiantRaid':'{}'}}");
				app.Tap(Panel + "/btnClose");
				app.Until(() => DataStructs.Get<DailyCombats>(RequestTag.DAILY_COMBATS).DailyMission.Count == 0, "the refreshed daily news");
				// The close request sends Options as "15".
				Assert.Equal("15", app.Server.LastForm("api/TodayNews/DailyCombats")["Options"]);
				app.Run(1f);
				// One second after closing, the panel has been destroyed.
				Assert.Null(GameObject.Find(Panel));
				app.Tap("StaticUI/Main(Clone)/MainPanel/btnEventAlram");
				app.Tap(Panel + "/_scrollNewsSubMenu/toggleMission");
				app.Run(1f);
				// With the refreshed, empty mission list, the reopened tab shows its error label
				// instead of rows.
				Assert.Equal("오늘의미션이 없습니다.", app.Find<UILabel>(Panel + "/_lberror").text);
			}
		}

		[Fact]
		public void TheEventAlarmTabShowsTheServerNoticesAndOpensTheirLinks()
		{
			using (App app = new App())
			{
				// The server's content starts with a space the row drops.
				app.Reply("api/ServerNotice", "{'ErrorCode':0,'Messages':[{'type':1,'Name':'Server news','lists':[{'Title':'Double exp','Content':' Double exp this weekend','Link':'http://127.0.0.1/e/1','IsFinished':false}]}]}");
				app.Start();
				// A guest has no server notices yet: the tab says so and goes back to the news.
				app.Tap("StaticUI/Main(Clone)/MainPanel/btnEventAlram");
				// A guest has no server-notice cache, so the alarm tab shows a toast and switches
				// the toggle back to news.
				app.Tap(Panel + "/_toogleEventAlram");
				Assert.Equal(Localization.Get("geting_eventalram"), app.Find<UILabel>("StaticUI/Toast/Label").text);
				Assert.True(app.Find<UIToggle>(Panel + "/_toggleNews").value);
				// Waits for the hot-spring callback to be logged so that fetch finishes before the
				// panel is closed.
				app.Until(() => app.Logged("EventAlram Callback"), "the hot springs");
				app.Tap(Panel + "/btnClose");
				app.Run(1f);

				app.SignIn();
				app.Until(() => DataStructs.Get<SEventAlrams>(RequestTag.SERVER_NOTICE) != null, "the server notices");
				app.Tap("StaticUI/Main(Clone)/MainPanel/btnEventAlram");
				app.Tap(Panel + "/_toogleEventAlram");
				app.Run(1f);
				// The title prefab shows the group's Name.
				Assert.Equal("Server news", app.Find<UILabel>(Panel + "/EventScroll/_Offset/_pfTitle(Clone)").text);
				EventAlramItem row = app.Find(Panel + "/EventScroll/_Offset").GetComponentInChildren<EventAlramItem>();
				Assert.Equal("Double exp", row.transform.Find("_lbTitle").GetComponent<UILabel>().text);
				Assert.Equal("Double exp this weekend", row.transform.Find("_lbContent").GetComponent<UILabel>().text);
				// Showing the notices marks the cached result as read.
				Assert.True(DataStructs.Get<SEventAlrams>(RequestTag.SERVER_NOTICE).IsRead);

				// A row with a link asks through the two-button alert before opening the browser.
				app.Tap(row.transform.Find("_btnDetailView").gameObject);
				Assert.Equal(Localization.Get("event_open_external"), app.Alert());
				app.Tap("StaticUI/Alret_TwoButton(Clone)/btnPositive");
				Assert.True(app.Logged("Application.OpenURL: http://127.0.0.1/e/1"));

				// The news tab shows the hot springs again in place of the notices.
				app.Tap(Panel + "/_toggleNews");
				app.Run(3f);
				// On the news tab the hot-spring groups return, and the event scroll is inactive,
				// so GameObject.Find cannot reach it.
				Assert.NotEmpty(app.Find(Panel + "/_newsScroll/_NewsOffset").GetComponentsInChildren<HotSpringListItem>());
				Assert.Null(GameObject.Find(Panel + "/EventScroll/_Offset"));

				// Once read, the tab asks the server again for the selected character.
				// Content with only a trailing space, or none, keeps its text.
				app.Reply("api/ServerNotice", "{'ErrorCode':0,'Messages':[{'type':2,'Name':'Guild war','lists':[{'Title':'Round 2','Content':' Tonight','Link':'','IsFinished':true},"
					+ "{'Title':'Round 3','Content':'Later ','Link':'','IsFinished':false},{'Title':'Round 4','Content':'Soon','Link':'','IsFinished':false}]}]}");
				// Switching to news and back to the alarm tab, once the result is read, posts a
				// new request for the selected CID.
				app.Tap(Panel + "/_toggleNews");
				app.Tap(Panel + "/_toogleEventAlram");
				app.Until(() => GameObject.Find(Panel + "/EventScroll/_Offset/_pfTitle(Clone)") != null
					&& GameObject.Find(Panel + "/EventScroll/_Offset/_pfTitle(Clone)").GetComponent<UILabel>().text == "Guild war", "the fresh notices");
				Assert.Equal("1002", app.Server.LastForm("api/ServerNotice")["cid"]);
				// Each content is trimmed and then gets a newline: " Tonight" becomes "Tonight\n",
				// "Later " becomes "Later\n", and "Soon" becomes "Soon\n". The finished round
				// still appears.
				Assert.Equal(new[] { "Tonight\n", "Later\n", "Soon\n" }, app.Find(Panel + "/EventScroll/_Offset").GetComponentsInChildren<EventAlramItem>().Select(r => App.Label(r, "_lbContent")));
			}
		}

		[Fact]
		public void WithNoNoticesTheTickerShowsItsDefaultEntry()
		{
			using (App app = new App())
			{
				// With no notices the ticker shows its own default entry.
				app.Reply("m/Notice", "{'result':true,'Response':[],'category':[]}");
				app.Start();
				// With an empty notice list, slot 00 still exists and holds the default entry.
				NoticeItem item = app.Find("StaticUI/Main(Clone)/MainPanel/_NoticeWindow/_Panel/_Offset/00").GetComponent<NoticeItem>();
				Assert.Equal(Localization.Get("mabinogi_heores"), item.transform.Find("lbNotice").GetComponent<UILabel>().text);
				// Both the notice label and the title of the default entry come from localization
				// keys.
				Assert.Equal(Localization.Get("action_premium"), item.transform.Find("_lbTitle").GetComponent<UILabel>().text);
			}
		}
	}
}
