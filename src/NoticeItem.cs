using UnityEngine;
using MSDK;
using System.Text;

/// <summary>
/// Notice row that indents its text by the category tag's length.
/// </summary>
public class NoticeItem : MonoBehaviour {

	[SerializeField] UILabel _lbTitle;

	[SerializeField] UILabel lbNotice;

	Notice _notice;

	public void SetData(Notice notice)
	{
		_notice = notice;
		_lbTitle.text = _notice.Category;

		int indent = 0;
		if(!string.IsNullOrEmpty(notice.Category) && notice.Category.LastIndexOf('[') >= 2)
		{
			// Searching starts at index 2; a category with no '[' from there keeps no indent.
			int open = _notice.Category.IndexOf('[', 2);
			int close = _notice.Category.IndexOf(']', _notice.Category.IndexOf('[', 2));
			
			// The length taken is the number of characters after ']'; for "ab[x]yz" that is 2,
			// giving an offset of 50.
			indent = _notice.Category.Substring(open+1, _notice.Category.Length - close - 1).Length;
		}


		string title = _notice.Title;
		// Titles longer than 24 characters are cut to 24 and end with "..".
		if(_notice.Title.Length > 24) {
			title = _notice.Title.Substring(0, 24);
			title += "..";
		}
		lbNotice.text = title;

		int offset = 25*indent;
		lbNotice.transform.localPosition = new Vector3(offset, 0, 0);
	}
	
	public void OnClickItem()
	{
		Account a = Account.Get;
		StringBuilder cookie = new StringBuilder();
		cookie.AppendFormat("access_token={0},{1},{2}", a.AccessToken, a.NPID, a.CyletixSN);
		
		GameCharacter cha = CharacterManager.Instance.SeletedCharacter;
		if(cha != null)
			cookie.AppendFormat(string.Format("&cid={0}", cha.CIDSTR));

		MSDK.MSDKGateWay.Instance.OpenWeb(_notice.Title, string.Format("{0}{1}", Context.Instance.MobileWebPage, WWW.EscapeURL(_notice.Link)), cookie.ToString());
	}
}
