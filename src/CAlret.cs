/*
 * Builds modal alerts from prefabs. The static factories create an alert under the UI container or
 * a given parent and store it in Current. They return it so callers can chain setters for message,
 * title, listener and post data, then show it through its CWindow. A positive click, a negative
 * click or the back key reports true or false to the listener and destroys the alert. The post
 * setters attach one extra value and set IsPost so a listener can read it from the alert.
 */
using UnityEngine;
using BestHTTP;
using SimpleJSON;

public class CAlret : MonoBehaviour
{
    public static bool IsShow = false;

    [SerializeField]
    UILabel _lbMessage;
    [SerializeField]
    UILabel _lbTitle;
    [SerializeField]
    UILabel _lbSubMessage;

    [SerializeField]
    UILabel _lbPositve;
    [SerializeField]
    UILabel _lbNegetive;

    /// <summary>
    /// Holds the most recently created alert; only that alert answers the back key in Update.
    /// </summary>
    public static CAlret Current { get; protected set; }
    public bool IsPost { get; private set; }
    public JSONNode PostJsonNode { get; protected set; }
    public string PostString { get; protected set; }
    public bool PostBool { get; protected set; }
    /// <summary>
    /// IsPost turns true when any Post setter is called and is never cleared on the same alert.
    /// </summary>
    public int PostInt { get; protected set; }

