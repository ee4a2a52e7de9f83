/*
 * Shows one trade-board post as a reused list row and acts on it. OnSetItemData must run first,
 * because every click handler reads the post it stores in _CurrentItem. Completion and removal
 * send the same bbsno/postno form to different URLs and share OnResponseWeb, which tells the
 * replies apart by request tag. A whisper collects candidate names from the title and asks the
 * player in an alert. OnAlretEvent then passes the chosen name to DoCharacterCheckName, which
 * opens a Talk window only after the server accepts the name.
 */
using UnityEngine;
using System.Collections;
using System;
using MSDK;
using SimpleJSON;
using System.Text;
using System.Collections.Generic;

public class TradeBoardListItem : BaseListItem 
{
	[SerializeField]
	private UILabel		_lbCategoryName;

	[SerializeField]
	private UILabel		_lbTitle;

	[SerializeField]
	private UILabel		_lbUpLoader;

	[SerializeField]
	private UILabel		_lbDate;

	[SerializeField]
	private UILabel		_lbCommentCnt;

	[SerializeField]
	private UIButton	_btnComplte;

	[SerializeField]
	private UIButton	_btnWhisper;

	[SerializeField]
	private GameObject _MyBoardGroup;

	public Action<STradeBoard> _DeleteItemEventListener;

	#region tags
	/// <summary>
	/// Markers in a title that come before a whisper target's name, checked in this order by
	/// OnClickWhisper. Contains is case-sensitive, so "/w" and "/W" are listed separately, and "/귓"
	/// is a prefix of "/귓속말".
	/// </summary>
	private static readonly string[] ARR_TAGS = {"/w", "/귓","/ㅈ",  "/귓속말", "@", "/W"};
	#endregion


	public STradeBoard _CurrentItem { get; private set; }


	public void OnClickSuccess()
	{
		DoCompletion();
	}

	private void DoCompletion()
	{
		AnalyticsBox.ClickAnalytics("ON_TRADE_BOARD_LIST_ITEM_COMPLETION_CLICK");
		// The toast is hidden in OnResponseWeb.
		LoadingToast.Show();

		// Removal uses the same callback, so the Tag set below is the only thing that routes the
		// reply.
		BestHTTP.HTTPRequest request  = new BestHTTP.HTTPRequest(new System.Uri(Context.Instance.URL_TradeBoard_Completion), BestHTTP.HTTPMethods.Post, OnResponseWeb);
		request.DisableCache = true;
		request.Tag = BestHTTP.RequestTag.TBOARD_COMPLETION;
		request.AddHeader(BestHTTP.HTTPHelper.HEADER_USER_AGENT, BestHTTP.HTTPHelper.UserAgent);

		// The form starts from the selected character's parameters, and the post keys are added
		// after them.
		WWWForm form = CharacterManager.Instance.GetSelectedCharatectParams();
		form.AddField("bbsno", _CurrentItem.BBSNo);
		form.AddField("postno", _CurrentItem.PostNo);
		
		request.SetFields(form);
		request.Send();
	}

	private void DoRemoveItem()
	{
		LoadingToast.Show();

		BestHTTP.HTTPRequest request  = new BestHTTP.HTTPRequest(new System.Uri(Context.Instance.URL_TradeBoard_Remove), BestHTTP.HTTPMethods.Post, OnResponseWeb);
		request.DisableCache = true;
		request.Tag = BestHTTP.RequestTag.TBOARD_REMOVE;
		request.AddHeader(BestHTTP.HTTPHelper.HEADER_USER_AGENT, BestHTTP.HTTPHelper.UserAgent);
		
		WWWForm form = CharacterManager.Instance.GetSelectedCharatectParams();
		form.AddField("bbsno", _CurrentItem.BBSNo);
		form.AddField("postno", _CurrentItem.PostNo);
		
		request.SetFields(form);
		request.Send();
	}


	public void OnClickRemoveItem()
	{
		AnalyticsBox.ClickAnalytics("ON_TRADE_BOARD_LIST_ITEM_REMOVE_CLICK");
		DoRemoveItem();
	}


