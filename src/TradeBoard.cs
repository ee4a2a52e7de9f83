/*
 * Controls the trade board screen: sell and buy tabs, a title or writer search, and a button that
 * opens a web page for writing a post. Tab changes and searches build a TradeBoardSearch and hand
 * it to TradeBoardList.SetOption, which does the loading. The active tab lives in the static
 * _CurrentType, so a reopened screen re-ticks it in OnShowNotify. Writing opens a web view and
 * sets isWrite, and the next resume from pause reloads the list once.
 */
using UnityEngine;
using System.Collections;
using System.Text;

public class TradeBoard : MonoBehaviour {
    [SerializeField]
    private UIPopupList _plTypes;
    [SerializeField]
    private UIInput _iptSearchWord;
    [SerializeField]
    private UIToggle _tgSell;
    [SerializeField]
    private UIToggle _tgBuy;
    [SerializeField]
	private TradeBoardList _TradeBoardList;
    /// <summary>
    /// Static, so every TradeBoard instance shares the last chosen tab.
    /// </summary>
    public static TradeBoardSearch.Types _CurrentType = TradeBoardSearch.Types.SELL;
	private bool isWrite = false;
	private bool isDelay = false;

    public void Awake()
    {
        AndroidKeyboard.AdditionalOptions.softInputMode = AndroidKeyboard.InputAdjustType.SOFT_INPUT_ADJUST_PAN;
        // Each popup item carries a SearchTypes value as data, which OnClickSearch casts back.
        _plTypes.AddItem(Localization.Get("title"), TradeBoardSearch.SearchTypes.TITLE);
        _plTypes.AddItem(Localization.Get("preparing"), TradeBoardSearch.SearchTypes.WIRTEOR);
    }

    public void OnToggle(UIToggle toggle)
    {
        if (toggle.value)
        {
            toggle.GetComponentInChildren<UILabel>().color = Utils.GetVecterToColor(255, 30, 0);
            // Tabs are told apart by GameObject name; only the one turning on reloads, while the
            // one turning off just greys its label.
            if (toggle.name.CompareTo("toggleBuy") == 0)
            {
                AnalyticsBox.ClickAnalytics("ON_TRADE_BOARD_TAB_BUY_CLICK");
                _CurrentType = TradeBoardSearch.Types.BUY;
                SetTradeBoardList();
            }
            else if (toggle.name.CompareTo("toggleSell") == 0)
            {
                AnalyticsBox.ClickAnalytics("ON_TRADE_BOARD_TAB_SELL_CLICK");
                _CurrentType = TradeBoardSearch.Types.SELL;
                SetTradeBoardList();
            }
        }
        else
        {
            toggle.GetComponentInChildren<UILabel>().color = Utils.GetVecterToColor(153, 153, 153);
        }
    }

    public void OnClickWrite()
    {
        AnalyticsBox.ClickAnalytics("ON_TRADE_BOARD_WRITE_CLICK");
        isWrite = true;
        Account acc = Account.Get;
        StringBuilder builder = new StringBuilder();
        // The web page gets the access token, NPID and CyletixSN joined by commas, plus the
        // character id when one is selected.
        builder.AppendFormat("access_token={0},{1},{2}", acc.AccessToken, acc.NPID, acc.CyletixSN);
        GameCharacter character = CharacterManager.Instance.SeletedCharacter;
        if (character != null)
            builder.AppendFormat("&cid={0}", character.CIDSTR);
        // If neither tab is ticked no page opens, though isWrite is already set.
        if (_tgSell.value)
        {
            MSDK.MSDKGateWay.Instance.OpenWeb(Localization.Get("sell_write"), 
                                                        Context.Instance.URL_TBOARD_SELL_WRITE,
                                                        builder.ToString());
            if (Debug.isDebugBuild) Debug.Log("URL : " + Context.Instance.URL_TBOARD_SELL_WRITE);
        }
        else if (_tgBuy.value)
        {
            MSDK.MSDKGateWay.Instance.OpenWeb(Localization.Get("buy_write"), 
                                                        Context.Instance.URL_TBOARD_BUY_WRITE,
                                                        builder.ToString());
            if (Debug.isDebugBuild) Debug.Log("URL : " + Context.Instance.URL_TBOARD_BUY_WRITE);
        }
    }

    public void RemoveTradeBoardItem(STradeBoard item)
    {
        _TradeBoardList.RemoveBoardItem(item);
    }

	void OnApplicationPause(bool paused){
		// Reloads only when resuming after a write, then clears the flag so later resumes do not
		// reload.
		if(!paused && isWrite){
			SetTradeBoardList();
			isWrite = false;
		}
	}

    #region window events
    public void OnShowNotify(bool finisedanim)
    {
        // Ticking the saved tab lets OnToggle load the list for it.
        if (finisedanim)
        {
            if (_CurrentType == TradeBoardSearch.Types.SELL)
                _tgSell.Set(true);
            else if (_CurrentType == TradeBoardSearch.Types.BUY)
                _tgBuy.Set(true);
        }
    }
    public void OnHideNotify(bool finisedanim) { }
    #endregion

	public void SetTradeBoardList(){        
        // A tab-only search carries no search word, so any earlier search text is dropped.
        TradeBoardSearch searchOption = new TradeBoardSearch();
        searchOption.BoardType = _CurrentType;
		_TradeBoardList.SetOption(searchOption);
	}

	public void OnClickSearch(){
        AnalyticsBox.ClickAnalytics("ON_TRADE_BOARD_SEARCH_CLICK");
		// An empty word shows a toast; otherwise a search runs at most once per second, because
		// isDelay blocks clicks until DelayClick clears it.
		if(!string.IsNullOrEmpty(_iptSearchWord.value) && _iptSearchWord.value.Length > 0){			
			if(!isDelay){
				TradeBoardSearch searchOption = new TradeBoardSearch();
				searchOption.BoardType = _CurrentType;
		        searchOption.SearchWord = _iptSearchWord.value;
		        searchOption.SearchType = (TradeBoardSearch.SearchTypes)_plTypes.data;
		        _TradeBoardList.SetOption(searchOption);
				isDelay = true;
				StartCoroutine(DelayClick());
			}
        }
        else
        {
            Toast.Show(0.8f, Localization.Get("input_serach_text"));
        }
	}    
    public IEnumerator DelayClick(){
		yield return new WaitForSeconds(1f);
		isDelay = false;
	}
}
