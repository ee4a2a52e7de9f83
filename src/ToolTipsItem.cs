/*
 * Displays one entry in an item tooltip list. The first tap fetches the item's details over HTTP
 * using the sender name and markup tag, then caches the result. Later taps reopen the item
 * information window from that cache. Any item information window already open is replaced.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using BestHTTP;

public class ToolTipsItem : MonoBehaviour
{
    [SerializeField] private UILabel _lbItemName;

    private TradeItem _CurrentItem;

    /// <summary>
    /// Provides the sender name and the parent window ID, and must be set before the first click.
    /// </summary>
    public AlretItemToolTips Alret { private get; set; }

    public string ItemName 
    {
        get
        {
            return _lbItemName.text;
        }
        set
        {
            _lbItemName.text = value;
        }
    }
    public string MMLTag { get; set; }

    /// <summary>
    /// Until a fetch stores an item, a tap starts the request. After that, the cached item is shown
    /// without contacting the server again.
    /// </summary>
    public void OnClickItem()
    {
        if (_CurrentItem == default(TradeItem))
        {
            StartCoroutine(DoGetItemToolTip());
        }
        else
        {
            DoOnItemInfomation();
        }
    }

    private void DoOnItemInfomation()
    {
        if (_CurrentItem != default(TradeItem))
        {
            CWindow window = CWindow.Get(UIDS.ItemInfo);
            // Only one item information window exists at a time; the old one is destroyed before
            // the new one is created under the alert's parent window.
            if(window != null) NGUITools.DestroyImmediate(window.transform.parent.gameObject);
            window = CWindow.CreateWindow(CWindow.Get(Alret.ParentID).transform.parent.gameObject, UIDS.ItemInfo);
            ItemInfomation itemInfo = window.GetComponentInParent<ItemInfomation>();
            StartCoroutine(itemInfo.OnSetItemInfomation(_CurrentItem));
            window.OnShowAnimateMove(true, new Vector3(0f, -100f), 10f);
        }
    }

    /// <summary>
    /// A transport failure or a non-success status shows an empty-message alert and stops. A
    /// success status with a bad ErrorCode shows the server's message instead. The toast is hidden
    /// in both cases.
    /// </summary>
    private IEnumerator DoGetItemToolTip()
    {
        Debug.Log(MMLTag + Alret.FromName);
        LoadingToast.ShowOnCollider();

        HTTPRequest request = new HTTPRequest(new Uri(Context.Instance.URL_ITEM_TOOLTIP), HTTPMethods.Post);
        request.DisableCache = true;
        request.Tag = RequestTag.ITEM_TOOLTIP;
        request.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
        WWWForm form = CharacterManager.Instance.GetSelectedCharatectParams();
        form.AddField("from", Alret.FromName);
        form.AddField("mmltag", MMLTag);
        request.SetFields(form);
        request.Send();
        yield return StartCoroutine(request);

        if (request.State != HTTPRequestStates.Finished || !request.Response.IsSuccess)
        {
            CAlret.CreateAlretSystemError(string.Empty);
            LoadingToast.Hide();
            yield break;
        }
        string strValue = request.Response.DataAsText;
        Debug.Log(strValue);
        var node = SimpleJSON.JSONNode.Parse(strValue);
        SimpleJSON.JSONNode responseNode = node["Response"];
        string strErrorMessage = node["ErrorMessage"].Value;
        int nErrorCode = node["ErrorCode"].AsInt;
        if (nErrorCode == HTTPHelper.ERR_CODE_OK)
        {
            // Only the first entry of Items is used.
            var itemNode = node["Items"][0];
            if (itemNode != null)
            {
                _CurrentItem = TradeItem.ParserTradeItem(node["Items"][0]);
                // The character name is cleared after parsing. When the itemToolTip node is
                // present, its expirable, tradable and expiry-description values replace the
                // parsed ones, with the two flags cast to bytes.
                _CurrentItem.CharacterName = string.Empty;
                var itemToolTip = itemNode["itemToolTip"];
                if (itemToolTip != null)
                {
                    _CurrentItem.Expirable = (byte)itemToolTip["Expirable"].AsInt;
                    _CurrentItem.Tradable = (byte)itemToolTip["Tradable"].AsInt;
                    _CurrentItem.ExpirableDesc = itemToolTip["ExpireDesc"].Value;
                }
                DoOnItemInfomation();
            }
        }
        else
        {
            CAlret.CreateAlretSystemError(strErrorMessage);
        }
        LoadingToast.Hide();
    }
}
