/*
 * Tests the market screens end to end through the App harness. Each test starts the app and signs
 * in. It queues canned single-quoted JSON replies per server path with Reply, or withholds them
 * with NoReply. It then taps and types into scene objects by hierarchy path and checks the last
 * form sent on a path, along with labels, toasts, alerts, PlayerPrefs and cached DataStructs. Ti
 * and Inv build the item JSON, and After ties each action to the next request on a path and waits
 * for the UI to settle. The final test drives the forbidden-word component directly, without an
 * App.
 */
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using UnityEngine;
using Xunit;

namespace Market.Tests
{
	/// <summary>Buy, sell, my trades, bookmarks, recent searches, search history, inventory, the trade board, APIInterface and the word filter.</summary>
	public class TradeDealTests
	{
		/// <summary>
		/// Builds one market listing as a detailStat object with an empty optionalStat, and the
		/// icon path is derived from cls. For example, Ti(501, "Sword", 15000, 3) yields TID '501',
		/// ItemPrice 15000, ItemCount 3 and Icon 'icon/sword_01.png'. OriginalItemName defaults to
		/// "Sword" even when name differs, which the recent-search test relies on.
		/// </summary>
		static string Ti(long tid, string name, long price, int count, string cls = "sword_01", string orig = "Sword")
		{
			return "{'detailStat':{'TID':'" + tid + "','ItemClass':'" + cls + "','ItemName':'" + name + "','Icon':'icon/" + cls + ".png','OriginalItemName':'" + orig
				+ "','RequiredLevel':30,'QUALITY':2,'ItemPrice':" + price + ",'CharacterName':'Bob','ItemCount':" + count
				+ ",'CloseDate':'635000000000000000','SellPrice':'500','ItemRarity':'FFFFFF'},'optionalStat':{}}";
		}

		/// <summary>
		/// Builds one inventory entry whose ItemID is 9000 + slot, so slot 2 gives '9002', the
		/// itemID the sell test expects, and slot -1 gives '8999'. The detail half reuses Ti with
		/// tid 0 and price 0.
		/// </summary>
		static string Inv(int slot, int part, int count, string cls = "sword_01")
		{
			// Substring(14) drops the 14 characters "{'detailStat':" from Ti's output, so its
			// inner object, the optionalStat and the closing brace follow invenStat directly.
			return "{'invenStat':{'ItemID':'" + (9000 + slot) + "','Collection':0,'Part':" + part + ",'Slot':" + slot + ",'IsTradeable':true,'Tradable':true,'MaxDurabilityBonus':0,'ReducedDurability':0,'ExpireDesc':'','IsExpiration':false},'detailStat':"
				+ Ti(0, "Sword", 0, count, cls).Substring(14);
		}

		/// <summary>
		/// GetPrice reply used by every stand. Only sword_01 has figures, so other classes get no
		/// high or low price; the buy stand shows 300 and 100, and the sell stand starts its unit
		/// price at 200.
		/// </summary>
		const string Price = "{'ErrorCode':0,'Items':[{'LowestPrice':100,'HighestPrice':300,'ItemClass':'sword_01','ItemAttributeEx':'','AvgPrice':200}]}";

		static string Loc(string key) { return Localization.Get(key); }
		/// <summary>
		/// Returns the form of the last request on the path, or null if none was sent, which is how
		/// tests assert that a request never went out.
		/// </summary>
		static IReadOnlyDictionary<string, string> Sent(App app, string path) { return app.Server.LastForm(path); }

		/// <summary>Does act, then waits for a new request on the path and for done (by default: the loading toast gone).</summary>
		static IReadOnlyDictionary<string, string> After(App app, string path, System.Action act, System.Func<bool> done = null)
		{
			// Read before act runs, so the wait below can tell a new request from the one already
			// recorded.
			var before = Sent(app, path);
			act();
			// != on the interface type compares references, so the wait ends once LastForm hands
			// back a different object than before and the done condition holds; the path doubles
			// as the wait's label.
			app.Until(() => Sent(app, path) != before && (done ?? (() => !LoadingToast.IsShowing))(), path);
			// Lets the UI run another 0.3 seconds so labels and toasts updated by the reply are in
			// place before the test reads them.
			app.Run(0.3f);
			return Sent(app, path);
		}

		/// <summary>
		/// Collects the active components of type T under a root found by path. If the root is not
		/// in the scene, GameObject.Find returns null and the call throws, so callers only use it
		/// once the window exists.
		/// </summary>
		static T[] All<T>(string root) where T : Component { return GameObject.Find(root).GetComponentsInChildren<T>().Where(c => c.gameObject.activeInHierarchy).ToArray(); }

		/// <summary>Opens the first category's market list from the buy screen, as the player does.</summary>
		static void OpenMarket(App app, params string[] items)
		{
			// Replies are queued before any tap, because tapping the buy screen and the category
			// sends these requests at once.
			app.Reply("api/Market/LevelRanges", "{'ErrorCode':0,'Ranges':[{'MinLevel':1,'MaxLevel':30,'Title':'1~30'}]}");
			app.Reply("api/Market/QuickDyeColor", "{'ErrorCode':0,'Colors':[]}");
			app.Reply("api/Market/GetPrice", Price);
			app.Reply("api/Market/TradeItem", "{'ErrorCode':0,'Items':[" + string.Join(",", items) + "]}");
			app.Tap("StaticUI/SideMenu/tgShop");
			app.Tap("StaticUI/TradePlace(Clone)/btnBuyItem");
			app.Until(() => GameObject.Find("StaticUI/TradePlaceBuy(Clone)/_Offset/MainCategoryItem(Clone)") != null, "the categories");
			app.Tap("StaticUI/TradePlaceBuy(Clone)/_Offset/MainCategoryItem(Clone)");
			// Rows appear only after the TradeItem reply is applied, so the wait polls Row until
			// it stops returning null.
			app.Until(() => Row() != null, "the item rows");
		}

		static GameObject Row()
		{
			// Row checks the list root first so it can return null while the list is still
			// loading, rather than throw inside All.
			const string list = "StaticUI/TradeItemList(Clone)/_grid/_List";
			return GameObject.Find(list) == null ? null : All<TradeItemListItem>(list).Select(r => r.gameObject).FirstOrDefault();
		}


