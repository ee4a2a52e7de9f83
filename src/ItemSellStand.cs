/*
 * Runs the panel for putting one inventory item up for trade: it slides in and out, fetches the
 * item's market price, and lets the user set a count, a unit price and a listing duration from day
 * toggles. `SetCurrentItem` must come first, because almost every other method reads
 * `_Currentitem` or `_CurrentInventory`. On confirm, `GetTradePrice` asks the server for the total
 * and fee, `OnViewAlret` shows a confirmation, and the user may be asked for an auth code or
 * second password before `AddTradeItem` posts the listing. Every request goes through `OnResponse`
 * and then `DoResponse`, which picks its branch from the `RequestTag` stored on the request.
 * `_CurrentRequest` always holds the latest request so it can be cancelled.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;
using SimpleJSON;
using System.Collections.Generic;
using BestHTTP;

public class ItemSellStand: MonoBehaviour
{
    [SerializeField]
    UILabel _lbItemCnt;

    [SerializeField]
    UILabel _lbUpPrice;

    [SerializeField]
    UILabel _lbDwonPrice;

    [SerializeField]
    UILabel _lbTotPrice;

    [SerializeField]
    UILabel _lbCharge;

    [SerializeField]
    UILabel _lbMaxCount;

    [SerializeField]
    UIButton _btnView;

    [SerializeField]
    GameObject _goActiveGroup;

    [SerializeField]
    GameObject _goDisableGrouop;

    [SerializeField]
    UIInput _iptAtPrice;

    /// <summary>
    /// Each toggle's name has the form "&lt;n&gt;day". The selected one's digits are sent as
    /// durationDays and saved per character after a listing request.
    /// </summary>
    [SerializeField]
    UIToggle[] toggles;

    [SerializeField]
    UISprite _spArrow;

    /// <summary>
    /// Flipped only by `OnClickOnView`; calling `Hide` directly leaves it true.
    /// </summary>
    public bool IsVisible = false;

    /// <summary>
    /// Captured in `Start`; `Hide` springs the panel back to this local position.
    /// </summary>
    Vector3 _cashedPostion = Vector3.zero;

    /// <summary>
    /// Kept between 1 and `_Currentitem.ItemCount` by the plus and minus handlers, and sent as
    /// "num".
    /// </summary>
    int _nItemCount = 1;

    private TradeItem _Currentitem {get;set;}
    private SInventory _CurrentInventory {get;set;}
    /// <summary>
    /// Cached market price; `StartGetPrice` fetches only while this is null, and `ClearInputed`
    /// resets it so the next item fetches again.
    /// </summary>
    private ItemPrice _CurrentItemPrice {get;set;}
    public HTTPRequest _CurrentRequest
	{
		get;
		private set;
	}

    /// <summary>
    /// Upper limit for the unit price; `SetLabels` clamps larger input down to it.
    /// </summary>
    static readonly long MAX_AT_PRICE = 100000000;

    /// <summary>
    /// Loads an item into the panel, shows its maximum count, starts the price fetch and restores
    /// the last chosen duration.
    /// </summary>
    public void SetCurrentItem(TradeItem item, SInventory inventory)
    {
        _Currentitem = item;
        _CurrentInventory = inventory;

        _lbMaxCount.text = string.Format(Localization.Get("item_sell_max_count"), item.ItemCount);

        _lbItemCnt.text = item.ItemCount.ToString();
        _nItemCount = item.ItemCount;
        _lbTotPrice.text = Localization.Get("dontknow");
        _lbCharge.text = Localization.Get("dontknow");

        // The fetch runs as a coroutine, so the price labels and input fill in later, after the
        // response arrives.
        StartCoroutine(StartGetPrice(item.ItemContainer.ItemClass));

        // Restores the duration this character used last time. `First` throws if no toggle is
        // named with the stored value plus "day".
        string strRegisterDay = PrefsApplicationData.GetTradeRegistrationDay(CharacterManager.Instance.SeletedCharacter.CIDSTR);

        if(!string.IsNullOrEmpty(strRegisterDay))
        {
            strRegisterDay = strRegisterDay + "day";
            UIToggle t = toggles.First((UIToggle s) => s.name.CompareTo(strRegisterDay) == 0);
            t.Set(true);
            t.value = true;
        }else
        {
            toggles[0].Set(true);
        }

        _iptAtPrice.defaultText = "0";
    }

    /// <summary>
    /// Waits for `GetPrice`, then fills the high and low labels and sets the input to the average
    /// price. A non-null `_CurrentItemPrice` here means `DoResponse` parsed at least one price
    /// entry.
    /// </summary>
    public IEnumerator StartGetPrice(string itemclass)
    {
        if(_CurrentItemPrice == null)
        {
            yield return StartCoroutine( GetPrice(itemclass));
            if(_CurrentItemPrice != null)
            {
                _lbUpPrice.text = _CurrentItemPrice.HighPriceToString();
                _lbDwonPrice.text = _CurrentItemPrice.LowPriceToString();
                _iptAtPrice.value = _CurrentItemPrice.AvgPrice.ToString();
                SetLabels();
            }else
            {
                _lbUpPrice.text = _lbDwonPrice.text = Localization.Get("dontknow");
                // Fallback to the item's store sell price. `SetLabels` is not called on this path,
                // so the total label stays at "dontknow" until the input changes.
                _iptAtPrice.value = _Currentitem.StoreSellPrice;
            }
        }
    }
    /// <summary>
    /// Fires for toggles switching off as well; only the one switching on recalculates.
    /// </summary>
    public void OnDayToggle(UIToggle toggle)
    {
        if(toggle.value)
        {
            SetLabels();
        }
    }

    /// <summary>
    /// Resets count, price and labels for the next item. If the panel is open it closes through
    /// `OnClickOnView` so `IsVisible` flips back too.
    /// </summary>
    public void ClearInputed()
    {
        _nItemCount = 1;
        _CurrentItemPrice = null;
        _iptAtPrice.value = string.Empty;
        _lbTotPrice.text = Localization.Get("dontknow");
        _lbItemCnt.text = string.Empty;
        _lbCharge.text = Localization.Get("dontknow");
        _lbMaxCount.text = string.Empty;
        if(IsVisible)
        {
            OnClickOnView();
        }
        toggles[0].Set(true);
    }

    public void OnInputed()
    {
        SetLabels();
    }

    /// <summary>
    /// Opens the panel by swapping the groups, springing to (0,633) and then rotating the arrow, or
    /// closes it through `Hide`. `IsVisible` is flipped afterwards in both cases.
    /// </summary>
    public void OnClickOnView()
    {
	    if(!IsVisible)
        {
            _goActiveGroup.SetActive(true);
            _goDisableGrouop.SetActive(false);
            SpringPosition.Begin(gameObject, new Vector3(0,633), 8.0f).onFinished = () =>
            {
                TweenRotation.Begin(_spArrow.gameObject , 0.2f, new Quaternion(0f,0f,-180,0));
            };
        }else
        {
            Hide();
        }

        IsVisible = !IsVisible;
	}

    /// <summary>
    /// Clears the callback before `Clear` and `Dispose` so `OnResponse` is not run for the
    /// abandoned request.
    /// </summary>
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

    /// <summary>
    /// Registered with `LoadingToast.Show` by each request method, so hiding the toast cancels the
    /// request in flight.
    /// </summary>
    void OnLoadingToastHide()
    {
        CloseRequest();
    }

    void OnDestroy()
    {
        CloseRequest();
    }

    /// <summary>
    /// Parses the JSON body and, when ErrorCode is OK, handles it by tag. Any other code shows the
    /// server's ErrorMessage in a system error alert.
    /// </summary>
    void DoResponse(RequestTag tag, HTTPResponse res)
	{
		string strResponse = res.DataAsText;
		if( Debug.isDebugBuild )
        {
            Debug.Log("ItemSellStand Response ->>" + strResponse);
        }   
        JSONNode root = JSONNode.Parse(strResponse);
        int ErrorCode =  root["ErrorCode"].AsInt;
        string ErrorMessage = root["ErrorMessage"].Value;

        if(ErrorCode == HTTPHelper.ERR_CODE_OK)
        {
            switch(tag)
            {
                case RequestTag.ITEMCLASS_BY_CURRENT_PRICE:
                    JSONNode items = root["Items"];

                    List<ItemPrice> list = new List<ItemPrice>();
                    foreach (JSONNode node in items.AsArray)
                    {
                        list.Add(
                            new ItemPrice(
                                node["LowestPrice"].AsDouble, 
                                node["HighestPrice"].AsDouble,
                                node["ItemClass"].Value,
                                node["ItemAttributeEx"].Value,
                                node["AvgPrice"].AsDouble
                            )
                        );
                    }

                    // Only the first returned entry is used. An empty array leaves
                    // `_CurrentItemPrice` null, so `StartGetPrice` takes its fallback.
                    if(list.Count > 0)
                    {
                        if(Debug.isDebugBuild)
                        {
                            Debug.Log("ItemClassAttributeEx->>" + _Currentitem.ItemClassAttributeEx);
                        }
                        _CurrentItemPrice = list.First();
                    }
                    break;

                case RequestTag.GET_TRADE_TOT_PRICE:
                    // The total-price reply goes straight to the confirmation alert.
                    OnViewAlret(root);
                    break;

                case RequestTag.ADD_TRADE_ITEM:
                    Toast.Show(1.5f, Localization.Get("registration_item_done"));
                    GameCharacter gameCharacter = CharacterManager.Instance.SeletedCharacter;
                    long gold = -1L;
                    // If Gold is missing or not a number, `TryParse` sets gold to 0, and the -1
                    // start value is lost.
                    long.TryParse(root["Gold"].Value, out gold);
                    gameCharacter.Gold = gold;

                    // Removes the listed count from the inventory window, updates its gold, and
                    // closes the item info window.
                    Inventory inventory = CWindow.Get(UIDS.MyInventory).transform.parent.GetComponent<Inventory>();
                    inventory.DeleteInventoryItem(_CurrentInventory, _nItemCount);
                    inventory.SetGold(gameCharacter.Gold);
                    ItemInfomation infomation = CWindow.Get(UIDS.ItemInfo).transform.parent.GetComponent<ItemInfomation>();
                    infomation.OnClickClose();
                    break;
            }
        }else
        {
            CAlret.CreateAlretSystemError(ErrorMessage, null);
        }
        LoadingToast.Hide();
	}

    /// <summary>
    /// Non-2xx finished responses and errors show a generic system alert, and timeouts show the
    /// request URI. The loading toast is hidden in every state.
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

    /// <summary>
    /// Asks the price API for one item key, in the same "Items" array-of-objects form that
    /// `LateSearchList` sends for many.
    /// </summary>
    IEnumerator GetPrice(string itemclass)
	{
		LoadingToast.Show(OnLoadingToastHide);
		HTTPRequest request = new HTTPRequest( new Uri( Context.Instance.URL_GET_PRICE ), HTTPMethods.Post, OnResponse );
		request.DisableCache = true;
        request.Tag = RequestTag.ITEMCLASS_BY_CURRENT_PRICE;
		request.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);

        WWWForm form = CharacterManager.Instance.GetSelectedCharatectParams();

         
        JSONClass Items = new JSONClass();
        JSONArray Arry = new JSONArray();
        JSONClass ItemClass = new JSONClass();
        JSONData Data = null;

        if(!string.IsNullOrEmpty(_Currentitem.AttributeEx))
        {
            // Embedded items get their key from `TradeItem.GetEmbeddedAttributeEx`. Others use
            // "class[attr]", for example "sword" with attribute "3" gives "sword[3]". Without an
            // attribute the bare class is sent.
            string strAttributeEx = _Currentitem.IsEmbeddedItem ? TradeItem.GetEmbeddedAttributeEx(_Currentitem.AttributeEx) : string.Format("{0}[{1}]", itemclass, _Currentitem.AttributeEx);
            Data = new JSONData(strAttributeEx);
        }else
        {
            Data = new JSONData(itemclass);
        }
        ItemClass.Add("ItemClass", Data);
        Arry.Add("ItemClass", ItemClass);
        Items.Add("Items", Arry);

        form.AddField("Items", Items.ToString());
		request.SetFields(form);
        request.Send();
        if(Debug.isDebugBuild)
        {
            Debug.Log("GetPrice --->" + Items.ToString());
        }
        // Stored so `CloseRequest` can cancel it. Yielding on the request makes the caller wait
        // until it finishes.
        _CurrentRequest = request;
        yield return StartCoroutine(request);
	}

    /// <summary>
    /// Sends the same fields as the final listing, without auth, so the server can return
    /// TotalPrice and TradeFee for confirmation.
    /// </summary>
    IEnumerator GetTradePrice()
	{
		LoadingToast.Show(OnLoadingToastHide);
		HTTPRequest request = new HTTPRequest( new Uri( Context.Instance.URL_GET_TOT_PRICE ), HTTPMethods.Post, OnResponse);
		request.DisableCache = true;
        request.Tag = RequestTag.GET_TRADE_TOT_PRICE;
		request.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
        WWWForm form = CharacterManager.Instance.GetSelectedCharatectParams();
        form.AddField("collection", _CurrentInventory.Collection.ToString());
        form.AddField("itemID", _CurrentInventory.ItemID.ToString());
        form.AddField("num", _nItemCount.ToString());
        form.AddField("unitPrice", _iptAtPrice.value);

        // `First` throws if no toggle is on. A name like "7day" becomes "7".
        UIToggle toggle = toggles.Where((UIToggle t) => t.value == true).First();
        string nDay = toggle.name.Replace("day", string.Empty);

        form.AddField("durationDays", nDay);
		request.SetFields(form);
        request.Send();
        _CurrentRequest = request;
        yield return StartCoroutine(request);
	}

    /// <summary>
    /// `auth` is sent as authCode when `otp` is true and as secondpassword otherwise. The no-auth
    /// path passes an empty string with `otp` true.
    /// </summary>
    IEnumerator AddTradeItem(string auth, bool otp)
	{
		LoadingToast.Show(OnLoadingToastHide);
		HTTPRequest request = new HTTPRequest( new Uri( Context.Instance.URL_ADD_TRADEITEM ), HTTPMethods.Post, OnResponse);
		request.DisableCache = true;
        request.Tag = RequestTag.ADD_TRADE_ITEM;
		request.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
        WWWForm form = CharacterManager.Instance.GetSelectedCharatectParams();
        form.AddField("collection", _CurrentInventory.Collection.ToString());
        form.AddField("itemID", _CurrentInventory.ItemID.ToString());
        form.AddField("num", _nItemCount.ToString());
        form.AddField("unitPrice", _iptAtPrice.value);

        UIToggle toggle = toggles.Where((UIToggle t) => t.value == true).First();
        string nDay = toggle.name.Replace("day", string.Empty);

        form.AddField("durationDays", nDay);
        if(otp)
        {
            form.AddField("authCode", auth);
        }else
        {
            form.AddField("secondpassword", auth);
        }

        if(Debug.isDebugBuild)
        {
            Debug.Log(
                "collection" + _CurrentInventory.Collection.ToString() + 
                "itemID" + _CurrentInventory.ItemID.ToString()+ 
                "unitPrice" + _iptAtPrice.value+ 
                "num" + _nItemCount.ToString()+
                "@@durationDays" + nDay
            );
        }

		request.SetFields(form);
        request.Send();
        _CurrentRequest = request;
        yield return StartCoroutine(request);
        // Runs once the request has finished, whatever its outcome, so the chosen duration is
        // saved even when the listing failed.
        PrefsApplicationData.SetTradeRegistrationDay(CharacterManager.Instance.SeletedCharacter.CIDSTR, nDay);
        auth = string.Empty;
	}

    /// <summary>
    /// Continues only on the positive button and when the auth dialog has something to post. Its
    /// `PostBool` picks OTP or second password.
    /// </summary>
    public void AuthAlretCallback(GameObject go, bool isnegative)
    {
        if(!isnegative)
        {
            AuthAlret auth = go.GetComponent<AuthAlret>();
            if(auth.IsPost)
            {
                string postString = auth.PostString;
                bool postbool = auth.PostBool;
                StartCoroutine(AddTradeItem(postString, postbool));
            }
        }
    }
    /// <summary>
    /// Swaps the groups, springs back to the cached position and resets the arrow, without touching
    /// `IsVisible`.
    /// </summary>
    public void Hide()
    {
        _goActiveGroup.SetActive(false);
        _goDisableGrouop.SetActive(true);
        SpringPosition.Begin(gameObject, _cashedPostion, 8.0f).onFinished = () => {
            TweenRotation.Begin(_spArrow.gameObject , 0.2f, Quaternion.identity );
        };
    }

    /// <summary>
    /// Hold-to-repeat state for the count buttons, advanced in `FixedUpdate` and reset by the
    /// release handlers.
    /// </summary>
    bool isPressMinner = false;
    bool isPressPlus = false;
    float _lastPress = 0;
    float _pressWeighting = 0;
    public void OnPressPlus()
    {
        isPressPlus = true;
    }

    public void OnReleasePlus()
    {
        isPressPlus = false;
        _pressWeighting = 0.0f;
        _lastPress = 0.0f;
    }

    public void OnPressMinner()
    {
        isPressMinner = true;
    }

    /// <summary>
    /// While a button is held, each step adds 0.2 plus a growing weight to _lastPress and fires a
    /// step at 1.0. Both ramps are equal, so the first step comes on the 5th tick (0.2+0.01, then
    /// +0.22, then +0.23, then +0.24, which gives 0.90, then +0.25, which gives 1.15). Holding both
    /// buttons does nothing.
    /// </summary>
    void FixedUpdate()
    {
        if(isPressMinner && !isPressPlus)
        {
            _pressWeighting += 0.01f;
            _lastPress += ( 0.2f + _pressWeighting);
            if(_lastPress >= 1.0f)
            {
                OnClickCountMinner();
                // `_pressWeighting` is not reset here, so later steps come sooner: after the first
                // step at 0.05 the next needs 0.26+0.27+0.28+0.29 = 1.10, only 4 ticks.
                _lastPress = 0.0f;
            }
        }
        if(isPressPlus && !isPressMinner)
        {
            _pressWeighting += 0.01f;
            _lastPress += ( 0.2f + _pressWeighting);
            if(_lastPress >= 1.0f)
            {
                OnClickCountPlus();
                _lastPress = 0.0f;
            }
        }
    }

    public void OnReleaseMinner()
    {
        isPressMinner = false;
        _lastPress = 0.0f;
        _pressWeighting = 0.0f;
    }

    /// <summary>
    /// Stops at the item's `ItemCount`, so the count never exceeds what is held.
    /// </summary>
    public void OnClickCountPlus()
    {
        if(_Currentitem.ItemCount > _nItemCount)
        {
            _nItemCount += 1;
            SetLabels();
        }
    }

    /// <summary>
    /// Text that is not a number, or that overflows a long, gives the out-of-range toast, and 0 or
    /// negative gives the too-low toast. Only a positive price moves on to the total-price request.
    /// </summary>
    public void OnClickSellConfirm()
    {
        long price = 0;
        if(long.TryParse(_iptAtPrice.value, out price))
        {
            if(price > 0)
            {
                StartCoroutine(StartCheckTradeItem());
            }else
            {
                Toast.Show(1.5f, Localization.Get("input_sell_price_low"));
            }
        }else
        {
            Toast.Show(1.5f, Localization.Get("error_trade_price_out_of_range"));
        }
    }

    /// <summary>
    /// Fills the confirmation from TradeFee and TotalPrice; either shows 0 if it does not parse.
    /// IsExpire becomes the alert's `PostBool`, which decides in `OnCallBackCheckAlret` whether
    /// auth is asked for.
    /// </summary>
    void OnViewAlret(JSONNode price)
    {
        long regPrice = -1;
        if(long.TryParse(price["TradeFee"].Value, out regPrice))
        {
        }

        long totPrice = -1;
        if(long.TryParse(price["TotalPrice"].Value, out totPrice))
        {
        }

        string msg = string.Format(Localization.Get("check_add_tradeitem"), 
            _Currentitem.ItemContainer.ItemName,
            totPrice, 
            regPrice
        );

        CAlret.CreateAlret(PrefabTypes.Alret_TwoButton, null)
            .SetMessage(msg)
            .SetTitle(Localization.Get("registration_item"))
            .SetPostBool(price["IsExpire"].AsBool)
            .SetEventListener(OnCallBackCheckAlret).GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);
        Toast.Show(6.0f, Localization.Get("trade_fee_infomation"));
    }

    /// <summary>
    /// With `PostBool` set, opens an auth dialog titled and posted by the character's OTP flag.
    /// Otherwise it lists directly with an empty authCode.
    /// </summary>
    void OnCallBackCheckAlret(GameObject go, bool positive)
    {
        if(positive)
        {
            CAlret al = go.GetComponent<CAlret>();
            if(al.PostBool)
            {
                    GameCharacter gameChracter = CharacterManager.Instance.SeletedCharacter;
                    AuthAlret.CreateAuthAlret(SceneManager.Instance._UIContainer, PrefabTypes.Alret_Auth)
                        .SetAuthTitle(gameChracter.OTP)
                        .SetEventListener(AuthAlretCallback)
                        .SetPostBool(gameChracter.OTP)
                        .SetMessage(Localization.Get("buy_register_notice"))
                        .GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);
            }else
            {
                StartCoroutine(AddTradeItem(string.Empty, true));
            }
        }
    }

    IEnumerator StartCheckTradeItem()
    {
        yield return StartCoroutine(GetTradePrice());
    }

    /// <summary>
    /// Shows the count and total = unit price × count with group separators, for example 1500 × 3
    /// gives "4,500". Prices above `MAX_AT_PRICE` are clamped in both the input and the math. Empty
    /// or unparsable input leaves the total label as it was.
    /// </summary>
    public void SetLabels()
    {
        _lbItemCnt.text = _nItemCount.ToString();

        long price = -1;
        if(!string.IsNullOrEmpty(_iptAtPrice.value) && long.TryParse(_iptAtPrice.value, out price))
        {
            if(price > MAX_AT_PRICE)
            {
                _iptAtPrice.ClearText();
                _iptAtPrice.value = MAX_AT_PRICE.ToString();
                price = MAX_AT_PRICE;
            }
            _lbTotPrice.text = (price * _nItemCount).ToString("n0");
        }
    }

    public void OnClickCancel()
    {
        OnClickOnView();
    }

    public void OnClickCargeConfirm()
    {

    }

    /// <summary>
    /// Stops at 1, so at least one unit is always listed.
    /// </summary>
    public void OnClickCountMinner()
    {
        if(_nItemCount > 1)
        {
            _nItemCount -= 1;
            SetLabels();
        }
    }

    /// <summary>
    /// Caches the starting local position that `Hide` returns to, and starts with the active group
    /// off.
    /// </summary>
    void Start()
    {
        AndroidKeyboard.AdditionalOptions.softInputMode = AndroidKeyboard.InputAdjustType.SOFT_INPUT_ADJUST_RESIZE;
        _goActiveGroup.SetActive(false);
        _cashedPostion = transform.localPosition;
    }
}
