/*
 * A list item that, when clicked, searches the trade list for its item, and that adds the item to
 * or removes it from favourites when its toggle changes. The first toggle call is skipped; later
 * calls post the item class and an add or remove type. OnResponse routes the reply to DoResponse,
 * which shows a toast naming the item or a system error.
 */
using UnityEngine;
using System.Collections;
using BestHTTP;
using System;
using SimpleJSON;

public class BookMarkItem :ItemContainerListItem
{
    /// <summary>
    /// Stays set until the first OnToggle call, which is consumed without a request.
    /// </summary>
    private bool isFrist = true;

    public void OnClickItem()
    {
        // A my-trade search by item name across all categories, with both levels at 0 and no
        // attributes.
        SearchOption option = new SearchOption(SearchOption.Types.FromMyTrade,SearchOption.ALL_KEYWORD,SearchOption.ALL_KEYWORD,0,0,_CurrentItem.ItemName,null);
        StartCoroutine(TradeItemList.OnViewWithMyTrade(option));
    }

    public void OnToggle(UIToggle toggle)
    {
        if (isFrist)
        {
            isFrist = false;
            return;
        }
        if (toggle.value)
        {
            
            StartCoroutine(DoSetBookmark(Heroes.Favorites.ADD));
        }
        else
        {
            StartCoroutine(DoSetBookmark(Heroes.Favorites.REMOVE));
        }
    }
    public IEnumerator DoSetBookmark(Heroes.Favorites type)
    {
        HTTPRequest request = new HTTPRequest(new System.Uri(Context.Instance.URL_FAVORITES_ITEM), HTTPMethods.Post, OnResponse);
        request.DisableCache = true;
        // The tag records the direction, so DoResponse picks the matching toast.
        request.Tag = (type == Heroes.Favorites.ADD) ? RequestTag.FAVORITE_ADD_ITEM : RequestTag.FAVORITE_REMOVE_ITME;
        request.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
        WWWForm form = CharacterManager.Instance.GetSelectedCharatectParams();
        form.AddField("ItemClass", _CurrentItem.ItemClass);
        // The favourites enum is sent as its integer value.
        form.AddField("Type", ((int)type).ToString());
        request.SetFields(form);
        request.Send();
        if (Debug.isDebugBuild)
            Debug.Log("URL : " + request.Uri + "Request Field : Type" + type + "@@" + _CurrentItem.ItemClass);
        yield return StartCoroutine(request);
    }

    /// <summary>
    /// A non-OK ErrorCode shows the server's message; otherwise the toast text comes from the
    /// localized format with the item name.
    /// </summary>
    private void DoResponse(RequestTag tag, HTTPResponse res)
    {
        string str = res.DataAsText;
        JSONNode rootNode = JSONNode.Parse(str);
        if (Debug.isDebugBuild)
            Debug.Log("BookMarkItem Response ->>" + str);
        string errMessage = rootNode["ErrorMessage"].Value;
        int errCode = rootNode["ErrorCode"].AsInt;
        if (errCode == HTTPHelper.ERR_CODE_OK)
        {
            switch (tag)
            {
                case RequestTag.FAVORITE_ADD_ITEM:
                    Toast.Show(1, string.Format(Localization.Get("add_bookmark_ok"), _CurrentItem.ItemName));
                    break;
                case RequestTag.FAVORITE_REMOVE_ITME:
                    Toast.Show(1, string.Format(Localization.Get("remove_bookmark_remove"), _CurrentItem.ItemName));
                    break;
            }
        }
        else
        {
            CAlret.CreateAlretSystemError(errMessage, null);
        }
    }

    /// <summary>
    /// Finished successful replies are parsed, while finished failures and errors show a system
    /// error and timeouts show the network alert; other states do nothing.
    /// </summary>
    private void OnResponse(HTTPRequest req, HTTPResponse res)
    {
        switch (req.State)
        {
            case HTTPRequestStates.Finished:
                if (res.IsSuccess)
                {
                    this.DoResponse((RequestTag)req.Tag, res);
                }
                else
                {
                    CAlret.CreateAlretSystemError(string.Empty, null);

                }
                break;
            case HTTPRequestStates.Error:
                CAlret.CreateAlretSystemError(string.Empty, null);
                break;
            case HTTPRequestStates.TimedOut:
                CAlret.CreateAlretNetowrkNotGood(req.Uri.ToString(), null, string.Empty);
                break;
        }
    }
}