		/// <summary>Taps a row and waits for the detail panel (and the market price its stand asks); returns its path.</summary>
		static string OpenDetail(App app, GameObject row, bool priced = true)
		{
			// The buy and sell stands request GetPrice when the detail opens, so the wait covers
			// that request. The player's own listings open without a stand, and callers pass
			// priced false to skip it.
			if (priced) After(app, "api/Market/GetPrice", () => app.Tap(row));
			else app.Tap(row);
			app.Until(() => CWindow.Get(UIDS.ItemInfo) != null && CWindow.Get(UIDS.ItemInfo).IsShowing, "the item detail");
			// Returned as a path prefix that callers extend with "_ItemBuyStand/" or
			// "_RegisterGroup/_ItemSellStand/".
			return App.Win(UIDS.ItemInfo);
		}

		[Fact]
		public void BuysAfterTheCheckAndTheSecondPassword()
		{
			using (App app = new App())
			{
				app.Start();
				app.SignIn();
				OpenMarket(app, Ti(501, "Sword", 15000, 3));
				string stand = OpenDetail(app, Row()) + "_ItemBuyStand/";
				// High and low come from the Price reply, and 3,500,000 is the signed-in
				// character's gold.
				Assert.Equal(new[] { "300", "100", "3,500,000" }, new[] { app.Text(stand + "_lbUpPrice"), app.Text(stand + "_lbDwonPrice"), app.Text(stand + "_lbMyHaveGold") });
				app.Tap(stand + "_btnView");
				// The buy count starts at 1, so one plus gives 2 units: 2 × 15000 = 30,000.
				app.Tap(stand + "_goActiveGroup/btnPlus");
				Assert.Equal("30,000", app.Text(stand + "_lbAtPrice"));

				// IsExpire true makes the flow ask for the second password after the check;
				// IsBinded false skips the bound-item warning.
				app.Reply("api/Market/BuyTradeItemCheck", "{'ErrorCode':0,'IsBinded':false,'IsExpire':true}");
				app.Reply("api/Market/BuyTradeItem", "{'ErrorCode':0,'gold':'3470000'}");
				app.Tap(stand + "_goActiveGroup/btnBuy");
				Assert.Equal(string.Format(Loc("isbuy_tradeitem"), "Sword", 2, "30,000"), app.Alert());
				// The confirm alert carries name, count and formatted total, and the check request
				// names the listing by tid.
				Assert.Equal("501", After(app, "api/Market/BuyTradeItemCheck", () => app.Tap("StaticUI/Alret_TwoButton(Clone)/btnPositive"))["tid"]);

				// An empty code keeps the dialog; the second password goes out under its own name.
				app.Tap("StaticUI/Alret_Auth(Clone)/btnOk");
				Assert.Equal(Loc("not_input_auth"), app.ToastText());
				app.Type("StaticUI/Alret_Auth(Clone)/_iptAuth", "pw12");
				var buy = After(app, "api/Market/BuyTradeItem", () => app.Tap("StaticUI/Alret_Auth(Clone)/btnOk"));
				// The second password rides as secondpassword next to buycount and tid.
				Assert.Equal(new[] { "2", "501", "pw12" }, new[] { buy["buycount"], buy["tid"], buy["secondpassword"] });
				Assert.False(buy.ContainsKey("authCode"));
				Assert.Equal(Loc("buy_tradeitem_success"), app.ToastText());
				// Gold is taken from the reply's 'gold' field, not computed from the total.
				Assert.Equal(3470000, CharacterManager.Instance.SeletedCharacter.Gold);
				// Of the three listed units, two are bought, and the row's count label for the
				// remaining one is empty.
				Assert.Equal("", App.Label(Row().transform, "_lbItemCount"));
				app.Until(() => !CWindow.Get(UIDS.ItemInfo).IsShowing, "the detail to close");

				// A list the server does not answer shows an error and hides the loading toast.
				app.NoReply("api/Market/TradeItem");
				// Switching to the second subcategory requests a new TradeItem page. With no
				// reply, the wait ends on the alert rather than on the loading toast.
				After(app, "api/Market/TradeItem", () => app.Tap(All<SubCategoryItem>("StaticUI/TradeItemList(Clone)/SubScroll")[1].gameObject), () => app.Alert() != null);
				Assert.Equal(Loc("system_error"), app.Alert());
				Assert.False(LoadingToast.IsShowing);
			}
		}

		[Fact]
		public void BuyChecksGoldAgainstTheTotalAndWarnsOfBoundItems()
		{
			using (App app = new App())
			{
				app.Start();
				app.SignIn();
				OpenMarket(app, Ti(502, "Sword", 1500000, 3));
				string stand = OpenDetail(app, Row()) + "_ItemBuyStand/";
				app.Tap(stand + "_btnView");
				// The listing has 3 units, so the count stops at 3: pluses take it from 1 to 2 to
				// 3 and the third leaves it there. That gives 3 × 1,500,000 = 4,500,000.
				app.Tap(stand + "_goActiveGroup/btnPlus");
				app.Tap(stand + "_goActiveGroup/btnPlus");
				app.Tap(stand + "_goActiveGroup/btnPlus");
				Assert.Equal("4,500,000", app.Text(stand + "_lbAtPrice"));
				app.Tap(stand + "_goActiveGroup/btnBuy");
				// The total exceeds the 3,500,000 gold, so the stand refuses locally and, as the
				// next assertion shows, sends no check.
				Assert.Equal(Loc("error_gold_not_enough"), app.Alert());
				app.Tap("StaticUI/Alret_OneButton(Clone)/btnPositive");
				Assert.Null(Sent(app, "api/Market/BuyTradeItemCheck"));

				// Two units fit the gold; a bound item is warned of, then bought without a code.
				app.Tap(stand + "_goActiveGroup/btnMinus");
				app.Reply("api/Market/BuyTradeItemCheck", "{'ErrorCode':0,'IsBinded':true,'IsExpire':false}");
				app.Reply("api/Market/BuyTradeItem", "{'ErrorCode':12,'ErrorMessage':'Sold out'}");
				app.Tap(stand + "_goActiveGroup/btnBuy");
				After(app, "api/Market/BuyTradeItemCheck", () => app.Tap("StaticUI/Alret_TwoButton(Clone)/btnPositive"));
				// The bound-item warning comes as a second two-button alert after the check, and
				// its positive button sends the buy.
				Assert.Equal(Loc("err_is_binded"), app.Alert());
				var buy = After(app, "api/Market/BuyTradeItem", () => app.Tap("StaticUI/Alret_TwoButton(Clone)/btnPositive"));
				// With IsExpire false there is no password dialog, and the request carries an
				// empty authCode instead of a secondpassword.
				Assert.Equal(new[] { "2", "" }, new[] { buy["buycount"], buy["authCode"] });
				// A nonzero ErrorCode shows the server's ErrorMessage. Gold stays unchanged and
				// the detail stays open.
				Assert.Equal("Sold out", app.Alert());
				Assert.Equal(3500000, CharacterManager.Instance.SeletedCharacter.Gold);
				Assert.True(CWindow.Get(UIDS.ItemInfo).IsShowing);

				// A check the server does not answer shows an error and hides the loading toast.
				app.Tap("StaticUI/Alret_OneButton(Clone)/btnPositive");
				app.NoReply("api/Market/BuyTradeItemCheck");
				app.Tap(stand + "_goActiveGroup/btnBuy");
				After(app, "api/Market/BuyTradeItemCheck", () => app.Tap("StaticUI/Alret_TwoButton(Clone)/btnPositive"), () => app.Alert() != null);
				Assert.Equal(Loc("system_error"), app.Alert());
				Assert.False(LoadingToast.IsShowing);
			}
		}

