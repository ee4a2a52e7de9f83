/*
 * Fetches the player's search history from the server and lists it newest first. Start runs
 * DoGetSearchHistory, which posts the request and waits for it. OnResponse routes a finished,
 * successful reply to DoResponse, which parses the entries, sorts them and stores them in
 * _CurrentSearchHistorys. After the wait, the coroutine rebuilds the table from that list. Failed,
 * errored or timed-out requests show an alert and leave the list unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// One history entry: the Tick value used for ordering and the search text shown in the list.
/// </summary>
public class SearchHistoryItem
{
	public SearchHistoryItem(long tick, string searchstring)
	{
		Tick = tick;
		SearchString = searchstring;
	}

	public long Tick { get; set; }
	public string SearchString { get; set; }
}

public class SearchHistory : MonoBehaviour
{
    [SerializeField]
    private UITable _Offset;

    /// <summary>
    /// Loaded from PrefabManager the first time there are entries to show, then reused.
    /// </summary>
    private GameObject _pfHistoryItem;

    private List<SearchHistoryItem> _CurrentSearchHistorys = new List<SearchHistoryItem>();

    private IEnumerator Start()
    {
        yield return StartCoroutine(DoGetSearchHistory());
    }

    IEnumerator DoGetSearchHistory()
    {
        if (Debug.isDebugBuild)
            Debug.Log("DoGetSearchHistory Request ->>" + Context.Instance.URL_SEARCH_HISTORY);
		
		var request = new HTTPRequest(new Uri(Context.Instance.URL_SEARCH_HISTORY),
							HTTPMethods.Post, OnResponse);
		request.DisableCache = true;
		request.Tag = RequestTag.SEARCH_HISTORY;
		request.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);        

		WWWForm form = CharacterManager.Instance.GetSelectedCharatectParams();
		// The fields are added to the selected character's form; searchString is sent empty here.
		form.AddField("searchString", string.Empty);
		form.AddField("methodType", 1);
		request.SetFields(form);
		request.Send();
		
		yield return StartCoroutine(request);

        // Old rows are removed before rebuilding, so the table always mirrors the current list, or
        // is empty if it has no entries.
        NGUITools.DestroyChildren(_Offset.transform);

        if (_CurrentSearchHistorys != null && _CurrentSearchHistorys.Count > 0)
        {
            if (_pfHistoryItem == null)
            {
                _pfHistoryItem = PrefabManager.Instance.GetPrefab(PrefabTypes.SearchHistoryListItem);
            }

            foreach (var item in _CurrentSearchHistorys)
            {
                var searchitem = NGUITools.AddChild(_Offset.gameObject, _pfHistoryItem).GetComponent<SearchHistoryListItem>();
                searchitem.SetItem(item);
            }
        }

        // One frame passes before Reposition so the new rows are laid out.
        yield return null;

        _Offset.Reposition();
    }

    void DoResponse(RequestTag tag, HTTPResponse res)
    {
        string str = res.DataAsText;
        var N = JSONNode.Parse(str);

        if (Debug.isDebugBuild)
            Debug.Log("SmartSearch Response ->>" + str);

        // Anything other than ERR_CODE_OK shows the server's ErrorMessage and keeps the previous
        // history.
        var errorCode = N["ErrorCode"].AsInt;
        var errorMessage = N["ErrorMessage"].Value;
        var currentCharacter = CharacterManager.Instance.SeletedCharacter;
        if (errorCode == HTTPHelper.ERR_CODE_OK)
        {
            switch (tag)
            {
                case RequestTag.SEARCH_HISTORY:
					List<SearchHistoryItem> datas = new List<SearchHistoryItem>();
					var result = N["Result"];
                    foreach (var n in result.Childs)
                    {
						// long.Parse throws if Ticks is missing or not numeric, which aborts the
						// whole parse.
						datas.Add(new SearchHistoryItem(long.Parse(n["Ticks"].Value), n["SearchString"].Value));
                    }

					datas.Sort(CompareSearchHistoryItem);

                    // The list is replaced only after it is fully built and sorted.
                    _CurrentSearchHistorys = datas;

                    break;
            }
        }
        else
        {
            CAlret.CreateAlretSystemError(errorMessage, null);
        }
    }
	/// <summary>
	/// Sorts by Tick in descending order: with ticks 5 and 9, (5,9) returns 1, so 9 comes first and
	/// the newest entry tops the list.
	/// </summary>
	int CompareSearchHistoryItem(SearchHistoryItem s1, SearchHistoryItem s2)
	{
		if(s1.Tick < s2.Tick) 
		{
			return 1;
		}
		if(s1.Tick > s2.Tick) 
		{
			return -1;
		}
		return 0;
	}

	#region Request/Response util methods
	/// <summary>
	/// Global response delegate
	/// </summary>
	/// <param name="req">Response request</param>
	/// <param name="res">Response data</param>
	void OnResponse(HTTPRequest req, HTTPResponse res)
	{
		// Check the request's state
		switch (req.State)
		{
			// The request finished without any problem.
			case HTTPRequestStates.Finished:
				if (res.IsSuccess)
				{
					DoResponse(( RequestTag )req.Tag, res);
				}
				else
				{
					CAlret.CreateAlretSystemError(string.Empty, null);
				}
				break;

			// The request finished with an unexpected error. The request's Exception property may contain more info about the error.
			case HTTPRequestStates.Error:
				CAlret.CreateAlretSystemError(string.Empty, null);
				break;

			// The request didn't finished in the given time.
			case HTTPRequestStates.TimedOut:
				CAlret.CreateAlretNetowrkNotGood(req.Uri.ToString(), null, string.Empty );
				break;
		}
	}
    #endregion
}
