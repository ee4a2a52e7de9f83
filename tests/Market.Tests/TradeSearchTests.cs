/*
 * Drives the market's search screens end to end through an App harness, one fresh App per test.
 * Each test queues canned JSON replies by API path, starts and signs in, and taps through scene
 * paths. It then waits with Until for a request or a UI state, and asserts on two things: the form
 * fields last sent to each path, and the labels of the rows the grid built. Ti and Items build
 * listing replies, OpenBuy reaches the buy screen, and Searched waits for one item-list request
 * and its rendering. Some state outlives an App, such as the usable-only flag on
 * TradeItemListItems, so the test that sets it clears it in a finally.
 */
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using SimpleJSON;
using UnityEngine;
using Xunit;

namespace Market.Tests
{
	/// <summary>The market's search side: the hub, the buy screen, browsing, the searches, the item detail.</summary>
	public class TradeSearchTests
	{
		/// <summary>
		/// Scene paths of the buy screen and the item list window. Grid is the infinite grid inside
		/// the list, whose rows are named by a four-digit index such as 0000.
		/// </summary>
		const string Buy = "StaticUI/TradePlaceBuy(Clone)";
		const string List = "StaticUI/TradeItemList(Clone)";
		const string Grid = List + "/_grid/_List";

		/// <summary>One listing as the server sends it (the lean form unless opt puts keys in optionalStat).</summary>
		static string Ti(long tid, string cls, string name, int level, int quality, long price, int count, string opt = "", string more = "")
		{
			// Builds the JSON text by concatenation with single-quoted strings, like every canned
			// reply here. TID, names and icon go in quoted, while level, quality, price and count
			// go in bare as numbers. opt is pasted bare inside optionalStat, so it must be
			// key:value pairs without braces. more is pasted right after ItemRarity, so it must
			// start with a comma. For example, opt "'ENHANCE':5" gives optionalStat {'ENHANCE':5}.
			return "{'detailStat':{'TID':'" + tid + "','ItemClass':'" + cls + "','ItemName':'" + name + "','Icon':'icon/" + cls + ".png','OriginalItemName':'" + name
				+ "','RequiredLevel':" + level + ",'QUALITY':" + quality + ",'ItemPrice':" + price + ",'CharacterName':'Bob','ItemCount':" + count
				+ ",'CloseDate':'635000000000000000','SellPrice':'500','ItemRarity':'FF8800'" + more + "},'optionalStat':{" + opt + "}}";
		}

		/// <summary>
		/// Wraps listings in a success reply with ErrorCode 0. An empty sequence gives 'Items':[],
		/// which the list shows as having no items.
		/// </summary>
		static string Items(IEnumerable<string> items) { return "{'ErrorCode':0,'Items':[" + string.Join(",", items) + "]}"; }

		/// <summary>Signs in and opens the buy screen from the side menu's market hub.</summary>
		static void OpenBuy(App app)
		{
			// Two level ranges, registered before Start so the reply is ready whenever the market
			// asks for it.
			app.Reply("api/Market/LevelRanges", "{'ErrorCode':0,'Ranges':[{'MinLevel':1,'MaxLevel':30,'Title':'1~30'},{'MinLevel':31,'MaxLevel':60,'Title':'31~60'}]}");
			// ColorValue is three dot-separated channel values; the dye search later turns Blue's
			// 0.0.255 into a swatch and into colour bounds.
			app.Reply("api/Market/QuickDyeColor", "{'ErrorCode':0,'Colors':[{'ColorTitle':'Red','ColorValue':'255.0.0'},{'ColorTitle':'Blue','ColorValue':'0.0.255'}]}");
			app.Start();
			app.SignIn();
			app.Tap("StaticUI/SideMenu/tgShop");
			app.Tap("StaticUI/TradePlace(Clone)/btnBuyItem");
			// Waits until the dye colours sit in the DataStructs cache under QUICK_DYE_SEARCH, the
			// point at which the buy screen has finished its loading.
			app.Until(() => DataStructs.Get<List<QuickDyeColor>>(RequestTag.QUICK_DYE_SEARCH) != null, "the dye colours");
		}


		/// <summary>
		/// The form fields of the most recent request to that path, or null while none has been
		/// sent, which is why the waits check for null first.
		/// </summary>
		static IReadOnlyDictionary<string, string> Sent(App app, string path) { return app.Server.LastForm(path); }

		/// <summary>Waits for the item list request with a field of that value and its handling.</summary>
		static IReadOnlyDictionary<string, string> Searched(App app, string field, string value)
		{
			// Matching on the field's value makes an earlier TradeItem request with other fields
			// not count. Waiting for the loading toast to go, plus the extra 0.3 seconds, lets the
			// reply reach the grid before the caller counts rows.
			app.Until(() => Sent(app, "api/Market/TradeItem") != null && Sent(app, "api/Market/TradeItem")[field] == value && !LoadingToast.IsShowing, "the item list request");
			app.Run(0.3f);
			return Sent(app, "api/Market/TradeItem");
		}

		/// <summary>
		/// The grid holds one child besides its rows, so the count drops one. Two listings give
		/// three children and a result of 2.
		/// </summary>
		static int Rows(App app, string grid) { return app.Find(grid).transform.childCount - 1; }

