/*
 * Runs a settings popup. On Start, Init fills the version labels, a masked login ID and every
 * toggle from PrefsApplicationData, and each toggle callback writes its change back to those
 * prefs. The master toggles fan their value out to their group through DoPush and DoWhisper, and
 * each group change recomputes its master through the CheckAll methods. The login button either
 * shows the login alert, or starts a logout HTTP request alongside the MSDK gateway logout, whose
 * callback resets the account and UI. Other buttons open gateway web pages, some with an
 * access_token parameter, and SettingServer switches the Context state and reloads the
 * initialization scene.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Text;
using MSDK;
using BestHTTP;
using SimpleJSON;

public class Setting : MonoBehaviour {
#region flexibley
#region Variable
    [SerializeField]
    private GameObject _whisperForIos;
    [SerializeField]
    private GameObject
        _coupon,
        _iosPush;
    [SerializeField]
    private UIButton _btnLoginNout;
    [SerializeField]
    private UIToggle[]
        _TogglePushGroup,
        _ToggleWhisperGroup;
    [SerializeField]
    private UIToggle
        _allToggle,
        _ToggleWisperALL,
        _ToggleAutoGuildChat,
        _ToggleQulityLow,
        _ToggleGuildChatAlram,
        _tgEntryOnSound,
        _tgWhisperForIos;
    [SerializeField]
    private UILabel
        _lbAppVersion,
        _lbResourceVersion,
        _lbLoginID;
    [SerializeField]
    private UITable _Offset;
    /// <summary>
    /// Both flags stay false until the first call to OnToggle or OnToggleWhisperAll. That first
    /// call is skipped, so the saved preferences are not overwritten by the master toggles.
    /// </summary>
    private bool isFirst, isFirstsub;
#endregion
    void Awake ()
    {
    }
    /// <summary>
    /// Init runs on the first frame, then the coroutine yields once and ends.
    /// </summary>
    IEnumerator Start()
    {
        Init();
        yield return null;
    }
    /// <summary>
    /// 세팅팝업 초기화.
    /// </summary>
    public void Init()
    {
        _lbAppVersion.text = CurrentApplicationVersion.version;
        _lbResourceVersion.text = string.Format("{0}/{1}", PrefsApplicationData.GetResourcesVersion(), PrefsApplicationData.GetUpdateMetaDataVersion());

        if (Account.IsLogin())
        {
            string id = Account.Get.AccountName;
            // The account name is masked from the third character, so "abcdef" becomes "ab**ef".
            // For names shorter than four characters Remove throws, the exception is swallowed,
            // and the name is shown unmasked.
            try
            {
                id = id.Remove(2, 2);
                id = id.Insert(2, "**");
            }
            catch
            {
                ;
            }
            _lbLoginID.text = id;
            _btnLoginNout.GetComponentInChildren<UILabel>().text = Localization.Get("logout");
        }
        else
        {
            _lbLoginID.text = Localization.Get("need_login");
            _btnLoginNout.GetComponentInChildren<UILabel>().text = Localization.Get("login");
        }

        // The push array must list letter, trade and event at indexes 0, 1 and 2 in the inspector.
        // An array with fewer elements throws here.
        _TogglePushGroup[0].Set(PrefsApplicationData.GetIsLetterAlram());
        _TogglePushGroup[1].Set(PrefsApplicationData.GetIsTradeAlram());
        _TogglePushGroup[2].Set(PrefsApplicationData.GetIsEventAlram());

        // The whisper array is read the same way: index 0 is whisper push and index 1 is
        // only-friend.
        _ToggleWhisperGroup[0].Set(PrefsApplicationData.GetIsWhisperAlram());
        _ToggleWhisperGroup[1].Set(PrefsApplicationData.GetIsWhisperOnlyFriend());

        _ToggleQulityLow.Set(PrefsApplicationData.GetIsQualityLow());
        _ToggleAutoGuildChat.Set(PrefsApplicationData.GetIsAutoGuildChat());
        _ToggleGuildChatAlram.Set(PrefsApplicationData.GetIsGuildChatPush());
        _tgEntryOnSound.Set(PrefsApplicationData.GetIsEntryOnSound());
        // Re-lays out the table after the labels and toggles have changed.
        _Offset.Reposition();
    }

    /// <summary>
    /// 토글
    /// </summary>
    /// <param name="toggle">Toggle.</param>
    public void OnToggle(UIToggle toggle)
    {
        // Every call after the first copies the master toggle's value to all push toggles through
        // DoPush.
        if (isFirst)
        {
            DoPush(toggle.value);
        }
        isFirst = true;
    }
    /// <summary>
    /// 푸시 
    /// </summary>
    /// <param name="toggle">Toggle.</param>
    public void OnTogglePushGroup(UIToggle toggle)
    {
        // The pref is chosen by a substring of the toggle's GameObject name, and the first
        // matching word wins. A name with none of the four words saves nothing but still
        // recomputes the master toggle.
        if (toggle.name.Contains("Letter"))
        {
            PrefsApplicationData.SetIsLetterAlram(toggle.value);
        }
        else if (toggle.name.Contains("Trade"))
        {
            PrefsApplicationData.SetIsTradeAlram(toggle.value);
        }
        else if (toggle.name.Contains("Event"))
        {
            PrefsApplicationData.SetIsEventAlram(toggle.value);
        }
        else if (toggle.name.Contains("Friend"))
        {
            PrefsApplicationData.SetIsFriendAlram(toggle.value);
        }
        CheckAllToggleGroup();
    }
    /// <summary>
    /// 푸시 모두 선택.
    /// </summary>
    private void CheckAllToggleGroup()
    {
        // The master goes off only when every push toggle is off, and on when at least one is on.
        // For example, [on, off, off] gives on. An empty array counts as all off (0 == 0), so the
        // master goes off.
        if ((_TogglePushGroup.Where(t => { return !t.value; }).Count()) ==
            (_TogglePushGroup.Count()))
        {
            // Both Set and value are assigned, so the displayed state and the value agree.
            _allToggle.Set(false);
            _allToggle.value = false;
        }
        else if (_TogglePushGroup.Where(t => { return t.value; }).Count() > 0)
        {
            _allToggle.Set(true);
            _allToggle.value = true;
        }
    }

    /// <summary>
    /// 위스퍼 모두 선택.
    /// </summary>
    private void CheckAllWhisperGroup()
    {
        // Same rule as the push master: off only when every whisper toggle is off, otherwise on.
        if ((_ToggleWhisperGroup.Where(t => { return !t.value; }).Count()) ==
            (_ToggleWhisperGroup.Count()))
        {
            _ToggleWisperALL.Set(false);
            _ToggleWisperALL.value = false;
        }
        else if (_ToggleWhisperGroup.Where(t => { return t.value; }).Count() > 0)
        {
            _ToggleWisperALL.Set(true);
            _ToggleWisperALL.value = true;
        }
    }
    /// <summary>
    /// 푸시설정.
    /// </summary>
    /// <param name="ischeked">If set to <c>true</c> isCheck.</param>
    private void DoPush(bool ischeked)
    {
        // Each toggle is set and then passed straight to OnTogglePushGroup. That saves its pref
        // and recomputes the master once per element.
        foreach (UIToggle toggle in _TogglePushGroup)
        {
            toggle.Set(ischeked);
            toggle.value = ischeked;
            OnTogglePushGroup(toggle);
        }
    }
    /// <summary>
    /// 위스퍼.
    /// </summary>
    /// <param name="toggle">Toggle.</param>
    public void OnToggleWhisperGroup(UIToggle toggle)
    {
        // Only the exact names "tgWhisperPush" and "tgOnlyFriend" save a pref. Any other name only
        // recomputes the master.
        if (toggle.name.CompareTo("tgWhisperPush") == 0)
        {
            PrefsApplicationData.SetIsWhisperAlram(toggle.value);
        }
        else if (toggle.name.CompareTo("tgOnlyFriend") == 0)
        {
            PrefsApplicationData.SetIsWhisperOnlyFriend(toggle.value);
        }
        CheckAllWhisperGroup();
    }
    /// <summary>
    /// 위스퍼.
    /// </summary>
    /// <param name="ischeked">If set to <c>true</c> isCheck.</param>
    public void DoWhisper(bool ischeked)
    {
        // Same fan-out as DoPush, applied to the whisper group through OnToggleWhisperGroup.
        foreach (UIToggle toggle in _ToggleWhisperGroup)
        {
            toggle.Set(ischeked);
            toggle.value = ischeked;
            OnToggleWhisperGroup(toggle);
        }
    }
    /// <summary>
    /// 속삭이기 
    /// </summary>
    /// <param name="toggle">Toggle.</param>
    public void OnToggleWhisperAll(UIToggle toggle)
    {
        // Skips the first call, as OnToggle does, so the master's first event keeps the saved
        // whisper preferences.
        if (isFirstsub)
        {
            DoWhisper(toggle.value);
        }
        isFirstsub = true;
    }

    public void OnToyTermsSetting()
    {
        // Opens the MSDK push settings. The result is only logged, in OnPushSetResult.
        MSDKGateWay.Instance.PushSetting(OnPushSetResult);
    }

    public void OnClickiOSPushSetting()
    {
        // Same gateway call as OnToyTermsSetting.
        MSDKGateWay.Instance.PushSetting(OnPushSetResult);
    }

    public void OnPushSetResult(object sender, MSDKResult result)
    {
        // The error code is logged only in debug builds; it has no other effect.
        if (UnityEngine.Debug.isDebugBuild)
        {
            UnityEngine.Debug.Log("OnPushResult" + result.ErrorCode);
        }
    }

    /// <summary>
    /// 자동 접속 길드 채팅
    /// </summary>
    /// <param name="toggle"></param>
    public void OnClickAutoGuildChat(UIToggle toggle)
    {
        PrefsApplicationData.SetIsAutoGuildChat(toggle.value);
    }
    /// <summary>
    /// 길드채팅 채팅알림
    /// </summary>
    /// <param name="toggle"></param>
    public void OnClickGuildChatPush(UIToggle toggle)
    {
        // The event name ends in bool.ToString(), so it is "ON_SETTING_GUILD_CHAT_True" or
        // "ON_SETTING_GUILD_CHAT_False".
        AnalyticsBox.ClickAnalytics("ON_SETTING_GUILD_CHAT_" + toggle.value.ToString());
        PrefsApplicationData.SetIsGuildChatAlram(toggle.value);
    }

    public void OnClickWhisperForIOS(UIToggle toggle)
    {
        // Writes the same whisper pref as the whisper group's tgWhisperPush toggle.
        PrefsApplicationData.SetIsWhisperAlram(toggle.value);
    }


    public void OnClickQulityLow(UIToggle toggle)
    {
        PrefsApplicationData.SetIsQualityLow(toggle.value);
        // The alert is shown on every change, whether the toggle was switched on or off.
        CAlret.CreateAlretDefalut(Localization.Get("qulity_set_low_tip"), Localization.Get("qulity_set_low"));
    }

    /// <summary>
    /// 입장시 효과음 Click
    /// </summary>
    /// <param name="toggle"></param>
    public void OnClickEntryOnSound(UIToggle toggle)
    {
        // The analytics suffix follows the same "True"/"False" pattern as the guild chat event.
        AnalyticsBox.ClickAnalytics("ON_SETTING_ENTRY_SOUND_" + toggle.value.ToString());
        PrefsApplicationData.SetIsEntryOnSound(toggle.value);
    }

    public void OnClickCyletixTerms()
    {
        MSDKGateWay.Instance.OpenWeb(Localization.Get("cyletix_mobile_terms"), Context.Instance.URL_CYLETIX_MOBILE_TERMS, null);
    }

    public void OnClickSecurityInit()
    {
        Account account = Account.Get;
        StringBuilder sbParams = new StringBuilder();
        // The token, NPID and CyletixSN are joined with commas into a single access_token value.
        sbParams.AppendFormat("access_token={0},{1},{2}", account.AccessToken, account.NPID, account.CyletixSN);
        // A selected character is required for its cid. Without one, an alert is shown and no page
        // is opened.
        GameCharacter c = CharacterManager.Instance.SeletedCharacter;
        if (c != null)
        {
            sbParams.AppendFormat("&cid={0}", c.CIDSTR);
            MSDKGateWay.Instance.OpenWeb(Localization.Get("security_code_reset"), Context.Instance.URL_SECURITY_INIT, sbParams.ToString());
            
            if (Debug.isDebugBuild)
            {
                // Only the escaped base URL is logged, never the parameters that carry the token.
                Debug.Log("URL : " + WWW.EscapeURL(Context.Instance.URL_SECURITY_INIT));
            }
        }
        else
        {
            CAlret.CreateAlretDefalut(Localization.Get("not_character_login"), string.Empty);
        }
    }

    public void OnClickInputCupon()
    {
        Account account = Account.Get;
        
        StringBuilder sbParams = new StringBuilder();
        // Builds the same access_token and cid parameters as OnClickSecurityInit, but for the
        // coupon URL.
        sbParams.AppendFormat("access_token={0},{1},{2}", account.AccessToken, account.NPID, account.CyletixSN);
        GameCharacter c = CharacterManager.Instance.SeletedCharacter;
        if (c != null)
        {
            sbParams.AppendFormat("&cid={0}", c.CIDSTR);
            MSDKGateWay.Instance.OpenWeb(Localization.Get("input_cupon"), Context.Instance.URL_IPT_COUPON, sbParams.ToString());

            if (Debug.isDebugBuild)
            {
                Debug.Log("URL : " + WWW.EscapeURL(Context.Instance.URL_IPT_COUPON));
            }
        }
        else
        {
            CAlret.CreateAlretDefalut(Localization.Get("not_character_login"), string.Empty);
        }
    }

    public void OnClickFAQ()
    {
        MSDKGateWay.Instance.OpenWeb(Localization.Get("FAQ"), Context.Instance.URL_WEB_FAQ, null);
    }

    public void OnClickCustomCenter()
    {
        MSDKGateWay.Instance.OpenWeb(Localization.Get("customer_center"), Context.Instance.URL_CUSTOMER_CENTER, null);
    }

    public void OnClickGameTerms()
    {
        MSDKGateWay.Instance.OpenWeb(Localization.Get("game_terms"), Context.Instance.URL_GAME_TERMS, null);
    }

    public void OnClcikEvaluation()
    {
        // Opens the market URL directly through Unity, not through the gateway.
        Application.OpenURL(Context.Instance.MarketURL);
    }

    /// <summary>
    /// Called only from the gateway logout callback. It clears the account, resets the labels and
    /// character selection, and drops the cached LOGIN data. It then hides the toast shown by
    /// OnLogout and sends the side menu back to Main.
    /// </summary>
    private void DoLogout()
    {
        Account.Clear();
        _lbLoginID.text = Localization.Get("need_login");
        _btnLoginNout.GetComponentInChildren<UILabel>().text = Localization.Get("login");

        CharacterManager.Instance.UnSeletedCharaacter();
        DataStructs.Remove(RequestTag.LOGIN);

        _Offset.Reposition();

        LoadingToast.Hide();

        // Assumes the SideMenu window exists and that its parent carries a SideMenu component;
        // otherwise this throws.
        CWindow window = CWindow.Get(UIDS.SideMenu);
        SideMenu sideMenu = window.gameObject.transform.parent.GetComponent<SideMenu>();
        sideMenu.Set1DepthGoBack(UIDS.Main, true);
    }
    /// <summary>
    /// 전역 게이트웨이.
    /// </summary>
    private MSDKGateWay _GateWay
    {
        get
        {
            // Reads the singleton on every access; no reference is kept.
            return MSDKGateWay.Instance;
        }
    }

    public void OnClickLoginOut()
    {
        if (Account.IsLogin())
        {
            // StartCoroutine runs DoLogoutAPI up to its first yield right away. The request
            // therefore reads the account credentials before OnLogout can lead to Account.Clear.
            StartCoroutine(DoLogoutAPI());

            OnLogout();
        }
        else
        {
            // When not logged in, the button shows the login alert instead.
            DoLogin();
        }

        if (Debug.isDebugBuild)
        {
            Debug.Log("OnClickLoginOut()  " + Account.IsLogin());
        }
    }

    public void DoLogin()
    {
        LoginAlret.OnShowLoginAlret();
    }

    /// <summary>
    /// 로그아웃 처리.
    /// </summary>
    public void OnLogout()
    {
        LoadingToast.ShowOnCollider();

        // Error code 0 and auth-crash codes both count as logged out. Any other code shows an
        // error alert, hides the toast and keeps the account logged in.
        _GateWay.Logout((sender, result) =>
        {
            if (result.ErrorCode == 0)
            {
                DoLogout();
            }
            else if (_GateWay.IsAuthCrashError(result.ErrorCode))
            {
                if (Debug.isDebugBuild)
                {
                    Toast.Show(1.2f, result.ErrorMessge + ":" + result.ErrorCode);
                }
                DoLogout();
            }
            else
            {
                CAlret
                    .CreateAlret(PrefabTypes.Alret_OneButton, null)
                    .SetMessage(Localization.Get("err_logout_fail"))
                    .SetTitle(string.Format("{0} ( CODE {1})", Localization.Get("Error"), result.ErrorCode))
                    .SetSubMessage(result.ErrorMessge)
                    .GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);
                LoadingToast.Hide();
            }
        });
    }
    /// <summary>
    /// 로그아웃 API.
    /// </summary>
    /// <returns></returns>
    private IEnumerator DoLogoutAPI()
    {
        Account account = Account.Get;
        // OnResponse handles the result. Caching is disabled and the request is tagged, so
        // DoResponse can tell which call answered.
        HTTPRequest request = new HTTPRequest(new System.Uri(Context.Instance.URL_LOGOUT_API), HTTPMethods.Post, OnResponse);
        request.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
        request.Tag = RequestTag.LOGOUT_API;
        request.DisableCache = true;
        // The credentials are sent as one comma-joined access_token form field, in the same format
        // as the web-page parameters.
        request.AddField("access_token", string.Format("{0},{1},{2}", account.AccessToken, account.NPID, account.CyletixSN));

        request.Send();

        // The coroutine then waits on the request as an enumerator until it completes.
        yield return StartCoroutine(request);
    }
    /// <summary>
    /// 서버 응답.
    /// </summary>
    /// <param name="req"></param>
    /// <param name="res"></param>
    private void OnResponse(HTTPRequest req, HTTPResponse res)
    {
        // Only Finished, Error and TimedOut are handled. Any other state is ignored without an
        // alert.
        switch (req.State)
        {
            case HTTPRequestStates.Finished:

                // A finished request with an unsuccessful response shows the same system error as
                // a transport error.
                if (res.IsSuccess)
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
    }

    private void DoResponse(RequestTag tag, HTTPResponse res)
    {
        string rawData = res.DataAsText;
        JSONNode node = JSONNode.Parse(rawData);
        // The body must be JSON with ErrorCode and ErrorMessage fields. A non-OK code, or an
        // unlisted tag, is ignored without an alert.
        int errCode = node["ErrorCode"].AsInt;
        string errMsg = node["ErrorMessage"].Value;

        if (errCode == HTTPHelper.ERR_CODE_OK)
        {
            switch (tag)
            {
                case RequestTag.LOGOUT_API:

                    if (Debug.isDebugBuild)
                    {
                        Debug.Log("Setting LOGOUT_API Response" + rawData);
                    }
                    break;
            }
        }
    }
#endregion
}

/// <summary>
/// Each button sets the Context state and reloads the "SInitialization" scene by name, so
/// initialization runs again with the chosen state.
/// </summary>
public class SettingServer : MonoBehaviour
{
#region Callback
    public void OnClickStaege()
    {
        Context.Instance._CurrentState = Context.States.STAGE;
        Application.LoadLevel("SInitialization");
    }
    public void OnClickLive()
    {
        Context.Instance._CurrentState = Context.States.LIVE;
        Application.LoadLevel("SInitialization");
    }
    public void OnClickLiveTest()
    {
        Context.Instance._CurrentState = Context.States.LIVE_TEST;
        Application.LoadLevel("SInitialization");
    }
#endregion
    void Awake()
    {
        
    }

    void Start()
    {

    }
}
