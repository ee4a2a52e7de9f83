/*
 * Exercises the signed-in social features: friends, whispers, resend and delete, blocking, talk
 * history, guild page, chat and members, network loss, the block list, the megaphone list and the
 * web boards. Partner opens a real WebSocket to the test server and records every frame on a
 * background thread. It can also send frames and filter what it got by field values. SignedIn
 * yields an App with Aria selected and Bob's pending whisper loaded. app.Reply and app.NoReply set
 * a path's answer before the tap that sends the request.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Market.Tests
{
	public class SocialTests
	{
		/// <summary>Another user on a chat socket of the server stand-in; the frames it gets are kept.</summary>
		sealed class Partner : IDisposable
		{
			/// <summary>
			/// ClientWebSocket allows one receive and one send at the same time. That is how the
			/// Receive thread and the test thread share this socket.
			/// </summary>
			readonly ClientWebSocket _ws = new ClientWebSocket();
			/// <summary>
			/// Written by the Receive thread and read by Got on the test thread, so it has to be a
			/// concurrent queue.
			/// </summary>
			readonly ConcurrentQueue<JsonNode> _got = new ConcurrentQueue<JsonNode>();

			public Partner(string path, string cid = null)
			{
				// The guild test passes "Bob" as the cid header; the whisper partner connects
				// without one.
				if (cid != null) _ws.Options.SetRequestHeader("cid", cid);
				// ConnectAsync is waited on, so the constructor only goes on with an open socket.
				_ws.ConnectAsync(new Uri("ws://127.0.0.1:" + App.Port + "/" + path), CancellationToken.None).Wait();
				// A background thread, so a receive still blocked when the test ends doesn't keep
				// the process alive.
				new Thread(Receive) { IsBackground = true }.Start();
				// The socket's data file comes first, once the server has taken the socket in.
				Assert.True(SpinWait.SpinUntil(() => !_got.IsEmpty, 5000), "no first frame on /" + path);
			}

			/// <summary>
			/// Each receive is taken as one whole JSON text within the 16384-byte buffer. A close
			/// frame or any exception, such as the one after Dispose, ends the loop quietly.
			/// </summary>
			void Receive()
			{
				byte[] buffer = new byte[16384];
				try
				{
					while (true)
					{
						WebSocketReceiveResult r = _ws.ReceiveAsync(buffer, CancellationToken.None).Result;
						if (r.MessageType == WebSocketMessageType.Close) return;
						_got.Enqueue(JsonNode.Parse(Encoding.UTF8.GetString(buffer, 0, r.Count)));
					}
				}
				catch (Exception) { }
			}

			public void Send(string text)
			{
				// Single quotes become double quotes, so tests write JSON inside C# strings
				// without escaping. Plain text such as a guild line is sent as it is.
				_ws.SendAsync(Encoding.UTF8.GetBytes(text.Replace('\'', '"')), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
			}

			/// <summary>The frames got whose fields have these values (name, value, name, value...).</summary>
			public List<JsonNode> Got(params string[] fields)
			{
				// fields holds name/value pairs, and a frame matches when every named field's
				// string form equals its value. A JSON string "12" and a number 12 both read as
				// "12", and a missing field gives null, so the frame doesn't match.
				// ("Type","12","MessageID","1") matches frames with both values; an unpaired last
				// name is dropped by the halving.
				return _got.Where(f => Enumerable.Range(0, fields.Length / 2).All(i => f[fields[2 * i]]?.ToString() == fields[2 * i + 1])).ToList();
			}

			public void Dispose()
			{
				// The close waits at most 2 s and its failure is swallowed, so Dispose still frees
				// the socket if the server already dropped it.
				try { _ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait(2000); } catch (Exception) { }
				_ws.Dispose();
			}
		}

		const string Friends = "StaticUI/FriendList(Clone)";
		const string TalkWin = "StaticUI/Talk(Clone)";


		/// <summary>
		/// Reads activeSelf, so the child's own flag counts and not whether its parents are active.
		/// </summary>
		static bool Shown(Component c, string path) { return c.transform.Find(path).gameObject.activeSelf; }

		/// <summary>
		/// Aria's (cid 1001) stored conversation with partner, or an empty list when the manager
		/// returns none.
		/// </summary>
		static List<STalk> Talks(string partner)
		{
			List<STalk> talks;
			TalkChatManager.Instance.GetTalks(1001, partner, out talks);
			return talks ?? new List<STalk>();
		}

		/// <summary>
		/// The Talk component sits on the parent of the window's CWindow. Null unless that window
		/// exists and is showing.
		/// </summary>
		static Talk OpenTalk() { CWindow w = CWindow.Get(UIDS.Talk); return w != null && w.IsShowing ? w.transform.parent.GetComponent<Talk>() : null; }

		/// <summary>
		/// First matching component under the named object, or null while the object doesn't exist,
		/// so Until can poll before a list is built. GetComponentsInChildren skips inactive
		/// children.
		/// </summary>
		static T Row<T>(string list, Func<T, bool> which) where T : Component
		{
			GameObject go = GameObject.Find(list);
			return go == null ? null : go.GetComponentsInChildren<T>().FirstOrDefault(which);
		}

		/// <summary>
		/// A bubble of the open talk found by its message text.
		/// </summary>
		static TalkMessageItem Bubble(string text) { return Row<TalkMessageItem>(TalkWin + "/_ScrollVeiw/_Offset", b => b._CurrentItem.Message == text); }

		/// <summary>
		/// A guild chat row found by the text of its _lbMessage label.
		/// </summary>
		static ChatMessageItem GuildRow(string text) { return Row<ChatMessageItem>("StaticUI/Guild(Clone)/_ScrollVeiw/_Offset", r => r.transform.Find("_lbMessage").GetComponent<UILabel>().text == text); }

		/// <summary>Signed in as Aria (cid 1001), the whisper socket open with the pending message from Bob.</summary>
		static App SignedIn()
		{
			// A failure before return disposes the App and rethrows. On success the caller's using
			// block owns it.
			App app = new App();
			try
			{
				app.Start();
				app.SignIn();
				// The character is picked by name from the select list and confirmed before
				// waiting for the socket.
				SeletedCharacterItem aria = UnityEngine.Object.FindObjectsOfType<SeletedCharacterItem>().First(i => i.GetCharacter().Name == "Aria");
				app.Tap(aria.transform.Find("_SeleteWidget").gameObject);
				Assert.Equal("Aria", CharacterManager.Instance.SeletedCharacter.Name);
				// Requiring one talk with Bob waits for the pending batch too, not only for the
				// open socket.
				app.Until(() => !TalkChatManager.Instance.IsNullOrClose() && Talks("Bob").Count == 1, "the whisper socket and its pending batch");
				return app;
			}
			catch { app.Dispose(); throw; }
		}

		static void OpenFriends(App app, string tab = null)
		{
			// An empty friend list is set first so the window opens the same way whatever an
			// earlier step replied. The test that needs friends taps tgFriend itself.
			app.Reply("api/FriendList", "{'ErrorCode':0,'Friends':{'Online':[],'Offline':[]}}");
			app.Tap("StaticUI/SideMenu/tgFriend");
			// The loading toast must be gone as well, so the list request has finished before a
			// tab is tapped.
			app.Until(() => CWindow.Get(UIDS.FriendList) != null && CWindow.Get(UIDS.FriendList).IsShowing && !LoadingToast.IsShowing, "the friends window");
			if (tab != null) app.Tap(Friends + "/" + tab);
		}

		/// <summary>Makes the server answer 404 on that path, then waits for the one-button alert after act.</summary>
		static void Fails(App app, string path, Action act)
		{
			// The failure is set before act so the request act triggers gets the 404. The caller
			// dismisses the alert.
			app.NoReply(path);
			act();
			app.Until(() => GameObject.Find("StaticUI/Alret_OneButton(Clone)") != null, "the alert of " + path);
		}

		static void TalkFromHistory(App app, string name)
		{
			OpenFriends(app, "toggleTalkList");
			// The _pfTalkitem prefix keeps conversation rows and leaves out the _pfTalkTitle
			// header.
			app.Tap(Row<TalkHistoryItem>(Friends + "/_TalkHistory/_Offset", r => r.name.StartsWith("_pfTalkitem") && App.Label(r, "_lbName") == name).gameObject);
			app.Until(() => OpenTalk() != null && OpenTalk()._CurrentToName == name, "the talk with " + name);
		}

		/// <summary>Types the text into a chat window (TalkWin or GuildWin) and sends it.</summary>
		static void Say(App app, string window, string text)
		{
			// TalkWin and GuildWin share the _bottom layout with its input and send button.
			app.Type(window + "/_bottom/_iptMessage", text);
			app.Tap(window + "/_bottom/_btnSend");
		}

		[Fact]
		public void FriendListShowsBothGroupsAndAFriendsWhisperOpensTheTalk()
		{
			using (App app = SignedIn())
			{
				// One online and one offline friend. Rows are numbered in list order, with a title
				// row before each group.
				app.Reply("api/FriendList", "{'ErrorCode':0,'Friends':{'Online':[{'Name':'Bob','Level':'60','LastConnectTime':'','Class':1}],'Offline':[{'Name':'Eve','Level':'12','LastConnectTime':'3 days ago','Class':4}]}}");
				app.Tap("StaticUI/SideMenu/tgFriend");
				// Waiting for row 0015 means the row pool is built, even though only four rows
				// carry data.
				app.Until(() => GameObject.Find(Friends + "/_FriendList/_List/0015") != null, "the friend rows");
				Assert.Equal("1001", app.Server.LastForm("api/FriendList")["cid"]);
				GameObject list = app.Find(Friends + "/_FriendList/_List");
				Assert.Equal(Localization.Get("online") + " (1)", App.Label(list.transform, "0000/_lbTitle"));
				Assert.Equal("Bob Lv.60", App.Label(list.transform, "0001/_lbTitle"));
				Assert.Equal(Localization.Get("offline") + " (1)", App.Label(list.transform, "0002/_lbTitle"));
				Assert.Equal("Eve Lv.12", App.Label(list.transform, "0003/_lbTitle"));
				Assert.Equal("3 days ago", App.Label(list.transform, "0003/_lbLastConTime"));
				// Row 0004, the first row after two titles and two friends, has its button
				// disabled.
				Assert.False(list.transform.Find("0004").GetComponent<UIButton>().enabled);

				// The row slides open; its whisper button opens the talk with Bob (no block list loaded yet).
				app.Tap(list.transform.Find("0001").gameObject);
				app.Tap(list.transform.Find("0001/_Slider/btnWhisper").gameObject);
				app.Until(() => OpenTalk() != null && OpenTalk()._CurrentToName == "Bob", "the talk window");
				app.Until(() => Bubble("Hi Aria") != null, "the pending message");
				Assert.Null(app.Alert());

				// A reload reuses the rows: a title's row that now holds a friend can be pressed; a friend's row now blank shows nothing.
				MainTitle.BackScene();
				app.Run(1f);
				app.Reply("api/FriendList", "{'ErrorCode':0,'Friends':{'Online':[],'Offline':[{'Name':'Eve','Level':'12','LastConnectTime':'3 days ago','Class':4}]}}");
				// Leaving the tab and coming back loads the friend list again with the new reply.
				app.Tap(Friends + "/toggleTalkList");
				app.Tap(Friends + "/toggleMyFriends");
				// Worked through: without Bob, 0000 is the online title, 0001 the offline title
				// and 0002 Eve. Row 0002 held a title before and must now be pressable, while 0003
				// held Eve and is now blank.
				app.Until(() => App.Label(list.transform, "0002/_lbTitle") == "Eve Lv.12" && !LoadingToast.IsShowing, "the reloaded rows");
				Assert.True(list.transform.Find("0002").GetComponent<UIButton>().enabled);
				Assert.Equal(new[] { "", "" }, new[] { "0003/_lbTitle", "0003/_lbLastConTime" }.Select(l => App.Label(list.transform, l)));

				// A reload that fails: its alert, and the loading toast goes.
				app.Tap(Friends + "/toggleTalkList");
				Fails(app, "api/FriendList", () => app.Tap(Friends + "/toggleMyFriends"));
				Assert.False(LoadingToast.IsShowing);
			}
		}

		[Fact]
		public void AWhisperIsReadAnsweredEchoedAndMarkedReadOrOffline()
		{
			using (App app = SignedIn())
			using (Partner bob = new Partner("whisper"))
			{
				// The pending message is listed with its unread count; opening it sends the read receipt.
				OpenFriends(app, "toggleTalkList");
				// The only conversation is Bob's pending message, with one unread.
				TalkHistoryItem row = Row<TalkHistoryItem>(Friends + "/_TalkHistory/_Offset", r => r.name.StartsWith("_pfTalkitem"));
				Assert.Equal("Hi Aria", App.Label(row, "_lbMessage"));
				Assert.Equal("1", App.Label(row, "_spCnt/Label"));
				// The history's title row carries the signed-in character's name.
				Assert.Equal("Aria", App.Label(Row<TalkHistoryItem>(Friends + "/_TalkHistory/_Offset", r => r.name.StartsWith("_pfTalkTitle")), "_lbName"));
				TalkFromHistory(app, "Bob");
				// Opening the talk sends Bob a Type 12 frame for MessageID 1 from Aria. Count 1
				// also rules out a duplicate receipt.
				app.Until(() => Bubble("Hi Aria") != null && bob.Got("Type", "12", "MessageID", "1", "FromName", "Aria", "ToName", "Bob").Count == 1, "the read receipt");
				Assert.Equal("APP", App.Label(Bubble("Hi Aria"), "_lbKind"));
				Assert.False(Shown(Bubble("Hi Aria"), "_spbtnResend"));
				// Once read, the unread count for Bob is 0.
				Assert.Equal(0, TalkChatManager.Instance.GetNewReceviedCount(1001, "Bob"));

				// Sent: Bob gets it, and it shows when the server echoes it back.
				Say(app, TalkWin, "hello");
				app.Until(() => Bubble("hello") != null, "the echo of one's own message");
				// Single also rules out a second copy of the sent frame, which carries Aria's cid
				// 1001 and the server name.
				Assert.Single(bob.Got("Type", "2", "FromName", "Aria", "ToName", "Bob", "Message", "hello", "CID", "1001", "ServerName", "server_pr"));
				Assert.Equal("", app.Find<UIInput>(TalkWin + "/_bottom/_iptMessage").value);
				TalkMessageItem mine = Bubble("hello");
				// One's own message keeps the _lbRead mark until the partner's receipt arrives.
				Assert.True(Shown(mine, "_lbRead"));
				Assert.NotEmpty(App.Label(mine, "_lbRead"));
				Assert.False(Shown(mine, "_spbtnResend"));

				// Bob answers: a bubble from him, and a receipt back.
				bob.Send("{'Type':'2','CharacterName':'Bob','ToName':'Aria','Message':'hey','MessageID':'m2','ServerName':'server_pr','CID':'0'}");
				app.Until(() => Bubble("hey") != null && bob.Got("Type", "12", "MessageID", "m2").Count == 1, "Bob's answer and its receipt");

				// Bob reads mine; another one finds him offline.
				bob.Send("{'Type':'12','CharacterName':'Bob','ToName':'Aria','MessageID':'" + mine._CurrentItem.MessageID + "'}");
				app.Until(() => !Shown(mine, "_lbRead"), "the read mark");
				Say(app, TalkWin, "there?");
				app.Until(() => Bubble("there?") != null, "the second echo");
				// A Type 11 frame for the second message turns the read mark into the _lbKind
				// notice.
				bob.Send("{'Type':'11','CharacterName':'Bob','ToName':'Aria','MessageID':'" + Bubble("there?")._CurrentItem.MessageID + "'}");
				app.Until(() => Shown(Bubble("there?"), "_lbKind") && !Shown(Bubble("there?"), "_lbRead"), "the offline notice");
				Assert.NotEmpty(App.Label(Bubble("there?"), "_lbKind"));

				// An empty message is not sent; a forbidden word sends the notice in its place.
				Say(app, TalkWin, "");
				Say(app, TalkWin, "너 바보야");
				string notice = Localization.Get("system_whisper_forbidden");
				app.Until(() => Bubble(notice) != null, "the masked message");
				Assert.Single(bob.Got("Message", notice));
				// Three Type 2 frames from Aria reached Bob: hello, there?, and the notice.
				Assert.Equal(3, bob.Got("FromName", "Aria", "Type", "2").Count);
				// The stored conversation, filtered to types up to 2, keeps this order with the
				// notice in place of the filtered text.
				Assert.Equal(new[] { "Hi Aria", "hello", "hey", "there?", notice }, Talks("Bob").Where(t => (int)t.Type <= 2).Select(t => t.Message));
			}
		}

		[Fact]
		public void AnUnsentWhisperIsResentOrDeleted()
		{
			using (App app = SignedIn())
			using (Partner bob = new Partner("whisper"))
			{
				TalkFromHistory(app, "Bob");
				// In the background the socket closes: a message waits with its resend button.
				UnityEngine.Player.Pause(true);
				Say(app, TalkWin, "later");
				TalkMessageItem later = Bubble("later");
				Assert.True(Shown(later, "_spbtnResend"));
				Assert.False(Shown(later, "_lbRead"));
				// The stored entry is marked unsent as well, not only its bubble.
				Assert.False(Talks("Bob").Single(t => t.Message == "later").IsSend);

				app.Tap(later.transform.Find("_spbtnResend").gameObject);
				Assert.Equal(Localization.Get("resend_title"), app.Alert());
				// Confirming the resend reopens the socket. The message then echoes back with a
				// read mark, reaches Bob once, and stays a single stored entry.
				app.Tap("StaticUI/Alret_TwoButton(Clone)/btnPositive");
				app.Until(() => !TalkChatManager.Instance.IsNullOrClose() && Shown(later, "_lbRead") && !Shown(later, "_spbtnResend") && bob.Got("Message", "later").Count > 0, "the resent message's echo");
				Assert.Single(bob.Got("Message", "later"));
				Assert.Single(Talks("Bob"), t => t.Message == "later");

				UnityEngine.Player.Pause(true);
				Say(app, TalkWin, "drop");
				app.Tap(Bubble("drop").transform.Find("_spbtnResend").gameObject);
				// The negative answer deletes the unsent message from the bubbles and the stored
				// talk, and Bob never gets it.
				app.Tap("StaticUI/Alret_TwoButton(Clone)/btnNegative");
				app.Run(0.5f);
				Assert.Null(Bubble("drop"));
				Assert.DoesNotContain(Talks("Bob"), t => t.Message == "drop");
				Assert.Empty(bob.Got("Message", "drop"));
			}
		}

		[Fact]
		public void BlockingThePartnerFromTheTalkDropsTheConversation()
		{
			using (App app = SignedIn())
			{
				TalkFromHistory(app, "Bob");
				// A block that fails: its alert, no loading toast, and the talk stays.
				app.Tap(TalkWin + "/_btnMenu");
				app.Tap(TalkWin + "/ContextMenu/btnMenuBlock");
				// The request goes out on the confirmation's OK, which is the tap Fails wraps.
				Fails(app, "api/AddWhisperBlock", () => app.Tap("StaticUI/Alret_TwoButton(Clone)/btnPositive"));
				Assert.False(LoadingToast.IsShowing);
				app.Tap("StaticUI/Alret_OneButton(Clone)/btnPositive");
				// After the failed block the talk with Bob is still open.
				Assert.Equal("Bob", OpenTalk()._CurrentToName);

				// With a good reply, the same steps block Bob, close the talk and delete its
				// stored messages.
				app.Reply("api/AddWhisperBlock", "{'ErrorCode':0,'ErrorMessage':''}");
				app.Tap(TalkWin + "/_btnMenu");
				Assert.Equal("Bob", app.Find<UILabel>(TalkWin + "/ContextMenu/_lbMenuTitle").text);
				app.Tap(TalkWin + "/ContextMenu/btnMenuBlock");
				Assert.Equal(string.Format(Localization.Get("whisper_block"), "Bob"), app.Alert());
				app.Tap("StaticUI/Alret_TwoButton(Clone)/btnPositive");
				app.Until(() => app.Server.LastForm("api/AddWhisperBlock") != null && OpenTalk() == null, "the block and the way back");
				// The block form names the partner as toName and carries Aria's cid.
				Assert.Equal("Bob", app.Server.LastForm("api/AddWhisperBlock")["toName"]);
				Assert.Equal("1001", app.Server.LastForm("api/AddWhisperBlock")["cid"]);
				Assert.Empty(Talks("Bob"));
				Assert.False(LoadingToast.IsShowing);
			}
		}

		[Fact]
		public void TalkHistoryRemovesAConversationAndOpensANewChatByCheckedName()
		{
			using (App app = SignedIn())
			{
				OpenFriends(app, "toggleTalkList");
				TalkHistoryItem row = Row<TalkHistoryItem>(Friends + "/_TalkHistory/_Offset", r => r.name.StartsWith("_pfTalkitem"));
				// btnRemove asks with doyou_exit_whisper. OK removes Bob's stored talk and leaves
				// the empty-history label with no rows.
				app.Tap(row.transform.Find("btnRemove").gameObject);
				Assert.Equal(string.Format(Localization.Get("doyou_exit_whisper"), "Bob"), app.Alert());
				app.Tap("StaticUI/Alret_TwoButton(Clone)/btnPositive");
				Assert.Empty(Talks("Bob"));
				Assert.Equal(Localization.Get("noting_talk"), app.Find<UILabel>(Friends + "/_TalkHistory/_lbNoting").text);
				Assert.Null(Row<TalkHistoryItem>(Friends + "/_TalkHistory/_Offset", r => true));

				// A name check that fails: its alert, no loading toast and no talk.
				Fails(app, "api/GCM/CheckCharacterName", () => NewChat(app, "Carol"));
				Assert.False(LoadingToast.IsShowing);
				app.Tap("StaticUI/Alret_OneButton(Clone)/btnPositive");
				Assert.Null(OpenTalk());

				// One's own name passes the check but can't be whispered.
				app.Reply("api/GCM/CheckCharacterName", "{'ErrorCode':0,'ErrorMessage':''}");
				// Aria is the signed-in character's own name: the check passes, but
				// target_is_wrong is shown and no talk opens.
				NewChat(app, "Aria");
				app.Until(() => app.Alert() == Localization.Get("target_is_wrong"), "the wrong-target alert");
				app.Tap("StaticUI/Alret_OneButton(Clone)/btnPositive");
				Assert.True(CWindow.Get(UIDS.Talk) == null);

				NewChat(app, "Carol");
				app.Until(() => OpenTalk() != null && OpenTalk()._CurrentToName == "Carol", "the new talk");
				Assert.Equal("Carol", app.Server.LastForm("api/GCM/CheckCharacterName")["CharacterName"]);
				Assert.False(LoadingToast.IsShowing);

				// A name the server doesn't know: its alert, no talk, and OK goes back.
				MainTitle.BackScene();
				app.Run(1f);
				app.Reply("api/GCM/CheckCharacterName", "{'ErrorCode':31,'ErrorMessage':'No such character'}");
				NewChat(app, "Nobody");
				app.Until(() => app.Alert() == "No such character", "the name check's alert");
				// The ?. lets a missing talk window pass the check, since any open talk must not
				// be with Nobody.
				Assert.NotEqual("Nobody", OpenTalk()?._CurrentToName);
				app.Tap("StaticUI/Alret_OneButton(Clone)/btnPositive");
				app.Until(() => app.Main().IsShowing, "the way back");
			}
		}

		const string GuildWin = "StaticUI/Guild(Clone)";

		/// <summary>
		/// Expected first row of the guild chat: date_format filled with year, month, day and
		/// weekday.
		/// </summary>
		static string Today() { DateTime d = DateTime.Now; return string.Format(Localization.Get("date_format"), d.Year, d.Month, d.Day, Utils.GetStrDayOfWeek(d)); }

		/// <summary>
		/// The post body the web pages log, with cid fixed at 1001 because every test here signs in
		/// as Aria.
		/// </summary>
		static string Post() { Account a = Account.Get; return " post access_token=" + a.AccessToken + "," + a.NPID + "," + a.CyletixSN + "&cid=1001"; }

		static void EnterGuildChat(App app)
		{
			app.Tap("StaticUI/SideMenu/tgGuild");
			app.Until(() => CWindow.Get(UIDS.GuildPlace) != null && CWindow.Get(UIDS.GuildPlace).IsShowing, "the guild page");
			// The chat opens from the guild page; the caller waits for the chat itself.
			app.Tap("StaticUI/GuildPlace(Clone)/btnEnterChat");
		}

		[Fact]
		public void GuildPlaceShowsTheGuildAndItsChatTracksMembersAndMessages()
		{
			using (App app = SignedIn())
			{
				EnterGuildChat(app);
				const string place = "StaticUI/GuildPlace(Clone)";
				Assert.Equal("Sample Guild", app.Find<UILabel>(place + "/_lbGuildName").text);
				Assert.Equal("Welcome", app.Find<UILabel>(place + "/_lbGuildeNotice").text);
				// The label keeps its color tags; level 3 and 1200 GP come from the default guild
				// answer.
				Assert.Equal("[666666]Lv.[-][FF1F00FF]3[-] [666666]/[-] [FF1F00FF]1200[-] [666666]GP[-]", app.Find<UILabel>(place + "/_lbLevel").text);
				app.Tap(place + "/btnEnterAgit");
				Assert.True(app.Logged("web page \"" + Localization.Get("guild_agit") + "\": http://127.0.0.1:" + App.Port + "/m/Account?redirectUrl=/GuildAgit" + Post()));

				// The date row and an open guild socket together mean the chat is connected.
				app.Until(() => GuildRow(Today()) != null && !GuildChatManager.Instance.IsNullOrClose(), "the connected row");
				Assert.Equal("Sample Guild", app.Find<UILabel>(GuildWin + "/_lbTitle").text);
				// Bob joins over the guild path with cid Bob. The chat shows his join and the
				// member count 3 of 4.
				using (Partner bob = new Partner("guild", "Bob"))
				{
					app.Until(() => GuildRow(string.Format(Localization.Get("chat_join"), "Bob")) != null, "Bob's join");
					Assert.Equal("[666666]" + Localization.Get("guild_user") + " : [-][FF1F00FF]3[-][666666]/4", app.Find<UILabel>(GuildWin + "/_lbGuildUsers").text);

					Say(app, GuildWin, "hello guild");
					app.Until(() => GuildRow("hello guild") != null, "one's own message");
					Assert.Equal("APP", App.Label(GuildRow("hello guild"), "_lbKind"));
					// Aria's message reaches Bob as a status 21 frame with her name and text.
					Assert.Single(bob.Got("status", "21", "CharacterName", "Aria", "Message", "hello guild"));
					Assert.Equal("", app.Find<UIInput>(GuildWin + "/_bottom/_iptMessage").value);

					// Bob sends plain text, not JSON. The row shows him as sender with kind GAME.
					bob.Send("hi from the game");
					app.Until(() => GuildRow("hi from the game") != null, "Bob's message");
					Assert.Equal("Bob", App.Label(GuildRow("hi from the game"), "_lbSender"));
					Assert.Equal("GAME", App.Label(GuildRow("hi from the game"), "_lbKind"));

					// A forbidden word hides the message; six digits of one's own warn; an empty line isn't sent.
					bob.Send("바보");
					app.Until(() => GuildRow(Localization.Get("chat_filter_tip")) != null, "the filter notice");
					Assert.Null(GuildRow("바보"));
					// Six digits with spaces between them, as in 12 34 56, still bring the
					// chat_security_warning row, and the message itself is still sent.
					Say(app, GuildWin, "call 12 34 56");
					app.Until(() => GuildRow("call 12 34 56") != null && GuildRow(Localization.Get("chat_security_warning")) != null, "the security warning");
					Say(app, GuildWin, "");
					app.Until(() => bob.Got("status", "21").Count >= 4, "Bob's copies");
					app.Run(1f);
					// After one more second the count is still 4, so the empty line added no
					// frame.
					Assert.Equal(4, bob.Got("status", "21").Count);
				}
				// Disposing Partner closes Bob's socket. The leave row appears and the count drops
				// to 2.
				app.Until(() => GuildRow(string.Format(Localization.Get("chat_leave"), "Bob")) != null, "Bob's leave");
				Assert.Contains("[FF1F00FF]2[-]", app.Find<UILabel>(GuildWin + "/_lbGuildUsers").text);
			}
		}

		[Fact]
		public void GuildMembersAreListedOnlineByKindThenOffline()
		{
			using (App app = SignedIn())
			{
				EnterGuildChat(app);
				app.Until(() => GuildRow(Today()) != null, "the connected row");
				// The reply lists Eve before Dan. Yet Dan is listed online after Aria and Eve
				// under offline, so the rows group by online state and not by reply order.
				app.Reply("api/GuildUser", "{'ErrorCode':0,'GuildUsers':[{'GuildMemberRank':'Master','strNameInGroup':'Aria'},{'GuildMemberRank':'Member','strNameInGroup':'Eve'},{'GuildMemberRank':'Member','strNameInGroup':'Dan'}]}");
				app.Tap(GuildWin + "/btnGuildUser");
				const string list = "StaticUI/GuildUsers(Clone)/_Users/_List/";
				app.Until(() => GameObject.Find(list + "0004") != null, "the member rows");
				Assert.Equal("1001", app.Server.LastForm("api/GuildUser")["cid"]);
				// The online title carries its count and color tag; names use grey tags, and
				// offline names a lighter one.
				Assert.Equal("[F91E01FF]" + Localization.Get("online") + " (2)", app.Find<UILabel>(list + "0000/_lbNamelv").text);
				Assert.Equal(new[] { "[444444]Aria", "Master", "APP" }, new[] { "_lbNamelv", "_lbClass", "_lbType" }.Select(l => app.Find<UILabel>(list + "0001/" + l).text));
				Assert.Equal(new[] { "[444444]Dan", "GAME" }, new[] { "_lbNamelv", "_lbType" }.Select(l => app.Find<UILabel>(list + "0002/" + l).text));
				Assert.Equal("[444444]" + Localization.Get("offline") + " (1)", app.Find<UILabel>(list + "0003/_lbNamelv").text);
				Assert.Equal("[999999]Eve", app.Find<UILabel>(list + "0004/_lbNamelv").text);
				// While the members popup is open it takes the go-back event, and closing it gives
				// the event back.
				Assert.True(MainTitle.IsStealGobackEvent());
				app.Tap("StaticUI/GuildUsers(Clone)/_btnClose");
				Assert.False(MainTitle.IsStealGobackEvent());
			}
		}

		[Fact]
		public void ARefusedGuildChatAlertsAndACharacterWithoutGuildIsSentBack()
		{
			using (App app = SignedIn())
			{
				// The guild socket answers with an error whose ErrorMessage is a localization key;
				// the alert shows its localized text.
				app.Reply("guild", "{'ErrorCode':62,'ErrorMessage':'err_is_block_user'}");
				EnterGuildChat(app);
				app.Until(() => app.Alert() == Localization.Get("err_is_block_user"), "the refusal");
				app.Run(1f);
				app.Tap("StaticUI/Alret_OneButton(Clone)/btnPositive");
				// OK leaves the chat window for the guild page, and the refused socket is closed.
				app.Until(() => !CWindow.Get(UIDS.Guild).IsShowing && CWindow.Get(UIDS.GuildPlace).IsShowing, "the way back");
				Assert.True(GuildChatManager.Instance.IsNullOrClose());

				MainTitle.BackScene();
				app.Run(1f);
				// The test expects Kyle to have no guild, so the guild tab answers with
				// not_join_guild.
				SeletedCharacterItem kyle = UnityEngine.Object.FindObjectsOfType<SeletedCharacterItem>().First(i => i.GetCharacter().Name == "Kyle");
				app.Tap(kyle.transform.Find("_SeleteWidget").gameObject);
				// Another character drops the refused socket, so the next guild chat builds its own.
				Assert.True(GuildChatManager.Instance.IsNull());
				app.Tap("StaticUI/SideMenu/tgGuild");
				app.Until(() => app.Alert() == Localization.Get("not_join_guild"), "the no-guild alert");
			}
		}

		[Fact]
		public void ANetworkChangeClosesAndReopensBothChatSockets()
		{
			using (App app = SignedIn())
			{
				EnterGuildChat(app);
				app.Until(() => GuildRow(Today()) != null && !GuildChatManager.Instance.IsNullOrClose(), "the guild chat");
				// "false" closes the whisper socket and drops the guild socket entirely, and a
				// closed-connection row appears in the chat.
				AndroidNativeManager.Instance.NetworkChckeing("false");
				Assert.True(TalkChatManager.Instance.IsNullOrClose());
				Assert.True(GuildChatManager.Instance.IsNull());
				app.Until(() => GuildRow(Localization.Get("chat_connection_closed")) != null, "the lost-connection row");

				AndroidNativeManager.Instance.NetworkChckeing("true");
				app.Until(() => !TalkChatManager.Instance.IsNullOrClose() && !GuildChatManager.Instance.IsNullOrClose(), "both sockets again");
				// A new Partner shows the reopened whisper socket receives frames. The old pending
				// message is still stored only once.
				using (Partner bob = new Partner("whisper"))
				{
					bob.Send("{'Type':'2','CharacterName':'Bob','ToName':'Aria','Message':'back?','MessageID':'m9','ServerName':'server_pr','CID':'0'}");
					app.Until(() => Talks("Bob").Any(t => t.Message == "back?"), "a whisper on the new socket");
				}
				Assert.Single(Talks("Bob"), t => t.Message == "Hi Aria");
			}
		}

		[Fact]
		public void TheBlockListListsAddsRemovesAndStopsWhispers()
		{
			using (App app = SignedIn())
			{
				// Two blocks: only the one with FromCID 1001 is listed for Aria, but IsBlock still
				// knows the other by its cid and name.
				string block = "{'ServerCode':1,'FromCID':'1001','rowID':5,'Name':'Spammer','Level':50,'Class':2},{'ServerCode':1,'FromCID':'1002','rowID':6,'Name':'Other','Level':9,'Class':1}";
				app.Reply("api/GetWhisperBlock", "{'ErrorCode':0,'Blocks':[" + block + "]}");
				app.Reply("api/AddWhisperBlock", "{'ErrorCode':0,'ErrorMessage':''}");
				OpenFriends(app, "toggleBlock");
				Func<string[]> names = () => app.Find(Friends + "/_BlockList/_Offset").GetComponentsInChildren<BlockListItem>().Select(b => App.Label(b, "_lbName")).ToArray();
				app.Until(() => Blocks.Get() != null && !LoadingToast.IsShowing, "the block list");
				// The block list request posts an empty form.
				Assert.Empty(app.Server.LastForm("api/GetWhisperBlock"));
				Assert.Equal(new[] { "Spammer" }, names());
				Assert.True(Blocks.Get().IsBlock(1002, "Other"));

				// Set before the add so the reload after it lists Troll too.
				app.Reply("api/GetWhisperBlock", "{'ErrorCode':0,'Blocks':[" + block + ",{'ServerCode':1,'FromCID':'1001','rowID':7,'Name':'Troll','Level':1,'Class':1}]}");
				app.Tap(Friends + "/_BlockList/btnAddBlock");
				Assert.Equal(Localization.Get("add_block_tip"), app.Alert());
				// An empty input sends nothing, though its label shows a placeholder.
				app.Find<UIInput>("StaticUI/Alret_Input(Clone)/_ipt").defaultText = "Name";
				app.Tap("StaticUI/Alret_Input(Clone)/btnPositive");
				// The refusal comes as the input_target toast, not an alert, and no
				// AddWhisperBlock form is posted.
				Assert.Equal(Localization.Get("input_target"), app.ToastText());
				Assert.Null(app.Server.LastForm("api/AddWhisperBlock"));
				app.Tap(Friends + "/_BlockList/btnAddBlock");
				app.Type("StaticUI/Alret_Input(Clone)/_ipt", "Troll");
				app.Tap("StaticUI/Alret_Input(Clone)/btnPositive");
				app.Until(() => names().Length == 2 && !LoadingToast.IsShowing, "the reloaded list");
				Assert.Equal("Troll", app.Server.LastForm("api/AddWhisperBlock")["toName"]);
				// After a successful add the input alert is released and no exception is logged.
				Assert.Null(app.Find<BlockList>(Friends + "/_BlockList")._CurrentAlret);
				Assert.False(app.Logged("[Exception]"));

				// A blocked name can't be whispered.
				app.Tap(Friends + "/toggleTalkList");
				app.Reply("api/GCM/CheckCharacterName", "{'ErrorCode':0,'ErrorMessage':''}");
				// A blocked name gets target_is_wrong even though the server accepted it.
				NewChat(app, "Troll");
				app.Until(() => app.Alert() == Localization.Get("target_is_wrong"), "the wrong-target alert");
				app.Tap("StaticUI/Alret_OneButton(Clone)/btnPositive");

				app.Tap(Friends + "/toggleBlock");
				app.Until(() => names().Length == 2 && !LoadingToast.IsShowing, "the list again");
				// Removing posts the row's rowID, 5 for Spammer, to the same AddWhisperBlock path
				// as adding.
				app.Tap(app.Find(Friends + "/_BlockList/_Offset").GetComponentsInChildren<BlockListItem>().First(b => App.Label(b, "_lbName") == "Spammer").transform.Find("_btnRemove").gameObject);
				app.Until(() => names().Length == 1 && !LoadingToast.IsShowing, "the removal");
				Assert.Equal("5", app.Server.LastForm("api/AddWhisperBlock")["rowID"]);
				Assert.Equal(new[] { "Troll" }, names());
				Assert.False(Blocks.Get().IsBlock(1001, "Spammer"));

				// Unblocked elsewhere: a reload with no blocks lets Troll be whispered again.
				app.Reply("api/GetWhisperBlock", "{'ErrorCode':0,'Blocks':[]}");
				app.Tap(Friends + "/toggleTalkList");
				app.Tap(Friends + "/toggleBlock");
				app.Until(() => names().Length == 0 && !LoadingToast.IsShowing, "the empty list");
				Assert.False(Blocks.Get().IsBlock(1001, "Troll"));

				// A reload that fails: its alert, and the loading toast goes.
				app.Tap(Friends + "/toggleTalkList");
				Fails(app, "api/GetWhisperBlock", () => app.Tap(Friends + "/toggleBlock"));
				Assert.False(LoadingToast.IsShowing);
			}
		}

		[Fact]
		public void TheMegaphoneListShowsMessagesAndWhispersTheirSenders()
		{
			using (App app = SignedIn())
			{
				DateTime at = DateTime.Now;
				// Both rows carry the same tick time, so the date label must equal
				// Utils.GetAmPmDate of that time.
				app.Reply("api/MegaPhoneList", "{'ErrorCode':0,'Result':[{'CharName':'Bob','CID':'1002','Content':'WTS sword','RegDate':" + at.Ticks + ",'RID':'77'},{'CharName':'Aria','CID':'1001','Content':'hi all','RegDate':" + at.Ticks + ",'RID':'76'}]}");
				app.Tap("StaticUI/SideMenu/tgMegaphone");
				const string list = "StaticUI/MegaPhone(Clone)/_megaphoneList/_List/";
				app.Until(() => GameObject.Find(list + "0001") != null && !LoadingToast.IsShowing, "the megaphone rows");
				// The list request posts Aria's cid, a count of 20 and lastMegaphoneID 0.
				Assert.Equal(new[] { "1001", "20", "0" }, new[] { "cid", "count", "lastMegaphoneID" }.Select(k => app.Server.LastForm("api/MegaPhoneList")[k]));
				Assert.Equal(new[] { "WTS sword", "Bob", Utils.GetAmPmDate(at) }, new[] { "_lbContent", "_lbName", "_lbDate" }.Select(l => app.Find<UILabel>(list + "0000/" + l).text));

				// One's own message can't be answered by whisper; Bob's can.
				app.Tap(list + "0001");
				app.Tap(list + "0001/_Slider/btnWhisper");
				Assert.Equal(Localization.Get("target_is_wrong"), app.Alert());
				app.Tap("StaticUI/Alret_OneButton(Clone)/btnPositive");
				app.Tap(list + "0000");
				app.Tap(list + "0000/_Slider/btnWhisper");
				app.Until(() => OpenTalk() != null && OpenTalk()._CurrentToName == "Bob", "the talk with Bob");

				// A refresh that finds nothing says so.
				MainTitle.BackScene();
				app.Run(1f);
				app.Reply("api/MegaPhoneList", "{'ErrorCode':0,'Result':[]}");
				app.Tap("StaticUI/MegaPhone(Clone)/btnReflash");
				// An empty refresh removes all rows and shows the not_megaphone_list label.
				app.Until(() => GameObject.Find(list + "0000") == null && !LoadingToast.IsShowing, "the empty refresh");
				Assert.Equal(Localization.Get("not_megaphone_list"), app.Find<UILabel>("StaticUI/MegaPhone(Clone)/_megaphoneList/_lbError").text);

				// A refresh that fails: its alert, and the loading toast goes.
				Fails(app, "api/MegaPhoneList", () => app.Tap("StaticUI/MegaPhone(Clone)/btnReflash"));
				Assert.False(LoadingToast.IsShowing);
			}
		}

		[Fact]
		public void CommunityAndUccBoardsOpenInTheWebView()
		{
			using (App app = SignedIn())
			{
				// Base of every expected board URL on the test server.
				string web = "http://127.0.0.1:" + App.Port + "/m";
				// Each row holds the side menu tab, the place window, the button, the title key
				// and the board page name.
				foreach (string[] b in new[] {
					new[] { "tgCommunity", "CommunityPlace", "btnSVBoard", "server_board", "ServerBoard" },
					new[] { "tgCommunity", "CommunityPlace", "btnAttBoard", "attack_board", "TipBoard" },
					new[] { "tgCommunity", "CommunityPlace", "btnEvBoard", "event_board", "EventBoard" },
					new[] { "tgCommunity", "CommunityPlace", "btnScreenShot", "screen_shot", "ScreenBoard" },
					new[] { "tgCommunity", "CommunityPlace", "btnArt", "enthusiast_art", "FanArtBoard" },
					new[] { "tgCommunity", "CommunityPlace", "btnComic", "comic_strips", "CartoonBoard" },
					new[] { "tgUcc", "UccPlace", "btnScreenShot", "screen_shot", "ScreenBoard" },
					new[] { "tgUcc", "UccPlace", "btnComic", "comic_strips", "CartoonBoard" } })
				{
					// The place window is opened only when missing, so consecutive rows of one
					// place reuse it.
					if (GameObject.Find("StaticUI/" + b[1] + "(Clone)") == null) { app.Tap("StaticUI/SideMenu/" + b[0]); app.Run(1f); }
					// Clearing the log means each Logged check sees only this button's page.
					app.Log.Clear();
					app.Tap("StaticUI/" + b[1] + "(Clone)/" + b[2]);
					// Expected log: the account redirect to the board with type=1, followed by the
					// post body.
					Assert.True(app.Logged("web page \"" + Localization.Get(b[3]) + "\": " + web + "/Account?redirectUrl=" + web + "/" + b[4] + "&type=1" + Post()), b[1] + " " + b[2]);
				}
			}
		}

		static void NewChat(App app, string name)
		{
			// Opens the new-chat input from the talk history, types the name and confirms. The
			// talk tab must already be open.
			app.Tap(Friends + "/_TalkHistory/btnNewChat");
			app.Type("StaticUI/Alret_Input(Clone)/_ipt", name);
			app.Tap("StaticUI/Alret_Input(Clone)/btnPositive");
		}
	}
}