		/// <summary>The user scrolls the list down to a row and lets go.</summary>
		static void ScrollTo(App app, string grid, int row)
		{
			// setIndex moves the grid to the row, and onMomentumMove on the parent scroll view
			// plays the drag ending. The paging tests rely on that to ask for the next page.
			app.Find<UIInfiniteGrid>(grid).setIndex(row);
			app.Find(grid).transform.parent.GetComponent<UIScrollView>().onMomentumMove();
		}

		static void Dismiss(App app)
		{
			// Takes whichever alert FindObjectOfType returns and presses its positive button, so
			// callers dismiss each alert before the next one can appear.
			CAlret a = Object.FindObjectOfType(typeof(CAlret)) as CAlret;
			app.Tap(a.transform.Find("btnPositive").gameObject);
		}

		/// <summary>
		/// Tapping the hub's buy button hides the hub, shows the buy screen, fills the range and
		/// dye caches, and sends the selected character's CIDSTR as cid.
		/// </summary>
		[Fact]
		public void TheHubOpensTheBuyScreenWhichListsCategoriesAndKeepsRangesAndDyes()
		{
			using (App app = new App())
			{
				OpenBuy(app);
				Assert.False(CWindow.Get(UIDS.TradePlace).IsShowing);
				Assert.True(CWindow.Get(UIDS.TradePlaceBuy).IsShowing);
				// The "all" category is a search option, not a button.
				Assert.Equal(new[] { "Weapon", "Armor" }, app.Find(Buy + "/_Offset").GetComponentsInChildren<MainCategoryItem>().Select(m => m.transform.Find("_lbName").GetComponent<UILabel>().text).ToArray());
				Assert.Equal(new[] { "1~30", "31~60" }, DataStructs.Get<List<LevelRange>>(RequestTag.TRADE_SEARCH_LEVEL_RANGE).Select(r => r.Title));
				Assert.Equal("0.0.255", DataStructs.Get<List<QuickDyeColor>>(RequestTag.QUICK_DYE_SEARCH)[1].ColorValue);
				Assert.Equal(CharacterManager.Instance.SeletedCharacter.CIDSTR, Sent(app, "api/Market/QuickDyeColor")["cid"]);
			}
		}
		/// <summary>
		/// An error code on the level ranges shows the server's message as an alert and leaves the
		/// range cache null. The dye request is separate and still fills its cache.
		/// </summary>
		[Fact]
		public void ALevelRangeErrorShowsItsMessageAndTheDyesStillCome()
		{
			using (App app = new App())
			{
				app.Reply("api/Market/LevelRanges", "{'ErrorCode':7,'ErrorMessage':'Ranges are closed'}");
				app.Reply("api/Market/QuickDyeColor", "{'ErrorCode':0,'Colors':[{'ColorTitle':'Red','ColorValue':'255.0.0'}]}");
				app.Start();
				app.SignIn();
				app.Tap("StaticUI/SideMenu/tgShop");
				app.Tap("StaticUI/TradePlace(Clone)/btnBuyItem");
				app.Until(() => DataStructs.Get<List<QuickDyeColor>>(RequestTag.QUICK_DYE_SEARCH) != null, "the dye colours");
				Assert.Equal("Ranges are closed", app.Alert());
				Assert.Null(DataStructs.Get<List<LevelRange>>(RequestTag.TRADE_SEARCH_LEVEL_RANGE));
			}
		}

		/// <summary>
		/// A category tap sends a first-page search, builds one sub tab per sub category behind
		/// ALL, and lists the rows; a sub tab then narrows the search.
		/// </summary>
		[Fact]
		public void ACategoryOpensItsTabsListsItsItemsAndATabSearchesItsSub()
		{
			using (App app = new App())
			{
				OpenBuy(app);
				// A price above the int range, an empty entry that is skipped.
				app.Reply("api/Market/TradeItem", Items(new[] { Ti(501, "sword_01", "Sword", 30, 2, 3000000000L, 3), Ti(502, "bow_01", "Bow", 20, 1, 1500, 1), "{}" }));
				app.Tap(app.Find(Buy + "/_Offset").GetComponentsInChildren<MainCategoryItem>().First(m => m.MainCategory == "weapon").gameObject);
				var sent = Searched(app, "tradeCategory", "weapon");
				Assert.Equal("", sent["tradeCategorySub"]);
				// Defaults of a category search: levels 0 to 90, 50 per page, page 1, orderColumn
				// 2 and OrderType 1.
				Assert.Equal(new[] { "0", "90", "50", "2", "1", "1" }, new[] { "minLevel", "maxlevel", "listCount", "orderColumn", "OrderType", "pageNo" }.Select(k => sent[k]));
				Assert.False(sent.ContainsKey("search") || sent.ContainsKey("Attributes"));

				SubCategoryItem[] tabs = app.Find(List + "/SubScroll/_SubCateogryOffset").GetComponentsInChildren<SubCategoryItem>();
				// ALL comes first and is switched on, then the weapon subs in the order the
				// category defines them.
				Assert.Equal(new[] { "ALL", "sword", "bow" }, tabs.Select(t => t._SubCategoy.Name));
				Assert.True(tabs[0].GetComponent<UIToggle>().value);

				Assert.Equal(2, Rows(app, Grid));
				// The price uses the current culture's n0 grouping and does not overflow as a
				// long. The level takes the Lv. suffix.
				Assert.Equal(new[] { "Sword", "3", "30Lv.", 3000000000L.ToString("n0"), "Bob" }, new[] { "_lbItemName", "_lbItemCount", "_lbLevel", "_lbSellPrice", "_lbSeller" }.Select(f => app.Text(Grid + "/0000/" + f)));
				// Two stars are enabled because the listing's QUALITY is 2.
				Assert.Equal(2, app.Find(Grid + "/0000/_StarOffset").GetComponentsInChildren<UISprite>().Count(x => x.enabled));
				// The bow's count is 1, and a count of 1 leaves the count label empty.
				Assert.Equal("", app.Text(Grid + "/0001/_lbItemCount"));

				// The bow tab searches its sub; an empty answer says so.
				app.Reply("api/Market/TradeItem", Items(new string[0]));
				// tabs[2] is the bow tab. Its request keeps tradeCategory weapon and sets only the
				// sub.
				app.Tap(tabs[2].gameObject);
				Assert.Equal("weapon", Searched(app, "tradeCategorySub", "bow")["tradeCategory"]);
				// An empty Items array puts the not_trade_item text on the error label and leaves
				// no rows.
				Assert.Equal(Localization.Get("not_trade_item"), app.Text(List + "/_lbError"));
				Assert.Equal(0, Rows(app, Grid));
			}
		}

