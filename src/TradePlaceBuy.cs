/*
 * Drives the trade buy screen. On Start it shows a loading toast, adds one category button per
 * cached trade category except the catch-all entry, then sends two POST requests in sequence,
 * level ranges and then quick dye colors, each waiting for the previous one to end. Both share
 * OnResponse, which routes by request state and hands successful replies to DoResponse, where the
 * request tag picks the parser and the result is cached in DataStructs under that tag. Dismissing
 * the toast or destroying the object closes the current request, and the click handlers open or
 * reuse search windows.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

using BestHTTP;
using SimpleJSON;

public class TradePlaceBuy : MonoBehaviour
{

    /// <summary>
    /// Holds only the latest request; building the dye request replaces the level-range one, so
    /// CloseRequest reaches only the request currently running.
    /// </summary>
    public HTTPRequest _CurrentRequest { get; private set; }

    [SerializeField]
    UITable _Offset;

    List<TradeCategory> _TradeCategoryList;

    public void Start()
    {
        StartCoroutine(Init());
    }

    public IEnumerator Init()
    {
        // OnLoadingToastHide runs when the user dismisses the toast and closes the pending request.
        LoadingToast.Show(OnLoadingToastHide);
        // Null if no category list was cached under TRADE_CATEGORY, in which case no category
        // buttons are built.
        _TradeCategoryList = DataStructs.Get<List<TradeCategory>>(RequestTag.TRADE_CATEGORY);
        yield return StartCoroutine(DoGetAPIData());
    }

    private void CloseRequest()
    {
        if(_CurrentRequest!=null)
        {
            // Clearing Callback first keeps OnResponse from running for a request being torn down.
            _CurrentRequest.Callback = null;
            _CurrentRequest.Clear();
            _CurrentRequest.Dispose();
        }
        // Runs even when there is no request, so the toast listener is removed in every case.
        LoadingToast.UnHideEventListener();
    }

    private void OnLoadingToastHide()
    {
        CloseRequest();
    }

    private void OnDestroy()
    {
        // Closing here detaches the callback, so a reply arriving later does not call into a
        // destroyed component.
        CloseRequest();
    }

    private IEnumerator DoGetAPIData()
    {
        var categoryItemPrefab = PrefabManager.Instance.GetPrefab(PrefabTypes.MainCategoryItem);


        if (_TradeCategoryList != null && _TradeCategoryList.Count > 0)
        {

            foreach (var item in _TradeCategoryList)
            {
                // The catch-all entry gets no button.
                if (item.Name.CompareTo(SearchOption.ALL_KEYWORD) == 0)
                    continue;

                var mc = NGUITools.AddChild(_Offset.gameObject, categoryItemPrefab).GetComponent<MainCategoryItem>();
                mc.SetItem(item);
            }

            // Lays out the added children once, after all of them exist.
            _Offset.Reposition();
        }


        _CurrentRequest = new HTTPRequest(new Uri(Context.Instance.URL_LEVEL_RANGES), HTTPMethods.Post, OnResponse);
        _CurrentRequest.DisableCache = true;
        // The tag is what DoResponse switches on and also the key under which the parsed list is
        // cached.
        _CurrentRequest.Tag = RequestTag.TRADE_SEARCH_LEVEL_RANGE;
        _CurrentRequest.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
        _CurrentRequest.SetFields(CharacterManager.Instance.GetSelectedCharatectParams());
        _CurrentRequest.Send();

        if (Debug.isDebugBuild)
        {
            Debug.Log("URL : " + _CurrentRequest.Uri + "Request Field :");
        }

        // An HTTPRequest can be yielded as a coroutine, so this waits until the request ends
        // before the dye request is built.
        yield return StartCoroutine(_CurrentRequest);

        
        _CurrentRequest = new HTTPRequest(new Uri(Context.Instance.URL_QUICK_DYE_COLOR), HTTPMethods.Post, OnResponse);
        _CurrentRequest.DisableCache = true;
        _CurrentRequest.Tag = RequestTag.QUICK_DYE_SEARCH;
        _CurrentRequest.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
        _CurrentRequest.SetFields(CharacterManager.Instance.GetSelectedCharatectParams());
        _CurrentRequest.Send();

        if (Debug.isDebugBuild)
        {
            Debug.Log("URL : " + _CurrentRequest.Uri + "Request Field :");
        }

        yield return StartCoroutine(_CurrentRequest);
    }

    /// <summary>
    /// Reuses the window if it already exists, else creates it under this object, then slides it
    /// in; the other two search buttons follow the same steps with their own window id and
    /// analytics event.
    /// </summary>
    public void OnClickNormalSearch()
    {
        AnalyticsBox.ClickAnalytics("ON_NORMAL_SERACH_CLICK");

        CWindow window = CWindow.Get(UIDS.NormalSearch);
        if (window == null)
        {
            window = CWindow.CreateWindow(gameObject, UIDS.NormalSearch);
        }

        window.OnShowAnimateMove(true, new Vector3(0f, -245f, 0f), 10f);
    }

    public void OnClickAdvanceSearch()
    {
        AnalyticsBox.ClickAnalytics("ON_ADVANCE_SERACH_CLICK");

        CWindow window = CWindow.Get(UIDS.AdvanceSearch);
        if (window == null)
        {
            window = CWindow.CreateWindow(gameObject, UIDS.AdvanceSearch);
        }

        window.OnShowAnimateMove(true, new Vector3(0f, -245f, 0f), 10f);
    }

    public void OnClickQuickSearchDyeColor()
    {
        AnalyticsBox.ClickAnalytics("ON_COLOR_DYE_SEARCH_CLICK");

        CWindow window = CWindow.Get(UIDS.QuickDyeSearch);
        if (window == null)
        {
            window = CWindow.CreateWindow(gameObject, UIDS.QuickDyeSearch);
        }

        window.OnShowAnimateMove(true, new Vector3(0f, -245f, 0f), 10f);
    }

    /// <summary>
    /// Expects a JSON body with ErrorCode and ErrorMessage; any ErrorCode other than ERR_CODE_OK
    /// shows ErrorMessage in a system-error alert and caches nothing.
    /// </summary>
    private void DoResponse(RequestTag tag, HTTPResponse res)
    {
        string resultString = res.DataAsText;

        if (Debug.isDebugBuild)
        {
            Debug.Log("TradePlaceBuy Response -->>" + resultString);
        }

        JSONNode jsonRoot = JSON.Parse(resultString);
        int errorCode = jsonRoot["ErrorCode"].AsInt;
        string errorMessage = jsonRoot["ErrorMessage"].Value;

        if (errorCode == HTTPHelper.ERR_CODE_OK)
        {

            // Tags other than the two handled below cache nothing.
            switch (tag)
            {
                case RequestTag.TRADE_SEARCH_LEVEL_RANGE:
                    {
                        var levelrange = jsonRoot["Ranges"];
                        var ranges = new List<LevelRange>();

                        foreach (JSONNode item in levelrange.Childs)
                        {
                            ranges.Add(new LevelRange(item["MinLevel"].AsInt, item["MaxLevel"].AsInt, item["Title"].Value));
                        }
                        // Replaces any ranges cached earlier, since DataStructs.Add overwrites by
                        // tag.
                        DataStructs.Add(ranges, RequestTag.TRADE_SEARCH_LEVEL_RANGE);
                    }
                    break;
                case RequestTag.QUICK_DYE_SEARCH:
                    {
                        var colors = jsonRoot["Colors"];
                        List<QuickDyeColor> quickDye = new List<QuickDyeColor>();
                        foreach (JSONNode item in colors.Childs)
                        {
                            quickDye.Add(new QuickDyeColor(item["ColorTitle"].Value, item["ColorValue"].Value));
                        }

                        DataStructs.Add(quickDye, RequestTag.QUICK_DYE_SEARCH);
                    }
                    break;
            }

        }
        else
        {
            CAlret.CreateAlretSystemError(errorMessage);
        }

        // Hides the toast after each reply that reaches here, whether its ErrorCode was OK or not.
        LoadingToast.Hide();
    }


    /// <summary>
    /// A finished request with a non-success status and a transport error both show the generic
    /// system error with no message, a timeout shows the network alert with the URL, and any other
    /// state does nothing.
    /// </summary>
    void OnResponse(HTTPRequest req, HTTPResponse res)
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
                    ///couldn't finished httprequest
                    CAlret.CreateAlretSystemError(string.Empty);
                }
                break;
            case HTTPRequestStates.Error:
                ///couldn't httprequest
                CAlret.CreateAlretSystemError(string.Empty);
                break;
            case HTTPRequestStates.TimedOut:
                CAlret.CreateAlretNetowrkNotGood(req.Uri.ToString());
                break;
        }
    }
}
