/*
 * Drives the slide-out side menu. Awake maps each screen id to one of 13 toggles, and OnToggle
 * routes each later toggle change, by the toggle's GameObject name, to a handler. Each handler
 * either opens that screen as a window under this object's parent or hides it if it is showing,
 * and then closes the menu. OnShowNotify and OnHideNotify switch the back-key capture and the
 * overlay as the menu's own window shows or hides. While the object is enabled, a coroutine
 * refreshes the battery and clock labels every second. The link buttons log a click event and open
 * a native app, the browser or the in-game web view.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Collections;
using System.Text;
using System.Globalization;
using BestHTTP;

public class SideMenu : MonoBehaviour
{
    /// <summary>
    /// Read from the singleton on every access rather than cached in a field.
    /// </summary>
    MSDK.MSDKGateWay _Msdk { get { return MSDK.MSDKGateWay.Instance; } }

    /// <summary>
    /// Child panel whose InitCharacterInfomation is called from InitSideMenu each time the menu
    /// starts showing.
    /// </summary>
    [SerializeField] private SideMenuCharacterInfomaion _CharacterInfo;
    [SerializeField] private UITable _table;
    [SerializeField] private UILabel _lbDevTalk;
    [SerializeField] private UILabel _lbDevName; 

    [SerializeField] private UISprite _spOvray;
    [SerializeField] private UIScrollView _ScrollView;
    [SerializeField] private UIToggle[] _SideToggles;
    [SerializeField] private CWindow _Window;
    
    [SerializeField] private UILabel _lbClock;
    [SerializeField] private UILabel _lbBatter;
    [SerializeField] private UIProgressBar _pgressBatter;
    /// <summary>
    /// Filled once in Awake and read only by Set1DepthGoBack.
    /// </summary>
    private Dictionary<UIDS, UIToggle> _DicUidByToggle;

    public bool HideCalledByLogin = false;

	/// <summary>
	/// Stays false until the first OnToggle call, so that first call opens nothing.
	/// </summary>
	private bool isInitialized = false;
    public static bool IsShowing()
    {
        CWindow window = CWindow.Get(UIDS.SideMenu);
        if (window != null)
        {
            return window.IsShowing;
        }
        return false;
    }

    public void Awake()
    {
        // Replaces any serialized _Window with the first CWindow found on this object or its
        // children.
        _Window = GetComponentInChildren<CWindow>();
        // Toggle indices 0 to 12 must match these ids, so _SideToggles needs at least 13 entries
        // or Awake throws. HideMenuForGestLogin and ShowMenuNotGestLogin rely on the same indices.
        _DicUidByToggle = new Dictionary<UIDS, UIToggle>();
        _DicUidByToggle.Add(UIDS.Main, _SideToggles[0]);
        _DicUidByToggle.Add(UIDS.NoticeNEvent, _SideToggles[1]);
        _DicUidByToggle.Add(UIDS.MyInventory, _SideToggles[2]);
        _DicUidByToggle.Add(UIDS.TradePlace, _SideToggles[3]);
        _DicUidByToggle.Add(UIDS.SendGold, _SideToggles[4]);
        _DicUidByToggle.Add(UIDS.Letter, _SideToggles[5]);
        _DicUidByToggle.Add(UIDS.FriendList, _SideToggles[6]);
        _DicUidByToggle.Add(UIDS.GuildPlace, _SideToggles[7]);
        _DicUidByToggle.Add(UIDS.Setting, _SideToggles[8]);
        
        _DicUidByToggle.Add(UIDS.CommunityPlace, _SideToggles[9]);
        _DicUidByToggle.Add(UIDS.UccPlace, _SideToggles[10]);
        _DicUidByToggle.Add(UIDS.TradeBoard, _SideToggles[11]);
        _DicUidByToggle.Add(UIDS.MegaPhone, _SideToggles[12]);
    }

    /// <summary>
    /// Disabling the object stops the battery and clock coroutine, so each enable starts it again.
    /// </summary>
    void OnEnable()
    {
        StartCoroutine(OnScheduleBattery());
    }

    public void InitSideMenu()
    {
        DevTalk devTalk = DataStructs.Get<DevTalk>(RequestTag.DEV_TALK);
        if (devTalk != null)
        {
            _lbDevTalk.text = devTalk.Summary;
            _lbDevName.text = devTalk.Name;
        }

        InitCharacterInfomation();
    }

    public void InitCharacterInfomation()
    {
        _CharacterInfo.InitCharacterInfomation();
    }

    /// <summary>
    /// Returns false and does nothing for an id with no toggle in the map, for example
    /// UIDS.SideMenu. If the toggle is already on and active is true, it is first set off and then
    /// on again, so it passes through a real change instead of staying on.
    /// </summary>
    public bool Set1DepthGoBack(UIDS uid, bool active)
    {
        if (_DicUidByToggle.ContainsKey(uid))
        {
            if(Debug.isDebugBuild) Debug.Log(uid + "@@" + active + "@@" + _DicUidByToggle[uid].value);
            if(_DicUidByToggle[uid].value && active) _DicUidByToggle[uid].Set(!active);
            _DicUidByToggle[uid].Set(active);
            return true;
        }
        return false;
    }


    public void OnClickHide()
    {
        Hide();
    }

    /// <summary>
    /// Does nothing while the menu window is not showing. Otherwise it starts the menu's hide move
    /// and scrolls the list back to its start.
    /// </summary>
    void Hide()
    {
        if (_Window.IsShowing)
        {
            CWindow.Get(UIDS.SideMenu).OnHideAnimateMove(true, 10.0f, false);
            _ScrollView.ResetPosition();
        }
    }

    void Update()
    {
        // The back key closes the menu only when back-key capture is on (set by OnShowNotify), the
        // menu is showing, and no loading toast or alert is up.
        if (MainTitle.IsStealGobackEvent() && _Window.IsShowing && !LoadingToast.IsShowing && !CAlret.Current && Input.GetKeyUp(MainTitle.BACK_KEY))
        {
            OnClickHide();
        }
    }

    /// <summary>
    /// With false, activates the overlay and reloads the dev talk and character panel. With true,
    /// it only raises the overlay to alpha 0.4. Both cases turn on back-key capture.
    /// </summary>
    public void OnShowNotify(bool finisedAnimation)
    {
        MainTitle.SetStealGobackEvent(true);
        if (finisedAnimation) _spOvray.alpha = 0.4f;
        else
        {
            _spOvray.gameObject.SetActive(true);
            InitSideMenu();
        }
    }

    /// <summary>
    /// Runs once per second while the object is active. The first update comes one second after it
    /// is enabled, so the labels keep their values until then.
    /// </summary>
    IEnumerator OnScheduleBattery()
    {
        while (true)
        {
            yield return new WaitForSeconds(1.0f);
            SetBattery();
            SetClock();
        }
    }

    void SetBattery()
    {
        float battery = Utils.GetBatteryLevel();
        // Treats the level as a percentage: a reading of 75 gives a bar value of 0.75 and the
        // label "75%".
        _pgressBatter.value = (battery / 100);
        _lbBatter.text = string.Format("{0}%", battery);
    }

    void SetClock()
    {
        // "t" is the short time pattern of the ko-KR culture. A new CultureInfo is built on every
        // tick.
        _lbClock.text = DateTime.Now.ToString("t", new CultureInfo("ko-KR"));
    }

    /// <summary>
    /// Both cases release back-key capture. Only false changes the overlay, dropping its alpha to
    /// 0.01 and deactivating it.
    /// </summary>
    public void OnHideNotify(bool finisedAnimation)
    {
        MainTitle.SetStealGobackEvent(false);
        if (finisedAnimation)
        {

        }
        else
        {
            _spOvray.alpha = 0.01f;
            _spOvray.gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// The same pattern as the other screen handlers. On true, it creates the window as a sibling
    /// of the menu, plays its show move and closes the menu. On false, it hides the window and
    /// closes the menu only if the window exists and is showing.
    /// </summary>
    public void OnSetting(bool toggle)
    {
        CWindow setting = null;
        if (toggle)
        {
            setting = CWindow.CreateWindow(transform.parent.gameObject, UIDS.Setting);
            setting.OnShowAnimateMove(true, Vector3.zero);            
            Hide();
        }
        else
        {
            setting = CWindow.Get(UIDS.Setting);
            if (setting != null && setting.IsShowing)
            {
                setting.OnHideAnimateMove();
                Hide();
            }
        }
    }

	public void OnToggle(UIToggle toggle)
	{
		if(isInitialized)
		{
			// Any open loading toast is dismissed before switching screens, and its hide event is
			// raised first.
			if(LoadingToast.IsShowing)
			{
				LoadingToast.OnLoadingHideEventCall();
				LoadingToast.Hide();
			}
			
			// The match is on the toggle's GameObject name, so renaming a toggle in the scene
			// silently breaks its route. A name that matches none of these opens nothing.
			if(toggle.name.CompareTo("tgHome")==0)
			{
				OnHome(toggle.value);
			}
			else if(toggle.name.CompareTo("tgSetting")==0)
			{
				OnSetting(toggle.value);
			}
			else if(toggle.name.CompareTo("tgNotice")==0)
			{
				OnNoticeNEvent(toggle.value);
			}
			else if(toggle.name.CompareTo("tgMyChar")==0)
			{
				OnMyInventory(toggle.value);
			}
			else if(toggle.name.CompareTo("tgShop")==0)
			{
				OnTradePlace(toggle.value);
			}
			else if(toggle.name.CompareTo("tgSendGold")==0)
			{
				OnSendGold(toggle.value);
			}
			else if(toggle.name.CompareTo("tgLatter")==0)
			{
				OnLetter(toggle.value);
			}
			else if(toggle.name.CompareTo("tgFriend")==0)
			{
				OnFriend(toggle.value);
			}
			else if(toggle.name.CompareTo("tgGuild")==0)
			{
				OnGuild(toggle.value);	
			}
			else if(toggle.name.CompareTo("tgCommunity")==0)
			{
				OnCommunity(toggle.value);	
			}
			else if(toggle.name.CompareTo("tgUcc")==0)
			{
				OnUcc(toggle.value);	
			}
			else if(toggle.name.CompareTo("tgTradeBoard")==0)
			{
				OnTradeBoard(toggle.value);
			}
			else if(toggle.name.CompareTo("tgMegaphone")==0)
			{
				OnMegaPhone(toggle.value);	
			}
		}
		// Set after the dispatch, so the first call skips it and each later call goes through.
		isInitialized = true;
	}

    /// <summary>
    /// Opens or hides the TradeBoard window, following the OnSetting pattern.
    /// </summary>
    public void OnTradeBoard(bool toggle)
    {
        CWindow currentScreen = null;
        if (toggle)
        {
            currentScreen = CWindow.CreateWindow(transform.parent.gameObject, UIDS.TradeBoard);
            currentScreen.OnShowAnimateMove(true, Vector3.zero);
            Hide();
        }
        else
        {
            currentScreen = CWindow.Get(UIDS.TradeBoard);
            if (currentScreen != null && currentScreen.IsShowing)
            {
                currentScreen.OnHideAnimateMove();
                Hide();
            }
        }
    }

    /// <summary>
    /// Opens or hides the MegaPhone window, following the OnSetting pattern.
    /// </summary>
    public void OnMegaPhone(bool toggle)
    {
        CWindow currentScreen = null;
        if (toggle)
        {
            currentScreen = CWindow.CreateWindow(transform.parent.gameObject, UIDS.MegaPhone);
            currentScreen.OnShowAnimateMove(true, Vector3.zero);
            Hide();
        }
        else
        {
            currentScreen = CWindow.Get(UIDS.MegaPhone);
            if (currentScreen != null && currentScreen.IsShowing)
            {
                currentScreen.OnHideAnimateMove();
                Hide();
            }
        }
    }

    /// <summary>
    /// Opens or hides the CommunityPlace window, following the OnSetting pattern.
    /// </summary>
    public void OnCommunity(bool toggle)
    {
        CWindow currentScreen = null;
        if (toggle)
        {
            currentScreen = CWindow.CreateWindow(transform.parent.gameObject, UIDS.CommunityPlace);
            currentScreen.OnShowAnimateMove(true, Vector3.zero);
            Hide();
        }
        else
        {
            currentScreen = CWindow.Get(UIDS.CommunityPlace);
            if (currentScreen != null && currentScreen.IsShowing)
            {
                currentScreen.OnHideAnimateMove();
                Hide();
            }
        }
    }

    /// <summary>
    /// Opens or hides the UccPlace window, following the OnSetting pattern.
    /// </summary>
    public void OnUcc(bool toggle)
    {
        CWindow currentScreen = null;
        if (toggle)
        {
            currentScreen = CWindow.CreateWindow(transform.parent.gameObject, UIDS.UccPlace);
            currentScreen.OnShowAnimateMove(true, Vector3.zero);
            Hide();
        }
        else
        {
            currentScreen = CWindow.Get(UIDS.UccPlace);
            if (currentScreen != null && currentScreen.IsShowing)
            {
                currentScreen.OnHideAnimateMove();
                Hide();
            }
        }
    }

    /// <summary>
    /// Opens or hides the GuildPlace window, following the OnSetting pattern.
    /// </summary>
    public void OnGuild(bool toggle)
    {
        CWindow guild = null;
        if (toggle)
        {
            guild = CWindow.CreateWindow(transform.parent.gameObject, UIDS.GuildPlace);
            guild.OnShowAnimateMove(true, Vector3.zero);
            Hide();
        }
        else
        {
            guild = CWindow.Get(UIDS.GuildPlace);
            if (guild != null && guild.IsShowing)
            {
                guild.OnHideAnimateMove();
                Hide();
            }
        }
    }

    /// <summary>
    /// Opens or hides the TradePlace window, following the OnSetting pattern.
    /// </summary>
    public void OnTradePlace(bool toggle)
    {
        CWindow auctionShop = null;
        if (toggle)
        {
            auctionShop = CWindow.CreateWindow(transform.parent.gameObject, UIDS.TradePlace);
            auctionShop.OnShowAnimateMove(true, Vector3.zero);
            Hide();
        }
        else
        {
            auctionShop = CWindow.Get(UIDS.TradePlace);
            if (auctionShop != null && auctionShop.IsShowing)
            {
                auctionShop.OnHideAnimateMove();
                Hide();
            }
        }
    }

    /// <summary>
    /// Opens or hides the SendGold window, following the OnSetting pattern.
    /// </summary>
    public void OnSendGold(bool toggle)
    {
        CWindow sendGold = null;
        if (toggle)
        {
            sendGold = CWindow.CreateWindow(transform.parent.gameObject, UIDS.SendGold);
            sendGold.OnShowAnimateMove(true, Vector3.zero);
            Hide();
        }
        else
        {
            sendGold = CWindow.Get(UIDS.SendGold);
            if (sendGold != null && sendGold.IsShowing)
            {
                sendGold.OnHideAnimateMove();
                Hide();
            }
        }
    }

    public void OnMyInventory(bool toggle)
    {
        CWindow myInventory = null;
        if (toggle)
        {
            // Sets the static tab before the window is created, so it opens on the combat
            // inventory.
            Inventory.CurrentTab = Inventory.TAB.COMBAT_INVENTORY;
            myInventory = CWindow.CreateWindow(transform.parent.gameObject, UIDS.MyInventory);
            myInventory.OnShowAnimateMove(true, Vector3.zero);
            Hide();
        }
        else
        {
            myInventory = CWindow.Get(UIDS.MyInventory);
            if (myInventory != null && myInventory.IsShowing)
            {
                myInventory.OnHideAnimateMove();
                Hide();
            }
        }
    }

    /// <summary>
    /// Opens or hides the FriendList window, following the OnSetting pattern.
    /// </summary>
    public void OnFriend(bool toggle)
    {
        CWindow friendList = null;
        if (toggle)
        {
            friendList = CWindow.CreateWindow(transform.parent.gameObject, UIDS.FriendList);
            friendList.OnShowAnimateMove(true, Vector3.zero);
            Hide();
        }
        else
        {
            friendList = CWindow.Get(UIDS.FriendList);
            if (friendList != null && friendList.IsShowing)
            {
                friendList.OnHideAnimateMove();
                Hide();
            }
        }
    }

    /// <summary>
    /// By the Awake mapping, these indices are MyInventory, TradePlace, Letter, FriendList,
    /// GuildPlace, Setting, TradeBoard and MegaPhone. Home, notices, SendGold, community and Ucc
    /// stay visible.
    /// </summary>
    public void HideMenuForGestLogin()
    {
        _SideToggles[2].gameObject.SetActive(false);
        _SideToggles[3].gameObject.SetActive(false);
        
        _SideToggles[5].gameObject.SetActive(false);
        _SideToggles[6].gameObject.SetActive(false);
        _SideToggles[7].gameObject.SetActive(false);
        _SideToggles[8].gameObject.SetActive(false);
        _SideToggles[11].gameObject.SetActive(false);
        _SideToggles[12].gameObject.SetActive(false);
        
        // Re-lays out the table so the remaining toggles close the gaps left by the hidden ones.
        _table.Reposition();
    }

    /// <summary>
    /// Reverses HideMenuForGestLogin for exactly the same eight indices and lays the table out
    /// again.
    /// </summary>
    public void ShowMenuNotGestLogin()
    {
        _SideToggles[2].gameObject.SetActive(true);
        _SideToggles[3].gameObject.SetActive(true);
        
        _SideToggles[5].gameObject.SetActive(true);
        _SideToggles[6].gameObject.SetActive(true);
        _SideToggles[7].gameObject.SetActive(true);
        _SideToggles[8].gameObject.SetActive(true);
        _SideToggles[11].gameObject.SetActive(true);
        _SideToggles[12].gameObject.SetActive(true);
        
        _table.Reposition();
    }

    /// <summary>
    /// Switches the Main toggle on through Set1DepthGoBack rather than calling OnHome directly, so
    /// the toggle's state stays in step.
    /// </summary>
    public void GoHome()
    {
        Set1DepthGoBack(UIDS.Main, true);
    }

    public void OnHome(bool toggle)
    {
        CWindow home = null;
        if (toggle)
        {
            // Home is never created here. The existing Main window is looked up, reset through
            // ClearForPushCurrent with a CWindows entry for itself, faded in and given the Main
            // title.
            home = CWindow.Get(UIDS.Main);
            home.ClearForPushCurrent(new CWindows(UIDS.Main, home));
            home.OnShowAnimateAlpha(true);
            MainTitle.SetTitle(UIDS.Main);
            Hide();
        }
        else
        {
            home = CWindow.Get(UIDS.Main);
            if(Debug.isDebugBuild) Debug.Log(home.IsShowing + "Home Hide"); 
            if (home != null && home.IsShowing)
            {
                home.OnHideAnimateAlpha();
                Hide();
            }
        }
    }

    /// <summary>
    /// Opens or hides the Letter window, following the OnSetting pattern.
    /// </summary>
    public void OnLetter(bool toggle)
    {
        CWindow letter = null;
        if (toggle)
        {
            letter = CWindow.CreateWindow(transform.parent.gameObject, UIDS.Letter);
            letter.OnShowAnimateMove(true, Vector3.zero);
            Hide();
        }
        else
        {
            letter = CWindow.Get(UIDS.Letter);
            if (letter != null && letter.IsShowing)
            {
                letter.OnHideAnimateMove();
                Hide();
            }
        }
    }

    public void OnNoticeNEvent(bool toggle)
    {
        CWindow noticeNEvent = null;
        if (toggle)
        {
            // Sets the static tab before creation, so the window opens on notices.
            EventNNotice.CurrentTab = EventNNotice.TAB.NOTICE;
            noticeNEvent = CWindow.CreateWindow(transform.parent.gameObject, UIDS.NoticeNEvent);
            noticeNEvent.OnShowAnimateMove(true, Vector3.zero);
            Hide();
        }
        else
        {
            noticeNEvent = CWindow.Get(UIDS.NoticeNEvent);
            if (noticeNEvent != null && noticeNEvent.IsShowing)
            {
                noticeNEvent.OnHideAnimateMove();
                Hide();
            }
        }
    }

    public void OnClickFaceBook()
    {
        AnalyticsBox.ClickAnalytics("ON_SIDE_FACEBOOK_CLICK");
        AndroidNativeManager.Instance.OpenFaceBook();
    }

    public void OnClickYoutobe()
    {
        AnalyticsBox.ClickAnalytics("ON_SIDE_YOUTBE_CLICK");
        Application.OpenURL(Context.Instance.YouTobeURL);
    }

    public void OnClickTwitter()
    {
        AnalyticsBox.ClickAnalytics("ON_SIDE_TWITTER_CLICK");
        AndroidNativeManager.Instance.OpenTwitter();
    }

    public void OnClickComment()
    {
        AnalyticsBox.ClickAnalytics("ON_SIDE_COMMENT_CLICK");
        // Opens the comment page in the web view with a localized title and null as the third
        // argument.
        MSDK.MSDKGateWay.Instance.OpenWeb(Localization.Get("leave_comment"), Context.Instance.URL_LEAVE_COMMENT, null);
		if(Debug.isDebugBuild)Debug.Log(Context.Instance.URL_LEAVE_COMMENT + "< --- Comment");
    }

    public void OnClickLookARound()
    {
        AnalyticsBox.ClickAnalytics("ON_SIDE_HOME_PAGE_CLICK");
        Account account = Account.Get;
        StringBuilder sb = new StringBuilder();
        // The web pages get the account token, NPID and CyletixSN joined by commas, plus the
        // selected character id when one is chosen.
        sb.AppendFormat("access_token={0},{1},{2}", account.AccessToken, account.NPID, account.CyletixSN);
        GameCharacter character = CharacterManager.Instance.SeletedCharacter;
        // With token T, id N, serial S and character id C, the parameter string becomes
        // "access_token=T,N,S&cid=C". Without a selected character, it stops after S.
        if (character != null) sb.AppendFormat(string.Format("&cid={0}", character.CIDSTR));
        // The built string goes to the web view as the third argument, together with the localized
        // title and the page URL from Context.
        _Msdk.OpenWeb(Localization.Get("mobile_home"), Context.Instance.LookARound, sb.ToString());
		if(Debug.isDebugBuild)Debug.Log(Context.Instance.LookARound);
    }

    /// <summary>
    /// Builds the same access-token parameter string as OnClickLookARound, but opens the dev note
    /// page instead.
    /// </summary>
    public void OnClickDevNote()
    {
        AnalyticsBox.ClickAnalytics("ON_SIDE_DEV_NOTE_CLICK");
        Account account = Account.Get;
        StringBuilder sb = new StringBuilder();
        sb.AppendFormat("access_token={0},{1},{2}", account.AccessToken, account.NPID, account.CyletixSN);
        GameCharacter character = CharacterManager.Instance.SeletedCharacter;
        if (character != null) sb.AppendFormat(string.Format("&cid={0}", character.CIDSTR));
    	_Msdk.OpenWeb(Localization.Get("dev_note"), Context.Instance.DevNoteWeb, sb.ToString());
    }

    /// <summary>
    /// Closes the menu only when the toggle turns on. Turning a toggle off leaves the menu as it
    /// is.
    /// </summary>
    public void OnClickSeletedMenu(UIToggle toogle)
    {
        if (toogle.value)
        {
            Hide();
        }
    }
}