		/// <summary>
		/// The reply puts X+1 first, 18 other classes next, and X+5 last.
		/// </summary>
		[Fact]
		public void TheListGroupsByClassStrongestFirstAndScrollingFetchesTheNextPage()
		{
			using (App app = new App())
			{
				OpenBuy(app);
				List<string> page = new List<string> { Ti(1, "x", "X+1", 10, 1, 100, 1, "'ENHANCE':1") };
				for (int i = 0; i < 18; i++) page.Add(Ti(10 + i, "c" + i, "C" + i, 10, 1, 100, 1));
				page.Add(Ti(2, "x", "X+5", 10, 1, 100, 1, "'ENHANCE':5"));
				app.Reply("api/Market/TradeItem", Items(page));
				app.Tap(app.Find(Buy + "/_Offset").GetComponentsInChildren<MainCategoryItem>().First(m => m.MainCategory == "armor").gameObject);
				Searched(app, "tradeCategory", "armor");
				Assert.Equal(20, Rows(app, Grid));
				// The expected order moves X+5 from the end to the top, ahead of its class mate
				// X+1, both ahead of C0. So rows of one class are gathered together, and the
				// higher ENHANCE comes first.
				Assert.Equal(new[] { "X+5", "X+1", "C0" }, new[] { 0, 1, 2 }.Select(i => app.Text(Grid + "/" + i.ToString("0000") + "/_lbItemName")));

				app.Reply("api/Market/TradeItem", Items(new[] { Ti(40, "d", "D", 10, 1, 100, 1), Ti(41, "e", "E", 10, 1, 100, 1) }));
				// Scrolling to row 10 of 20 asks for page 2. Its two rows are appended, giving 22,
				// with E at index 21.
				ScrollTo(app, Grid, 10);
				Searched(app, "pageNo", "2");
				Assert.Equal(22, Rows(app, Grid));
				Assert.Equal("E", app.Text(Grid + "/0021/_lbItemName"));
			}
		}
		/// <summary>
		/// The normal search reads the category popups, a level range toggle, the name and a
		/// rarity. The usable-only switch then filters the reply on the client.
		/// </summary>
		[Fact]
		public void NormalSearchSendsNameCategoryRangeAndRarityAndUsableOnlyDropsWhatTheCharacterCannotUse()
		{
			using (App app = new App())
			{
				OpenBuy(app);
				app.Tap(Buy + "/btnNormalSearch");
				string w = Buy + "/NormalSearch(Clone)";
				UIToggle[] ranges = app.Find(w + "/_LevelRanges").GetComponentsInChildren<UIToggle>();
				Assert.Equal(new[] { "1~30", "31~60" }, ranges.Select(r => r.GetComponentInChildren<UILabel>().text));
				// The first level range starts switched on.
				Assert.True(ranges[0].value);

				// Popups are set by their display labels, and the request later carries the
				// lowercase keys weapon and sword.
				app.Find<UIScrollablePopupList>(w + "/_CategoryGroup/_plMainCategory").value = "Weapon";
				UIScrollablePopupList sub = app.Find<UIScrollablePopupList>(w + "/_CategoryGroup/_plSubCategory");
				// Here the sub list starts with the localized all entry, unlike the advanced
				// search, which starts with noting.
				Assert.Equal(new[] { Localization.Get("all"), "Sword", "Bow" }, sub.items);
				sub.value = "Sword";
				app.Tap(ranges[1].gameObject);
				app.Type(w + "/_iptItemName", "Blade");
				app.Tap(w + "/_Rarity/2");
				app.Tap(w + "/_Rarity/IsUsed");
				// The character (level 45, Mage) can use only the first.
				app.Reply("api/Market/TradeItem", Items(new[] { Ti(1, "a", "Blade", 40, 1, 100, 1), Ti(2, "b", "Great Blade", 50, 1, 100, 1),
					Ti(3, "c", "Warrior Blade", 10, 1, 100, 1, "'ClassRestricion':'Warrior'") }));
				// IsUsed sets the static TradeItemListItems._IsUsedViewItems, which is not tied to
				// this App. The finally clears it so later tests list unfiltered.
				try
				{
					app.Tap(w + "/_btnSearch");
					var sent = Searched(app, "search", "Blade");
					// The second range toggle gives minLevel 31 and maxlevel 60.
					Assert.Equal(new[] { "weapon", "sword", "31", "60" }, new[] { "tradeCategory", "tradeCategorySub", "minLevel", "maxlevel" }.Select(k => sent[k]));
					// Attributes is itself a JSON object whose Attributes array holds one entry
					// per criterion. Rarity 2 becomes Key Rarity, Value 2 and SearchType 2.
					JSONNode rarity = JSONNode.Parse(sent["Attributes"])["Attributes"];
					Assert.Equal(1, rarity.Count);
					Assert.Equal(new[] { "Rarity", "2", "2" }, new[] { "Key", "Value", "SearchType" }.Select(k => rarity[0][k].Value));
					// The list opens with the searched sub's tab, sword, switched on.
					Assert.True(app.Find(List + "/SubScroll/_SubCateogryOffset").GetComponentsInChildren<SubCategoryItem>().First(t => t._SubCategoy.Name == "sword").GetComponent<UIToggle>().value);
					// The level 50 row and the Warrior-only row are dropped, which leaves one.
					Assert.Equal(1, Rows(app, Grid));
					Assert.Equal("Blade", app.Text(Grid + "/0000/_lbItemName"));
				}
				finally { TradeItemListItems._IsUsedViewItems = false; }
			}
		}

