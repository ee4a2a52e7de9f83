/*
 * One row of the event list. OnSetItemData fills the title, content and open date, then polls
 * until the event's banner texture arrives. A mobile event opens Link2 in the MSDK web view with
 * an account cookie. Any other event asks for confirmation and then opens Link outside the app.
 */
using UnityEngine;
using System.Collections;
using MSDK;
using System.Text;

public class EventListItem : BaseListItem {

	[SerializeField] UILabel _lbTitle;

	[SerializeField] UILabel _lbContent;

	[SerializeField] UILabel _lbDate;

	[SerializeField] UITexture _textrueBanner;

	SEvent _CurrentItem;

	public override void OnStopedList ()
	{
		base.OnStopedList ();
	}

	public override void OnSetItemData (int index, object obj)
	{
		base.OnSetItemData (index, obj);

		_CurrentItem = (SEvent)obj;

		_lbTitle.text = _CurrentItem.Title;
		// "<br>" is removed, not turned into a line break, so "a<br>b" shows as "ab".
		_lbContent.text = _CurrentItem.Content.Replace("<br>", string.Empty);
		_lbDate.text = _CurrentItem.OpenDate;

		// Each reassignment starts another poll, and that poll reads whichever item is current
		// when it checks.
		StartCoroutine(StartSetTextureBanner());

	
	}

	IEnumerator StartSetTextureBanner()
	{
		// Checks every 0.1 s. It stops only once Banner is non-null or the coroutine dies with
		// this object.
		while(true)
		{
			yield return new WaitForSeconds(0.1f);
			if(_CurrentItem.Banner != null)
			{
				_textrueBanner.mainTexture = _CurrentItem.Banner;
				break;
			}
		}
	}

	public void OnClickItem()
	{
		if(_CurrentItem.IsMobile)
		{
			Account a = Account.Get;
			StringBuilder cookie = new StringBuilder();
			// The cookie value is the access token, NPID and CyletixSN joined by commas, with
			// "&cid=" added when a character is selected.
			cookie.AppendFormat("access_token={0},{1},{2}", a.AccessToken, a.NPID, a.CyletixSN);
			
			GameCharacter cha = CharacterManager.Instance.SeletedCharacter;

			if(cha != null)
				cookie.AppendFormat(string.Format("&cid={0}", cha.CIDSTR));


			// Link2 is URL-escaped and appended to the MobileWebPage base.
			string url = string.Format("{0}{1}", Context.Instance.MobileWebPage, WWW.EscapeURL(_CurrentItem.Link2));
			MSDK.MSDKGateWay.Instance.OpenWeb(_CurrentItem.Title, url, cookie.ToString());

			if(Debug.isDebugBuild)
				Debug.Log(url);
		}
		else
		{
			CAlret.CreateAlret(PrefabTypes.Alret_TwoButton)
				.SetTitle(Localization.Get("event"))
				.SetMessage(Localization.Get("event_open_external"))
				.SetEventListener(OnAlretEvent).SetPostString(_CurrentItem.Link).GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);
		}

	}

	public void OnAlretEvent(GameObject go, bool isPosi)
	{
		if(isPosi)
		{
			// The URL is read from the alert's PostString, set when the alert was created.
			string s = go.GetComponent<CAlret>().PostString;
			Application.OpenURL(s);
		}
	}
}
