/*
 * Runs the sign-in popup: it checks the typed ID and password, signs in through the MSDK gateway,
 * stores the returned account, then chains HTTP calls until character data arrives. OnLogin hands
 * success to OnGetUserInfo. That saves the Account and starts CheckBlcok. Its reply, like every
 * request here, goes through OnResponse to DoResponse, which switches on the request tag. A passed
 * block check starts DoLoginAPI and DoGetCharacterInfomation; the LOGIN reply loads the character
 * and closes the window. Each failure step hides the loading toast, clears Account and resets
 * isLoging, and some also show an alert.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BestHTTP;

using Heroes;
using MSDK;
using SimpleJSON;

public class LoginAlret : MonoBehaviour
{
    [SerializeField]
    UIInput _iptID;
    [SerializeField]
    UIInput _iptPassWord;
    [SerializeField]
    UIToggle _toggleSaveID;
    [SerializeField]
    UIButton _btnClose;
    [SerializeField]
    UISprite _spOveray;

    [SerializeField]
    CWindow _Window;
    /// <summary>
    /// Set once the credential request is sent; OnClickLogin returns at once while it is true, so a
    /// second tap cannot start a parallel sign-in. It is cleared on the failure paths and when the
    /// LOGIN character reply succeeds.
    /// </summary>
    bool isLoging;

    /// <summary>
    /// Reads the singleton on each access instead of caching it in a field.
    /// </summary>
    MSDKGateWay _GateWay
    {
        get { return MSDKGateWay.Instance; }
    }

    /// <summary>
    /// Sets pan-style soft keyboard adjustment before any check, so it applies even when already
    /// logged in. Only with no logged-in account does it create the Login window, animate it in and
    /// hide the side menu.
    /// </summary>
    public static void OnShowLoginAlret()
    {
        AndroidKeyboard.AdditionalOptions.
            softInputMode = AndroidKeyboard.InputAdjustType.SOFT_INPUT_ADJUST_PAN;

        if (!Account.IsLogin())
        {
            CWindow wd = CWindow.CreateWindow(SceneManager.Instance._UIContainer, UIDS.Login);
            wd.OnShowAnimateMove(true, Vector3.zero, 10);

            // The SideMenu component sits on the parent of the window registered as UIDS.SideMenu;
            // HideCalledByLogin is set before OnClickHide so the menu can tell this hide apart.
            SideMenu menu = CWindow.Get(UIDS.SideMenu).transform.parent.GetComponent<SideMenu>();
            menu.HideCalledByLogin = true;
            menu.OnClickHide();
        }
    }

    void Awake()
    {
        _iptID.defaultText = Localization.Get("idnemail");
        _iptPassWord.defaultText = Localization.Get("input_password");
    }

    /// <summary>
    /// Claims the back key on both calls. With false it springs the close button to y 380 and
    /// restores the saved-ID toggle and name; with true it fades the overlay to alpha 0.3 over 0.2
    /// seconds.
    /// </summary>
    public void OnShowNotify(bool animationFinised)
    {
        MainTitle.SetStealGobackEvent(true);

        if (animationFinised)
        {
            TweenAlpha.Begin(_spOveray.gameObject, 0.2f, 0.3f);
        }
        else
        {
            SpringPosition.Begin(_btnClose.gameObject, new Vector3(0, 380, 0), 20);
            _toggleSaveID.Set(PrefsUserData.IsSaveAccountName());
            string name = PrefsUserData.GetSaveAccountName();
            // An empty stored name leaves the input as it is rather than blanking it.
            if (!string.IsNullOrEmpty(name))
            {
                _iptID.value = name;
            }
        }
    }

    /// <summary>
    /// Unchecking also wipes the stored name; checking stores nothing, since the name is written
    /// only in OnClickLogin.
    /// </summary>
    public void OnClickSaveAcoountNameChecked(bool val)
    {
        PrefsUserData.IsSetSaveAccountName(val);
        if (!val)
        {
            PrefsUserData.SetSaveAccountName(string.Empty);
        }
    }

    void Update()
    {
        // Back closes the popup only while this window holds the back event, is showing, and no
        // alert or loading toast is up; GetKeyUp fires once per release, so one press closes once.
        if (MainTitle.IsStealGobackEvent()
            && _Window.IsShowing
            && !CAlret.Current
            && !LoadingToast.IsShowing
            && Input.GetKeyUp(MainTitle.BACK_KEY))
        {
            OnClickClose();
        }
    }

    /// <summary>
    /// With true the popup object is destroyed at once; with false only the back-key claim is
    /// released. OnDestroy releases it as well, so a destroy from another path also gives the key
    /// back.
    /// </summary>
    public void OnHideNotify(bool ani)
    {
        if (ani)
        {
            NGUITools.DestroyImmediate(gameObject);
        }
        else
        {
            MainTitle.SetStealGobackEvent(false);
        }
    }

    public void OnDestroy()
    {
        MainTitle.SetStealGobackEvent(false);
    }

    public void OnClickClose()
    {
        // Springs the close button to y 250 (380 when shown) and clears the overlay instantly
        // instead of fading it, then starts the hide animation of the Login window.
        SpringPosition.Begin(_btnClose.gameObject, new Vector3(0, 250, 0), 10);
        _spOveray.alpha = 0;
        CWindow.Get(UIDS.Login).OnHideAnimateMove(true, 10);

    }

    public void OnClickLgoinForNaver()
    {
        // Passes the same OnLogin callback as the ID/password path, so the user-info, block-check
        // and character steps that follow are the same.
        _GateWay.Login(AccountType.NaverChanneling, OnLogin);
    }

    public void OnClickLogin()
    {
        if (isLoging)
        {
            return;
        }

        string id = _iptID.value;
        if (string.IsNullOrEmpty(id))
        {
            CAlret.CreateAlret(PrefabTypes.Alret_OneButton)
                .SetMessage(Localization.Get("ask_inputid"))
                .SetTitle(Localization.Get("Error"))
                    .GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);
            return;
        }

        string pass = _iptPassWord.value;
        if (string.IsNullOrEmpty(pass))
        {
            CAlret.CreateAlret(PrefabTypes.Alret_OneButton)
                .SetMessage(Localization.Get("ask_inputpass"))
                .SetTitle(Localization.Get("Error"))
                    .GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);
            return;
        }

        // The ID is stored when the toggle is on, before the gateway has accepted the credentials.
        if (_toggleSaveID.value)
        {
            PrefsUserData.SetSaveAccountName(id);
        }

        // The collider-backed loading toast stays up until a success or failure branch hides it.
        LoadingToast.ShowOnCollider();

        _GateWay.LoginCyletixInternal(id, pass, OnLogin);
        isLoging = true;
    }

    /// <summary>
    /// Branches on the gateway code. 0 continues to OnGetUserInfo. A code IsAuthCrashError accepts
    /// shows the expiration toast. Any other code shows the gateway's message in an alert. Both
    /// failure branches clear Account and reset isLoging.
    /// </summary>
    public void OnLogin(object sender, MSDKResult result)
    {
        if (result.ErrorCode == 0) // 로그인 성공하면 유저정보 키값 가져온다.
        {
            OnGetUserInfo();
        }
        else if (_GateWay.IsAuthCrashError(result.ErrorCode))
        {
            isLoging = false;
            LoadingToast.Hide();

            if (Debug.isDebugBuild)
            {
                // Debug builds append the code on a second line, e.g. the expiration text, then a
                // newline and "(code)".
                Toast.Show(1.2f,
                    string.Format("{0}\n({1})",
                        Localization.Get("login_expiration"),
                        result.ErrorCode));
            }
            else
            {
                Toast.Show(1.2f,
                    Localization.Get("login_expiration"));
            }

            Account.Clear();

            if (Debug.isDebugBuild)
            {
                Debug.Log("->>> " + result.ErrorCode);
            }
        }
        else
        {
            isLoging = false;
            LoadingToast.Hide();
            Account.Clear();

            if (Debug.isDebugBuild)
            {
                Debug.Log(result.ErrorCode);
                Toast.Show(1.2f, "토이 에러 " + result.ErrorCode);
            }

            // For this one code the alert is skipped, but the account and loading state are still
            // cleared above.
            if (result.ErrorCode != 32003)
            {

                CAlret.CreateAlret(PrefabTypes.Alret_OneButton).
                    SetMessage(result.ErrorMessge).
                    SetTitle(Localization.Get("Error")).
                        GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);

            }
        }
    }



    /// <summary>
    /// Reads npToken and npsn from the result root and CyletixSN from its nested nkUserInfo object,
    /// then saves them with the typed ID, which becomes an empty string when the input value is
    /// null.
    /// </summary>
    public void OnGetUserInfo()
    {
        _GateWay.GetUserInfo((sender, result) =>
        {
            if (result.ErrorCode == 0)
            {
                string npToken = (string)result.ResultJson["npToken"];
                string npsn = (string)result.ResultJson["npsn"];

                JSONNode userInfo = result.ResultJson["nkUserInfo"];
                string cyletixSN = (string)userInfo["CyletixSN"];

                if (Debug.isDebugBuild)
                {
                    Debug.Log("OnGetUserInfo Success ->>>>");
                }

                Account.Save(new Account(
                    npToken,
                        npsn,
                        cyletixSN,
                _iptID.value == null ? string.Empty : _iptID.value));

                // Account.Save must come first, because CheckBlcok builds its access_token from
                // Account.Get.
                StartCoroutine(CheckBlcok());
            }
            else if (_GateWay.IsAuthCrashError(result.ErrorCode))
            {
                Account.Clear();
                isLoging = false;
                LoadingToast.Hide();

                if (Debug.isDebugBuild)
                {
                    Debug.Log("->>>" + result.ErrorCode);
                }

            }
            else
            {
                isLoging = false;
                LoadingToast.Hide();
                Account.Clear();

                if (Debug.isDebugBuild)
                {
                    Debug.Log("->>>" + result.ErrorCode);
                    Toast.Show(1.2f, "토이 에러 " + result.ErrorCode);
                }

                // Unlike OnLogin, this generic failure alert has no error code that skips it.
                CAlret.CreateAlret(PrefabTypes.Alret_OneButton).
                    SetMessage(result.ErrorMessge).
                    SetTitle(Localization.Get("Error")).
                        GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);
            }
        });
    }

    /// <summary>
    /// The reply is handled only by OnResponse under the CHECK_BLOCK tag; yielding on the request
    /// as a nested coroutine just keeps this coroutine alive until the request is done.
    /// </summary>
    IEnumerator CheckBlcok()
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("Call CheckBlcok->>");
        }


        Account account = Account.Get;

        HTTPRequest request = new HTTPRequest(
            new Uri(Context.Instance.URL_CEHCK_BLOCK), HTTPMethods.Post,
                OnResponse);
        request.DisableCache = true;
        // The tag is cast back to RequestTag in OnResponse and picks the case in DoResponse.
        request.Tag = RequestTag.CHECK_BLOCK;

        request.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
        // The server reads one comma-joined field in the order token, NP ID, CyletixSN; the same
        // format is sent by every request in this class, so changing it here alone splits the
        // session.
        request.AddField("access_token", string.Format("{0},{1},{2}",
            account.AccessToken, account.NPID, account.CyletixSN));

        if (Debug.isDebugBuild)
        {
            Debug.Log("URL : " + request.Uri);
        }

        request.Send();

        yield return StartCoroutine(request);
    }


    IEnumerator DoLogoutAPI()
    {
        Account account = Account.Get;

        HTTPRequest request = new HTTPRequest(
            new Uri(Context.Instance.URL_LOGOUT_API), HTTPMethods.Post,
                OnResponse);
        request.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
        request.Tag = RequestTag.LOGOUT_API;
        request.DisableCache = true;
        request.AddField("access_token", string.Format("{0},{1},{2}",
            account.AccessToken, account.NPID, account.CyletixSN));
        request.Send();

        yield return StartCoroutine(request);
    }

    IEnumerator DoGetCharacterInfomation()
    {
        // The toast is shown before the login check; when the request is sent, the LOGIN success
        // case hides it.
        LoadingToast.ShowOnCollider();

        if (Account.IsLogin())
        {
            Account account = Account.Get;

            HTTPRequest request = new HTTPRequest(
                new Uri(Context.Instance.URL_BASE), HTTPMethods.Post,
                    OnResponse);
            request.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
            // Tagged LOGIN, so its reply takes the LOGIN branch of DoResponse that loads the
            // character and closes the popup.
            request.Tag = RequestTag.LOGIN;
            request.DisableCache = true;
            request.AddField("access_token", string.Format("{0},{1},{2}",
                account.AccessToken, account.NPID, account.CyletixSN));
            request.Send();

            yield return StartCoroutine(request);
        }
        else
        {
            Debug.LogWarning("LoginALret : Do not LOGIN? DoGetCharacterInfomation");
        }

        yield return null;
    }

    /// <summary>
    /// Runs alongside the character request once the block check passes. Its success case in
    /// DoResponse does nothing, but an error reply still takes the generic failure path and clears
    /// the account.
    /// </summary>
    IEnumerator DoLoginAPI()
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("Call DoLoginAPI->>");
        }

        Account account = Account.Get;

        HTTPRequest request = new HTTPRequest(
            new Uri(Context.Instance.URL_LOGIN_API), HTTPMethods.Post,
                OnResponse);
        request.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
        request.Tag = RequestTag.LOGIN_API;
        request.DisableCache = true;
        request.AddField("access_token", string.Format("{0},{1},{2}",
            account.AccessToken, account.NPID, account.CyletixSN));
        request.Send();

        yield return StartCoroutine(request);
    }

    /// <summary>
    /// Request states not listed in the switch also fall through to the cleanup at the end, just
    /// without an alert.
    /// </summary>
    void OnResponse(HTTPRequest req, HTTPResponse res)
    {
        switch (req.State)
        {
            case HTTPRequestStates.Finished:
                if (res.IsSuccess)
                {
                    // Only a finished, successful HTTP reply reaches the game-level ErrorCode
                    // check; HTTP errors, transport errors and timeouts show an alert and end the
                    // sign-in below.
                    DoResponse((RequestTag)req.Tag, res);
                    return;
                }
                // A finished request with a non-success HTTP status gets the same system-error
                // alert as a transport error.
                CAlret.CreateAlretSystemError(string.Empty);
                break;
            case HTTPRequestStates.Error:
                CAlret.CreateAlretSystemError(string.Empty);
                break;
            case HTTPRequestStates.TimedOut:
                CAlret.CreateAlretNetowrkNotGood(req.Uri.ToString(), null, string.Empty);
                break;
        }
        LoadingToast.Hide();
        Account.Clear();
        isLoging = false;
    }

    private void DoResponse(RequestTag tag, HTTPResponse res)
    {
        string dataAsText = res.DataAsText;
        JSONNode json = JSONNode.Parse(dataAsText);

        if (Debug.isDebugBuild)
        {
            Debug.Log("Response Loginalret->>" + dataAsText);
        }

        // The game-level ErrorCode in the JSON body decides success, separately from the HTTP
        // status already checked in OnResponse.
        int resCode = json["ErrorCode"].AsInt;
        string msg = json["ErrorMessage"].Value;

        if (resCode == HTTPHelper.ERR_CODE_OK)
        {
            switch (tag)
            {
                // Stores the parsed character, starts push registration, then refreshes the main
                // menu. The settings screen is re-initialized if open. The popup closes, and the
                // chat socket is reconnected for the new account.
                case RequestTag.LOGIN:
                    DataStructs.Add(GameCharacter.Parsing(json), RequestTag.LOGIN);

                    MSDKGateWay.Instance.InitPushNotification(
                        PushNotificationRecevier.Instance,
                        Context.Instance.PushSenderID);

                    CWindow window = CWindow.Get(UIDS.Main);
                    MainMenu menu = window.GetComponentInParent<MainMenu>();
                    StartCoroutine(menu.Reflash());

                    window = CWindow.Get(UIDS.Setting);
                    // The settings window may not exist, so it is only re-initialized when
                    // CWindow.Get finds it.
                    if (window != null)
                    {
                        Setting setting = window.transform.parent.GetComponent<Setting>();
                        setting.Init();
                    }

                    OnClickClose();
                    isLoging = false;

                    // The old connection is cleared before InitSocket, so the chat opens a fresh
                    // socket under the newly saved account.
                    TalkChatManager.Instance.ClearConnection();
                    TalkChatManager.Instance.InitSocket();

                    LoadingToast.Hide();

                    break;
                case RequestTag.LOGIN_API:
                    break;
                // A passed block check clears IsBlock and starts the login API and character
                // requests at the same time; neither waits for the other.
                case RequestTag.CHECK_BLOCK:
                    StartCoroutine(DoLoginAPI());
                    CharacterManager.Instance.IsBlock = false;
                    StartCoroutine(DoGetCharacterInfomation());
                     break;
            }
        }
        else
        {
            // A blocked account sets IsBlock and is forced out, then continues into the generic
            // failure handling below like any other error.
            if (tag == RequestTag.CHECK_BLOCK)
            {
                CharacterManager.Instance.IsBlock = true;
                DoCompulsionLogout();

            }

            // A failed character request while an account is still stored also forces a gateway
            // logout.
            if (tag == RequestTag.LOGIN && Account.IsLogin())
            {
                DoCompulsionLogout();
            }
            LoadingToast.Hide();
            CAlret.CreateAlretSystemError(msg);
            Account.Clear();
            isLoging = false;
        }
    }

    /// <summary>
    /// Clears the stored account before asking the gateway to log out. Success or an auth-crash
    /// code closes the popup; any other result quits the application.
    /// </summary>
    void DoCompulsionLogout()
    {
        Account.Clear();
        _GateWay.
            Logout((sender, result) =>
            {
                if (result.ErrorCode == 0)
                {
                    OnClickClose();

                }
                else if (_GateWay.IsAuthCrashError(result.ErrorCode))
                {
                    OnClickClose();

                    if (Debug.isDebugBuild)
                    {
                        Toast.Show(1.2f, result.ErrorMessge + ":"
                            + result.ErrorCode);
                    }
                }
                else
                {
                    Application.Quit();
                }
            });
    }
}