		/// <summary>
		/// The advanced search needs a category, checks colour inputs, and sends each option row as
		/// an attribute with its OperatorType as SearchType.
		/// </summary>
		[Fact]
		public void AdvancedSearchSendsEachCriterionAndRefusesNoCategoryOrABadColour()
		{
			using (App app = new App())
			{
				OpenBuy(app);
				// The category list opens on "all", whose options come first.
				app.Reply("api/Market/DetailOption", "{'ErrorCode':0,'TradeCategory':'ALL','DetailOptions':[]}");
				app.Tap(Buy + "/btnAdvanceSearch");
				string w = Buy + "/AdvanceSearch(Clone)";
				app.Until(() => Sent(app, "api/Market/DetailOption") != null, "the options of all");
				app.Run(0.3f);
				// The level inputs default to 1 and 90, while a category tap sends 0 to 90.
				Assert.Equal("1", app.Find<UIInput>(w + "/_iptMinLevel").value);
				Assert.Equal("90", app.Find<UIInput>(w + "/_iptMaxLevel").value);
				// Searching with the all category is refused with err_trade_search.
				app.Tap(w + "/btnSearch");
				Assert.Equal(Localization.Get("err_trade_search"), app.Alert());
				Dismiss(app);

				// Three options are offered: ATK is numeric with operator 2, COLOR uses operator
				// 10, and NAME is text with operator 3.
				app.Reply("api/Market/DetailOption", "{'ErrorCode':0,'TradeCategory':'weapon','DetailOptions':[{'StatType':'ATK','TypeTitle':'Attack','OperatorType':2,'OperatorTypeTitle':'>=','IsNumber':true},{'StatType':'COLOR','TypeTitle':'Colour','OperatorType':10,'OperatorTypeTitle':'','IsNumber':true},{'StatType':'NAME','TypeTitle':'Name','OperatorType':3,'OperatorTypeTitle':'=','IsNumber':false}]}");
				app.Find<UIScrollablePopupList>(w + "/_plMainCategory").value = "Weapon";
				// Changing the main category asks for that category's detail options.
				app.Until(() => Sent(app, "api/Market/DetailOption")["TradeCategory"] == "weapon", "the detail options");
				app.Run(0.5f);
				Assert.Equal(new[] { Localization.Get("noting"), "Sword", "Bow" }, app.Find<UIScrollablePopupList>(w + "/_plSubCategory").items);

				app.Tap(w + "/sc/_OptionOffset/QStandardPlus");
				AdvanceSearchItem row1 = app.Find(w + "/sc/_OptionOffset").GetComponentsInChildren<AdvanceSearchItem>().Single();
				// Each option row lists noting and then every option's TypeTitle.
				Assert.Equal(new[] { Localization.Get("noting"), "Attack", "Colour", "Name" }, row1.transform.Find("_plList").GetComponent<UIScrollablePopupList>().items);
				// A text option after a numeric one takes text again.
				row1.transform.Find("_plList").GetComponent<UIScrollablePopupList>().value = "Attack";
				row1.transform.Find("_plList").GetComponent<UIScrollablePopupList>().value = "Name";
				// A text option leaves the word input without validation, and a numeric one sets
				// Integer.
				Assert.Equal(UIInput.Validation.None, row1.transform.Find("_iptWord").GetComponent<UIInput>().validation);
				row1.transform.Find("_plList").GetComponent<UIScrollablePopupList>().value = "Attack";
				Assert.Equal(UIInput.Validation.Integer, row1.transform.Find("_iptWord").GetComponent<UIInput>().validation);
				row1.transform.Find("_iptWord").GetComponent<UIInput>().value = "100";
				app.Tap(w + "/sc/_OptionOffset/QStandardPlus");
				// A second plus adds a row whose Index is 2.
				AdvanceSearchItem row2 = app.Find(w + "/sc/_OptionOffset").GetComponentsInChildren<AdvanceSearchItem>().Single(r => r.Index == 2);
				row2.transform.Find("_plList").GetComponent<UIScrollablePopupList>().value = "Colour";
				Assert.True(row2.transform.Find("_ColorGroup").gameObject.activeSelf);
				// Of these six values, only 256 is refused. Once it is replaced by 50, the search
				// goes through.
				string[] colour = { "10", "20", "30", "40", "256", "60" };
				string[] inputs = { "_iptColor1_1", "_iptColor1_2", "_iptColor2_1", "_iptColor2_2", "_iptColor3_1", "_iptColor3_2" };
				for (int i = 0; i < 6; i++) row2.transform.Find(inputs[i]).GetComponent<UIInput>().value = colour[i];
				app.Tap(w + "/btnSearch");
				Assert.Equal(Localization.Get("input_wrong_valid"), app.Alert());
				Dismiss(app);

				row2.transform.Find("_iptColor3_1").GetComponent<UIInput>().value = "50";
				app.Type(w + "/_iptMinLevel", "10");
				app.Type(w + "/_iptMaxLevel", "50");
				app.Reply("api/Market/TradeItem", Items(new[] { Ti(1, "a", "Blade", 40, 1, 100, 1) }));
				app.Tap(w + "/btnSearch");
				var sent = Searched(app, "minLevel", "10");
				// TryGetValue maps an absent field to an empty string. No search field is sent for
				// an empty name.
				Assert.Equal(new[] { "weapon", "", "50", "" }, new[] { "tradeCategory", "tradeCategorySub", "maxlevel", "search" }.Select(k => sent.TryGetValue(k, out string v) ? v : ""));
				JSONNode a = JSONNode.Parse(sent["Attributes"])["Attributes"];
				Assert.Equal("ATK=100@2", a[0]["Key"].Value + "=" + a[0]["Value"].Value + "@" + a[0]["SearchType"].Value);
				// Each colour input pair gives one channel: pair 1 is R, pair 2 is G, pair 3 is B.
				// Every first input takes SearchType 10, 12 or 14, and every second takes 11, 13
				// or 15. All the first bounds come before the second ones, so 10, 30, 50 precede
				// 20, 40, 60.
				Assert.Equal(new[] { "Color1R=10@10", "Color1G=30@12", "Color1B=50@14", "Color1R=20@11", "Color1G=40@13", "Color1B=60@15" },
					Enumerable.Range(1, 6).Select(i => a[i]["Key"].Value + "=" + a[i]["Value"].Value + "@" + a[i]["SearchType"].Value));
				Assert.Equal(1, Rows(app, Grid));
			}
		}

