using UnityEngine;
using System.Collections;
using BestHTTP;
using System;
using SimpleJSON;

public class MyTradeListItem : MonoBehaviour {

	[SerializeField]
	private UILabel _lbItemName;
	
	[SerializeField]
	private UILabel _lbItemCount;
	
	[SerializeField]
	private UILabel _lbLevel;
	
	[SerializeField]
	private UILabel _lbDate;
	
	[SerializeField]
	private UILabel _lbSellPrice;
	
	[SerializeField]
	private UISprite[] _Starts;
	
	[SerializeField]
	private UITexture _IconTextrue;
	
	[SerializeField]
	private UIButton _btnCancel;

	[SerializeField]
	private GameObject _priceGroup;

	[SerializeField]
	private UISprite _spEmbedd;

	private TradeItem _CurrentItem;

	public bool IsSelled{
		get;
		private set;
	}

	public HTTPRequest _CurrentRequest{
		get;
		private set;
	}

	public void Setitem(TradeItem item,bool isSelled)
	{
		_CurrentItem = item;
		_lbItemName.color = Utils.HexToColor (_CurrentItem.ItemRarity);
		_lbItemName.text = _CurrentItem.ItemContainer.ItemName;
		_lbItemCount.text = _CurrentItem.ItemCount > 1 ? _CurrentItem.ItemCount.ToString() : string.Empty;
		if (_CurrentItem.ItemContainer.Icon != null) {
    		_IconTextrue.mainTexture = _CurrentItem.ItemContainer.Icon;
		} else {
			StartCoroutine(_CurrentItem.ItemContainer.StartItemIconTextureDownload(_IconTextrue));
		}
		_lbLevel.text = string.Format("{0}Lv.", _CurrentItem.RequiredLevel);
		for (int i=0,max = _Starts.Length; i<max; i++) {
			_Starts[i].enabled = false;
		}
		for (int i=0,max = _CurrentItem.QUALITY; i<max; i++) {
			_Starts[i].enabled = true;
		}
		_lbSellPrice.text = _CurrentItem.ItemPrice.ToString("n0");
		_lbDate.text = Utils.GetCloseDateFormat (_CurrentItem.CloseDate);

		IsSelled = isSelled;
		if (!isSelled) {
			_btnCancel.gameObject.SetActive(true);
			_priceGroup.transform.localPosition = new Vector3(249,-24,0);
		}else{

			_btnCancel.gameObject.SetActive(false);
			_priceGroup.transform.localPosition = new Vector3(341,-24,0);
		}

		if (_CurrentItem.IsEmbeddedItem) {
		
			_spEmbedd.gameObject.SetActive (true);
		} else {
			_spEmbedd.gameObject.SetActive (false);
		}

	}

	public void OnClickItemCancel()
	{
		string message = string.Format("{0}{1}",_CurrentItem.ItemContainer.ItemName,Localization.Get("cancel_tradeitem_desc"));

		CAlret.CreateAlret(PrefabTypes.Alret_TwoButton).SetMessage(message).SetTitle(Localization.Get("cancel_tradeitem")).SetEventListener(CallBackTradeCancel).GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);
	}

	public void CallBackTradeCancel(GameObject go,bool isPos)
	{
		if (isPos) {
			StartCoroutine (DoCancelTradeItem ());		
		}
	}

	private void CloseRequest(){
		if(_CurrentRequest != null){
			_CurrentRequest.Callback = null;
			_CurrentRequest.Clear();
			_CurrentRequest.Dispose();
		}
		LoadingToast.UnHideEventListener ();
	}
	
	private void OnLoadingToastHide()
	{
		CloseRequest();
	}
	
	private void OnDestroy()
	{
		CloseRequest ();
	}


	public IEnumerator DoCancelTradeItem()
	{
		LoadingToast.Show(OnLoadingToastHide);
		_CurrentRequest = new HTTPRequest(new Uri(Context.Instance.URL_TRADE_ITEM_CANCEL), HTTPMethods.Post, OnResponse);
		_CurrentRequest.DisableCache = true;
		_CurrentRequest.Tag = RequestTag.TRADE_ITEM_CANCEL;
		_CurrentRequest.AddHeader(HTTPHelper.HEADER_USER_AGENT,HTTPHelper.UserAgent);
		WWWForm form = CharacterManager.Instance.GetSelectedCharatectParams();
		form.AddField ("tID", _CurrentItem.TID.ToString ());
		_CurrentRequest.SetFields (form);
		_CurrentRequest.Send();
		if(Debug.isDebugBuild) Debug.Log("URL : " + _CurrentRequest.Uri + "Request Field : tid " +  _CurrentItem.TID.ToString());
		yield return StartCoroutine(_CurrentRequest);
	}
	
	private void DoResponse(RequestTag tag,HTTPResponse res)
	{
		string text = res.DataAsText;
		JSONNode node = JSONNode.Parse(text);
		string errorMessage = node["ErrorMessage"].Value;
		int errorCode = node["ErrorCode"].AsInt;
		if(errorCode == HTTPHelper.ERR_CODE_OK)
		{
			switch(tag)
			{
				case RequestTag.TRADE_ITEM_CANCEL :
					Toast.Show(1.2f,Localization.Get("cancel_tradeitem_success"));
					transform.parent.GetComponentInParent<MyTradeList>().OnDeleteItem(this);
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

	public void OnClickItem()
	{
		CWindow window = CWindow.Get (UIDS.ItemInfo);
		if (window != null) {
			NGUITools.DestroyImmediate(window.transform.parent.gameObject);
		}
		window = CWindow.CreateWindow (CWindow.Get (UIDS.MyTrade).transform.parent.gameObject, UIDS.ItemInfo);
		ItemInfomation info = window.GetComponentInParent<ItemInfomation> ();
		info.StartCoroutine(info.OnSetItemInfomation (_CurrentItem, null, true));
		window.OnShowAnimateMove (true, new Vector3(0,-197,0),10f);
	}
}
