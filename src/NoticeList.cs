/*
 * Fetches notices filtered by the selected category. Awake builds one submenu entry for each
 * cached NoticeCategory, and Start repositions that menu table. DoGetAPIData posts the category
 * and page, and DoResponse turns each child of Response into a Notice. It passes the list to
 * SetListData only when it is non-empty. Choosing a category after the first stores its ID and
 * calls Clear(false). Hiding the loading toast or destroying the object cancels the current
 * request.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using SimpleJSON;
using BestHTTP;

public class NoticeList : DefaultList {

	[SerializeField] UITable _MenuOffset;
	
	[SerializeField] GameObject _pfMenu;

	/// <summary>
	/// Sent as the category field of each request. It stays 0 until a submenu entry reports a
	/// selection.
	/// </summary>
	byte _CurrentCategroy = 0;

	/// <summary>
	/// Makes OnSeletion ignore its first call, which comes from the first submenu entry being
	/// switched on.
	/// </summary>
	bool bfirst = true;

	public HTTPRequest _CurrentRequest { get; private set; }

	protected override void DoInit ()
	{
		StartCoroutine(DoGetAPIData ());
	}

	void Start()
	{
		_MenuOffset.Reposition();
	}
	
	void Awake()
	{
		List<NoticeCategory> list = DataStructs.Get<List<NoticeCategory>>(RequestTag.NOTICE_CATEGORY);
		// With no cached categories, no submenu is built and the category stays 0.
		if(list != null && list.Count > 0)
		{
			for (int i = 0, count = list.Count; i < count; i++) 
			{
				NoticeCategory current = list[i];
				// Only the entry at index 0 is flagged as first, so only it switches itself on.
				NGUITools.AddChild(_MenuOffset.gameObject, _pfMenu).GetComponent<NoticeSubMenuItem>()
					.SetSubMenu(current, OnSeletion, i == 0); // 0 = First
			}
		}
	}

	void CloseRequest()
	{
		if(_CurrentRequest != null)
		{
			_CurrentRequest.Callback=null;
			_CurrentRequest.Clear();
			_CurrentRequest.Dispose();
		}
	}
	
	void OnLoadingToastHide()
	{
		CloseRequest();
	}
	
	void OnDestroy()
	{
		CloseRequest();
	}

	protected override IEnumerator DoGetAPIData (int page = 1, bool isReflash = false)
	{
		if(!isReflash) LoadingToast.Show(OnLoadingToastHide);
		
		// The previous request's callback is detached before it is replaced, so a late reply from
		// it is ignored. That request is cleared but not disposed.
		if(_CurrentRequest != null)
		{
			_CurrentRequest.Clear();
			_CurrentRequest.Callback = null;
		}
		
		_CurrentRequest = new BestHTTP.HTTPRequest(new System.Uri(Context.Instance.URL_NOTICELIST), BestHTTP.HTTPMethods.Post, OnResponse);
		_CurrentRequest.DisableCache = true;
		_CurrentRequest.Tag = RequestTag.NOTICE_LIST;
		_CurrentRequest.AddHeader(BestHTTP.HTTPHelper.HEADER_USER_AGENT, BestHTTP.HTTPHelper.UserAgent);
		
		// The byte ID is sent in decimal, for example 3 as "3".
		_CurrentRequest.AddField("category", _CurrentCategroy.ToString());
		_CurrentRequest.AddField("page", page.ToString());
		
		_CurrentRequest.Send();
		
		yield return StartCoroutine(_CurrentRequest);
	}
	
	public void OnSeletion(GameObject go)
	{
		NoticeSubMenuItem item = go.GetComponent<NoticeSubMenuItem>();

		// The ID is stored before the first-call check, so the first selection still sets the
		// category used by the initial load.
		_CurrentCategroy = item._CurrentCateogry.ID;

		// The first entry is switched on from Awake, before AsyncInit loads the list.
		if(bfirst) bfirst = false;
		else StartCoroutine(Clear(false));
	}
	
	void DoResponse(RequestTag tag, HTTPResponse res)
	{
		string str = res.DataAsText;
		JSONNode node = SimpleJSON.JSONNode.Parse(str);
		JSONNode resp = node["Response"];
		int error = node["ErrorCode"].AsInt;
		string message = node["ErrorMessage"].Value;
		if(error == HTTPHelper.ERR_CODE_OK)
		{
			switch(tag)
			{
			case RequestTag.NOTICE_LIST:
			{
				List<object> list = new List<object>();
				foreach (JSONNode item in resp.Childs) 
				{
					// CType is cast to byte without overflow checking, so a value of 257 would
					// become 1.
					list.Add(new Notice(item["Title"].Value, 
					                    item["Link"].Value, 
					                    item["Category"].Value, 
					                    item["OpenDate"].Value,
					                    item["CName"].Value, 
					                    (byte)item["CType"].AsInt));
				}
				
				if(list.Count > 0)
				{
					SetListData(list);
				}
				
			}
				break;
			}
		}
		else
		{
			CAlret.CreateAlretSystemError(message, null);
		}
		
		// The toast is hidden after both the OK and the error-code paths.
		LoadingToast.Hide();
	}
	
	private void OnResponse(HTTPRequest req, HTTPResponse res)
	{
		switch(req.State)
		{
		case BestHTTP.HTTPRequestStates.Finished:
			if(res.IsSuccess)
			{
				DoResponse((RequestTag)req.Tag, res);
			}
			else
			{
				CAlret.CreateAlretSystemError(string.Empty, null);
			}
			break;
			
		case BestHTTP.HTTPRequestStates.Error:
			CAlret.CreateAlretSystemError(string.Empty, null);
			break;
			
		case BestHTTP.HTTPRequestStates.TimedOut:
			CAlret.CreateAlretNetowrkNotGood(req.Uri.ToString(), null, string.Empty);
			break;
		}
	}
}