		/// <summary>
		/// The history window lists the saved search strings from TradeItemSearchString. A row
		/// opened over the advanced search switches to the normal search with that string typed in.
		/// </summary>
		[Fact]
		public void AHistoryRowOpenedFromTheAdvancedSearchKeepsTheNormalSearchOpen()
		{
			using (App app = new App())
			{
				app.Reply("api/Market/TradeItemSearchString", "{'ErrorCode':0,'Result':[{'Ticks':'635000000000000000','SearchString':'sword'}]}");
				OpenBuy(app);
				// Opened from the advanced search, a row opens the normal search, which stays.
				app.Tap(Buy + "/btnAdvanceSearch");
				app.Tap(Buy + "/AdvanceSearch(Clone)/btnSearchHistory");
				app.Until(() => GameObject.Find("StaticUI/SearchHistory(Clone)/_Offset/SearchHistoryListItem(Clone)") != null, "the history");
				app.Tap("StaticUI/SearchHistory(Clone)/_Offset/SearchHistoryListItem(Clone)");
				// Two seconds let the window swap finish before the checks.
				app.Run(2);
				Assert.True(CWindow.Get(UIDS.NormalSearch).IsShowing);
				Assert.Equal("sword", app.Find<UIInput>(App.Win(UIDS.NormalSearch) + "_iptItemName").value);
			}
		}

