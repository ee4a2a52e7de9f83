/*
 * Loads pages of trade board posts for a TradeBoardSearch into the list it inherits from
 * DefaultList. SetOption stores the filter and calls the base AsyncInit the first time,
 * Clear(false) after that; the DoInit override starts DoGetAPIData. DoGetAPIData builds a GET URL
 * from the filter and page and sends it, and OnResponse and DoResponse turn the JSON rows into
 * STradeBoard items for SetListData. Only one request is tracked in _CurrentRequest, and it is
 * cancelled on a new load, when the loading toast is hidden, or on destroy.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using SimpleJSON;
using BestHTTP;

public class TradeBoardList : DefaultList{
    [SerializeField]
    private UILabel _lbError;
    public TradeBoardSearch _CurrentSearchOption { get; private set; }
    public HTTPRequest _CurrentRequest { get; private set; }

    void CloseRequest()
    {
        if (_CurrentRequest != null)
        {
            // Clearing Callback first keeps OnResponse from running for a cancelled request.
            _CurrentRequest.Callback = null;
            _CurrentRequest.Clear();
            _CurrentRequest.Dispose();
        }
        LoadingToast.UnHideEventListener();
    }

    /// <summary>
    /// Given to LoadingToast.Show, so hiding the toast cancels the pending load.
    /// </summary>
    void OnLoadingToastHide() { CloseRequest(); }
    void OnDestroy() { CloseRequest();  }

    public void SetOption(TradeBoardSearch searchOpt)
    {
        // A null option means no filter was set yet, so this is the first load.
        if (_CurrentSearchOption == null)
        {
            _CurrentSearchOption = searchOpt;
            StartCoroutine(AsyncInit(null));
        }
        else
        {
            _CurrentSearchOption = searchOpt;
            StartCoroutine(Clear(false));
        }
    }

    protected override void DoInit()
    {
        StartCoroutine(DoGetAPIData());
    }

    public void RemoveBoardItem(STradeBoard item)
    {
        // Removes the first entry with a matching PostNo; the break stops the loop right after
        // Remove so it never continues over the changed collection.
        foreach (STradeBoard obj in _container)
        {
            if (obj.PostNo == item.PostNo)
            {
                _container.Remove(obj);
                break;
            }
        }
        ResetData();
        LoadingToast.Hide();
    }


    protected override IEnumerator DoGetAPIData(int page = 1, bool isReflash = false)
    {
        // A request still running is cancelled, so its late reply adds no rows for an old filter.
        CloseRequest();
        // With isReflash true no loading toast is shown, but the request still goes out.
        if (!isReflash) LoadingToast.Show(OnLoadingToastHide);
        StringBuilder builder = new StringBuilder(Context.Instance.URL_TRADEBOARD);
        if (_CurrentSearchOption != null)
        {
            // Board and search types are sent as their byte values; the search word is
            // URL-escaped, e.g. "a b" becomes "a%20b".
            builder.Append("?bbsno=").Append(((byte)_CurrentSearchOption.BoardType).ToString());
            builder.Append("&stype=").Append(((byte)_CurrentSearchOption.SearchType).ToString());
            if (!string.IsNullOrEmpty(_CurrentSearchOption.SearchWord))
            {
                builder.Append("&stext=").Append(Uri.EscapeDataString(_CurrentSearchOption.SearchWord));
            }
        }
        builder.Append("&page=").Append(page.ToString());
        
        HTTPRequest request = new HTTPRequest(new Uri(builder.ToString()), HTTPMethods.Get, OnResponse);
        request.DisableCache = true;
        request.Tag = RequestTag.TRADE_BOARD;
        request.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
        if (Debug.isDebugBuild) Debug.Log(builder.ToString());
        request.Send();
        // Stored so CloseRequest can cancel it from a later load, the toast or OnDestroy.
        _CurrentRequest = request;
        yield return StartCoroutine(request);
    }

    void DoResponse(RequestTag tag, HTTPResponse res)
    {
        string text = res.DataAsText;
        JSONNode node = JSONNode.Parse(text);
        JSONNode response = node["Response"];
        string errorMessage = node["ErrorMessage"].Value;
        if (Debug.isDebugBuild) Debug.Log("TradeBoardList Response ->>>" + text);
        int errorCode = node["ErrorCode"].AsInt;
        if (errorCode == HTTPHelper.ERR_CODE_OK)
        {
            if (tag == RequestTag.TRADE_BOARD)
            {
                List<object> result = new List<object>();
                foreach(JSONNode ch in response.Childs)
                {         
                    result.Add(new STradeBoard(
                        ch["BbsNo"].AsInt,
                        ch["PostNo"].AsInt,
                        ch["CategoryName"].Value,
                        ch["CommentCount"].AsInt,
                        ch["CreateDate"].Value,
                        ch["Title"].Value,
                        ch["ServerCode"].AsInt,
                        ch["CharacterName"].Value,
                        ch["cid"].AsInt,
                        ch["Link"].Value,
                        ch["CategoryNo"].AsInt
                        ));
                }
                // A page with rows goes to SetListData and clears the error label; an empty page
                // shows not_board_list_item only when the container is still empty, so earlier
                // rows stay on screen.
                if (result.Count > 0)
                {
                    SetListData(result);
                    _lbError.text = string.Empty;
                }
                else
                {
                    if(_container.Count <= 0)
                        _lbError.text = Localization.Get("not_board_list_item");
                }
            }
        }
        else
        {
            CAlret.CreateAlretSystemError(errorMessage, null);
        }
        LoadingToast.Hide();
    }

    /// <summary>
    /// Only Finished, Error and TimedOut are handled; every state hides the loading toast.
    /// </summary>
    void OnResponse(HTTPRequest req, HTTPResponse res)
    {
        // A finished request with a failing status gets the same generic alert as an errored one;
        // a timeout shows the network alert with the request URL.
        switch (req.State)
        {
            case HTTPRequestStates.Finished:
                if (res.IsSuccess)
                    DoResponse((RequestTag)req.Tag, res);
                else
                    CAlret.CreateAlretSystemError(string.Empty, null);
                break;
            case HTTPRequestStates.Error:
                CAlret.CreateAlretSystemError(string.Empty, null);
                break;
            case HTTPRequestStates.TimedOut:
                CAlret.CreateAlretNetowrkNotGood(req.Uri.ToString(), null, string.Empty);
                break;
        }
        LoadingToast.Hide();
    }
}