		static void OpenBags(App app, params string[] items)
		{
			app.Reply("api/Market/GetPrice", Price);
			// Bag 0 is open and bag 1 closed; the sell screen loads bag 0's items.
			app.Reply("api/StorageStatus", "{'ErrorCode':0,'StorageStatus':[{'IsOpen':true,'collection':0},{'IsOpen':false,'collection':1}]}");
			app.Reply("api/Inventory", "{'ErrorCode':0,'Items':[" + string.Join(",", items) + "]}");
			app.Tap("StaticUI/SideMenu/tgShop");
			// The sell button loads the inventory, so the wait covers that request.
			After(app, "api/Inventory", () => app.Tap("StaticUI/TradePlace(Clone)/btnSellItem"));
		}

		/// <summary>
		/// Throws if no active slot has that index, which keeps a missing item from passing
		/// silently.
		/// </summary>
		static InventoryItem Slot(int slot) { return All<InventoryItem>("StaticUI/MyInventory(Clone)/_MyInv").First(s => s.Slot == slot); }

		static string SlotCount(int slot) { return App.Label(Slot(slot), "_lbItemCount"); }

		[Fact]
		public void SellsAfterTheFeeCheckAndKeepsTheDuration()
		{
			using (App app = new App())
			{
				app.Start();
				app.SignIn();
				OpenBags(app, Inv(2, 99, 5));
				string stand = OpenDetail(app, Slot(2).gameObject) + "_RegisterGroup/_ItemSellStand/";
				app.Tap(stand + "_btnView");
				// The default unit price is the Price reply's AvgPrice of 200, and the total is
				// 200 × 5 units = 1,000.
				Assert.Equal("200", app.Find<UIInput>(stand + "_goActiveGroup/_iptAtPrice").value);
				Assert.Equal("1,000", app.Text(stand + "_lbTotPrice"));
				app.Tap(stand + "_goActiveGroup/7day");
				app.Type(stand + "_goActiveGroup/_iptAtPrice", "1500");
				app.Tap(stand + "_goActiveGroup/btnMinus");
				// The 7-day toggle, a typed price of 1500 and one minus (5 to 4 units) give 4 ×
				// 1500 = 6,000.
				Assert.Equal("6,000", app.Text(stand + "_lbTotPrice"));

				app.Reply("api/Market/AddTradeItemCheck", "{'ErrorCode':0,'TradeFee':'150','TotalPrice':'6000','IsExpire':false}");
				app.Reply("api/Market/AddTradeItem", "{'ErrorCode':0,'Gold':'3400000'}");
				var check = After(app, "api/Market/AddTradeItemCheck", () => app.Tap(stand + "_goActiveGroup/btnConfirm"));
				// collection 0 is the open bag, and itemID 9002 is Inv's 9000 + slot 2.
				Assert.Equal(new[] { "0", "9002", "4", "1500", "7" }, new[] { check["collection"], check["itemID"], check["num"], check["unitPrice"], check["durationDays"] });
				// The alert uses the reply's TotalPrice and TradeFee, not the stand's own figures.
				Assert.Equal(string.Format(Loc("check_add_tradeitem"), "Sword", 6000, 150), app.Alert());
				Assert.Equal(Loc("trade_fee_infomation"), app.ToastText());
				var add = After(app, "api/Market/AddTradeItem", () => app.Tap("StaticUI/Alret_TwoButton(Clone)/btnPositive"));
				// IsExpire false means no password dialog, so the add carries an empty authCode.
				Assert.Equal(new[] { "4", "1500", "7", "" }, new[] { add["num"], add["unitPrice"], add["durationDays"], add["authCode"] });
				Assert.Equal(Loc("registration_item_done"), app.ToastText());
				// The gold label follows the reply's 'Gold' field.
				Assert.Equal("3,400,000", app.Text("StaticUI/MyInventory(Clone)/_lbHaveGold"));
				// Five units minus the four listed leave 1.
				Assert.Equal("1", SlotCount(2));
				// The chosen duration is stored per character under a key ending in 1002, the same
				// cid the board posts give the signed-in player.
				Assert.Equal("7", PlayerPrefs.GetString("TradeRegistrationDay_1002"));

				// The next sale starts on the duration used last.
				app.Until(() => !CWindow.Get(UIDS.ItemInfo).IsShowing, "the detail to close");
				stand = OpenDetail(app, Slot(2).gameObject) + "_RegisterGroup/_ItemSellStand/";
				app.Tap(stand + "_btnView");
				Assert.True(app.Find<UIToggle>(stand + "_goActiveGroup/7day").value);
			}
		}

