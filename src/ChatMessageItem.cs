/*
 * Fills one chat row's labels from an SMessage according to its type. On click, it shows a tooltip
 * alert for the items the message carries. SetMessage must run before OnClickItem, which reads the
 * message SetMessage stores.
 */
using System;

using UnityEngine;

public class ChatMessageItem : MonoBehaviour
{

    [SerializeField]
    UILabel _lbMessage;
    [SerializeField]
    UILabel _lbDate;
    [SerializeField]
    UILabel _lbKind;
    [SerializeField]
    UILabel _lbSender;
    [SerializeField]
    UISprite _spChatBG;

    SMessage _CurrentItem;

    public void OnClickItem () {
		// Notifies the Guild component above the guild window before the tooltip alert opens.
		CWindow window = CWindow.Get (UIDS.Guild);
		Guild guild = window.GetComponentInParent<Guild> ();
		guild.OnClickListArea ();
		if (Debug.isDebugBuild) {
			NGUIDebug.Log ("OnClickItem");
		}

		GameObject alrt = AlretItemToolTips.CreateToolTipsAlret ().SetItemToolTips (_CurrentItem.ItemToolTip, _CurrentItem.Name, UIDS.Guild)
                                                                  .SetTitle (Localization.Get ("choose_item_tooltip")).gameObject;
		alrt.GetComponentInChildren<CWindow> ().OnShowAnimateAlpha(true);
	}

	public void SetMessage (SMessage message) {
		// The message collider is disabled on every call. It is turned back on only for another
		// member's message that carries tooltip items.
		BoxCollider box = _lbMessage.GetComponent<BoxCollider>();
		if (box != null) {
			box.enabled = false;
		}

		_CurrentItem = message;
		switch (message.Type) {
		// Own messages leave the sender label untouched, while other members' messages also show
		// the sender name.
		case SMessage.Types.MY:
			_lbMessage.text = _CurrentItem.Message;
			_lbDate.text = _CurrentItem.StrTime;
			_lbKind.text = _CurrentItem.IsGameMember ? "GAME" : "APP";
			_lbMessage.pivot = UIWidget.Pivot.TopLeft;
			break;
		case SMessage.Types.OUTHER:
			_lbMessage.text = _CurrentItem.Message;
			_lbDate.text = _CurrentItem.StrTime;
			_lbKind.text = _CurrentItem.IsGameMember ? "GAME" : "APP";
			_lbSender.text = _CurrentItem.Name;
			_lbMessage.pivot = UIWidget.Pivot.TopLeft;
			if(_CurrentItem.ItemToolTip != null && _CurrentItem.ItemToolTip.Count > 0) {
				_lbMessage.color = Color.white;
				box.enabled = true;
			}
			break;
		case SMessage.Types.SYSTEM:
		case SMessage.Types.GET_IN:
		case SMessage.Types.GET_OUT:
		case SMessage.Types.NOTICE:
		case SMessage.Types.ERROR:
			_lbMessage.text = _CurrentItem.Message;
			break;
		case SMessage.Types.CONNECTION_DATE:
			// The date row shows today's local date, not a time taken from the message. The
			// localized format receives year, month, day and the weekday string as arguments 0 to
			// 3.
			DateTime current = DateTime.Now;
			_lbMessage.text = String.Format(Localization.Get("date_format"), current.Year, current.Month, current.Day, Utils.GetStrDayOfWeek(current));
			break;
		}
	}
}