		/// <summary>
		/// Swatches come from the cached dye colours. A search needs one ticked and sends its
		/// channels as colour attributes.
		/// </summary>
		[Fact]
		public void QuickDyeSearchSendsTheSwatchAsSixColourBoundsAndNeedsASwatch()
		{
			using (App app = new App())
			{
				OpenBuy(app);
				app.Tap(Buy + "/btnQuickSearchDyeColor");
				string w = Buy + "/QuickDyeColorSearch(Clone)";
				QuickDyeColorSeachItem[] swatches = app.Find(w + "/_Colors").GetComponentsInChildren<QuickDyeColorSeachItem>();
				Assert.Equal(new[] { "Red", "Blue" }, swatches.Select(x => x.transform.Find("_lbColorTitle").GetComponent<UILabel>().text));
				// 0.0.255 becomes a sprite colour whose blue channel is 1, that is 255 over 255.
				Assert.Equal(1f, swatches[1].transform.Find("_spColor").GetComponent<UISprite>().color.b);

				app.Tap(w + "/_btnSearch");
				// With no swatch ticked, no item list window is created.
				Assert.Null(CWindow.Get(UIDS.TradeItemList));

				app.Tap(swatches[1].transform.Find("_tgCheked").gameObject);
				app.Tap(w + "/DyeTypes/tgDyeType2");
				app.Reply("api/Market/TradeItem", Items(new[] { Ti(1, "robe", "Blue Robe", 10, 1, 100, 1) }));
				app.Tap(w + "/_btnSearch");
				// With dye type 2 chosen, the request's search field is Avatar.
				var sent = Searched(app, "search", "Avatar");
				// No category is sent, and the levels are the defaults 0 to 90.
				Assert.Equal(new[] { "", "", "0", "90" }, new[] { "tradeCategory", "tradeCategorySub", "minLevel", "maxlevel" }.Select(k => sent[k]));
				JSONNode a = JSONNode.Parse(sent["Attributes"])["Attributes"];
				// Each channel of 0.0.255 fills both of its bounds, so R and G send 0 and B sends
				// 255 in both. The SearchType order is the same as in the advanced search.
				Assert.Equal(new[] { "Color1R=0@10", "Color1G=0@12", "Color1B=255@14", "Color1R=0@11", "Color1G=0@13", "Color1B=255@15" },
					Enumerable.Range(0, 6).Select(i => a[i]["Key"].Value + "=" + a[i]["Value"].Value + "@" + a[i]["SearchType"].Value));
				Assert.Equal("Blue Robe", app.Text(Grid + "/0000/_lbItemName"));
			}
		}
		/// <summary>
		/// The smart search suggests names as the user types. A suggestion opens up to five sort
		/// options for its class, and the result grid pages on scroll.
		/// </summary>
		[Fact]
		public void SmartSearchSuggestsNamesThenSearchesTheClassByUpToFiveOptionsPageByPage()
		{
			using (App app = new App())
			{
				app.Start();
				app.SignIn();
				app.Run(10); // past the ten seconds after which the sign-in's blocking toast hides any toast
				app.Tap("StaticUI/SideMenu/tgShop");
				app.Tap("StaticUI/TradePlace(Clone)/btnSmartSearch");
				string w = "StaticUI/SmartSearch(Clone)";
				// One letter is too short to ask for.
				app.Type(w + "/_iptItemName", " S ");
				app.Run(0.5f);
				Assert.Null(Sent(app, "api/Market/WordByItemInfos"));

				app.Reply("api/Market/WordByItemInfos", "{'ErrorCode':0,'ItemInfos':[{'ItemName':'Sword','ItemClass':'sword_01','TradeCategory':'weapon','TradeCategorySub':'sword','RequiredLevel':'30'}]}");
				// Two letters are enough, and the typed word goes out as Word.
				app.Type(w + "/_iptItemName", "Sw");
				app.Until(() => GameObject.Find(w + "/_Offset/SmartSearchListItem(Clone)") != null, "the suggestions");
				Assert.Equal("Sw", Sent(app, "api/Market/WordByItemInfos")["Word"]);
				Assert.Equal("30Lv.", app.Text(w + "/_Offset/SmartSearchListItem(Clone)/_lbLv"));

				// A failed option request hides the loading toast.
				string sort = w + "/SortType(Clone)";
				// NoReply makes the option request fail. A system_error alert appears, and the
				// sort popup is closed again before the real reply is queued.
				app.NoReply("api/Market/DetailOption");
				app.Tap(w + "/_Offset/SmartSearchListItem(Clone)");
				app.Until(() => app.Alert() == Localization.Get("system_error"), "the failed sort options");
				Assert.False(LoadingToast.IsShowing);
				Dismiss(app);
				app.Tap(sort + "/_btnClose");

				// Refining (4) and total (10) options and untitled ones are not offered.
				string[] stats = { "ATK", "DEF", "HP", "MP", "STR", "DEX" };
				app.Reply("api/Market/DetailOption", "{'ErrorCode':0,'TradeCategory':'weapon','DetailOptions':[" + string.Join(",", stats.Select(x => "{'StatType':'" + x + "','TypeTitle':'" + x + "!','OperatorType':2}"))
					+ ",{'StatType':'REF','TypeTitle':'Refine','OperatorType':4},{'StatType':'TOT','TypeTitle':'Total','OperatorType':10},{'StatType':'NO','TypeTitle':'','OperatorType':2}]}");
				app.Tap(w + "/_Offset/SmartSearchListItem(Clone)");
				// Of the nine options sent, six remain after leaving out REF, TOT and the untitled
				// one.
				app.Until(() => app.Find(sort + "/_Offset").transform.childCount == 6 && !LoadingToast.IsShowing, "the sort options");
				Assert.Equal("weapon", Sent(app, "api/Market/DetailOption")["TradeCategory"]);
				UIToggle[] options = app.Find(sort + "/_Offset").GetComponentsInChildren<UIToggle>();
				for (int i = 0; i < 5; i++) app.Tap(options[i].gameObject);
				// After five picks, the sixth toggle is disabled.
				Assert.False(options[5].enabled);

				List<string> page = Enumerable.Range(0, 20).Select(i => Ti(100 + i, "sword_01", "Sword " + i, 30, 1, 1000, 1)).ToList();
				app.Reply("api/Market/SmartSearch", Items(page));
				app.Tap(sort + "/btnSearch");
				string grid = w + "/SmartSearchResult(Clone)/_Grid/_List";
				app.Until(() => GameObject.Find(grid + "/0019") != null, "the results");
				var sent = Sent(app, "api/Market/SmartSearch");
				// The request carries the suggestion's ItemClass and page 1.
				Assert.Equal(new[] { "sword_01", "1" }, new[] { "ItemClass", "pageNo" }.Select(k => sent[k]));
				JSONNode op = JSONNode.Parse(sent["OperatorType"])["OperatorType"];
				// Each chosen option is sent with its StatType as Title, for example ATK rather
				// than the shown ATK!, in the order picked.
				Assert.Equal(stats.Take(5), Enumerable.Range(0, op.Count).Select(i => op[i]["Title"].Value));

				// Scrolling down asks for the next page, which is appended.
				app.Reply("api/Market/SmartSearch", Items(Enumerable.Range(20, 20).Select(i => Ti(100 + i, "sword_01", "Sword " + i, 30, 1, 1000, 1))));
				// As in the list, scrolling to row 10 asks for page 2, which lands from index 20
				// on.
				ScrollTo(app, grid, 10);
				app.Until(() => GameObject.Find(grid + "/0020") != null, "the second page");
				Assert.Equal("2", Sent(app, "api/Market/SmartSearch")["pageNo"]);
				Assert.Equal("Sword 20", app.Text(grid + "/0020/_lbItemName"));

				// A failed page hides the loading toast.
				app.NoReply("api/Market/SmartSearch");
				// The third page fails, but pageNo 3 was still sent.
				ScrollTo(app, grid, 30);
				app.Until(() => app.Alert() == Localization.Get("system_error"), "the failed third page");
				Assert.Equal("3", Sent(app, "api/Market/SmartSearch")["pageNo"]);
				Assert.False(LoadingToast.IsShowing);
			}
		}
		/// <summary>
		/// Opening a row asks for its market price range, fills the detail labels, and stores the
		/// item as a recent search. My trades then checks its failure paths.
		/// </summary>
		[Fact]
		public void ARowOpensItsDetailWithTheMarketPriceRangeAndIsKeptAsARecentSearch()
		{
			using (App app = new App())
			{
				OpenBuy(app);
				// The sword carries a Warrior restriction, a creator, a total stat and a detail
				// text. The bow carries AttributeEX COLOR:1.
				app.Reply("api/Market/TradeItem", Items(new[] {
					Ti(501, "sword_01", "Sword", 30, 2, 15000, 3, "'ClassRestricion':'Warrior','QUALITY_Creator':'(Smith)','TOTAL_STAT':'ATK 10'", ",'ItemDetailDesc':'Sharp\\\\nblade'"),
					Ti(502, "bow_01", "Bow", 20, 1, 1500, 1, "", ",'AttributeEX':'COLOR:1'") }));
				app.Tap(app.Find(Buy + "/_Offset").GetComponentsInChildren<MainCategoryItem>().First(m => m.MainCategory == "weapon").gameObject);
				Searched(app, "tradeCategory", "weapon");
				// The class restriction that leaves out a Mage is marked on its row.
				Assert.Equal(new[] { true, false }, new[] { "/0000", "/0001" }.Select(r => app.Find(Grid + r).transform.Find("_spImpossibility").gameObject.activeSelf));

				// No market price yet: the range is unknown.
				app.Reply("api/Market/GetPrice", "{'ErrorCode':0,'Items':[]}");
				// Tapping the bow row opens the item detail and asks GetPrice about that item.
				app.Tap(Grid + "/0001");
				app.Until(() => Sent(app, "api/Market/GetPrice") != null && !LoadingToast.IsShowing, "the bow's price");
				Transform info = CWindow.Get(UIDS.ItemInfo).transform.parent;
				// An item with attributes is priced as class[attributes].
				Assert.Equal("{\"Items\":[{\"ItemClass\":\"bow_01[COLOR:1]\"}]}", Sent(app, "api/Market/GetPrice")["Items"].Replace(" ", ""));
				Assert.Equal(Localization.Get("dontknow"), info.Find("_ItemBuyStand/_lbUpPrice").GetComponent<UILabel>().text);

				// The sword's range is 100 to 300. The up label shows HighestPrice, the down label
				// LowestPrice, and the at label the listing price.
				app.Reply("api/Market/GetPrice", "{'ErrorCode':0,'Items':[{'LowestPrice':100,'HighestPrice':300,'ItemClass':'sword_01','ItemAttributeEx':'','AvgPrice':200}]}");
				app.Tap(Grid + "/0000");
				info = CWindow.Get(UIDS.ItemInfo).transform.parent;
				app.Until(() => info.Find("_ItemBuyStand/_lbUpPrice").GetComponent<UILabel>().text == "300", "the sword's price");
				Assert.Equal("100", info.Find("_ItemBuyStand/_lbDwonPrice").GetComponent<UILabel>().text);
				Assert.Equal(15000L.ToString("n0"), info.Find("_ItemBuyStand/_lbAtPrice").GetComponent<UILabel>().text);
				System.Func<string, string> label = n => info.Find(n).GetComponent<UILabel>().text;
				// "\\\\n" in the C# literal is a backslash pair in the JSON, which decodes to a
				// literal backslash and n. The detail shows this as a real newline. The creator
				// drops its parentheses, and the class restriction comes wrapped in an NGUI colour
				// tag.
				Assert.Equal(new[] { "Sword", "30Lv.", "3", "500", "ATK 10", Localization.Get("creator") + " : Smith", "Sharp\nblade", "[149AB3]Warrior" },
					new[] { "_lbItemName", "_lbLevel", "_lbItemCount", "_lbSellPrice", "_lbTotalStat", "_lbCreator", "_Offset/_ItemDetail", "_Offset/_Required" }.Select(label));
				// Two star children, matching QUALITY 2.
				Assert.Equal(2, info.Find("_Starts").childCount);
				Assert.False(info.Find("_lbSeller").gameObject.activeSelf);
				// No antibind count: no antibind line.
				Assert.False(info.Find("_lbAntibind").gameObject.activeSelf);
				// Both opened rows are stored. They are sorted by name because only membership is
				// checked.
				Assert.Equal(new[] { "Bow", "Sword" }, PrefsUserData.GetLateSearchList().Select(c => c.ItemName).OrderBy(n => n));

				// In my trades, a failed bookmark or price (recent searches) request hides the loading toast.
				app.Back();
				app.Back();
				app.Back();
				app.NoReply("api/Market/GetPrice");
				app.NoReply("api/Market/FavoritesItem");
				app.Run(10); // past the ten seconds after which the sign-in's blocking toast hides any toast
				// My trades opens with a list request whose tradeCategory is MYITEM.
				app.Tap("StaticUI/TradePlace(Clone)/btnMyTrade");
				Searched(app, "tradeCategory", "MYITEM");
				// Each tab's request fails, and the loading toast must be gone afterwards.
				// Dismissing the alert keeps the next tab's wait from matching the old one.
				foreach (string tab in new[] { "toggleBookmark", "toggleSearched" })
				{
					app.Tap("StaticUI/MyTrade(Clone)/" + tab);
					app.Until(() => app.Alert() == Localization.Get("system_error"), "the failed " + tab);
					app.Run(0.5f);
					Assert.False(LoadingToast.IsShowing);
					Dismiss(app);
				}
			}
		}