	private void OnResponseWeb(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse res)
	{
		if(Debug.isDebugBuild)
		{
			Debug.Log(string.Format("OnResponseWeb req State : {0} req Uri : {1}", req.State, req.Uri));
		}

		// Only a finished request has a body to parse; the timeout and error states below show an
		// alert without reading any data.
		if(req.State == BestHTTP.HTTPRequestStates.Finished)
		{
			string strJSON = res.DataAsText;
			JSONNode node = JSONNode.Parse( strJSON );
			bool result = node["result"].AsBool;

			if(Debug.isDebugBuild)
			{
				Debug.Log(string.Format("OnResponse result : {0} req Uri : {1} json data {2}", result, req.Uri, strJSON));
			}

			if(result)
			{
				// Tag was stored as a RequestTag before sending and is cast back here to pick the
				// branch.
				BestHTTP.RequestTag tag = (BestHTTP.RequestTag)req.Tag;
				switch(tag)
				{
				case BestHTTP.RequestTag.TBOARD_COMPLETION:
					_lbCategoryName.text = Localization.Get("board_complete");
					LoadingToast.Hide();
					break;

				case BestHTTP.RequestTag.TBOARD_REMOVE:

					// The TradeBoard component on the board window's parent owns the list, so the
					// post is removed there rather than in this row.
					TradeBoard upper = CWindow.Get(UIDS.TradeBoard).transform.parent.GetComponent<TradeBoard>();
					upper.RemoveTradeBoardItem(_CurrentItem);
					
					break;
				}
			}
			else
			{
				LoadingToast.Hide();
				// When result is false, the body's ErrorCode is mapped to a readable message for
				// the alert's sub-message.
				int nCode = node["ErrorCode"].AsInt;
				string strError = BestHTTP.HTTPHelper.GetMobileWebErrorCodeByErrorMessage(nCode);
				
				CAlret.CreateAlret(PrefabTypes.Alret_OneButton)
					.SetMessage(Localization.Get("web_error"))
						.SetSubMessage(strError)
						.SetTitle(Localization.Get("Error"))
						.GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);
			}

		}
		else if(req.State == BestHTTP.HTTPRequestStates.TimedOut
		        || req.State == BestHTTP.HTTPRequestStates.ConnectionTimedOut)
		{
			LoadingToast.Hide();
			CAlret.CreateAlretNetowrkNotGood(req.Uri.ToString(), null, string.Empty);
		}
		else if(req.State == BestHTTP.HTTPRequestStates.Error)
		{
			LoadingToast.Hide();
			CAlret.CreateAlretSystemError(string.Empty, null);
		}
	}
	 
	/// <summary>
	/// Callback for both whisper alerts; isposi is the positive button. The target name comes from
	/// the alert's PostString, and an empty one starts nothing.
	/// </summary>
	public void OnAlretEvent(GameObject go, bool isposi)
	{
		if(isposi)
		{
			string post =go.GetComponent<CAlret>().PostString;
			if(!string.IsNullOrEmpty(post))
			{
				StartCoroutine(DoCharacterCheckName(post));
			}
		} 

	}

	private IEnumerator DoCharacterCheckName(string name)
	{
		LoadingToast.Show();

		BestHTTP.HTTPRequest request
			= new BestHTTP.HTTPRequest(new System.Uri(Context.Instance.URL_CHECK_NAME), BestHTTP.HTTPMethods.Post);
		
		request.DisableCache = true;
		request.Tag = BestHTTP.RequestTag.CHECK_CHARACTER_NAME;
		request.AddHeader(BestHTTP.HTTPHelper.HEADER_USER_AGENT, BestHTTP.HTTPHelper.UserAgent);

		WWWForm form =  CharacterManager.Instance.GetSelectedCharatectParams();
		form.AddField("CharacterName", name);
	
		request.SetFields(form);
		request.Send();
		// The request has no callback, so yielding on it waits until it ends, and its State and
		// Response are read afterwards.
		yield return StartCoroutine(request);

		// A request that did not finish, or a non-success response, ends here with a generic alert
		// and the toast hidden.
		if(request.State != BestHTTP.HTTPRequestStates.Finished || !request.Response.IsSuccess)
		{
			LoadingToast.Hide();
			CAlret.CreateAlretSystemError();
			yield break;
		}
		
		string strValue = request.Response.DataAsText;
		JSONNode node = JSONNode.Parse( strValue);
		string strErrorMessage = node["ErrorMessage"].Value;
		int nErrorCode = node["ErrorCode"].AsInt;

		if(nErrorCode == BestHTTP.HTTPHelper.ERR_CODE_OK)
		{
			CWindow window = CWindow.CreateWindow(SceneManager.Instance._UIContainer, UIDS.Talk);
			if(window != null)
			{				
				GameCharacter seleted = CharacterManager.Instance.SeletedCharacter;
				Talk talk = window.transform.parent.GetComponent<Talk>();

				// SetFromToCharacter decides whether the chat can start. On true the Talk window
				// is pushed, slides in, and the trade board slides out. On false the title returns
				// to TradeBoard and the new Talk object is destroyed.
				if(talk.SetFromToCharacter(seleted, name))
				{
					CWindow.PushWindow(new CWindows(UIDS.Talk, window));
					window.OnShowAnimateMove(true, Vector3.zero, 10f);
					window = CWindow.Get(UIDS.TradeBoard);
					window.OnHideAnimateMove(true, 10f);
				}
				else
				{
					MainTitle.SetTitle(UIDS.TradeBoard);
					NGUITools.Destroy(talk.gameObject);
					CAlret.CreateAlretSystemError("target_is_wrong");
				}
			}
		}
		else
		{
			CAlret.CreateAlretSystemError(strErrorMessage);
		}

		// Reached on both the OK and the error-message paths.
		LoadingToast.Hide();
	}

	/// <summary>
	/// Example: for the title "Selling sword /w Bob thanks" by Ann, "/w" is at index 14, so
	/// appendIndex is 14+2+1=17. The remainder is "Bob thanks", its first space is at 3, and the
	/// name is "Bob". targets becomes [Ann, Bob], so the input alert is shown.
	/// </summary>
	public void OnClickWhisper()
	{
		AnalyticsBox.ClickAnalytics("ON_TRADE_BOARD_WHISPER_CLICK");
		List<string> targets = new List<string>();
		
		string title = _CurrentItem.Title;
		targets.Add(_CurrentItem.CharacterName);

		foreach(string tag in ARR_TAGS)
		{
			// IndexOf finds only the first occurrence of each marker. "/귓" is skipped when "/귓속말"
			// is present, so the longer marker is not read as "/귓" followed by text.
			if(title.Contains(tag) && !(tag == "/귓" && title.Contains("/귓속말")))
			{
				int appendIndex = title.IndexOf(tag) + tag.Length;
				// Every marker except "@" skips one more character, taken to be a separator;
				// "@Bob" is read from right after the "@".
				if(tag.CompareTo ("@") != 0 ) appendIndex++;
				// A marker at the title's end names no one.
				if(appendIndex >= title.Length) continue;

				string strUserName = title.Substring(appendIndex);

				int whitePos= strUserName.IndexOf(" ");
				// With no space, the rest of the title is the name. A space at position 0 also
				// keeps the whole remainder, leading space included.
				if(whitePos > 0)
				{
					strUserName = title.Substring(appendIndex, whitePos);
				}


				// The author is always first, and repeated names are added once.
				if(!targets.Contains(strUserName))
				{
					targets.Add(strUserName);
				}
			}
		}

		// Names besides the author open a picker alert. Otherwise a two-button alert confirms a
		// whisper to the author, whose name goes in PostString.
		if(targets.Count > 1)
		{
			AlretInput.CreateInputAlret().SetTargetWispers(targets, _CurrentItem.CharacterName)
				.SetTitle(Localization.Get("Notice"))
				.SetMessage(Localization.Get("exist_esle_target_wispers"))
				.SetEventListener(OnAlretEvent).GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);
		}
		else
		{
			CAlret.CreateAlret(PrefabTypes.Alret_TwoButton)
				.SetTitle(Localization.Get("Notice"))
				.SetMessage(string.Format(Localization.Get("do_you_whisper"), _CurrentItem.CharacterName))
					.SetEventListener(OnAlretEvent)
					.SetPostString(_CurrentItem.CharacterName).GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);
		}
	}


	



	public override void OnStopedList ()
	{
		base.OnStopedList ();
	}


	public override void OnSetItemData (int index, object obj)
	{
		base.OnSetItemData (index, obj);

		// obj must be an STradeBoard; any other type throws here.
		_CurrentItem = (STradeBoard)obj;
	
		// [3A1111] is an NGUI colour tag, so the title after the category name is drawn in that
		// colour.
		_lbTitle.text = string.Format("{0}[3A1111]{1}",
		                                       _CurrentItem.CategoryName,
		                                       _CurrentItem.Title);
		_lbUpLoader.text = _CurrentItem.CharacterName;


		GameCharacter character = CharacterManager.Instance.SeletedCharacter;
		// With no selected character, the owner group and whisper button keep whatever state the
		// reused row last had.
		if(character != null)
		{
			if(character.Name.CompareTo(_CurrentItem.CharacterName) == 0)
			{
				_MyBoardGroup.SetActive(true);

				// Posts with CategoryNo 2 show no completion button.
				if(_CurrentItem.CategoryNo == 2)
				{
					_btnComplte.gameObject.SetActive(false);
				}
				else
				{
					_btnComplte.gameObject.SetActive(true);
				}

				// The player cannot whisper to their own post.
				_btnWhisper.enabled = false;
			}
			else
			{
				_MyBoardGroup.SetActive(false);
				// A reused row may have held the player's own post.
				_btnWhisper.enabled = true;
			}
		}

		_lbDate.text = _CurrentItem.CreateDate;

		_lbCommentCnt.text = _CurrentItem.CommentCount.ToString();


	}




	public void OnClickItem()
	{
		AnalyticsBox.ClickAnalytics("ON_TRADE_BOARD_LIST_ITEM_CLICK");

		Account account = Account.Get;
		StringBuilder sb = new StringBuilder();

		// The token, NPID and serial are joined by commas, and the cid pair is appended only when
		// a character is selected.
		sb.AppendFormat("access_token={0},{1},{2}", account.AccessToken, account.NPID,account.CyletixSN);


		GameCharacter character = CharacterManager.Instance.SeletedCharacter;
		if(character != null)
		{
			sb.AppendFormat(string.Format("&cid={0}", character.CIDSTR));
		}
		
		// The page address is MobileWebPage followed by the URL-escaped Link, and the built string
		// is passed as the third argument.
		MSDKGateWay.Instance.OpenWeb(_CurrentItem.Title
		                                      ,string.Format("{0}{1}",Context.Instance.MobileWebPage, WWW.EscapeURL(_CurrentItem.Link))
		                                      ,sb.ToString());

		if(Debug.isDebugBuild)
		{
			Debug.Log("URL : " + string.Format("{0}{1}",Context.Instance.MobileWebPage, WWW.EscapeURL(_CurrentItem.Link)));
		}
	}
}
