/*
 * Paged history list built on DefaultList. Each page is requested with lastJournalID as a cursor,
 * which is "0" for the first page and the journal ID of the last loaded item after that. The
 * response fills a remaining-limit label and passes any entries to SetListData. Like SendGold, it
 * keeps one current request and disposes it when the loading toast hides or the list is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using SimpleJSON;
using UnityEngine;

public class SendGoldHistoryList : DefaultList
{
	[SerializeField]
	private UILabel _lbRemainGold;

	public HTTPRequest _CurrentRequest { get; private set; }

	protected override void DoInit()
	{
		// Always starts from page 1, so the cursor is "0".
		StartCoroutine(DoGetAPIData(1));
	}

	protected override IEnumerator DoGetAPIData(int page = 1, bool isReflash = false)
	{
		// A refresh skips the loading toast.
		if (!isReflash)
		{
			LoadingToast.Show(OnLoadingToastHide);
		}

		_CurrentRequest = new HTTPRequest(new Uri(Context.Instance.URL_GOLD_TRANS_HISTORY), HTTPMethods.Post, OnResponse);
		_CurrentRequest.DisableCache = true;
		_CurrentRequest.Tag = RequestTag.SENT_GOLD_HISTORY;
		//Request Header
		_CurrentRequest.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
		//Request Field 
		var form = CharacterManager.Instance.GetSelectedCharatectParams();
		if (page > 1)
		{
			// For later pages, the last item already in _container gives the cursor. For example,
			// if the last entry has JournalID 57, the request sends lastJournalID 57.
			var history = this._container[this._container.Count - 1] as SentGoldHistory;
			form.AddField("lastJournalID", history.JournalID.ToString());
		}
		else
		{
			form.AddField("lastJournalID", "0");
		}
		if (Debug.isDebugBuild) Debug.Log("URL : " + _CurrentRequest.Uri + "Request Field : lastJournalID" + _CurrentRequest.GetFirstHeaderValue("lastJournalID"));
		_CurrentRequest.SetFields(form);
		_CurrentRequest.Send();
		// Returns right after sending. The result arrives through OnResponse, not through this
		// coroutine.
		yield return null;
	}
	private void CloseRequest()
	{
		if (this._CurrentRequest != null)
		{
			this._CurrentRequest.Callback = null;
			this._CurrentRequest.Clear();
			this._CurrentRequest.Dispose();
		}
		LoadingToast.UnHideEventListener();
	}

	private void OnLoadingToastHide()
	{
		CloseRequest();
	}

	private void OnDestroy()
	{
		CloseRequest();
	}
	private void DoResponse(RequestTag tag, HTTPResponse res)
	{
		string data = res.DataAsText;
		JSONNode jsonNode = JSON.Parse(data);
		int errorcode = jsonNode["ErrorCode"].AsInt;
		string errmsg = jsonNode["ErrorMessage"].Value;
		if (errorcode == HTTPHelper.ERR_CODE_OK)
		{
			switch (tag)
			{
				case RequestTag.SENT_GOLD_HISTORY:
					{
						var historyList = jsonNode["Historys"];
						long remainGold = 0;
						// If limitRest does not parse, remainGold stays 0 and the label shows 0.
						long.TryParse(jsonNode["limitRest"].Value, out remainGold);
						_lbRemainGold.text = string.Format(Localization.Get("remain_gold_format"), remainGold.ToString("n0"));
						var histories = new List<object>();
						foreach (var history in historyList.Childs)
						{
							histories.Add(new SentGoldHistory(history["JournalID"].AsInt, history["Logdate"].Value, history["senderName"].Value, history["receiverName"].Value, history["SendCount"].Value, history["AfterCount"].Value));
						}
						// An empty page leaves the list data as it was.
						if (histories.Count > 0) { this.SetListData(histories); }

						break;
					}
			}

		}
		else
		{
			//에러 팝업 
			CAlret.CreateAlretSystemError(errmsg);
		}
		LoadingToast.Hide();
	}
	private void OnResponse(HTTPRequest req, HTTPResponse res)
	{
		switch (req.State)
		{
			case HTTPRequestStates.Finished:
				if (res.IsSuccess)
				{
					DoResponse((RequestTag)req.Tag, res);
				}
				else
				{
					CAlret.CreateAlretSystemError(string.Empty);
				}
				break;
			case HTTPRequestStates.Error:
				CAlret.CreateAlretSystemError(string.Empty);
				break;
			case HTTPRequestStates.TimedOut:
				CAlret.CreateAlretNetowrkNotGood(req.Uri.ToString());
				break;
		}
		// Runs after every state, including Error, TimedOut and unhandled states, so the loading
		// toast never stays up here.
		LoadingToast.Hide();
	}
}