		/// <summary>
		/// An item tag in a megaphone message becomes a link. Its tooltip request sends the sender
		/// and the tag, and the reply opens the detail without a buy stand.
		/// </summary>
		[Fact]
		public void AnItemLinkInAMegaphoneMessageFetchesItsTooltipAndShowsTheDetail()
		{
			using (App app = new App())
			{
				app.Start();
				app.SignIn();
				// The item tag's attributes use escaped single quotes inside the single-quoted
				// Content string.
				app.Reply("api/MegaPhoneList", "{'ErrorCode':0,'Result':[{'CharName':'Bob','CID':'9','Content':'Selling <item name=\\'Sword\\' id=\\'77\\'/> cheap','RegDate':0,'RID':'1'}]}");
				app.Tap("StaticUI/SideMenu/tgMegaphone");
				string row = "StaticUI/MegaPhone(Clone)/_megaphoneList/_List/0000";
				app.Until(() => GameObject.Find(row) != null, "the megaphone list");
				// The detail button opens a tooltip alert with one link per item tag, named after
				// the tag's name.
				app.Tap(row + "/_btnItemDetail");
				AlretItemToolTips tips = (AlretItemToolTips)Object.FindObjectOfType(typeof(AlretItemToolTips));
				ToolTipsItem link = tips.GetComponentInChildren<ToolTipsItem>();
				Assert.Equal("Sword", link.ItemName);

				// No tooltip reply yet (404): an error, and the loading toast goes.
				app.Tap(link.gameObject);
				app.Until(() => Sent(app, "api/ItemToolTip") != null, "the tooltip request");
				app.Run(1);
				Assert.False(LoadingToast.IsShowing);
				Assert.Contains(Object.FindObjectsOfType<CAlret>(), a => App.Label(a, "_lbMessage") == Localization.Get("system_error"));

				// [..^1] drops Ti's final brace, so itemToolTip joins the listing's top level
				// before the reply closes it. The listing ends in 'optionalStat':{}}, and after
				// the cut, ,'itemToolTip':{...}} closes it again.
				app.Reply("api/ItemToolTip", "{'ErrorCode':0,'Items':[" + Ti(0, "sword_01", "Sword", 30, 2, 0, 1)[..^1] + ",'itemToolTip':{'Tradable':1,'Expirable':0,'ExpireDesc':'7 days left'}}]}");
				app.Tap(link.gameObject);
				app.Until(() => CWindow.Get(UIDS.ItemInfo) != null, "the item detail");
				app.Run(0.5f);
				// from is the message's CharName, and mmltag is the item tag with double quotes.
				Assert.Equal(new[] { "Bob", "<item name=\"Sword\" id=\"77\"/>" }, new[] { "from", "mmltag" }.Select(k => Sent(app, "api/ItemToolTip")[k]));
				Transform info = CWindow.Get(UIDS.ItemInfo).transform.parent;
				Assert.Equal("Sword", info.Find("_lbItemName").GetComponent<UILabel>().text);
				// Tradable 1 shows the tip_trade_tradeable_2 text, and ExpireDesc is shown as
				// sent.
				Assert.Equal(Localization.Get("tip_trade_tradeable_2"), info.Find("_lbTradeble").GetComponent<UILabel>().text);
				Assert.Equal("7 days left", info.Find("_lbExpireDate").GetComponent<UILabel>().text);
				// Not a listing: no buy stand.
				Assert.False(info.Find("_ItemBuyStand").gameObject.activeSelf);
			}
		}
	}
}
