/*
 * Renders one megaphone message row that slides open to reveal actions. OnSetItemData fills the
 * labels, picks the emoticon or default font and decides how far the slider opens; OnClickItem
 * toggles the slider between that spot and zero, and dragging the list springs an open row shut.
 * The revealed actions open a whisper chat with the sender or an item tooltip popup.
 */
using UnityEngine;

public class MegaPhoneListItem : BaseListItem {
	
	[SerializeField]	private UILabel			_lbContent;
	[SerializeField]	private UILabel			_lbName;
	[SerializeField]	private UILabel			_lbDate;

	[SerializeField]	private GameObject 		_Slider;
	
	[SerializeField]	private GameObject 		_btnItemDetail;
    [SerializeField]    private UIFont _defalutFont;
    [SerializeField]    private UIFont _emoticonFont;
	MegaPhone _CurrentItem;
	/// <summary>
	/// Whether the slider is open; every spring started by OnClickItem and OnDrageList updates it
	/// to match.
	/// </summary>
	bool IsClick  = false;

	Vector3 _SliderOpenPosition = Vector3.zero;

	public override void OnStopedList ()
	{
		base.OnStopedList ();
	}

	public override void OnDrageList()
	{
		if( IsClick ) {
			SpringPosition.Begin(_Slider, Vector3.zero, 12f);
			IsClick = false;
		}
	}
	
	public override void OnSetItemData (int index, object obj)
	{
        base.OnSetItemData(index, obj);
        _CurrentItem = (MegaPhone)obj;
        _lbContent.text = _CurrentItem.Content;

        if (_CurrentItem.IsEmoticon) {
            _lbContent.bitmapFont = _emoticonFont;
            _lbContent.fontSize = 32;
        } else {
            _lbContent.bitmapFont = _defalutFont;
            _lbContent.fontSize = 28;

        }

		_lbName.text = _CurrentItem.CharName;
		
		_lbDate.text = Utils.GetAmPmDate(_CurrentItem.RegDate);
		
		if( _CurrentItem.ItemToolTips != null && _CurrentItem.ItemToolTips.Count > 0 ) {
			// With tooltips attached the slider opens twice as far, -300 instead of -150, leaving
			// room for the item detail button.
			_SliderOpenPosition = new Vector3(-300f, 0);
			_btnItemDetail.SetActive(true);
			
		} else {
			_SliderOpenPosition = new Vector3(-150f, 0);
			_btnItemDetail.SetActive(false);
			
		}
	}


	public void OnClickItem() {
		if( !IsClick ) {
			// Reports this row to the base list's listener before opening it.
			_EventListener( gameObject );
			SpringPosition.Begin(_Slider, _SliderOpenPosition, 12f);			
			IsClick = true;
		} else {
			SpringPosition.Begin(_Slider, Vector3.zero, 12f);
			IsClick = false;
		}
	}

	public void OnClickWhisper(MegaPhoneListItem item) {
		CWindow window = CWindow.CreateWindow( SceneManager.Instance._UIContainer, UIDS.Talk );
		if( window != null ) {
			Talk talk = window.transform.parent.GetComponent<Talk>();
			GameCharacter fromCharacter = CharacterManager.Instance.SeletedCharacter;
			// If the Talk window takes the sender as target, it is pushed on the window stack and
			// slides in while the megaphone window slides out; otherwise the new Talk object is
			// destroyed and an error alert is shown.
			if( talk.SetFromToCharacter( fromCharacter, item._CurrentItem.CharName ) ) {
				CWindow.PushWindow(new CWindows(UIDS.Talk, window));
				window.OnShowAnimateMove(true);
				window = CWindow.Get(UIDS.MegaPhone);
				window.OnHideAnimateMove(true);
			} else {
				MainTitle.SetTitle(UIDS.MegaPhone);
				NGUITools.Destroy(talk.gameObject);
				CAlret.CreateAlretSystemError("target_is_wrong", null);
			}
		}
	}

	public void OnItemDetailView() {
		if( _CurrentItem.ItemToolTips != null && _CurrentItem.ItemToolTips.Count > 0) {
			AlretItemToolTips
				.CreateToolTipsAlret()
				.SetItemToolTips(_CurrentItem.ItemToolTips, _CurrentItem.CharName, UIDS.MegaPhone)
				.SetTitle(Localization.Get("choose_item_tooltip"))
				.GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);
		}
	}

    void Start()
    {
    
    }

    void Update()
    {
    
    }
}