		[Fact]
		public void SellRefusesAPriceThatDoesNotParseOrIsZeroAndAsksAuthWhenTold()
		{
			using (App app = new App())
			{
				app.Start();
				app.SignIn();
				OpenBags(app, Inv(0, 99, 2));
				string stand = OpenDetail(app, Slot(0).gameObject) + "_RegisterGroup/_ItemSellStand/";
				app.Tap(stand + "_btnView");
				// A price that does not parse is refused with the out-of-range toast before any
				// request.
				app.Type(stand + "_goActiveGroup/_iptAtPrice", "12a");
				app.Tap(stand + "_goActiveGroup/btnConfirm");
				Assert.Equal(Loc("error_trade_price_out_of_range"), app.ToastText());
				// Zero parses but is refused with its own toast; neither case sends the fee check.
				app.Type(stand + "_goActiveGroup/_iptAtPrice", "0");
				app.Tap(stand + "_goActiveGroup/btnConfirm");
				Assert.Equal(Loc("input_sell_price_low"), app.ToastText());
				Assert.Null(Sent(app, "api/Market/AddTradeItemCheck"));

				app.Type(stand + "_goActiveGroup/_iptAtPrice", "700");
				// 700 × 2 units gives the 1400 total; IsExpire true makes the add go through the
				// password dialog.
				app.Reply("api/Market/AddTradeItemCheck", "{'ErrorCode':0,'TradeFee':'14','TotalPrice':'1400','IsExpire':true}");
				app.Reply("api/Market/AddTradeItem", "{'ErrorCode':7,'ErrorMessage':'Too many listings'}");
				After(app, "api/Market/AddTradeItemCheck", () => app.Tap(stand + "_goActiveGroup/btnConfirm"));
				Assert.Equal(string.Format(Loc("check_add_tradeitem"), "Sword", 1400, 14), app.Alert());
				app.Tap("StaticUI/Alret_TwoButton(Clone)/btnPositive");
				app.Type("StaticUI/Alret_Auth(Clone)/_iptAuth", "pw12");
				var add = After(app, "api/Market/AddTradeItem", () => app.Tap("StaticUI/Alret_Auth(Clone)/btnOk"));
				// The duration is 1 because no day toggle was touched in this test.
				Assert.Equal(new[] { "2", "700", "1", "pw12" }, new[] { add["num"], add["unitPrice"], add["durationDays"], add["secondpassword"] });
				Assert.Equal("Too many listings", app.Alert());
				// The refused add leaves the slot's count at 2.
				Assert.Equal("2", SlotCount(0));

				// A fee check the server does not answer shows an error and hides the loading toast.
				app.Tap("StaticUI/Alret_OneButton(Clone)/btnPositive");
				app.NoReply("api/Market/AddTradeItemCheck");
				After(app, "api/Market/AddTradeItemCheck", () => app.Tap(stand + "_goActiveGroup/btnConfirm"), () => app.Alert() != null);
				Assert.Equal(Loc("system_error"), app.Alert());
				Assert.False(LoadingToast.IsShowing);
			}
		}

		static void OpenMyTrade(App app, string items)
		{
			app.Reply("api/Market/GetPrice", Price);
			app.Reply("api/Market/TradeItem", "{'ErrorCode':0,'Items':[" + items + "]}");
			// Taps the shop only when the trade place is not already open, so the helper also
			// works when a screen is already showing.
			if (GameObject.Find("StaticUI/TradePlace(Clone)/btnMyTrade") == null) app.Tap("StaticUI/SideMenu/tgShop");
			After(app, "api/Market/TradeItem", () => app.Tap("StaticUI/TradePlace(Clone)/btnMyTrade"));
		}

		[Fact]
		public void MyTradesCancelShowCompletedAndOpenWithoutTheBuyStand()
		{
			using (App app = new App())
			{
				app.Start();
				app.SignIn();
				OpenMyTrade(app, Ti(601, "Sword", 15000, 3) + "," + Ti(602, "Bow", 900, 1, "bow_01", "Bow"));
				// My listings are fetched by the TradeItem request with tradeCategory MYITEM.
				Assert.Equal("MYITEM", Sent(app, "api/Market/TradeItem")["tradeCategory"]);
				Assert.Equal(Loc("sold_tip"), app.ToastText());
				const string list = "StaticUI/MyTrade(Clone)/_TradeList/_Offset";
				MyTradeListItem[] rows = All<MyTradeListItem>(list);
				Assert.Equal(new[] { "Sword", "Bow" }, rows.Select(r => App.Label(r, "_lbItemName")));
				Assert.Equal("15,000", App.Label(rows[0], "_lbSellPrice"));

				// The player's own listing opens without the buy stand.
				string info = OpenDetail(app, rows[0].gameObject, false);
				// ItemInfo's parent is searched because the buy stand is a sibling of the detail
				// window, and for the player's own listing it stays inactive.
				Assert.False(CWindow.Get(UIDS.ItemInfo).transform.parent.Find("_ItemBuyStand").gameObject.activeSelf);
				app.Tap(info + "_btnClose");

				app.Tap(rows[1].transform.Find("_btnCancel").gameObject);
				// The alert is the item name followed directly by the localized text.
				Assert.Equal("Bow" + Loc("cancel_tradeitem_desc"), app.Alert());
				app.Reply("api/Market/CancelTradeItem", "{'ErrorCode':0}");
				// The cancel request names the listing as tID, unlike the buy requests' tid.
				Assert.Equal("602", After(app, "api/Market/CancelTradeItem", () => app.Tap("StaticUI/Alret_TwoButton(Clone)/btnPositive"))["tID"]);
				Assert.Equal(Loc("cancel_tradeitem_success"), app.ToastText());
				Assert.Single(All<MyTradeListItem>(list));

				app.Reply("api/Market/TradeItem", "{'ErrorCode':0,'Items':[" + Ti(590, "Helm", 400, 1, "helm_01", "Helm") + "]}");
				// Completed trades reuse the same request with tradeCategory MYTRADEHISTORY, and
				// the rows are added to the list that is still open.
				Assert.Equal("MYTRADEHISTORY", After(app, "api/Market/TradeItem", () => app.Tap(list + "/_OnViewCompletePrefab(Clone)/btnViewComplete"))["tradeCategory"]);
				app.Until(() => All<MyTradeListItem>(list).Length == 2, "the completed rows");
				// Single throws unless exactly one row is marked sold, and only that sold row
				// hides its cancel button.
				MyTradeListItem sold = All<MyTradeListItem>(list).Single(r => r.IsSelled);
				Assert.Equal("Helm", App.Label(sold, "_lbItemName"));
				Assert.False(sold.transform.Find("_btnCancel").gameObject.activeSelf);
			}
		}

		static string Favorites(App app, System.Action act, string toast)
		{
			// The wait ends on the expected toast or on an alert, so refused calls can pass null
			// as toast. The returned Type tells which operation was sent: 1 lists, 2 adds and 3
			// removes in these tests.
			return After(app, "api/Market/FavoritesItem", act, () => app.ToastText() == toast || app.Alert() != null)["Type"];
		}

