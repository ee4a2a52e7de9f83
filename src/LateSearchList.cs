/*
 * Rebuilds the list of recently searched items and fills in their market prices. `InitList`
 * destroys the old rows, then `DoGetAPIData` adds one row per stored container and sends every
 * item class in one price request. It then matches the returned prices to rows by comparing each
 * row's `ToString` with `OrignalItemClass`. Requests are cancelled and responses routed through
 * `OnResponse` and `DoResponse` the same way as in `ItemSellStand`, with `_CurrentPrices` shared
 * between the response handler and the list builder.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using SimpleJSON;
using BestHTTP;

public class LateSearchList: MonoBehaviour
{
    [SerializeField] UITable Offset;
    /// <summary>
    /// Replaced by each successful price response and read once the request has finished.
    /// </summary>
    List<ItemPrice> _CurrentPrices;

    [SerializeField]
    UILabel _lbNotListItem;

    public HTTPRequest _CurrentRequest
	{
		get;
		private set;
	}

    /// <summary>
    /// Uses `DestroyImmediate` so the old rows are gone before `Reposition` runs in the same frame.
    /// </summary>
    public IEnumerator InitList()
    {
        foreach(Transform t in Offset.GetChildList())
        {
            NGUITools.DestroyImmediate(t.gameObject);
        }

        yield return StartCoroutine( DoGetAPIData());
    }

    void CloseRequest()
    {
        if(_CurrentRequest != null)
        {
            _CurrentRequest.Callback = null;
            _CurrentRequest.Clear();
            _CurrentRequest.Dispose();
        }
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
    IEnumerator DoGetAPIData()
    {
        GameObject prefab = PrefabManager.Instance.GetPrefab(PrefabTypes.LateSearchListItem);
        
        List<Itemcontainer> containers = PrefsUserData.GetLateSearchList();


        // A null or empty stored list skips the request and shows the "not_late_search" message
        // instead.
        if(containers != null && containers.Count > 0)
        {
            LoadingToast.Show(OnLoadingToastHide);
            _lbNotListItem.gameObject.SetActive(false);
            JSONClass FinalRoot = new JSONClass();
            JSONArray Arry = new JSONArray();
            // Reverses the stored list in place before building rows, so rows and request entries
            // share the same reversed order.
            containers.Reverse();
            foreach(Itemcontainer item in containers)
            {
                ItemContainerListItem containerItem = NGUITools.AddChild(Offset.gameObject, prefab).GetComponent<ItemContainerListItem>();
                // Row setup runs as its own coroutine and is not awaited.
                StartCoroutine(containerItem.SetItem(item));

                JSONClass ItemOne = new JSONClass();
                ItemOne.Add("ItemClass", new JSONData(item.ItemClass));
                Arry.Add(ItemOne);
            }
            Offset.Reposition();
            FinalRoot.Add("Items", Arry);
            HTTPRequest request = new HTTPRequest( new Uri( Context.Instance.URL_GET_PRICE ), HTTPMethods.Post, OnResponse);
            request.DisableCache = true;
            request.Tag = RequestTag.ITEMCLASS_BY_CURRENT_PRICE;
            request.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
            WWWForm form = CharacterManager.Instance.GetSelectedCharatectParams();
            form.AddField("Items", FinalRoot.ToString());
            request.SetFields(form);
            request.Send();
            _CurrentRequest = request;
            // Waits for the request; `_CurrentPrices` is read only after this.
            yield return StartCoroutine(request);

            if(_CurrentPrices != null && _CurrentPrices.Count > 0)
            {
                List<Transform> children = Offset.GetChildList();
                foreach(ItemPrice price in _CurrentPrices)
                {
                    // A price can match several rows when the same class appears more than once in
                    // the stored list.
                    Transform[] matched = children.FindAll((Transform t) => t.GetComponent<ItemContainerListItem>().ToString().CompareTo(price.OrignalItemClass) == 0).ToArray();
                    foreach(Transform t in matched)
                    {
                        ItemContainerListItem listItem = t.GetComponent<ItemContainerListItem>();
                        listItem.SetPrice(price.HighPrice, price.LowestPrice);
                    }
                }

                foreach(Transform t in children)
                {
                    ItemContainerListItem listItem = t.GetComponent<ItemContainerListItem>();
                    listItem.SetDontKnowPrice();
                }
            }
        }else
        {
            _lbNotListItem.gameObject.SetActive(true);
            _lbNotListItem.text = Localization.Get("not_late_search");
        }
    }

    /// <summary>
    /// On an OK ErrorCode it builds a fresh `_CurrentPrices` from every returned entry; otherwise
    /// it shows ErrorMessage.
    /// </summary>
    void DoResponse(RequestTag tag, HTTPResponse res)
	{
		string strResponse = res.DataAsText;
		if( Debug.isDebugBuild )
        {
            Debug.Log("LateSearchList Response ->>" + strResponse);
        }   
        JSONNode root = JSONNode.Parse(strResponse);
        int ErrorCode =  root["ErrorCode"].AsInt;
        string ErrorMessage = root["ErrorMessage"].Value;

        if(ErrorCode == HTTPHelper.ERR_CODE_OK)
        {
            switch(tag)
            {
                case  RequestTag.ITEMCLASS_BY_CURRENT_PRICE:
                    JSONNode items = root["Items"];

                    _CurrentPrices = new List<ItemPrice>();
                    foreach (JSONNode node in items.AsArray)
                    {
                         _CurrentPrices.Add(
                            new ItemPrice(
                                node["LowestPrice"].AsDouble, 
                                node["HighestPrice"].AsDouble,
                                node["ItemClass"].Value,
                                node["ItemAttributeEx"].Value,
                                node["AvgPrice"].AsDouble
                            )
                        );
                    }
                    break;
            }
        } else 
        {
            CAlret.CreateAlretSystemError(ErrorMessage, null);
        }
        LoadingToast.Hide();
	}

    /// <summary>
    /// Finished non-success responses and errors show a generic alert, and timeouts show the URI.
    /// The toast is hidden in every case.
    /// </summary>
    void OnResponse(HTTPRequest req, HTTPResponse res)
	{
		switch(req.State)
		{
			case HTTPRequestStates.Finished:
            if ( res.IsSuccess ) 
            {                  
				DoResponse((RequestTag)req.Tag, res);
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
		LoadingToast.Hide();
	}
}
