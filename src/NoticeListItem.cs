/*
 * One row that shows a Notice. It shows the category and title, an uploader label, and the open
 * date. A click opens the notice link in the MSDK web view with an account cookie.
 */
using UnityEngine;
using System.Text;

public class NoticeListItem  : BaseListItem {

	[SerializeField] UILabel _lbNotice;
	[SerializeField] UILabel _lbUpLoader;
	[SerializeField] UILabel _lbDate;

	Notice _CurrentItem;
	
	public override void OnStopedList ()
	{
		base.OnStopedList ();
	}
	
	public override void OnSetItemData (int index, object obj)
	{
		base.OnSetItemData (index, obj);
		_CurrentItem = (Notice)obj;
		// The "[000000]" tag draws the title in black after the category, e.g. "[Event]
		// [000000]Title".
		_lbNotice.text = string.Format("{0} [000000]{1}", _CurrentItem.Category, _CurrentItem.Title);
		// A CType of 1 gives the "DEV" prefix and any other value gives "GM". CName "X" becomes
		// "DEVX" or "GMX".
		_lbUpLoader.text = string.Format("{0}{1}", _CurrentItem.CType == 1 ? "DEV" : "GM", _CurrentItem.CName);
		_lbDate.text = _CurrentItem.OpenDate;
	}

	public void OnClickItem()
	{
		Account a = Account.Get;
		StringBuilder cookie = new StringBuilder();
		cookie.AppendFormat("access_token={0},{1},{2}", a.AccessToken, a.NPID, a.CyletixSN);
		
		GameCharacter cha = CharacterManager.Instance.SeletedCharacter;
		if(cha != null)
			cookie.AppendFormat(string.Format("&cid={0}", cha.CIDSTR));

		// The link is URL-escaped and appended to MobileWebPage, and the cookie is built as it is
		// in the event rows.
		MSDK.MSDKGateWay.Instance.OpenWeb(_CurrentItem.Title, string.Format("{0}{1}", Context.Instance.MobileWebPage, WWW.EscapeURL(_CurrentItem.Link)), cookie.ToString());
	}

	void Start () {
	
	}

	void Update () {
	
	}
}
