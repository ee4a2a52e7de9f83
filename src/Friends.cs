/*
 * Tabbed container for the friends, talk history and block list panels. OnClickToggle hides all
 * three, then shows and initializes the one whose toggle name matches. OnToogle colours a toggle's
 * label red when on and grey when off. The static CurrentTab picks the tab opened when
 * OnShowNotify runs with finisedanim false.
 */
using UnityEngine;

public class Friends : MonoBehaviour {

	public enum States
	{
		NONE = 0,
		FRIENDS,
		TALK,
		BLOCK
	}
	
	/// <summary>
	/// Static, so it is shared by every Friends instance and kept between showings.
	/// </summary>
	public static States CurrentTab = States.FRIENDS;
	
	[SerializeField]
	FriendList 	_FriendList;
	[SerializeField]
	TalkHistory	_TalkHistory;
	[SerializeField]
	BlockList	_BlockList;

	[SerializeField]
	UIToggle 	_tgFriends;
	[SerializeField]
	UIToggle	_tgTalk;
	[SerializeField]
	UIToggle	_tgblock;

	public static States MoveTab;
	
	public void OnToogle (UIToggle toggle) {
		if ( toggle.value ) {
			toggle.GetComponentInChildren<UILabel>().color = Utils.HexToColor("FF1E00");
		} else {
			toggle.GetComponentInChildren<UILabel>().color = Utils.HexToColor("999999");
		}
	}

	public void OnClickToggle (UIToggle toggle) {
		// Calls for a toggle that is off do nothing, so only the selected tab acts.
		if ( toggle.value ) {
			_FriendList.gameObject.SetActive(false);
			_TalkHistory.gameObject.SetActive(false);
			_BlockList.gameObject.SetActive(false);

			// Matched by GameObject name; an unknown name leaves every panel hidden.
			if ( toggle.name.CompareTo("toggleMyFriends") == 0 ) {
				// Analytics
				AnalyticsBox.ClickAnalytics("ON_MY_FRIEND_CLICK");

				_FriendList.gameObject.SetActive(true);
				_FriendList.Init();
			} else if ( toggle.name.CompareTo("toggleTalkList") == 0 ) {
				AnalyticsBox.ClickAnalytics("ON_TALK_LIST_CLICK");

				_TalkHistory.gameObject.SetActive(true);
				_TalkHistory.Init();
			} else if ( toggle.name.CompareTo("toggleBlock") == 0 ) {
				AnalyticsBox.ClickAnalytics("ON_FRIEND_BLOCK_CLICK");

				_BlockList.gameObject.SetActive(true);
				_BlockList.OnView();
			}
		}
	}
	
	
	public void InitTalkHistory() {
		// Reloads the history only if the talk tab is the one showing.
		if (_tgTalk.value) {
			_TalkHistory.Init();
		}
	}
	
	public void OnShowNotify (bool finisedanim)
	{
		
		if ( finisedanim == false ) {
			if ( CurrentTab == States.FRIENDS ) 
			{
				_tgFriends.Set(true);
				OnClickToggle(_tgFriends);
			}
			else if ( CurrentTab == States.TALK ) {
				_tgTalk.Set(true);
				OnClickToggle(_tgTalk);
				//오직 한번만 강제적으로 넘겨준다. 나머지는 수동으로 클릭한다.
				CurrentTab = States.FRIENDS;
			}
			else if ( CurrentTab == States.BLOCK ) {
				// Unlike TALK, BLOCK is not reset, so the block tab opens each time until
				// CurrentTab changes.
				_tgblock.Set (true);
				OnClickToggle (_tgblock);
			}
		}
	}
	
}
