/*
 * Fetches smart-search results page by page and shows them as trade items in a list. DoInit starts
 * DoGetAPIData for page 1, which shows a cancellable loading toast, posts the page number, option
 * titles and item class, and waits. OnResponse sends successful replies to DoResponse, which
 * parses the items into the list or shows a "no items" label. Dismissing the toast or destroying
 * the grid runs CloseRequest, which detaches and disposes the pending request.
 */
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using SimpleJSON;
using UnityEngine;

public class SmartSearchResultGrid : DefaultList
{
    [SerializeField]
    private UILabel _lbError = null;

    public List<DetailOption> _CurrentSearchOptions { get; private set; }

    public ItemAutoComplete _CurrentAutoComplete { get; private set; }

    /// <summary>
    /// Only the most recent request is kept; CloseRequest acts on it alone.
    /// </summary>
    public HTTPRequest _CurrentRequest { get; private set; }

    public void SetSearchOption(List<DetailOption> option, ItemAutoComplete auto)
    {
        _CurrentSearchOptions = option;
        _CurrentAutoComplete = auto;
    }

    protected override void DoInit()
    {
        StartCoroutine(DoGetAPIData());
    }

    void CloseRequest()
    {
        if (_CurrentRequest != null)
        {
            // The callback is removed first so a reply arriving during teardown never reaches
            // OnResponse.
            _CurrentRequest.Callback = null;
            _CurrentRequest.Clear();
            _CurrentRequest.Dispose();            
        }

        // Always unhooks the toast listener, even when no request exists.
        LoadingToast.UnHideEventListener();
    }

    void OnLoadingToastHide()
    {
        CloseRequest();
    }

    void OnDestroy()
    {
        CloseRequest();
    }

    public void DeleteTradeItem( TradeItem item )
    {
        // len is read once, which holds because the loop breaks right after the single Remove.
        for (int i = 0, len = _container.Count; i < len; ++i)
        {
            TradeItem titem = (TradeItem)_container[i];
            if (titem.TID == item.TID)
			{
				// An incoming count of 0 removes the entry; any other count overwrites the stored
				// one.
				if(item.ItemCount == 0)
				{
					_container.Remove(titem);
				}
				else
				{
					titem.ItemCount = item.ItemCount;	
					_container[i] = titem;
				}
                break;
            }
        }

        // The list is refreshed even when no TID matched.
        ResetData();
    }

    protected override IEnumerator DoGetAPIData(int page = 1 , bool isReflash  = false)
    {
        // Refresh loads skip the toast, so they cannot be cancelled through it.
        if(isReflash == false)
            LoadingToast.Show(OnLoadingToastHide);

		_CurrentRequest = new HTTPRequest(new System.Uri(Context.Instance.URL_SMART_SEARCH_ITEM),
						HTTPMethods.Post, OnResponse);
		_CurrentRequest.DisableCache = true;
		_CurrentRequest.Tag = RequestTag.SMART_SEARCH_RESULT;
		_CurrentRequest.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);        
		WWWForm form = CharacterManager.Instance.GetSelectedCharatectParams();
		form.AddField("pageNo", page.ToString());

        JSONClass rootNode = new JSONClass();

        // Sends OperatorType as {"OperatorType":[{"Title":StatType}, ...]}, and only when there is
        // at least one option.
        if (_CurrentSearchOptions != null && _CurrentSearchOptions.Count > 0)
        {
            JSONArray array = new JSONArray();
            foreach (var option in _CurrentSearchOptions)
            {
                JSONClass arrayitem = new JSONClass();
                arrayitem.Add("Title", new JSONData(option.StatType));
                array.Add(arrayitem);
            }

            rootNode.Add("OperatorType", array);
            form.AddField("OperatorType", rootNode.ToString());            
        }

        if (_CurrentAutoComplete != null)
            Debug.Log(_CurrentAutoComplete.ItemClass);

        // ItemClass is sent only when an autocomplete item was chosen; otherwise the search is not
        // limited to one class.
        if (_CurrentAutoComplete != null)
        {
            form.AddField("ItemClass", _CurrentAutoComplete.ItemClass);            
        }

        if (Debug.isDebugBuild)
            Debug.Log( _CurrentRequest.Uri + "@@@@@@@@@@@@@@" + (_CurrentAutoComplete != null ? _CurrentAutoComplete.ItemClass : string.Empty) + "@@@@@@@@" + rootNode.ToString());

		
		_CurrentRequest.SetFields(form);		
		_CurrentRequest.Send();
		
		yield return StartCoroutine(_CurrentRequest);      
    }

    void DoResponse(RequestTag tag, HTTPResponse res)
    {        
        string str = res.DataAsText;
        var N = JSONNode.Parse(str);
        var errorMessage = N["ErrorMessage"].Value;
        if (Debug.isDebugBuild)
            Debug.Log("SmartSearchResultGrid Response ->>" + str);

        int errorCode = N["ErrorCode"].AsInt;
        if (errorCode == HTTPHelper.ERR_CODE_OK)
        {
            switch ( tag )
            {
                case RequestTag.SMART_SEARCH_RESULT:    
                    var nitemDatas = N["Items"].AsArray;
                    List<object> datas = new List<object>();
                    for (int i = 0, len = nitemDatas.Count; i < len; ++i)
                    {
                        // Each element of Items is turned into a TradeItem by
                        // TradeItem.ParserTradeItem.
                        datas.Add(TradeItem.ParserTradeItem(nitemDatas[i]));
                    }

                    if (datas.Count > 0)
                    {
                        _lbError.gameObject.SetActive(false);
                        _lbError.text = string.Empty;                                               
                        SetListData(datas);
                    }
                    else
                    {
                        // An empty page shows the "not_trade_item" label only when nothing is
                        // loaded yet, so an empty later page leaves earlier results on screen.
                        if (_container.Count <= 0)
                        {
                            _lbError.gameObject.SetActive(true);
                            _lbError.text = Localization.Get("not_trade_item");
                        }                        
                    }
                break;
            }
        }
        else
        {
            CAlret.CreateAlretSystemError(errorMessage, null);
        }

        // Runs on server errors too; OnResponse hides the toast for a failed or timed-out request.
        LoadingToast.Hide();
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
                    DoResponse((RequestTag)req.Tag, res);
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
        LoadingToast.Hide();
    }
    #endregion
}
