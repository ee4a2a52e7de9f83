/*
 * Switches a screen between three lists (trade, bookmark and recent search) using three UI
 * toggles. The chosen tab is kept in a static field, so it outlives this component. When the
 * screen finishes showing, the toggle for that tab is turned back on. Each toggle change hides
 * every list and recolours the toggle's label. For the toggle that turned on, it then shows that
 * list, starts the list's InitList coroutine on this component and shows a short toast.
 */
using UnityEngine;
using System;

public class MyTrade : MonoBehaviour {

	public enum TAB{
		TRADE,
		BOOKMARK,
		LATE
	}
	[SerializeField]
	private UIToggle _tgTrade;
	
	[SerializeField]
	private UIToggle _tgSearched;
	
	[SerializeField]
	private UIToggle _TgBookmark;
	
	[SerializeField]
	private GameObject _TradeList;

	[SerializeField]
	private GameObject _BookmarkList;

	[SerializeField]
	private GameObject _LateSearchList;

	/// <summary>
	/// Static, so the last chosen tab is shared by every instance and restored on the next finished
	/// show.
	/// </summary>
	public static TAB CurrentTab = TAB.TRADE;

	private void Awake()
	{

	}

	private void Start () {
	}
	
	private void Update () {
	}
	public void OnShowNotify(bool finishanim)
	{
		if (finishanim) {
			AnalyticsBox.ClickAnalytics ("ON_MY_TRADE_SUB_" + CurrentTab.ToString () + "CLICK");
			if(CurrentTab == TAB.TRADE){
				_tgTrade.Set(true);
			}else if(CurrentTab == TAB.LATE){
				_tgSearched.Set(true);
			}else if(CurrentTab == TAB.BOOKMARK){
				_TgBookmark.Set(true);
			}
		}
	}

	public void OnHideNotify (bool finished)
	{

	}

	public void OnToggle(UIToggle toggle)
	{
		// All lists are hidden before dispatch, and each handler does nothing when its value is
		// false, so only the toggle that turned on makes a list visible again.
		_BookmarkList.SetActive (false);
		_TradeList.SetActive (false);
		_LateSearchList.SetActive (false);
		if (toggle.value) {
			toggle.GetComponentInChildren<UILabel> ().color = Utils.HexToColor ("FF1E00");
		} else {
			toggle.GetComponentInChildren<UILabel> ().color = Utils.HexToColor ("999999");
		}

		if (toggle.name.CompareTo ("toggleTrade") == 0) {
			OnTradeList (toggle.value);
		} else if(toggle.name.CompareTo ("toggleBookmark") == 0) {
			OnBookmarkList (toggle.value);
		}else if(toggle.name.CompareTo ("toggleSearched") == 0) {
			OnLateSearch (toggle.value);
		}
	}

	public void OnTradeList (bool toggle)
	{
		if (toggle) {
			CurrentTab = TAB.TRADE;
			_TradeList.SetActive (true);
			StartCoroutine (_TradeList.GetComponent<MyTradeList> ().InitList ());
			Toast.Show (1.5f, Localization.Get ("sold_tip"));
		}
	}
	
	public void OnBookmarkList (bool toggle)
	{
		if (toggle) {
			CurrentTab = TAB.BOOKMARK;
			_BookmarkList.SetActive (true);
			StartCoroutine (_BookmarkList.GetComponent<BookMarkList> ().InitList ());
			Toast.Show (1.5f, Localization.Get ("bookmark_20"));
		}

	}

	public void OnLateSearch (bool toggle)
	{
		if (toggle) {
			CurrentTab = TAB.LATE;
			_LateSearchList.SetActive (true);
			StartCoroutine (_LateSearchList.GetComponent<LateSearchList> ().InitList ());
			Toast.Show (1.5f, Localization.Get ("recent_search_20"));
		}
	}
}
