/*
 * Fetches patch notes from the server. The request and reply flow is the same as the event list.
 * DoGetAPIData posts the page number, and OnResponse sends a finished, successful reply to
 * DoResponse. DoResponse turns each child of Response into a Notice and passes the list on only
 * when it is non-empty. Hiding the loading toast or destroying the object cancels the current
 * request. Unlike the event list, it logs the request URL and, in debug builds, the raw reply.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

using BestHTTP;

using System;

public class PatchList : DefaultList {
	
	/// <summary>
	/// Never read or written.
	/// </summary>
	public static int _CurrentLastIndex = 0;
	/// <summary>
	/// Holds only the latest request, which is the one CloseRequest cancels.
	/// </summary>
	public HTTPRequest _CurrentRequest { get; private set; }
	
	protected override void DoInit ()
	{
		StartCoroutine(DoGetAPIData ());
	}
	
	protected override IEnumerator DoGetAPIData (int page = 1,  bool isReflash = false)
	{
		// A refresh shows no toast, so no toast hide can cancel that request.
		if(!isReflash) LoadingToast.Show(OnLoadingToastHide);
		
		_CurrentRequest = new BestHTTP.HTTPRequest(new System.Uri(Context.Instance.URL_PACTHLIST), BestHTTP.HTTPMethods.Post, OnResponse);
		_CurrentRequest.AddHeader(BestHTTP.HTTPHelper.HEADER_USER_AGENT, BestHTTP.HTTPHelper.UserAgent);
		_CurrentRequest.DisableCache = true;
		_CurrentRequest.Tag = RequestTag.PATCH_LIST;
		_CurrentRequest.AddField("page", page.ToString());
		_CurrentRequest.Send();
		
		// This log line runs in every build, while the reply body is logged only in debug builds.
		Debug.Log(Context.Instance.URL_PACTHLIST);

		// Waits until the request ends before the coroutine completes.
		yield return StartCoroutine(_CurrentRequest);
	}
	
	private void CloseRequest()
	{
		if(_CurrentRequest != null)
		{
			// The callback is detached first, so a cancelled request never reaches OnResponse.
			_CurrentRequest.Callback=null;
			_CurrentRequest.Clear();
			_CurrentRequest.Dispose();
		}
	}
	
	private void OnLoadingToastHide()
	{
		CloseRequest();
	}
	
	private void OnDestroy()
	{
		CloseRequest();
	}
	
	void DoResponse(RequestTag tag, BestHTTP.HTTPResponse res)
	{
		string str = res.DataAsText;
		
		if(Debug.isDebugBuild)
			Debug.Log(str);
		
		JSONNode node = SimpleJSON.JSONNode.Parse(str);
		JSONNode resp = node["Response"];
		int error = node["ErrorCode"].AsInt;
		string message = node["ErrorMessage"].Value;
		if(error == HTTPHelper.ERR_CODE_OK)
		{
			switch(tag)
			{
			case RequestTag.PATCH_LIST:
			{
				List<object> list = new List<object>();
				foreach (JSONNode item in resp.Childs) 
				{
					// Patch entries reuse the Notice type, built from the same fields as the
					// notice list.
					list.Add(new Notice(item["Title"].Value, 
					                    item["Link"].Value, 
					                    item["Category"].Value, 
					                    item["OpenDate"].Value,                 
					                    item["CName"].Value, 
					                    (byte)item["CType"].AsInt));
				}
				
				// An empty Response keeps whatever list data is already shown.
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
		
		// The toast is hidden after both the OK and the error-code paths, but not after transport
		// failures.
		LoadingToast.Hide();
	}
	
	private void OnResponse(HTTPRequest req, BestHTTP.HTTPResponse res)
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
			// A timeout passes the request URI to the network alert.
			CAlret.CreateAlretNetowrkNotGood(req.Uri.ToString(), null, string.Empty);
			break;
		}
	}
}
