/*
 * Binds one GameFriend to a friend-list row. A padding row (no name, not a title) is blanked and
 * disabled, and a title row shows the online or offline heading with its count. A friend row shows
 * name and level, greyed with a last-seen time when offline. Clicking a row notifies the list and
 * slides _Slider 150 units left; a second click or any drag slides it back. OnClickWhisper opens
 * the Talk window for that friend.
 */
using UnityEngine;

public class FriendListItem : BaseListItem {

	[SerializeField]
	UILabel _lbTitle;
	[SerializeField]
	UILabel _lbLastConTime;
	[SerializeField]
	UISprite _spBarBackGround;
	[SerializeField]
	UISprite _spOnOffline;
	[SerializeField]
	UISprite _spLine;
	[SerializeField]
	GameObject _Slider;

	private GameFriend _CurrentItem;

	/// <summary>
	/// True while the slider is open; it decides whether a click opens or closes it.
	/// </summary>
	private bool IsClick = false;
	
	public override void OnStopedList () {
		base.OnStopedList ();
	}
	
	public override void OnDrageList () {
		if ( IsClick == true ) {
			SpringPosition.Begin(_Slider, Vector3.zero, 12f);
			IsClick = false;
		}
	}

	public override void OnSetItemData (int index, object obj)
	{
		base.OnSetItemData(index, obj);
		_CurrentItem = (GameFriend)obj;
		// Only offline friends show a last-seen time.
		_lbLastConTime.text = string.Empty;
		
		// Padding rows have no name and are not titles; they show no line, text or icon and cannot be pressed.
		if ( string.IsNullOrEmpty(_CurrentItem.Name) && !_CurrentItem.IsTitle ) {
			GetComponent<UIButton>().enabled = false;
			_spLine.gameObject.SetActive(false);
			_lbTitle.text = string.Empty;
			_spOnOffline.gameObject.SetActive(false);

			return;
		}
		// Every visible part is set again on this path because a padding row turns them off.
		_spLine.gameObject.SetActive(true);
		GetComponent<BoxCollider>().enabled = true;
		GetComponent<UIButton>().enabled = true;

		if ( _CurrentItem.IsTitle ) {
			_spOnOffline.gameObject.SetActive(true);
			// Titles sit at x -300; friend rows sit at -337.
			_lbTitle.transform.localPosition = new Vector3(-300f, 0f);
			GetComponent<UIButton>().enabled = false; // 타이틀은 버튼제거
			_spBarBackGround.color = Utils.GetVecterToColor(238, 238, 238);
			if(_CurrentItem.IsConnection) { //온라인
				_lbTitle.text = string.Format("{0} ({1})", Localization.Get("online"), _CurrentItem.GroupCount );
				_lbTitle.color = Utils.GetVecterToColor(255, 30, 0);
				_spOnOffline.spriteName = "07_talk_online";
			} else { //오프라인
				_lbTitle.text = string.Format("{0} ({1})", Localization.Get("offline"), _CurrentItem.GroupCount );
				_lbTitle.color = Utils.GetVecterToColor(68, 68, 68);
				_spOnOffline.spriteName = "07_talk_offline";
			}
		} else {
			_spOnOffline.gameObject.SetActive(false);
			_lbTitle.text = string.Format("{0} Lv.{1}", _CurrentItem.Name, _CurrentItem.Level ); 
			_lbTitle.transform.localPosition = new Vector3(-337f, 0f);
			_lbTitle.color = Utils.GetVecterToColor(68, 68, 68);
			// Offline friends get a lighter grey name and their last connect time.
			if (!_CurrentItem.IsConnection) {
				_lbTitle.color = Utils.GetVecterToColor(153, 153, 153);
				_lbLastConTime.text = _CurrentItem.LastConnectedTime;
			}
		}

	}

	public void OnClickItem ()
	{
		// Only the opening click notifies the listener; the closing click just slides back.
		if ( !IsClick ) {
			_EventListener(gameObject);
			SpringPosition.Begin(_Slider, new Vector3(-150f, 0f), 12f);
			IsClick = true;
		} else {
			SpringPosition.Begin(_Slider, Vector3.zero, 12f);
			IsClick = false;
		}
	}

	public void OnClickWhisper( FriendListItem item )
	{
		CWindow window = CWindow.CreateWindow(SceneManager.Instance._UIContainer, UIDS.Talk );
	
		if ( window != null ) {
			
			// The Talk component is on the window's parent object, not the window itself.
			Talk talk = window.transform.parent.GetComponent<Talk>();
			
			GameCharacter gc = CharacterManager.Instance.SeletedCharacter;
			// On success the Talk window is pushed and slid in while the friend list slides out.
			// On failure the title is reset, the Talk object destroyed and an error alert shown.
			if ( talk.SetFromToCharacter (gc, item._CurrentItem.Name) ) {
				CWindow.PushWindow(new CWindows(UIDS.Talk, window));
				window.OnShowAnimateMove(true);
				
				window = CWindow.Get (UIDS.FriendList);
				window.OnHideAnimateMove (true);
			} else {
				MainTitle.SetTitle(UIDS.FriendList);
				NGUITools.Destroy(talk.gameObject);
				CAlret.CreateAlretSystemError("target_is_wrong");
			}
		}

	}

}
