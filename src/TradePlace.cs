/*
 * Button handlers for the trade place menu. Each logs its own analytics event, then either creates
 * a sibling window for buying, smart search, my trade or the trade board and slides it in, or for
 * selling goes through the side menu to the inventory; in each case the trade place window then
 * slides out.
 */
using UnityEngine;

public class TradePlace : MonoBehaviour {
	public void OnClickBuyItem() {
		AnalyticsBox.ClickAnalytics("ON_BUY_ITEM_CLICK");
		CWindow cw = CWindow.CreateWindow (gameObject.transform.parent.gameObject, UIDS.TradePlaceBuy);
		cw.OnShowAnimateMove (true);
		CWindow window = CWindow.Get (UIDS.TradePlace);
		window.OnHideAnimateMove (true, 10f);
	}

	public void OnClickSellItem() {
		AnalyticsBox.ClickAnalytics("ON_SELL_ITEM_CLICK");
		CWindow window = CWindow.Get (UIDS.SideMenu);
		SideMenu sm = window.transform.parent.GetComponent<SideMenu> ();
		// The inventory tab is set before the side menu navigates to the inventory.
		Inventory.MoveTab = Inventory.TAB.INVENTORY;
		sm.Set1DepthGoBack (UIDS.MyInventory, true);
		CWindow tradePlaceWindow = CWindow.Get (UIDS.TradePlace);
		tradePlaceWindow.OnHideAnimateMove (true, 10f);
	}

	public void OnClickSmartSearch() {
		AnalyticsBox.ClickAnalytics("ON_SMART_SEARCH_CLICK");
		CWindow cw = CWindow.CreateWindow (gameObject.transform.parent.gameObject, UIDS.SmartSearch);
		cw.OnShowAnimateMove (true);
		CWindow window = CWindow.Get (UIDS.TradePlace);
		window.OnHideAnimateMove (true, 10f);
	}

	public void OnClickMyTrade() {
		AnalyticsBox.ClickAnalytics("ON_MY_TRADE_CLICK");
		// The trade tab is chosen before the My Trade window is created.
		MyTrade.CurrentTab = MyTrade.TAB.TRADE;
		CWindow cw = CWindow.CreateWindow (gameObject.transform.parent.gameObject, UIDS.MyTrade);
		cw.OnShowAnimateMove (true);
		CWindow window = CWindow.Get (UIDS.TradePlace);
		window.OnHideAnimateMove (true, 10f);
	}

	public void OnClickTradeBoard() {
		AnalyticsBox.ClickAnalytics("ON_TRADE_BOARD_CLICK");
		CWindow cw = CWindow.CreateWindow (gameObject.transform.parent.gameObject, UIDS.TradeBoard);
		cw.OnShowAnimateMove (true);
		CWindow window = CWindow.Get (UIDS.TradePlace);
		window.OnHideAnimateMove (true, 10f);
	}
	
	public void OnShowNotify(bool finisedAni) {
		if( finisedAni ) {
		}
	}
}
