using BestHTTP;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MyTradeList : MonoBehaviour
{
	[SerializeField]
	private UITable _Offset;
	
	[SerializeField]
	private UILabel _lbNotError;

	private List<TradeItem> _CurrentItems;
	
	private List<TradeItem> _SelledItems;
	
	[SerializeField] 
	private GameObject _OnViewCompletePrefab;

	public HTTPRequest _CurrentRequest{
		get;
		private set;
	}

	public IEnumerator InitList()
	{
		NGUITools.DestroyChildren (_Offset.transform);
		_lbNotError.gameObject.SetActive (false);
		yield return StartCoroutine (DoGetAPIData(RequestTag.MY_TRADE_ITEM));
		GameObject itemPrefab = PrefabManager.Instance.GetPrefab (PrefabTypes.MyTradeListItem);
		if (_CurrentItems != null && _CurrentItems.Count > 0) {
			foreach(TradeItem item in _CurrentItems)
			{
				MyTradeListItem myItem = NGUITools.AddChild(_Offset.gameObject,itemPrefab).GetComponent<MyTradeListItem>();
				myItem.Setitem(item,false);
			}	
		} else {
			Toast.Show(1.5f,Localization.Get("not_trade_item"));
		}

		UIButton btn = NGUITools.AddChild (_Offset.gameObject,_OnViewCompletePrefab).GetComponentInChildren<UIButton> ();
		btn.onClick.Add (new EventDelegate (this, "OnClickViewComplteTradeItems"));
		yield return null;
		_Offset.Reposition();
	}

	public void OnClickViewComplteTradeItems(){
		StartCoroutine(StartGetMyItemStory());
	}


	public IEnumerator StartGetMyItemStory()
	{
		foreach(Transform child in _Offset.GetChildList()){
			MyTradeListItem item = child.GetComponent<MyTradeListItem>();
			if(item != null && item.IsSelled){
				NGUITools.Destroy(item.gameObject);
			}
		}

		yield return StartCoroutine (DoGetAPIData (RequestTag.MY_TRADE_ITEM_STORY));
		yield return new WaitForSeconds (0.1f);
		if (_SelledItems != null && _SelledItems.Count > 0) {
			foreach (TradeItem item in _SelledItems) {
				GameObject itemPrefab = PrefabManager.Instance.GetPrefab (PrefabTypes.MyTradeListItem);
				MyTradeListItem myItem = NGUITools.AddChild (_Offset.gameObject, itemPrefab).GetComponent<MyTradeListItem> ();
				myItem.Setitem (item, true);
			}	
		} else {
			Toast.Show(1.5f,Localization.Get("not_complete_sell_item"));
		}
		yield return null;
		_Offset.Reposition();
		SpringPanel panel = GetComponent<SpringPanel>();
		if (panel != null) {
			panel.target = new Vector3(panel.target.x,panel.target.y + 200,0);
			panel.enabled = true;
		}
	}

	public void OnDeleteItem(MyTradeListItem item)
	{
		StartCoroutine (DoDeleteItem (item));
	}

	public IEnumerator DoDeleteItem(MyTradeListItem item){
		NGUITools.DestroyImmediate (item.gameObject);
		yield return null;
		_Offset.Reposition ();
	}

	private void CloseRequest(){
		if(_CurrentRequest != null){
			_CurrentRequest.Callback = null;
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
		CloseRequest ();
	}

	public IEnumerator DoGetAPIData(RequestTag tag)
	{
		LoadingToast.Show(OnLoadingToastHide);
		_CurrentRequest = new HTTPRequest(new Uri(Context.Instance.URL_TRADE_ITEM), HTTPMethods.Post, OnResponse);
		_CurrentRequest.DisableCache = true;
		_CurrentRequest.Tag = tag;
		_CurrentRequest.AddHeader(HTTPHelper.HEADER_USER_AGENT,HTTPHelper.UserAgent);
		WWWForm form = CharacterManager.Instance.GetSelectedCharatectParams();
		_CurrentRequest.SetFields(CharacterManager.Instance.GetSelectedCharatectParams());
		if (tag == RequestTag.MY_TRADE_ITEM) {
			form.AddField ("tradeCategory", "MYITEM");
		}else if(tag == RequestTag.MY_TRADE_ITEM_STORY){
			form.AddField ("tradeCategory", "MYTRADEHISTORY");
		}
		if(Debug.isDebugBuild) Debug.Log("URL : " + _CurrentRequest.Uri + "Request Field : tradeCategory " + tag.ToString());
		_CurrentRequest.SetFields(form);
		_CurrentRequest.Send();
		yield return StartCoroutine(_CurrentRequest);
	}

	private void DoResponse(RequestTag tag,HTTPResponse res)
	{
		string text = res.DataAsText;
		JSONNode node = JSONNode.Parse(text);
		if(Debug.isDebugBuild) Debug.Log("MyTradeList Response ->>" + text);
		int errorCode = node["ErrorCode"].AsInt;
		string errorMessage = node["ErrorMessage"].Value;
		if(errorCode == HTTPHelper.ERR_CODE_OK)
		{
			switch(tag)
			{
			case RequestTag.MY_TRADE_ITEM :
				JSONNode itemNodes = node["Items"];
				List<TradeItem> items = new List<TradeItem>();
				foreach(JSONNode itemNode in itemNodes.Childs)
				{
					items.Add(TradeItem.ParserTradeItem(itemNode));
				}
				_CurrentItems = items;
				break;
			case RequestTag.MY_TRADE_ITEM_STORY :
				JSONNode soldNodes = node["Items"];
				List<TradeItem> soldItems = new List<TradeItem>();
				foreach(JSONNode itemNode in soldNodes.Childs)
				{
					soldItems.Add(TradeItem.ParserTradeItem(itemNode));
				}
				_SelledItems = soldItems;
				break;
			}
		}else{
			CAlret.CreateAlretSystemError(errorMessage);
		}
		LoadingToast.Hide();
	}

	private void OnResponse(HTTPRequest req,HTTPResponse res)
	{
		switch(req.State)
		{
		case HTTPRequestStates.Finished :
			if(res.IsSuccess) {
				DoResponse((RequestTag)req.Tag,res);
			} else {
				CAlret.CreateAlretSystemError(string.Empty);
			}
			break;
			
		case HTTPRequestStates.Error :
			#if UNITY_EDITOR
			Debug.LogError(req.Exception);
			#endif
			CAlret.CreateAlretSystemError(string.Empty);
			break;
		case HTTPRequestStates.TimedOut :
			CAlret.CreateAlretNetowrkNotGood(req.Uri.ToString(), null,string.Empty);
			break;
		}
	}
}
