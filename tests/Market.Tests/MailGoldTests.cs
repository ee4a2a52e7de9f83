/*
 * Drives the app end to end through App for the mail and gold-transfer screens: each test starts a
 * fresh App, runs the start sequence, signs in, then taps and types on scene paths and reads
 * labels back. Each server reply is written with Reply before the tap, drag or sign-in that
 * requests it, and Server.LastForm then shows the fields the app sent for that path. Rows builds
 * mail-list JSON, and PickGold, Confirm and SendAndCheck chain the send-gold steps in the order
 * the window needs them: open and pick, confirm the amount, tick a receiver, send, accept the
 * question, then reach the auth prompt.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Market.Tests
{
	/// <summary>Mail (letters, reader, stand-by letters) and gold transfer (send, history).</summary>
	public class MailGoldTests
	{
		/// <summary>
		/// Builds count mail rows as single-quoted JSON (App.Reply turns ' into "), with i running
		/// from the from value. MailID is 5000+i, only i 0 is a text mail (type 1), and the day is
		/// i%9+1, so it stays one digit. For example, i 20 gives MailID 5020, arriving '01-03
		/// 10:00' and posted '01-03 09:00'. Titles carry the [333333] prefix and the box word.
		/// </summary>
		static string Rows(int from, int count, string box)
		{
			return string.Join(",", Enumerable.Range(from, count).Select(i => "{'MailID':'" + (5000 + i) + "','MailType':" + (i == 0 ? 1 : 2)
				+ ",'ArriveTime':'01-0" + (i % 9 + 1) + " 10:00','PostedTime':'01-0" + (i % 9 + 1) + " 09:00','ExpireTime':'02-01 10:00'"
				+ ",'Title':'[333333]" + box + " " + i + "','ToName':'To" + i + "','FromName':'From" + i + "'}"));
		}

		/// <summary>Opens the mail window from the side menu and waits for the received list.</summary>
		static void OpenLetters(App app, string rows)
		{
			// The reply is written before the tap, so the list request the window sends on opening
			// gets these rows; the wait ends when the first row, 0000, exists.
			app.Reply("api/Letter", "{'ErrorCode':0,'ErrorMessage':'','MailListItems':[" + rows + "]}");
			app.Tap("StaticUI/SideMenu/tgLatter");
			app.Until(() => GameObject.Find("StaticUI/Letter(Clone)/_GetList/_List/0000") != null, "the received mail");
		}

		[Fact]
		public void TheMailTabsListReceivedAndSentMailWithTheirOwnTimesPageByPage()
		{
			using (App app = new App())
			{
				app.Start();
				app.SignIn();
				OpenLetters(app, Rows(0, 20, "Got"));
				var form = app.Server.LastForm("api/Letter");
				// 1002 is the signed-in character's cid in the sample data, and the first page
				// asks with lastMailID 0.
				Assert.Equal(new[] { "1002", "receive", "0" }, new[] { form["cid"], form["ListType"], form["lastMailID"] });
				const string got = "StaticUI/Letter(Clone)/_GetList/_List/";
				// A received row shows ArriveTime then FromName: row 0 arrives '01-01 10:00' from
				// From0.
				Assert.Equal("01-01 10:00 From0", app.Text(got + "0000/_lbName"));
				Assert.Equal("[333333]Got 1", app.Text(got + "0001/_lbTitle"));
				// A text mail (type 1) has no attachment marker.
				Assert.False(app.Find(got + "0000").transform.Find("_spIsItem").gameObject.activeSelf);
				// Row 0001 is type 2, so its marker is active. The marker is reached through
				// transform.Find because app.Find uses GameObject.Find, which returns only active
				// objects.
				Assert.True(app.Find(got + "0001").transform.Find("_spIsItem").gameObject.activeSelf);

				// Scrolling to row 10 asks for the next page after the last mail.
				app.Reply("api/Letter", "{'ErrorCode':0,'ErrorMessage':'','MailListItems':[" + Rows(20, 1, "Got") + "]}");
				MarketPlayer.Program.Command("drag StaticUI/Letter(Clone)/_GetList 0 1000");
				app.Until(() => GameObject.Find(got + "0020") != null, "the second page");
				// 5019 is the MailID of row 19, the last of the first 20 rows; row 20's day is
				// 20%9+1 = 3.
				Assert.Equal("5019", app.Server.LastForm("api/Letter")["lastMailID"]);
				Assert.Equal("01-03 10:00 From20", app.Text(got + "0020/_lbName"));

				// The sent tab shows when each mail was posted and to whom.
				app.Reply("api/Letter", "{'ErrorCode':0,'ErrorMessage':'','MailListItems':[" + Rows(0, 2, "Sent") + "]}");
				app.Tap("StaticUI/Letter(Clone)/toggleSent");
				const string sent = "StaticUI/Letter(Clone)/_SentList/_List/";
				app.Until(() => GameObject.Find(sent + "0001") != null, "the sent mail");
				// The sent tab asks with ListType send, and its rows show PostedTime then ToName,
				// so row 1 reads '01-02 09:00 To1'.
				Assert.Equal("send", app.Server.LastForm("api/Letter")["ListType"]);
				Assert.Equal("01-02 09:00 To1", app.Text(sent + "0001/_lbName"));
			}
		}

		[Fact]
		public void AMailShowsItsTextGoldAndItems()
		{
			using (App app = new App())
			{
				app.Start();
				app.SignIn();
				OpenLetters(app, Rows(0, 2, "Got"));
				// Both items use icon/potion.png, so a copy of a sample image is placed under
				// data/api/Market/icon for item1's texture wait to end.
				Directory.CreateDirectory(Path.Combine(app.Dir, "data/api/Market/icon"));
				File.Copy(Path.Combine(app.Dir, "data/m/img/event1.png"), Path.Combine(app.Dir, "data/api/Market/icon/potion.png"));
				app.Reply("api/Mail", "{'ErrorCode':0,'ErrorMessage':'','MailInfo':{'Content':'Hello','chargedGold':'0','Gold':'50000','ItemList':["
					+ "{'ItemName':'Potion','ItemCount':3,'Icon':'icon/potion.png'},{'ItemName':'Sword','ItemCount':1,'Icon':'icon/potion.png'}]}}");
				const string row = "StaticUI/Letter(Clone)/_GetList/_List/0001";
				app.Tap(row);
				// Until treats a throw as not yet, so Text failing before the reader exists only
				// keeps the loop stepping.
				app.Until(() => App.Win(UIDS.LetterReader) != null && app.Text(App.Win(UIDS.LetterReader) + "_lbContent") == "Hello", "the mail");
				string reader = App.Win(UIDS.LetterReader);
				app.Until(() => app.Find<UITexture>(reader + "_Items/item1/_iconTexture").mainTexture != null, "the item icons");
				// Row 0001 is MailID 5001.
				Assert.Equal("5001", app.Server.LastForm("api/Mail")["MailID"]);
				// Opened mail turns grey in the list.
				Assert.Equal("[999999]Got 1", app.Text(row + "/_lbTitle"));
				// The reader keeps the title as sent, with its [333333] prefix, while the list row
				// has turned [999999].
				Assert.Equal("[333333]Got 1", app.Text(reader + "_lbTitle"));
				Assert.Equal("From1", app.Text(reader + "_lbFromTO"));
				Assert.Equal(Localization.Get("attach_golld"), app.Text(reader + "_lbInclusion"));
				// Charged gold is 0, so the attach label is used and Gold '50000' shows with
				// separators.
				Assert.Equal("50,000", app.Text(reader + "_lbCargedGold"));
				Assert.True(app.Find(reader + "_GoldGroup").activeSelf);
				// A count of 1 shows an empty label; Potion's 3 shows.
				Assert.Equal(new[] { "3", "" }, new[] { 0, 1 }.Select(i => app.Text(reader + "_Items/item" + i + "/_lbItemCount")));
				// The slots past the items stay empty.
				Assert.False(app.Find(reader + "_Items/item2").transform.Find("_iconTexture").gameObject.activeSelf);
				// An attachment tap shows the item's name in the tooltip.
				app.Tap(reader + "_Items/item1");
				Assert.Equal("Sword", app.Text(reader + "Tooltip/_lbWidget"));

				// Charged gold is shown before attached gold; with neither the gold row hides.
				app.Reply("api/Mail", "{'ErrorCode':0,'ErrorMessage':'','MailInfo':{'Content':'Pay','chargedGold':'1234567','Gold':'5','ItemList':[]}}");
				// Each next reply is written before closing the reader and tapping a row. The path
				// found for the first mail is reused, so the reader must reopen at the same place.
				app.Tap(reader + "_btnClose");
				app.Tap("StaticUI/Letter(Clone)/_GetList/_List/0000");
				app.Until(() => app.Text(reader + "_lbContent") == "Pay", "the second mail");
				Assert.Equal(Localization.Get("charge_golld"), app.Text(reader + "_lbInclusion"));
				// With chargedGold 1234567 the charge label wins over the attached 5, shown as
				// 1,234,567.
				Assert.Equal("1,234,567", app.Text(reader + "_lbCargedGold"));
				app.Reply("api/Mail", "{'ErrorCode':0,'ErrorMessage':'','MailInfo':{'Content':'Text','chargedGold':'0','Gold':'0','ItemList':[]}}");
				app.Tap(reader + "_btnClose");
				app.Tap(row);
				app.Until(() => app.Text(reader + "_lbContent") == "Text", "the third mail");
				// _GoldGroup is inactive now, so it is reached from the window root with
				// transform.Find; GameObject.Find would not return it.
				Assert.False(app.Find(reader.TrimEnd('/')).transform.Find("_GoldGroup").gameObject.activeSelf);
				// A failed detail shows its error and not the last mail's text.
				app.Reply("api/Mail", "{'ErrorCode':7,'ErrorMessage':'No such mail'}");
				app.Tap(reader + "_btnClose");
				app.Tap("StaticUI/Letter(Clone)/_GetList/_List/0000");
				app.Until(() => app.Alert() == "No such mail", "the error");
				app.Run(0.5f);
				// Half a second after the alert, the reader's content is empty rather than 'Text'
				// from the mail before.
				Assert.Equal("", app.Text(reader + "_lbContent"));
			}
		}

		[Fact]
		public void StandByLettersListQueuedMailThatCannotBeOpened()
		{
			using (App app = new App())
			{
				app.Start();
				app.SignIn();
				OpenLetters(app, Rows(0, 1, "Got"));
				// Queued rows carry only an id, a title and the two names, with no times or type.
				app.Reply("api/Letter", "{'ErrorCode':0,'ErrorMessage':'','MailListItems':[{'MailID':'9','Title':'Queued','ToName':'Kyle','FromName':'Aria'}]}");
				app.Tap("StaticUI/Letter(Clone)/btnStandByLetter");
				const string row = "StaticUI/StandByLetter(Clone)/_LetterList/_List/0000";
				app.Until(() => GameObject.Find(row) != null, "the stand-by letters");
				Assert.Equal("queued", app.Server.LastForm("api/Letter")["ListType"]);
				Assert.Equal("From : Aria / To : Kyle", app.Text(row + "/_lbName"));
				// Tapping a queued row only shows the letter_standby_tip3 toast; no reader opens.
				app.Tap(row);
				Assert.Equal(Localization.Get("letter_standby_tip3"), app.ToastText());
				Assert.Null(CWindow.Get(UIDS.LetterReader));
			}
		}

		/// <summary>Opens the send-gold window and picks the amount with the step buttons.</summary>
		static void PickGold(App app, params string[] steps)
		{
			// Opens the window only when it is not already open, so a later call reuses it and
			// keeps its state. Going by the totals these tests expect, btnGold100 adds 1,000,000,
			// btnGold10 adds 100,000 and btnGold50 adds 500,000. For example, steps '100','10'
			// give 1,100,000.
			if (GameObject.Find("StaticUI/SendGold(Clone)") == null)
			{
				app.Tap("StaticUI/SideMenu/tgSendGold");
				app.Until(() => GameObject.Find("StaticUI/SendGold(Clone)/_RecevierCharacters/MyCharacterListItem(Clone)") != null, "the receivers");
			}
			app.Tap("StaticUI/SendGold(Clone)/btnInputGold");
			foreach (string s in steps) app.Tap("StaticUI/SendGold(Clone)/InputGold(Clone)/btnGold" + s);
		}

		static void Confirm(App app)
		{
			// A second of frames on top of Tap's half second passes before the total is read.
			app.Tap("StaticUI/SendGold(Clone)/InputGold(Clone)/btnConfirm");
			app.Run(1f);
		}

		/// <summary>
		/// The auth prompt opens inside the SendGold window after the check reply.
		/// </summary>
		const string Auth = "StaticUI/SendGold(Clone)/Alret_Auth(Clone)/";

		/// <summary>Checks the receiver, sends, confirms, and waits for the auth prompt after the check.</summary>
		static void SendAndCheck(App app, string amount)
		{
			// The check reply is written first; it echoes receiver 1001 and the amount.
			app.Reply("api/GoldTransferCheck", "{'ErrorCode':0,'ErrorMessage':'','toCID':'1001','sendCount':'" + amount + "'}");
			app.Tap("StaticUI/SendGold(Clone)/_RecevierCharacters/MyCharacterListItem(Clone)/_tgCheck");
			app.Tap("StaticUI/SendGold(Clone)/btnSend");
			// The question names sender Kyle, receiver Aria and the amount without separators,
			// e.g. 1100000.
			Assert.Equal(string.Format(Localization.Get("send_gold_question"), "Kyle", "Aria", amount), app.Alert());
			app.Tap("StaticUI/Alret_TwoButton(Clone)/btnPositive");
			app.Until(() => GameObject.Find(Auth + "_iptAuth") != null, "the auth prompt");
		}

		[Fact]
		public void GoldIsCheckedThenSentWithTheSecondPassword()
		{
			using (App app = new App())
			{
				app.Start();
				app.SignIn();
				PickGold(app, "100", "10");
				Assert.Equal("1,100,000", app.Text("StaticUI/SendGold(Clone)/InputGold(Clone)/_lbDisplayGold"));
				Confirm(app);
				Assert.Equal("1,100,000", app.Text("StaticUI/SendGold(Clone)/_lbTotGold"));
				// Closed without confirming, the picker opens again on the confirmed total.
				PickGold(app, "10");
				// A further 100,000 is picked, then the picker is closed unconfirmed; reopening
				// shows 1,100,000, not 1,200,000.
				app.Tap("StaticUI/SendGold(Clone)/InputGold(Clone)/_btnClose");
				PickGold(app);
				Assert.Equal("1,100,000", app.Text("StaticUI/SendGold(Clone)/InputGold(Clone)/_lbDisplayGold"));
				Confirm(app);
				Assert.Equal("Aria", app.Text("StaticUI/SendGold(Clone)/_RecevierCharacters/MyCharacterListItem(Clone)/_lbName"));
				SendAndCheck(app, "1100000");
				var check = app.Server.LastForm("api/GoldTransferCheck");
				// cid 1002 sends the unformatted 1100000 to toCID 1001.
				Assert.Equal(new[] { "1002", "1100000", "1001" }, new[] { check["cid"], check["sendCount"], check["toCID"] });
				Assert.Equal(Localization.Get("2nd_password"), app.Text(Auth + "_lbTitleAuth"));

				// The transfer reply carries the new balance, which the label and the character's
				// Gold both take.
				app.Reply("api/GoldTransfer", "{'ErrorCode':0,'ErrorMessage':'','Gold':'2400000'}");
				app.Type(Auth + "_iptAuth", "pw2");
				app.Tap(Auth + "btnOk");
				app.Until(() => app.Text("StaticUI/SendGold(Clone)/_lbHaveGold") == "2,400,000", "the new balance");
				var send = app.Server.LastForm("api/GoldTransfer");
				Assert.Equal(new[] { "1100000", "1001", "pw2" }, new[] { send["sendCount"], send["toCID"], send["secondpassword"] });
				// With OTP off, the form carries secondpassword and no authCode.
				Assert.False(send.ContainsKey("authCode"));
				Assert.Equal(2400000, CharacterManager.Instance.SeletedCharacter.Gold);
				Assert.Equal(Localization.Get("send_gold_done"), app.ToastText());
			}
		}

		[Fact]
		public void ACharacterWithOtpSendsTheCodeInstead()
		{
			using (App app = new App())
			{
				app.Start();
				// The api reply is rewritten before sign-in so that sign-in gets OTP true. Replace
				// matches only the exact text "OTP": false, so any other spacing in the sample
				// file leaves OTP off and the title check below fails.
				app.Reply("api", File.ReadAllText(Path.Combine(app.Dir, "data/api.json")).Replace("\"OTP\": false", "\"OTP\": true"));
				app.SignIn();
				PickGold(app, "10");
				Confirm(app);
				SendAndCheck(app, "100000");
				Assert.Equal(Localization.Get("otp"), app.Text(Auth + "_lbTitleAuth"));
				// The OTP prompt accepts digits only.
				Assert.Equal(UIInput.Validation.Integer, app.Find<UIInput>(Auth + "_iptAuth").validation);
				app.Reply("api/GoldTransfer", "{'ErrorCode':0,'ErrorMessage':'','Gold':'3400000'}");
				app.Type(Auth + "_iptAuth", "123456");
				app.Tap(Auth + "btnOk");
				app.Until(() => app.Text("StaticUI/SendGold(Clone)/_lbHaveGold") == "3,400,000", "the new balance");
				var send = app.Server.LastForm("api/GoldTransfer");
				Assert.Equal("123456", send["authCode"]);
				Assert.False(send.ContainsKey("secondpassword"));
			}
		}

		[Fact]
		public void WrongAmountsAndAWrongSecondPasswordAreRefused()
		{
			using (App app = new App())
			{
				app.Start();
				app.SignIn();
				// No amount picked: under the 100,000 minimum.
				PickGold(app);
				Confirm(app);
				// With no amount picked the total is 0, below 100,000, so sending stops at the
				// toast and no question alert opens.
				app.Tap("StaticUI/SendGold(Clone)/_RecevierCharacters/MyCharacterListItem(Clone)/_tgCheck");
				app.Tap("StaticUI/SendGold(Clone)/btnSend");
				Assert.Equal(Localization.Get("lack_send_gold"), app.ToastText());
				Assert.Null(app.Alert());

				// 3,500,000 owned: a step reaching it is refused with the warning, the total stays.
				PickGold(app, "100", "100", "100");
				const string input = "StaticUI/SendGold(Clone)/InputGold(Clone)/";
				// The warning is invisible (alpha 0) until a step is refused. After 3,000,000,
				// btnGold50's 500,000 would reach the 3,500,000 owned, so the warning shows and
				// the total stays.
				Assert.Equal(0f, app.Find<UIWidget>(input + "_lbWarning").alpha);
				app.Tap(input + "btnGold50");
				Assert.Equal(1f, app.Find<UIWidget>(input + "_lbWarning").alpha);
				Assert.Equal(Localization.Get("error_gold_not_enough"), app.Text(input + "_lbWarning"));
				Assert.Equal("3,000,000", app.Text(input + "_lbDisplayGold"));
				Confirm(app);
				Assert.Equal("3,000,000", app.Text("StaticUI/SendGold(Clone)/_lbTotGold"));

				// A wrong second password shows the server's error and keeps the balance.
				SendAndCheck(app, "3000000");
				app.Reply("api/GoldTransfer", "{'ErrorCode':71,'ErrorMessage':'The second password is wrong.'}");
				app.Type(Auth + "_iptAuth", "bad");
				app.Tap(Auth + "btnOk");
				app.Until(() => app.Alert() == "The second password is wrong.", "the error alert");
				// The refused transfer leaves both the label and CharacterManager's Gold at
				// 3,500,000.
				Assert.Equal("3,500,000", app.Text("StaticUI/SendGold(Clone)/_lbHaveGold"));
				Assert.Equal(3500000, CharacterManager.Instance.SeletedCharacter.Gold);
			}
		}

		[Fact]
		public void TheTransferHistoryShowsSentAndReceivedGold()
		{
			using (App app = new App())
			{
				app.Start();
				app.SignIn();
				app.Tap("StaticUI/SideMenu/tgSendGold");
				// The reply is written after the window opens and before btnHistory is tapped.
				app.Reply("api/GoldTransferHistory", "{'ErrorCode':0,'ErrorMessage':'','limitRest':'5000000','Historys':["
					+ "{'JournalID':7,'Logdate':'2024-01-02 10:00','senderName':'Kyle','receiverName':'Aria','SendCount':'100000','AfterCount':'900000'},"
					+ "{'JournalID':6,'Logdate':'2024-01-01 10:00','senderName':'Aria','receiverName':'Kyle','SendCount':'2500000','AfterCount':'1000000'}]}");
				app.Tap("StaticUI/SendGold(Clone)/btnHistory");
				const string list = "StaticUI/SendGoldHistory(Clone)/_HistoryList/";
				app.Until(() => GameObject.Find(list + "_List/0001") != null, "the history");
				// The first history page asks with lastJournalID 0.
				Assert.Equal("0", app.Server.LastForm("api/GoldTransferHistory")["lastJournalID"]);
				Assert.Equal(string.Format(Localization.Get("remain_gold_format"), "5,000,000"), app.Text(list + "_lbRemainGold"));
				// Reads a row's five labels in order: name, type, date, balance, amount.
				string[] Row(string r) => new[] { "_lbNickName", "_lbType", "_lbDate", "_lbBalanceGold", "_lbGold" }.Select(l => app.Text(list + "_List/" + r + "/" + l)).ToArray();
				// Journal 7 was sent by Kyle, so the row names the other side, Aria, with the sent
				// label in [205174]. Journal 6 came from Aria and shows the received label in
				// [d73939]. Amounts get separators: 100000 becomes 100,000 and AfterCount 900000
				// becomes 'balance 900,000'.
				Assert.Equal(new[] { "Aria", "[205174]" + Localization.Get("sent_gold"), "2024-01-02 10:00", Localization.Get("balance") + " 900,000", "100,000" }, Row("0000"));
				Assert.Equal(new[] { "Aria", "[d73939]" + Localization.Get("got_gold"), "2024-01-01 10:00", Localization.Get("balance") + " 1,000,000", "2,500,000" }, Row("0001"));
				Assert.Equal("05_gold_plus", app.Find<UISprite>(list + "_List/0001/_spTypeIcon").spriteName);

				// A failed request takes the loading toast down with its alert.
				app.NoReply("api/GoldTransferHistory");
				app.Tap("StaticUI/SendGold(Clone)/btnHistory");
				app.Until(() => app.Alert() != null, "the error");
				Assert.False(LoadingToast.IsShowing);
			}
		}
	}
}