		[Fact]
		public void BookmarksListRemoveSearchAndShowInTheDetail()
		{
			using (App app = new App())
			{
				app.Start();
				app.SignIn();
				OpenMyTrade(app, "");
				app.Reply("api/Market/FavoritesItem", "{'ErrorCode':0,'Favorites':[{'ItemClass':'sword_01','ItemName':'Sword','IconUrl':'icon/sword.png'},{'ItemClass':'bow_01','ItemName':'Bow','IconUrl':'icon/bow.png'}]}");
				const string list = "StaticUI/MyTrade(Clone)/_BookmarkList/Offset";
				// Listing bookmarks triggers GetPrice, and the wait also needs both rows to have a
				// price label filled.
				After(app, "api/Market/GetPrice", () => app.Tap("StaticUI/MyTrade(Clone)/toggleBookmark"), () => All<BookMarkItem>(list).Count(r => App.Label(r, "_lbPrice") != "") == 2);
				Assert.Equal("1", Sent(app, "api/Market/FavoritesItem")["Type"]);
				BookMarkItem[] rows = All<BookMarkItem>(list);
				// The rows come back in the reverse of the reply's order.
				Assert.Equal(new[] { "Bow", "Sword" }, rows.Select(r => App.Label(r, "_lbName")));
				// Bow has no entry in the Price reply, so both of its slots show the dontknow
				// text.
				Assert.Equal(string.Format("[ff1e00]{0}▲[-] [1774b7]{0}▼[-]", Loc("dontknow")), App.Label(rows[0], "_lbPrice"));
				Assert.Equal("[ff1e00]300▲[-] [1774b7]100▼[-]", App.Label(rows[1], "_lbPrice"));

				app.Reply("api/Market/FavoritesItem", "{'ErrorCode':0}");
				Assert.Equal("3", Favorites(app, () => app.Tap(rows[0].transform.Find("tgBookmark").gameObject), string.Format(Loc("remove_bookmark_remove"), "Bow")));
				Assert.Equal("bow_01", Sent(app, "api/Market/FavoritesItem")["ItemClass"]);

				// A row searches the market by name; the detail shows the bookmark and edits the list.
				app.Reply("api/Market/TradeItem", "{'ErrorCode':0,'Items':[" + Ti(501, "Sword", 15000, 3) + "]}");
				// Tapping a bookmark row searches the market by its name, sent as the search
				// field.
				Assert.Equal("Sword", After(app, "api/Market/TradeItem", () => app.Tap(rows[1].gameObject), () => Row() != null)["search"]);
				string info = OpenDetail(app, Row());
				Assert.True(app.Find<UIToggle>(info + "_tgBookmark").value);
				Assert.Equal("3", Favorites(app, () => app.Tap(info + "_tgBookmark"), string.Format(Loc("remove_bookmark_remove"), "Sword")));
				Assert.Equal("sword_01", Sent(app, "api/Market/FavoritesItem")["ItemClass"]);
				// Removing from the detail also drops the class from the cached FAVORITE_GET_ITEM
				// list.
				Assert.DoesNotContain(DataStructs.Get<List<Itemcontainer>>(RequestTag.FAVORITE_GET_ITEM), c => c.ItemClass == "sword_01");

				// A refused add turns the toggle back off; an accepted one joins the list.
				app.Reply("api/Market/FavoritesItem", "{'ErrorCode':3,'ErrorMessage':'Bookmarks full'}");
				Assert.Equal("2", Favorites(app, () => app.Tap(info + "_tgBookmark"), null));
				Assert.Equal("Bookmarks full", app.Alert());
				// The refused add alerts with the server's message and turns the toggle back off.
				Assert.False(app.Find<UIToggle>(info + "_tgBookmark").value);
				app.Tap("StaticUI/Alret_OneButton(Clone)/btnPositive");
				app.Reply("api/Market/FavoritesItem", "{'ErrorCode':0}");
				Assert.Equal("2", Favorites(app, () => app.Tap(info + "_tgBookmark"), string.Format(Loc("add_bookmark_ok"), "Sword")));
				Assert.Contains(DataStructs.Get<List<Itemcontainer>>(RequestTag.FAVORITE_GET_ITEM), c => c.ItemClass == "sword_01");
			}
		}

		[Fact]
		public void RecentSearchesAreStoredOnceAndListedNewestFirst()
		{
			using (App app = new App())
			{
				app.Start();
				app.SignIn();
				// The first listing's ItemName is "Sword +7" while its OriginalItemName stays
				// "Sword".
				OpenMarket(app, Ti(501, "Sword +7", 15000, 3), Ti(502, "Bow", 900, 1, "bow_01", "Bow"));
				OpenDetail(app, Row());
				// Opening the same listing twice must still store it once.
				OpenDetail(app, Row());
				OpenDetail(app, All<TradeItemListItem>("StaticUI/TradeItemList(Clone)/_grid/_List")[1].gameObject);
				// The stored names are "Sword" and "Bow", which matches each listing's
				// OriginalItemName rather than ItemName "Sword +7". The order is oldest first.
				var letes = SimpleJSON.JSONNode.Parse(PlayerPrefs.GetString("LeteSearchList"))["Letes"];
				Assert.Equal(new[] { "Sword", "Bow" }, letes.Childs.Select(n => n["ItemName"].Value));

				app.Back();
				app.Back();
				app.Back();
				OpenMyTrade(app, "");
				const string list = "StaticUI/MyTrade(Clone)/_LateSearchList/Offset";
				// As with bookmarks, the wait needs GetPrice and both rows priced.
				After(app, "api/Market/GetPrice", () => app.Tap("StaticUI/MyTrade(Clone)/toggleSearched"), () => All<LateSearchListItem>(list).Count(r => App.Label(r, "_lbPrice") != "") == 2);
				LateSearchListItem[] rows = All<LateSearchListItem>(list);
				// On screen the stored order is reversed, so the newest search comes first.
				Assert.Equal(new[] { "Bow", "Sword" }, rows.Select(r => App.Label(r, "_lbName")));
				Assert.Equal("[ff1e00]300▲[-] [1774b7]100▼[-]", App.Label(rows[1], "_lbPrice"));
				app.Reply("api/Market/TradeItem", "{'ErrorCode':0,'Items':[" + Ti(502, "Bow", 900, 1, "bow_01", "Bow") + "]}");
				Assert.Equal("Bow", After(app, "api/Market/TradeItem", () => app.Tap(rows[0].gameObject), () => Row() != null)["search"]);
			}
		}

