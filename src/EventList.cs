/*
 * Fetches the event list from the server and fills the list with SEvent entries. DoInit starts
 * DoGetAPIData, which posts the page number and waits on the request. OnResponse then sorts the
 * result by request state. A finished, successful reply goes to DoResponse; other outcomes show a
 * system-error or network alert. Hiding the loading toast or destroying the object cancels the
 * current request through CloseRequest.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

using BestHTTP;

using System;

public class EventList : DefaultList {

	/// <summary>
	/// Read by EventNNotice when saving the last event index; a value of 0 skips the save.
	/// </summary>
	public static int _CurrentLastIndex = 0;

	/// <summary>
	/// Holds only the latest request. CloseRequest acts on this one alone.
	/// </summary>
	public HTTPRequest _CurrentRequest { get; private set; }

	protected override void DoInit ()
	{
		StartCoroutine(DoGetAPIData ());
	}

	protected override IEnumerator DoGetAPIData (int page = 1,  bool isReflash = false)
	{
		// A refresh shows no toast, so OnLoadingToastHide cannot cancel that request.
		if(!isReflash) LoadingToast.Show(OnLoadingToastHide);
		
		_CurrentRequest = new BestHTTP.HTTPRequest(new System.Uri(Context.Instance.URL_EVENTLIST), BestHTTP.HTTPMethods.Post, OnResponse);
		_CurrentRequest.AddHeader(BestHTTP.HTTPHelper.HEADER_USER_AGENT, BestHTTP.HTTPHelper.UserAgent);
		_CurrentRequest.DisableCache = true;
		_CurrentRequest.Tag = RequestTag.EVENTLIST;
		_CurrentRequest.AddField("page", page.ToString());
		_CurrentRequest.Send();
		
		// Waits until the request ends, so a caller chaining on this coroutine resumes only after
		// it completes.
		yield return StartCoroutine(_CurrentRequest);
	}

	private void CloseRequest()
	{
		if(_CurrentRequest != null)
		{
			// The callback is detached before disposing, so OnResponse will not run for a
			// cancelled request.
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
		
		JSONNode node = SimpleJSON.JSONNode.Parse(str);
		JSONNode resp = node["Response"];
		int error = node["ErrorCode"].AsInt;
		string message = node["ErrorMessage"].Value;
		// A non-OK ErrorCode shows the server's ErrorMessage and builds no entries.
		if(error == HTTPHelper.ERR_CODE_OK)
		{
			switch(tag)
			{
			case RequestTag.EVENTLIST:
			{
				List<object> events = new List<object>();
				foreach (JSONNode item in resp.Childs) 
				{
					SEvent e = new SEvent(item["Title"].Value, 
					                      item["Link"].Value, 
					                      item["Image"].Value,
					                      item["OpenDate"].Value, 
					                      item["CloseDate"].Value, 
					                      item["Summary"].Value, 
					                      item["Mno"].AsInt, 
					                      item["Link2"].Value, 
					                      item["IsMobile"].AsBool);

					// Each banner download runs on this component's coroutines. EventListItem
					// polls the Banner field until the download fills it.
					StartCoroutine(e.StartTextureDownload());
					events.Add(e);
				}
				
				
				// An empty Response leaves the current list data untouched.
				if(events.Count > 0)
				{
					SetListData(events);
				}
				
			}
				break;
			}
		}
		else
		{
			CAlret.CreateAlretSystemError(message, null);
		}
		
		// The toast is hidden after both the OK and the error-code paths, but not after the
		// transport failures handled in OnResponse.
		LoadingToast.Hide();
	}
	
	private void OnResponse(HTTPRequest req, BestHTTP.HTTPResponse res)
	{
		switch(req.State)
		{
		case BestHTTP.HTTPRequestStates.Finished:
			if(res.IsSuccess)
			{
				// The Tag was set to a RequestTag in DoGetAPIData and is cast back here to choose
				// the branch.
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