    protected UIEventListener.BoolDelegate EventListener { get; set; }
    /// <summary>
    /// In debug builds with a non-empty url, the url is also shown as a toast and logged. The tag
    /// is appended directly after the localized check_network text, with no separator.
    /// </summary>
    public static void CreateAlretNetowrkNotGood(string url, UIEventListener.BoolDelegate listener = null, string tag = "")
    {
        if(Debug.isDebugBuild && !string.IsNullOrEmpty(url))
        {
            Toast.Show(1.5f, "Error####TimeOut=>>" + url);
            Debug.Log("Error####TimeOut=>>" + url);
        }	

        if (listener != null)
        {
            CreateAlret(PrefabTypes.Alret_OneButton).SetMessage(Localization.Get("check_network") + tag).SetTitle(Localization.Get("Error")).SetEventListener(listener).GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);
        }
        else
        {
            CreateAlret(PrefabTypes.Alret_OneButton).SetMessage(Localization.Get("check_network") + tag).SetTitle(Localization.Get("Error")).GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);
        }
    }

    /// <summary>
    /// The message is used as a localization key, and the raw text is shown when the lookup comes
    /// back empty. An empty message falls back to the system_error key.
    /// </summary>
    public static void CreateAlretSystemError(string message = "", UIEventListener.BoolDelegate listener = null)
    {
        string msg = string.Empty;

        if(Debug.isDebugBuild)
        {
            Debug.Log("Error####CreateAlretSystemError=>>" + message);
        }
        
        if(string.IsNullOrEmpty(message))
        {
            msg = Localization.Get("system_error");
        }
        else
        {
            msg = Localization.Get(message);

            if(string.IsNullOrEmpty(msg) || msg.Length <= 0)
            {
                msg = message;
            }
        }

        if (listener != null)
        {
            CreateAlret(PrefabTypes.Alret_OneButton).SetMessage(msg).SetTitle(Localization.Get("Error")).SetEventListener(listener).GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);
        }
        else
        {
            // With no listener, some keys act before the alert is built. The server-inspection
            // keys quit the application. The session keys clear the account, deselect the
            // character and drop cached login data, then reload the main menu if it is open, or
            // quit otherwise. In every case the alert is still created.
            if(message.CompareTo("err_game_server_is_inspect") == 0 ||
                message.CompareTo("err_game_server_is_inspect_it_chat") == 0)
            {
                Application.Quit();
            }
            else if(   message.CompareTo("err_make_not_session") == 0 ||
                            message.CompareTo("err_fail_session_check") == 0)
            {
                Account.Clear();
                CharacterManager.Instance.UnSeletedCharaacter();

                DataStructs.Remove(RequestTag.LOGIN);

                CWindow mainMenuWindow = CWindow.Get(UIDS.Main);

                if(mainMenuWindow != null)
                {
                    MainMenu main = mainMenuWindow.GetComponentInParent<MainMenu>();                    
                    main.StartCoroutine(main.Reflash());
                }
                else
                {
                    Application.Quit();
                }
            }
            CreateAlret(PrefabTypes.Alret_OneButton).SetMessage(msg).SetTitle(Localization.Get("Error")).GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);
        }
    }

    public static void CreateAlretDefalut(string message, string title = "")
    {
        if (string.IsNullOrEmpty(title))
        {
            title = Localization.Get("Notice");
        }

        CreateAlret(PrefabTypes.Alret_OneButton).SetMessage(message).SetTitle(title).GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);
    }

    /// <summary>
    /// Every factory goes through here, so Current always points at the last alert made.
    /// </summary>
    public static CAlret CreateAlret(PrefabTypes alrettype, GameObject parent = null)
    {
        if (parent == null)
        {
            parent = SceneManager.Instance._UIContainer;
        }

        GameObject alretPrefap = PrefabManager.Instance.GetPrefab(alrettype);
        Current = NGUITools.AddChild(parent, alretPrefap).GetComponent<CAlret>();

        return Current;
    }

    public CAlret SetEventListener(UIEventListener.BoolDelegate listener)
    {
        EventListener = listener;
        return this;
    }

    public CAlret SetMessage(string message)
    {
        _lbMessage.text = message;
        return this;
    }
    /// <summary>
    /// If the prefab has no sub-message label, a non-empty text is appended to the main message in
    /// parentheses: "Failed" with "code 3" becomes "Failed\n(code 3)". Call it after SetMessage, or
    /// it appends to whatever text the label already held.
    /// </summary>
    public CAlret SetSubMessage(string message)
    {
        if (_lbSubMessage == null)
        {
            if (!string.IsNullOrEmpty(message))
            {
                _lbMessage.text = string.Format("{0}\n({1})", _lbMessage.text, message);
            }
        }
        else
        {
            _lbSubMessage.text = message;   
        }

        return this;
    }

    public CAlret SetTitle(string title)
    {
        _lbTitle.text = title;
        return this;
    }

    public CAlret SetPostJson(JSONNode node)
    {
        PostJsonNode = node;
        IsPost = true;
        return this;
    }

    public CAlret SetPostString(string str)
    {
        PostString = str;
        IsPost = true;
        return this;
    }

    public CAlret SetPostBool(bool isb)
    {
        PostBool = isb;
        IsPost = true;
        return this;
    }

    public CAlret SetPostInt(int n)
    {
        PostInt = n;
        IsPost = true;
        return this;
    }

    #region UnityCallback
    public void Update()
    {
        // The back key closes the newest alert as a negative answer, the same as cancel.
        if (Current == this && Input.GetKeyUp(MainTitle.BACK_KEY))
        {
            OnClickNegative();
        }
    }
   
    #endregion
    /// <summary>
    /// UILocalize is disabled first so that localization cannot overwrite the custom button text.
    /// </summary>
    public CAlret SetPositveName(string name)
    {
        _lbPositve.GetComponent<UILocalize>().enabled = false;
        _lbPositve.text = name;
        return this;
    }

    public CAlret SetNegativeName(string name)
    {
        _lbNegetive.GetComponent<UILocalize>().enabled = false;
        _lbNegetive.text = name;
        return this;
    }

    #region EventField
    /// <summary>
    /// Both click handlers hide the loading toast, report to the listener, and then destroy this
    /// alert.
    /// </summary>
    public virtual void OnClickPositive()
    {
        LoadingToast.Hide();

        if (EventListener != null)
        {
            EventListener(gameObject, true);
        }

        NGUITools.DestroyImmediate(gameObject);
    }

    public virtual void OnClickNegative()
    {
        LoadingToast.Hide();
        // Alert closed by negative command(cancel)
        if (EventListener != null)
        {
            EventListener(gameObject, false);
        }

        NGUITools.DestroyImmediate(gameObject);
    }
    #endregion
}