		[Fact]
		public void SearchHistoryListsNewestFirstAndRefillsTheSearch()
		{
			using (App app = new App())
			{
				app.Start();
				app.SignIn();
				app.Reply("api/Market/LevelRanges", "{'ErrorCode':0,'Ranges':[{'MinLevel':1,'MaxLevel':30,'Title':'1~30'}]}");
				app.Reply("api/Market/QuickDyeColor", "{'ErrorCode':0,'Colors':[]}");
				// The three entries are in no order; their Ticks values rank bow highest, then
				// sword, then helm.
				app.Reply("api/Market/TradeItemSearchString", "{'ErrorCode':0,'Result':[{'Ticks':'635000000000000000','SearchString':'sword'},{'Ticks':'636000000000000000','SearchString':'bow'},{'Ticks':'634000000000000000','SearchString':'helm'}]}");
				app.Tap("StaticUI/SideMenu/tgShop");
				app.Tap("StaticUI/TradePlace(Clone)/btnBuyItem");
				app.Tap("StaticUI/TradePlaceBuy(Clone)/btnNormalSearch");
				var sent = After(app, "api/Market/TradeItemSearchString", () => app.Tap(App.Win(UIDS.NormalSearch) + "_btnSearchHistory"),
					() => GameObject.Find("StaticUI/SearchHistory(Clone)/_Offset/SearchHistoryListItem(Clone)") != null);
				// The history request sends an empty searchString with methodType 1.
				Assert.Equal(new[] { "", "1" }, new[] { sent["searchString"], sent["methodType"] });
				SearchHistoryListItem[] rows = All<SearchHistoryListItem>("StaticUI/SearchHistory(Clone)/_Offset");
				// Rows are listed by Ticks, highest first.
				Assert.Equal(new[] { "bow", "sword", "helm" }, rows.Select(r => App.Label(r, "_lbName")));

				app.Tap(rows[1].gameObject);
				// Lets the history close and the search window come back before checking that the
				// name field was refilled.
				app.Run(1);
				Assert.True(CWindow.Get(UIDS.NormalSearch).IsShowing);
				Assert.Equal("sword", app.Find<UIInput>(App.Win(UIDS.NormalSearch) + "_iptItemName").value);
			}
		}

		/// <summary>
		/// A slot counts as filled when its icon texture is active.
		/// </summary>
		static bool Filled(InventoryItem s) { return s.transform.Find("_iconTexture").gameObject.activeSelf; }

		[Fact]
		public void InventoryShowsCombatSlotsAndOpenBags()
		{
			using (App app = new App())
			{
				app.Start();
				app.SignIn();
				// Both entries use slot -1, so they fill combat slots by Part rather than bag
				// slots.
				app.Reply("api/Inventory", "{'ErrorCode':0,'Items':[" + Inv(-1, 1, 1) + "," + Inv(-1, 4, 1, "helm_01") + "]}");
				// Opening the character screen requests the inventory without a collection field.
				Assert.False(After(app, "api/Inventory", () => app.Tap("StaticUI/SideMenu/tgMyChar")).ContainsKey("collection"));
				const string inv = "StaticUI/MyInventory(Clone)/";
				Assert.Equal(new[] { "Kyle", "3,500,000", "45Lv. Mage" }, new[] { app.Text(inv + "_lbNickName"), app.Text(inv + "_lbHaveGold"), app.Text(inv + "_lbLevelNClass") });
				// The filled combat parts are compared after ordering by enum value, so the check
				// does not depend on the order of slots on screen.
				Assert.Equal(new[] { InventoryItem.Parts.RIGHTHAND, InventoryItem.Parts.HEAD }, All<InventoryItem>(inv + "_CombatInv").Where(Filled).Select(s => s.Part).OrderBy(p => p));

				app.Reply("api/StorageStatus", "{'ErrorCode':0,'StorageStatus':[{'IsOpen':true,'collection':0},{'IsOpen':true,'collection':1},{'IsOpen':false,'collection':2}]}");
				app.Reply("api/Inventory", "{'ErrorCode':0,'Items':[" + Inv(3, 99, 4) + "," + Inv(-1, 1, 1) + "]}");
				Assert.Equal("0", After(app, "api/Inventory", () => app.Tap(inv + "toggleInventory"))["collection"]);
				// Bags 0 and 1 are open and 2 closed, so the first two show the same sprite and
				// the third another.
				Assert.Equal(new[] { "00_mycharacter_ic_bag2", "00_mycharacter_ic_bag2", "00_mycharacter_ic_bag3" },
					new[] { "bag0", "bag1", "bag2" }.Select(b => app.Find<UISprite>(inv + "_MyInv/_Storages/" + b + "/_spStorage").spriteName));
				// Of the two entries, only the slot-3 one lands in the bag grid; the slot -1 entry
				// stays in the combat area.
				Assert.Equal(new[] { 3 }, All<InventoryItem>(inv + "_MyInv").Where(Filled).Select(s => s.Slot));
				Assert.Equal("4", SlotCount(3));

				app.Reply("api/Inventory", "{'ErrorCode':0,'Items':[]}");
				// Tapping a bag requests its collection; the empty reply leaves every slot
				// unfilled.
				Assert.Equal("1", After(app, "api/Inventory", () => app.Tap(inv + "_MyInv/_Storages/bag1"))["collection"]);
				Assert.DoesNotContain(All<InventoryItem>(inv + "_MyInv"), Filled);
			}
		}

		/// <summary>
		/// A post by another character, with a title that names a second character after a marker.
		/// </summary>
		const string Alice = "{'BbsNo':43,'PostNo':7,'CategoryName':'[Sell]','CommentCount':2,'CreateDate':'2016-01-02','Title':'Sword /귓속말 Bob','ServerCode':1,'CharacterName':'Alice','cid':123,'Link':'/Board/View?no=7','CategoryNo':1}";
		/// <summary>
		/// The signed-in player's own post: CharacterName Kyle and cid 1002 match the nickname and
		/// the duration key used elsewhere.
		/// </summary>
		const string Mine = "{'BbsNo':43,'PostNo':8,'CategoryName':'[Sell]','CommentCount':0,'CreateDate':'2016-01-03','Title':'Bow','ServerCode':1,'CharacterName':'Kyle','cid':1002,'Link':'/Board/View?no=8','CategoryNo':1}";
		const string Board = "{'ErrorCode':0,'Response':[" + Alice + "," + Mine + "]}";
		/// <summary>
		/// Board rows are named by four-digit index, so 0000 is the first row.
		/// </summary>
		const string BoardRows = "StaticUI/TradeBoard(Clone)/_TradeBoardList/_List/";

