/*
 * Drives the buy panel for one trade listing: it shows the listing, fetches a market price range,
 * lets the player choose a quantity and runs a multi-step purchase. SetCurrentItem fills the
 * labels and starts the price fetch. OnClickBuy checks gold, then a confirmation alert starts
 * CheckBuyTradeitem. Its response decides whether an authentication prompt comes before
 * BuyTradeitem, and a successful buy updates gold and the open listing window. All requests share
 * _CurrentRequest and OnResponse, and DoResponse branches on the request tag. Holding the plus or
 * minus button repeats steps through FixedUpdate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BestHTTP;
using SimpleJSON;

public class ItemBuyStand : MonoBehaviour {
	private TradeItem _Currentitem;

	[SerializeField]
	private GameObject _goActiveGroup;
	[SerializeField]
	private GameObject _goDisableGrouop;
	[SerializeField]
	private UIButton _btnView;
	public bool   IsVisible = false;
	[SerializeField]
	private UISprite _spArrow;
	[SerializeField]
	private UILabel _lbItemCnt;
	[SerializeField]
	private UILabel _lbUpPrice;
	[SerializeField]
	private UILabel _lbDwonPrice;
	[SerializeField]
	private UILabel _lbAtPrice;
	[SerializeField]
	private UILabel _lbMaxCount;
	[SerializeField]
	private UILabel _lbMyHaveGold;

	/// <summary>
	/// Set in Start from the resting local position; Hide springs the panel back to it.
	/// </summary>
	Vector3 _cashedPostion = Vector3.zero;

	/// <summary>
	/// Quantity to buy, kept between 1 and the listing's ItemCount by the plus and minus handlers.
	/// </summary>
	private int  _nBuyItemCount = 1;

	/// <summary>
	/// Stays set across SetCurrentItem calls; only ClearInputed sets it back to null, so a new item
	/// needs ClearInputed before its price is fetched again.
	/// </summary>
	private ItemPrice _CurrentItemPrice{ get; set; }
	public HTTPRequest  _CurrentRequest { get; private set; }

	private void CloseRequest()
	{
		if( _CurrentRequest != null )
		{
			// Clearing the callback first keeps a late response from reaching OnResponse after
			// disposal.
			_CurrentRequest.Callback = null;
			_CurrentRequest.Clear();
			_CurrentRequest.Dispose();
			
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

	public void SetCurrentItem( TradeItem item )
	{
		_Currentitem = item;

		_lbMaxCount.text = string.Format( Localization.Get( "item_sell_max_count" ) , item.ItemCount );
		_lbItemCnt.text = _nBuyItemCount.ToString();
		// Both price labels show the "dontknow" text until StartGetPrice replaces them.
		_lbUpPrice.text = _lbDwonPrice.text = Localization.Get("dontknow");
		_lbAtPrice.text = item.ItemPrice.ToString( "n0" );
		GameCharacter c = CharacterManager.Instance.SeletedCharacter;
		_lbMyHaveGold.text = c.Gold.ToString( "n0" );

		StartCoroutine( StartGetPrice( item.ItemContainer.ItemClass ) );
	}

	public IEnumerator StartGetPrice( string itemclass )
	{
		// Skips the request when a price is already cached, for example when SetCurrentItem is
		// called again without ClearInputed.
		if( _CurrentItemPrice == null )
		{
			yield return StartCoroutine( GetPrice( itemclass ) );

			if( _CurrentItemPrice != null )
			{
				_lbUpPrice.text = _CurrentItemPrice.HighPriceToString();
				_lbDwonPrice.text = _CurrentItemPrice.LowPriceToString();
			}
			else
			{
				// Reached when the price reply held no entries or failed, since DoResponse only
				// assigns the field when at least one price arrives.
				_lbUpPrice.text = _lbDwonPrice.text = Localization.Get("dontknow");
			}
		}
	}
	
	IEnumerator GetPrice( string itemclass )
	{
		LoadingToast.Show(OnLoadingToastHide);

		_CurrentRequest = new HTTPRequest(new System.Uri(Context.Instance.URL_GET_PRICE), HTTPMethods.Post, OnResponse);
		_CurrentRequest.DisableCache = true;
		_CurrentRequest.Tag = RequestTag.ITEMCLASS_BY_CURRENT_PRICE;
		_CurrentRequest.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
		
		WWWForm form = CharacterManager.Instance.GetSelectedCharatectParams();

		JSONClass rootNode = new JSONClass();
		
		JSONArray array = new JSONArray();
		
		JSONClass node = new JSONClass();

		JSONData data = null;

		if( Debug.isDebugBuild )
			Debug.Log( _Currentitem.AttributeEx + "@@@@" + _Currentitem.IsEmbeddedItem );

		// Items with extra attributes are priced under a combined class. Embedded items use
		// TradeItem.GetEmbeddedAttributeEx; other items use "class[attr]", so class "sword" with
		// attribute "3" is sent as "sword[3]".
		if( !String.IsNullOrEmpty( _Currentitem.AttributeEx ) )
		{
			string strItemClassCombine = string.Empty;

			if( _Currentitem.IsEmbeddedItem )
			{
				strItemClassCombine = TradeItem.GetEmbeddedAttributeEx( _Currentitem.AttributeEx );
			}
			else
			{
				strItemClassCombine = string.Format( "{0}[{1}]" , itemclass , _Currentitem.AttributeEx );
			}

			data = new JSONData( strItemClassCombine );

			if( Debug.isDebugBuild )
			{
				Debug.Log( strItemClassCombine + "@@@@");
			}
		}
		else
		{
			data = new JSONData( itemclass );
		}

		node.Add("ItemClass", data );
		
		// A SimpleJSON array ignores the key argument, so this yields a one-element array:
		// {"Items":[{"ItemClass":...}]}.
		array.Add( "ItemClass", node );
		
		rootNode.Add("Items", array);
		
		form.AddField("Items" , rootNode.ToString() );

		_CurrentRequest.SetFields(form);
		_CurrentRequest.Send();

		if( Debug.isDebugBuild )
			Debug.Log( "GetPrice --->" + rootNode.ToString() );

		yield return StartCoroutine(_CurrentRequest);
	}

	IEnumerator CheckBuyTradeitem( )
	{
		LoadingToast.Show(OnLoadingToastHide);
		// First purchase step: the server is asked about listing TID, and its IsBinded and
		// IsExpire flags decide the path taken in DoResponse.
		_CurrentRequest = new HTTPRequest(new System.Uri(Context.Instance.URL_BUY_TRADE_ITEM_CHECK), HTTPMethods.Post, OnResponse);
		_CurrentRequest.DisableCache = true;
		_CurrentRequest.Tag = RequestTag.BUY_TRADE_ITEM_CHECK;
		_CurrentRequest.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);

		WWWForm form = CharacterManager.Instance.GetSelectedCharatectParams();
		form.AddField("tid" , _Currentitem.TID.ToString() );

		if( Debug.isDebugBuild )
			Debug.Log( _CurrentRequest.Uri.ToString() + "tid : " + _Currentitem.TID );

		_CurrentRequest.SetFields(form);
		_CurrentRequest.Send();

		yield return StartCoroutine(_CurrentRequest);
	}

	IEnumerator BuyTradeitem(string auth , bool otp)
	{
		LoadingToast.Show(OnLoadingToastHide);
		_CurrentRequest = new HTTPRequest(new System.Uri(Context.Instance.URL_BUY_TRADE_ITEM), HTTPMethods.Post, OnResponse);
		_CurrentRequest.DisableCache = true;
		_CurrentRequest.Tag = RequestTag.BUY_TRADE_ITEM;
		_CurrentRequest.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
		
		WWWForm form = CharacterManager.Instance.GetSelectedCharatectParams();
        form.AddField("buycount" , this._nBuyItemCount.ToString() );
        form.AddField("tid" , this._Currentitem.TID.ToString() );

		// The auth value is sent as authCode when otp is true and as secondpassword otherwise.
		if( otp )
        {
			form.AddField( "authCode" , auth );
		}
		else
		{
			form.AddField( "secondpassword" , auth );
		}

		if( Debug.isDebugBuild )
			Debug.Log( _CurrentRequest.Uri.ToString() + "tid : " + _Currentitem.TID + "buycount : " + _nBuyItemCount.ToString() );
		
		_CurrentRequest.SetFields(form);
		_CurrentRequest.Send();

		yield return StartCoroutine( _CurrentRequest );
		auth = string.Empty;
	}

	void DoResponse( RequestTag tag , HTTPResponse res )
	{
		string Data = res.DataAsText;

		if( Debug.isDebugBuild )
			Debug.Log( "ItemBuyStand Response ->>>>>>" + Data );
		
		JSONNode Result = JSONNode.Parse( Data );
		
		int err = Result["ErrorCode"].AsInt;
		string msg = Result["ErrorMessage"].Value;
		
		if( err == HTTPHelper.ERR_CODE_OK )
		{
			switch( tag )
			{
			case RequestTag.ITEMCLASS_BY_CURRENT_PRICE:
				JSONNode ListField = Result[ "Items"];
					
				List<ItemPrice> prices = new List<ItemPrice>();
					
				foreach( JSONNode priceNode in ListField.AsArray )
				{
					prices.Add( new ItemPrice( priceNode["LowestPrice"].AsDouble , priceNode["HighestPrice"].AsDouble ,priceNode["ItemClass"].Value , priceNode["ItemAttributeEx"].Value , priceNode["AvgPrice"].AsDouble ) );
				}

				// Only the first returned entry is used; an empty array leaves _CurrentItemPrice
				// unchanged.
				if( prices.Count > 0 )
				{
					_CurrentItemPrice = prices[0];
				}
				break;
			case RequestTag.BUY_TRADE_ITEM:
				//성공
				string gold = Result[ "gold" ].Value;
				
				long moneychk = -1;
				
				// TryParse writes 0 to moneychk when "gold" is missing or not a number, so in that
				// case the character's gold becomes 0.
				long.TryParse( gold , out moneychk );
				
				CharacterManager.Instance.SeletedCharacter.Gold = moneychk;
				
				Toast.Show( 1.5f , Localization.Get( "buy_tradeitem_success" ) );
				CWindow tileWin = CWindow.Get( UIDS.TradeItemList );
				// The listing is refreshed in whichever window is open: the trade list if it
				// exists, otherwise the smart search result. In both cases ItemCount is reduced by
				// the bought quantity first.
				if( tileWin == null )
				{
					tileWin = CWindow.Get( UIDS.SmartSearchResult ); 
					SmartSearchResult smart = tileWin.transform.parent.GetComponent<SmartSearchResult>();
					_Currentitem.ItemCount -= _nBuyItemCount;
					smart.DeleteTradeitem( _Currentitem );
				}
				else
				{
					TradeItemList list = tileWin.transform.parent.GetComponent<TradeItemList>();
					_Currentitem.ItemCount -= _nBuyItemCount;
					list.DeleteTradeitem( _Currentitem );
				}

				CWindow itemifoWin = CWindow.Get( UIDS.ItemInfo );
				ItemInfomation iteminfo = itemifoWin.transform.parent.GetComponent<ItemInfomation>();
				iteminfo.OnClickClose();
				break;

			case RequestTag.BUY_TRADE_ITEM_CHECK:
                bool IsBinded = Result["IsBinded"].AsBool;
                bool IsExpire = Result["IsExpire"].AsBool;

				if( Debug.isDebugBuild )
				{
					Toast.Show( 2f , IsExpire + "@@@@");
				}

                // Bound accounts get a warning whose PostBool carries IsExpire. Confirming it
                // leads OnBindedAlretCallBack to prompt for auth when that flag is true, or to buy
                // directly when it is false.
                if (IsBinded )
                {
                    CAlret alret = CAlret.CreateAlret(PrefabTypes.Alret_TwoButton, null);
                    alret.SetEventListener(this.OnBindedAlretCallBack);
                    alret.SetPostBool(IsExpire);
                    alret.SetMessage(Localization.Get("err_is_binded"));
                    alret.SetTitle(Localization.Get("Warning"));
					alret.GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);
				}
				else
				{
					if( IsExpire )
					{
						// Passes this panel's own object as the alert. If that object has no
						// CAlret, otp stays true in the callback and the auth prompt opens.
						this.OnBindedAlretCallBack( gameObject , true );
					}
					else
					{
						// Neither bound nor expired: the buy goes ahead at once with an empty code
						// sent as authCode.
						StartCoroutine( this.BuyTradeitem( string.Empty , true ) );
					}
				}
                break;
			}
		}
		else
		{
			CAlret.CreateAlretSystemError( msg, null );
		}

		LoadingToast.Hide();
	}

	public void OnBindedAlretCallBack( GameObject go , bool posive )
	{
		if(posive)
		{
            CAlret alret = go.GetComponent<CAlret>();
            bool otp = true;
            if (alret != null) { otp = alret.PostBool; }

            // The auth prompt's PostBool is the character's OTP flag, so AuthAlretCallback sends
            // the typed value as authCode for OTP characters and as secondpassword otherwise.
            if (otp)
            {
                GameCharacter character = CharacterManager.Instance.SeletedCharacter;
                AuthAlret authAlret = AuthAlret.CreateAuthAlret(SceneManager.Instance._UIContainer, PrefabTypes.Alret_Auth);
                authAlret.SetAuthTitle(character.OTP);
                authAlret.SetEventListener(this.AuthAlretCallback);
                authAlret.SetPostBool(character.OTP); //Otp입력이면
                authAlret.SetMessage(Localization.Get("buy_register_notice"));
				authAlret.GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);
            }
            else
            {
                StartCoroutine(this.BuyTradeitem(string.Empty, true));
            }
		}
	}
	
	void OnResponse( HTTPRequest req, HTTPResponse res )
	{
		// Every branch ends at LoadingToast.Hide, which also fires after DoResponse has already
		// hidden it.
		switch(req.State)
		{
		case HTTPRequestStates.Finished:
			
			if( res.IsSuccess )
			{			
				DoResponse( (RequestTag)req.Tag , res );
			}
			else
			{
				CAlret.CreateAlretSystemError( string.Empty ,null );
			}
			
			break;
		case HTTPRequestStates.Error:
			{
				CAlret.CreateAlretSystemError( string.Empty,null );
			}
			break;
		case HTTPRequestStates.TimedOut:
			{
				CAlret.CreateAlretNetowrkNotGood(req.Uri.ToString() , null , string.Empty );						
			}
			break;
		}
		LoadingToast.Hide();
	}

	public void SetLabels()
	{
		// The shown price is the unit price times the quantity; for example, a unit price of 1500
		// with quantity 3 shows "4,500" under a culture that groups by commas.
		_lbAtPrice.text = ( _Currentitem.ItemPrice * _nBuyItemCount ).ToString( "n0" );
		_lbItemCnt.text = _nBuyItemCount.ToString();
	}

	public void OnClickCountPlus()
    {
        if (_Currentitem.ItemCount > this._nBuyItemCount)
        {
            _nBuyItemCount++;
            SetLabels();
        }
	}

	public void OnClickCountMinner()
	{
		if( _nBuyItemCount > 1 )
		{
			_nBuyItemCount--;
			SetLabels();
		}
	}

	public void OnClickBuy()
	{
		GameCharacter c = CharacterManager.Instance.SeletedCharacter;
		
		// The gold check uses the same total as SetLabels; when it fails, the localization key
		// itself is passed as the alert message and no request is sent.
		if( c.Gold < _Currentitem.ItemPrice * _nBuyItemCount )
		{		
			
			CAlret.CreateAlretSystemError( "error_gold_not_enough", null );
			return ;
		}

		OnViewAlret();
	}

	public void OnClickCancel()
	{
		OnClickOnView();
	}
	
	public void OnClickOnView()
	{	
		// Opening springs the panel to (0, 410) and, when it arrives, rotates the arrow; closing
		// goes through Hide. IsVisible flips after either path.
		if (!IsVisible)
		{
			_goActiveGroup.SetActive(true);
			_goDisableGrouop.SetActive(false);
			// 켜기.
			SpringPosition.Begin( gameObject, new Vector3(0.0f, 410.0f ) , 8.0f ).onFinished = delegate() 
			{
				TweenRotation.Begin( _spArrow.gameObject , 0.2f , new Quaternion( 0.0f , 0.0f , -180.0f, 0.0f ) );
			};
		}
		else
		{
			Hide();
		}
		
		IsVisible = !IsVisible;
	}
	
	private void OnViewAlret( )   
	{    
		string content = string.Format( Localization.Get("isbuy_tradeitem") , _Currentitem.ItemContainer.ItemName , _nBuyItemCount ,_lbAtPrice.text );
        CAlret alret = CAlret.CreateAlret(PrefabTypes.Alret_TwoButton, null);
        alret.SetMessage(content);
		alret.SetTitle( Localization.Get( "buy_item" ) );
        alret.SetEventListener(this.OnCallBackCheckAlret);
		alret.GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);
	}

	private void OnCallBackCheckAlret(GameObject go, bool positive)
	{
		if (positive)
		{
			StartCoroutine(CheckBuyTradeitem());
		}
	}

	public void AuthAlretCallback(GameObject go, bool isnegative)
	{
		if(!isnegative)
		{
			AuthAlret auth = go.GetComponent<AuthAlret>();
			if(auth.IsPost)
			{
				StartCoroutine(BuyTradeitem(auth.PostString , auth.PostBool));
			}
		}
	}

	public void Hide()
	{
		_goActiveGroup.SetActive(false);
		_goDisableGrouop.SetActive(true);
		SpringPosition.Begin( gameObject , _cashedPostion , 8.0f ).onFinished = delegate() 
		{
			TweenRotation.Begin( _spArrow.gameObject , 0.2f , Quaternion.identity );
		};
	}

	public void ClearInputed()
	{
		_nBuyItemCount = 1;

		_CurrentItemPrice = null;

		_lbItemCnt.text = _lbMaxCount.text = string.Empty;

		// Collapses an open panel through OnClickOnView so that IsVisible stays in step with the
		// shown state.
		if( IsVisible )
		{
			OnClickOnView();
		}
	}
	
	// Use this for initialization
	void Start () {
		_goActiveGroup.SetActive( false );

		_cashedPostion = transform.localPosition;
	}

	/// <summary>
	/// Hold flags set by the press handlers and cleared by the release handlers; FixedUpdate polls
	/// them.
	/// </summary>
	bool isPressMinner = false;
	bool isPressPlus = false;

	/// <summary>
	/// The two press timers are shared by both buttons, and either release resets them.
	/// </summary>
	float _lastPress = 0.0f;
	float _pressWeighting = 0.0f;

	public void OnPressPlus()
	{
		isPressPlus = true;
	}

	public void OnReleasePlus()
	{
		isPressPlus = false;
		// Resetting the weight and the sum makes the next hold start again at the slow first step.
		_pressWeighting = 0.0f;
		_lastPress = 0.0f;
	}

	public void OnPressMinner()
	{
		isPressMinner = true;
	}

	/// <summary>
	/// Holding a button repeats faster over time: each tick adds 0.2 plus a growing weight of 0.01,
	/// 0.02…, so the first step lands on tick 5 (0.21+0.22+0.23+0.24=0.90 falls short; 1.15 at tick
	/// 5 passes). After that the sum resets but the weight keeps rising. Holding both buttons does
	/// nothing.
	/// </summary>
	void FixedUpdate()
	{
		{
			if( isPressMinner && !isPressPlus )
			{
				_pressWeighting += 0.01f;
				_lastPress += 0.2f + _pressWeighting;
				
				if( _lastPress >= 1.0f )
				{
					OnClickCountMinner();
					_lastPress = 0.0f;
				}
			}
			
			if( isPressPlus && !isPressMinner )
			{
				_pressWeighting += 0.01f;
				_lastPress += 0.2f + _pressWeighting;
				
				if( _lastPress >= 1.0f )
				{
					OnClickCountPlus();
					_lastPress = 0.0f;
				}
			}
		}
	}

	public void OnReleaseMinner()
	{
		isPressMinner = false;
		_lastPress = 0.0f;
		_pressWeighting = 0.0f;
	}


}