		static IReadOnlyDictionary<string, string> OpenBoard(App app, string reply = Board)
		{
			app.Reply("m/TradeBoard", reply);
			// Row 0001 exists once the two-post reply is shown. An empty reply never creates it,
			// so only callers with at least two posts can use this helper.
			return After(app, "m/TradeBoard", () => app.Tap("StaticUI/SideMenu/tgTradeBoard"), () => GameObject.Find(BoardRows + "0001") != null && !LoadingToast.IsShowing);
		}

		[Fact]
		public void TradeBoardListsSearchesWritesAndOpensPosts()
		{
			using (App app = new App())
			{
				app.Start();
				app.SignIn();
				var get = OpenBoard(app);
				Assert.Equal(new[] { "43", "0", "1" }, new[] { get["bbsno"], get["stype"], get["page"] });
				// The title label prefixes the CategoryName and a color tag to the post title.
				Assert.Equal("[Sell][3A1111]Sword /귓속말 Bob", app.Text(BoardRows + "0000/_lbTitle"));
				Assert.Equal(new[] { "Alice", "2016-01-02", "2" }, new[] { app.Text(BoardRows + "0000/_lbUpLoader"), app.Text(BoardRows + "0000/_lbDate"), app.Text(BoardRows + "0000/_lbCommentCnt") });
				Assert.Null(GameObject.Find(BoardRows + "0000/_MyBoardGroup"));
				Assert.NotNull(GameObject.Find(BoardRows + "0001/_MyBoardGroup"));
				// The player's own row gets the _MyBoardGroup buttons and a disabled whisper
				// button.
				Assert.False(app.Find<UIButton>(BoardRows + "0001/_btnWhisper").enabled);

				app.Tap("StaticUI/TradeBoard(Clone)/btnSearch");
				// An empty search word shows a toast and sends nothing.
				Assert.Equal(Loc("input_serach_text"), app.ToastText());
				app.Reply("m/TradeBoard", "{'ErrorCode':0,'Response':[]}");
				app.Type("StaticUI/TradeBoard(Clone)/_iptSearchWord", "long bow");
				// Choosing this popup entry makes the search send stype 2.
				app.Find<UIPopupList>("StaticUI/TradeBoard(Clone)/_plTypes").value = Loc("preparing");
				get = After(app, "m/TradeBoard", () => app.Tap("StaticUI/TradeBoard(Clone)/btnSearch"));
				Assert.Equal(new[] { "43", "2", "long bow" }, new[] { get["bbsno"], get["stype"], get["stext"] });
				// An empty Response shows the no-items text in the list's error label.
				Assert.Equal(Loc("not_board_list_item"), app.Text("StaticUI/TradeBoard(Clone)/_TradeBoardList/_lbError"));

				app.Reply("m/TradeBoard", Board);
				// The buy tab uses board number 44 where the sell tab uses 43.
				Assert.Equal("44", After(app, "m/TradeBoard", () => app.Tap("StaticUI/TradeBoard(Clone)/toggleBuy"))["bbsno"]);
				// A tab switched before the last tab's reply came lists the new tab's page alone.
				app.Find("StaticUI/TradeBoard(Clone)/toggleSell").SendMessage("OnClick");
				app.Tap("StaticUI/TradeBoard(Clone)/toggleBuy");
				app.Until(() => !LoadingToast.IsShowing, "the tab's page");
				app.Run(0.3f);
				// Only the buy page's two posts are listed; rows from the sell page's later reply
				// are not appended.
				Assert.Equal(2, All<TradeBoardListItem>(BoardRows.TrimEnd('/')).Length);

				Account acc = Account.Get;
				// Every web page the board opens appends this post body, built from the account's
				// token fields and the player's cid.
				string post = string.Format(" post access_token={0},{1},{2}&cid=1002", acc.AccessToken, acc.NPID, acc.CyletixSN);
				app.Tap("StaticUI/TradeBoard(Clone)/btnWrite");
				// The write button opens the buy-write page, because the buy tab is the one
				// selected.
				Assert.True(app.Logged("web page \"" + Loc("buy_write") + "\": " + Context.Instance.URL_TBOARD_BUY_WRITE + post));
				app.Tap(BoardRows + "0000");
				// A post opens the mobile web page with its Link URL-escaped.
				Assert.True(app.Logged("web page \"Sword /귓속말 Bob\": " + Context.Instance.MobileWebPage + WWW.EscapeURL("/Board/View?no=7") + post));

				// A page the server does not answer shows an error and hides the loading toast.
				app.NoReply("m/TradeBoard");
				After(app, "m/TradeBoard", () => app.Tap("StaticUI/TradeBoard(Clone)/toggleSell"), () => app.Alert() != null);
				Assert.Equal(Loc("system_error"), app.Alert());
				Assert.False(LoadingToast.IsShowing);
			}
		}

		[Fact]
		public void TradeBoardCompletesAndDeletesOwnPosts()
		{
			using (App app = new App())
			{
				app.Start();
				app.SignIn();
				// A category 2 post of the player's own has no completion button.
				OpenBoard(app, "{'ErrorCode':0,'Response':[" + Mine.Replace("'PostNo':8", "'PostNo':9").Replace("'CategoryNo':1", "'CategoryNo':2") + "," + Mine + "," + Alice + "]}");
				Assert.Null(GameObject.Find(BoardRows + "0000/_MyBoardGroup/_btnComplte"));
				app.Reply("m/TradeBoardCompletion", "{'result':true}");
				var done = After(app, "m/TradeBoardCompletion", () => app.Tap(BoardRows + "0001/_MyBoardGroup/_btnComplte"));
				Assert.Equal(new[] { "43", "8" }, new[] { done["bbsno"], done["postno"] });
				// Completing shows the board_complete text in place of the category name.
				Assert.Equal(Loc("board_complete"), app.Text(BoardRows + "0001/_lbCategoryName"));

				// result false is treated as a failure and shows web_error.
				app.Reply("m/TradeBoardDelete", "{'result':false,'ErrorCode':-1}");
				After(app, "m/TradeBoardDelete", () => app.Tap(BoardRows + "0000/_MyBoardGroup/btnRemove"));
				Assert.Equal(Loc("web_error"), app.Alert());
				app.Tap("StaticUI/Alret_OneButton(Clone)/btnPositive");
				app.Reply("m/TradeBoardDelete", "{'result':true}");
				// Deleting the first row removes a row, so the wait ends when index 0002 is gone.
				Assert.Equal("9", After(app, "m/TradeBoardDelete", () => app.Tap(BoardRows + "0000/_MyBoardGroup/btnRemove"), () => GameObject.Find(BoardRows + "0002") == null)["postno"]);

				// The rows move up: the first shows the completion button again, the second the other poster, who can be whispered.
				Assert.NotNull(GameObject.Find(BoardRows + "0000/_MyBoardGroup/_btnComplte"));
				Assert.Equal("Alice", app.Text(BoardRows + "0001/_lbUpLoader"));
				Assert.Null(GameObject.Find(BoardRows + "0001/_MyBoardGroup"));
				Assert.True(app.Find<UIButton>(BoardRows + "0001/_btnWhisper").enabled);

				// With the server gone, completing and the whisper's name check end in an error and hide the loading toast.
				app.Server.Dispose();
				app.Tap(BoardRows + "0000/_MyBoardGroup/_btnComplte");
				app.Until(() => app.Alert() != null, "the completion error");
				Assert.Equal(Loc("system_error"), app.Alert());
				Assert.False(LoadingToast.IsShowing);
				app.Tap("StaticUI/Alret_OneButton(Clone)/btnPositive");
				app.Tap(BoardRows + "0001/_btnWhisper");
				// Whispering Alice opens the input dialog first, and its positive button starts
				// the name check.
				app.Tap("StaticUI/Alret_Input(Clone)/btnPositive");
				app.Until(() => app.Alert() != null, "the name check error");
				Assert.Equal(Loc("system_error"), app.Alert());
				Assert.False(LoadingToast.IsShowing);
				// A failed name check opens no chat window.
				Assert.Null(CWindow.Get(UIDS.Talk));
			}
		}

		[Fact]
		public void WhispersABoardPosterAndFiltersForbiddenWords()
		{
			using (App app = new App())
			{
				app.Start();
				app.SignIn();
				// A title that ends in a marker names only the poster; a name check the server does not answer opens no chat.
				OpenBoard(app, Board.Replace("/귓속말 Bob", "/w"));
				app.NoReply("api/GCM/CheckCharacterName");
				app.Tap(BoardRows + "0000/_btnWhisper");
				Assert.Equal(string.Format(Loc("do_you_whisper"), "Alice"), app.Alert());
				After(app, "api/GCM/CheckCharacterName", () => app.Tap("StaticUI/Alret_TwoButton(Clone)/btnPositive"));
				Assert.Equal(Loc("system_error"), app.Alert());
				Assert.Null(CWindow.Get(UIDS.Talk));
				app.Tap("StaticUI/Alret_OneButton(Clone)/btnPositive");

				app.Reply("m/TradeBoard", Board);
				After(app, "m/TradeBoard", () => app.Tap("StaticUI/TradeBoard(Clone)/toggleBuy"));
				app.Tap(BoardRows + "0000/_btnWhisper");
				TargetWisperItem[] targets = All<TargetWisperItem>("StaticUI/Alret_Input(Clone)");
				// The unchanged Board title offers two targets: the poster and the name after the
				// marker.
				Assert.Equal(new[] { "[999999]@Alice", "[999999]@Bob" }, targets.Select(t => t.GetComponentInChildren<UILabel>().text));
				app.Tap(targets[1].gameObject);
				app.Reply("api/GCM/CheckCharacterName", "{'ErrorCode':0}");
				Assert.Equal("Bob", After(app, "api/GCM/CheckCharacterName", () => app.Tap("StaticUI/Alret_Input(Clone)/btnPositive"),
					() => CWindow.Get(UIDS.Talk) != null && CWindow.Get(UIDS.Talk).IsShowing)["CharacterName"]);
				Assert.Equal("Bob", app.Text("StaticUI/MainTitle/_lbTitle"));

				app.Type("StaticUI/Talk(Clone)/_bottom/_iptMessage", "너 바보야");
				app.Tap("StaticUI/Talk(Clone)/_bottom/_btnSend");
				app.Until(() => All<TalkMessageItem>("StaticUI/Talk(Clone)/_ScrollVeiw").Length > 0, "the sent line");
				// Every line shown for the sent message is the forbidden-whisper system text.
				Assert.Equal(new[] { Loc("system_whisper_forbidden") }, All<TalkMessageItem>("StaticUI/Talk(Clone)/_ScrollVeiw").Select(m => App.Label(m, "_lbMessage")).Distinct());
			}
		}

		[Fact]
		public void ForbiddenWordsMaskTheFirstListedWordAndSixDigitsWarn()
		{
			// Runs without an App: it builds the filter on a bare GameObject and loads the word
			// list from the Text/forbidden resource.
			ForbiddenWordFilter filter = new GameObject("chat").AddComponent<ForbiddenWordFilter>();
			filter.loadStream(Resources.Load("Text/forbidden") as TextAsset);
			filter.addForbidden(""); // a blank line of the word file
			string masked;
			// With both listed words present, only the second word is masked, at both of its
			// occurrences, one asterisk per character.
			Assert.True(filter.hasForbidden("멍청이 바보 바보", out masked));
			Assert.Equal("멍청이 ** **", masked);
			// Alone, the first word is masked, and the punctuation after it is kept.
			Assert.True(filter.hasForbidden("멍청이!", out masked));
			Assert.Equal("***!", masked);
			Assert.False(filter.hasForbidden("hello", out masked));
			// When nothing matches, the masked output is empty rather than the input.
			Assert.Equal("", masked);
			// Six digits split by spaces count as a security number, while five contiguous digits
			// do not.
			Assert.True(filter.hasSecurityNumber("12 34 56"));
			Assert.False(filter.hasSecurityNumber("call 12345"));
			UnityEngine.Player.Reset();
		}
	}
}
