/*
 * Runs a one-to-one whisper chat screen between the selected character and one named recipient.
 * Once the window has finished its show animation, it builds message bubbles from the chat
 * manager's cache and sends read receipts. While shown, new messages arrive through
 * OnReceveMessageNotifi. OnHideNotify and OnDestroy detach that callback. The screen also shrinks
 * the scroll view's clip region while the Android keyboard is open, and sends a block request over
 * HTTP whose reply ends the conversation.
 */
using UnityEngine;
using System.Collections;
using BestHTTP;
using System;
using System.Collections.Generic;

/// <summary>
/// Every bubble is a child of _Offset named with its message ticks, and the table orders children
/// by that name. _CurrentRequest holds the single block request in flight so that CloseRequest can
/// cancel it.
/// </summary>
public class Talk : MonoBehaviour
{
    [SerializeField] private UIInput _iptMessage;
    [SerializeField] private UITable _Offset;
    [SerializeField] private UIScrollView _ScrollVeiw;
    [SerializeField] private UILabel _lbMenuTitle;
    [SerializeField] private UIButton _btnMenu;
    [SerializeField] private CWindow _window;
    [SerializeField] private GameObject _btnSend;
    [SerializeField] private GameObject _bottom;
    [SerializeField] private GameObject _pfSendMessage;
    [SerializeField] private GameObject _pfGetMessage;

    private ForbiddenWordFilter _Filter;

    private TalkChatManager _TalkChatMgr;

    private GameCharacter _CurrentCharacter;
    public string _CurrentToName { get; private set; }

    /// <summary>
    /// Tracks whether the keyboard-height adjustment has already started, so LateUpdate starts
    /// StartGetHeight once per keyboard opening and not on every frame.
    /// </summary>
    private bool bKeyboardOn = false;

	private SpringPanel _springPanel;

	public HTTPRequest _CurrentRequest { get; private set; }

    /// <summary>
    /// Sorts in descending name order. Because bubbles are named by tick strings, this matches
    /// descending time order wherever the tick strings have the same number of digits.
    /// </summary>
    public static int SortByNameReverse(Transform a, Transform b) { return string.Compare(b.name, a.name); }

   /// <summary>
   /// Returns false when the recipient is the sender's own name or is blocked for this character
   /// ID, and the title is then left unchanged. Both fields are assigned before that check, even
   /// when it fails.
   /// </summary>
   public bool SetFromToCharacter(GameCharacter fromCharacter, string toname)
    {
        _CurrentCharacter = fromCharacter;
        _CurrentToName = toname;

        Blocks blocks = Blocks.Get();

		if (0 == fromCharacter.Name.CompareTo(_CurrentToName) || (blocks != null && blocks.IsBlock( fromCharacter.CID, _CurrentToName)))
		{
			return false;
		}
		
		MainTitle.SetTitleName(toname);
		return true;
    }

    private bool IsChatKeyboardFrist = true;

    /// <summary>
    /// Hides the list (alpha 0) and shows the loading toast while the cached messages are built one
    /// by one. Each bubble is awaited before the next one is built, so they are added in list
    /// order. The toast and fade are undone only by OnResponse, which runs when the table finishes
    /// repositioning. When nothing is cached, neither step happens.
    /// </summary>
    private IEnumerator InitMessage()
    {
        Friends.CurrentTab = Friends.States.TALK;
        if (_CurrentCharacter != null && _TalkChatMgr.IsCachedMessage(_CurrentCharacter.CID))
        {
            List<STalk> talks = null;
            if (_TalkChatMgr.GetTalks(_CurrentCharacter.CID, _CurrentToName, out talks))
            {
                _ScrollVeiw.panel.alpha = 0f;
                LoadingToast.Show(null);
                for (int i = 0, n = talks.Count; i < n; i++)
                {
                    STalk talk = talks[i];
                    //make chat message
                    yield return StartCoroutine(OnViewMessage(talk));
                    talk.IsLocalRead = true;
                    // A read receipt is sent only for messages the other party sent that the
                    // server does not yet know were read; our own messages and Offline/Read
                    // entries never get one.
                    if (talk.IsServerRead == false && talk.Target != STalk.RequestTagets.MY)
                    {
                        if (talk.Type == STalk.Types.AppSend || talk.Type == STalk.Types.GameSend)
                        {
                            talk.IsServerRead = true;
                            DoReadMessage(talk);
                        }
                    }
                    // Writes the updated talk back into the list so that the local/server read
                    // flags are kept in the cache.
                    talks[i] = talk;
                }
                _Offset.onReposition = new UITable.OnReposition(OnResponse);
                _Offset.Reposition();
            }
        }
        _btnMenu.gameObject.SetActive(true);
        // Reconnects after building the history, so a dropped socket is restored each time the
        // screen opens.
        if (_TalkChatMgr.IsNullOrClose())
        {
            yield return StartCoroutine(_TalkChatMgr.ReConnection());
        }
    }

    /// <summary>
    /// Registered as the table's reposition callback in InitMessage. It hides the toast and fades
    /// the scroll view back to full alpha over 0.3 seconds.
    /// </summary>
    public void OnResponse()
    {
        LoadingToast.Hide();
        TweenAlpha.Begin(_ScrollVeiw.gameObject, 0.3f, 1f);
    }

    //Windows가 화면에 애니메이션 다 표시된 후 Notify
    public void OnShowNotify(bool animationFinised)
    {
        //첫 화면처럼 처리
        //새로운 메세지 세팅
        //커넥션 해제시 이벤트 콜
		if (animationFinised)
		{
		    // Runs on the notification whose flag is true. A false flag only registers the live
		    // receive callback for this recipient.
		    StartCoroutine(InitMessage());
		}
		else
		{
			_TalkChatMgr.SetConnectionUIEvent(OnReceveMessageNotifi, _CurrentToName);
		}
    }

    /// <summary>
    /// Turns the received message into a receipt by changing its type to Read and swapping sender
    /// and recipient, so the receipt goes back to the original sender.
    /// </summary>
    private void DoReadMessage(STalk talk)
    {        
        talk.Type = STalk.Types.Read;
        string toName = talk.ToName;
        talk.ToName = talk.FromName;
        talk.FromName = toName;
        _TalkChatMgr.SendMessage(talk, false);
    }

    public void OnHideNotify(bool animationFinised)
    {
        if (animationFinised == false)
        {
            _btnMenu.gameObject.SetActive(false);
            _TalkChatMgr.UnConnctionUIEvent();
        }
    }

    /// <summary>
    /// Linear scan of the table's children; returns null when no bubble has that message ID.
    /// </summary>
    private TalkMessageItem FindItemByMessageID(string mid)
    {
        List<Transform> list = _Offset.GetChildList();
        for (int i = 0, n = list.Count; i < n; i++)
        {
            TalkMessageItem item = list[i].GetComponent<TalkMessageItem>();
            if (item._CurrentItem.MessageID.CompareTo(mid) == 0) { return item; }
        }
        return null;
    }

    /// <summary>
    /// Works out the visible height as the share of the screen left after the keyboard, with 100
    /// added to the screen height. Example: ScreenHeight 1820 and KeyBoardHeight 768 give percent
    /// 768/1920 = 0.4 and height 1125 - 450 = 675. The center y is -(1125-675)/2 = -225, which
    /// keeps the region's top edge where it was.
    /// </summary>
    private IEnumerator StartGetHeight()
    {
		yield return StartCoroutine(DelayGetHeight());

		float screenheight = Utils.ScreenHeight + 100f;
		float percent = Utils.KeyBoardHeight / screenheight * 100;
		percent = percent / 100;
		float height = OFF_KEYBOARD_CLIPING_HEIGHT*percent;
		height = OFF_KEYBOARD_CLIPING_HEIGHT - height;
		float size = -((OFF_KEYBOARD_CLIPING_HEIGHT-height) /2);
		_ScrollVeiw.GetComponent<UIPanel>().baseClipRegion = new Vector4(0, size, 755, height);
    }

    /// <summary>
    /// Polls every frame until the keyboard receiver reports a positive height, then waits one more
    /// frame before the height is used.
    /// </summary>
    private IEnumerator DelayGetHeight()
	{
        Utils.KeyBoardHeight = KeyboardMessageReceiver.KeyBoardHeight;
        if (Utils.KeyBoardHeight <= 0)
        {
            while (true)
            {
                if (Utils.KeyBoardHeight > 0)
                    break;
                if (KeyboardMessageReceiver.KeyBoardHeight > 0) Utils.KeyBoardHeight = KeyboardMessageReceiver.KeyBoardHeight;
                yield return null;
            }
        }
        yield return null;
	}

	/// <summary>
	/// Restores the full clip region on every frame while the keyboard object exists but is
	/// inactive. When the keyboard object is gone, the region is reset only once, on the frame the
	/// flag is still set.
	/// </summary>
	private void LateUpdate ()
	{
        if (AndroidKeyboard.TouchScreenKeyboard.instance != null)
        {
            if (AndroidKeyboard.TouchScreenKeyboard.instance.active)
            {
                if (!bKeyboardOn) 
                {
                    bKeyboardOn = true;
                    StartCoroutine(StartGetHeight ());
                }
            }
            else
            {
                _ScrollVeiw.GetComponent<UIPanel>().baseClipRegion = new Vector4(0, -5, 755, OFF_KEYBOARD_CLIPING_HEIGHT);
                bKeyboardOn = false;
            }
        }
        else
        {
            if (bKeyboardOn)
            {
                _ScrollVeiw.GetComponent<UIPanel>().baseClipRegion = new Vector4(0, -5, 755, OFF_KEYBOARD_CLIPING_HEIGHT);
                bKeyboardOn = false;
            }
        }
	}

    /// <summary>
    /// Closes the keyboard and restores the full list height right away, without waiting for
    /// LateUpdate.
    /// </summary>
    public void OnClickListArea()
    {
        if (AndroidKeyboard.TouchScreenKeyboard.instance != null)
        {
            AndroidKeyboard.TouchScreenKeyboard.instance.active = false;
        }
        _ScrollVeiw.GetComponent<UIPanel>().baseClipRegion = new Vector4(0, -5, 755, OFF_KEYBOARD_CLIPING_HEIGHT);
        bKeyboardOn = false;
        if (Debug.isDebugBuild) Debug.Log("OnClickListArea@@@@@@@@@@@");
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus)
        {
            //활성
            _ScrollVeiw.GetComponent<UIPanel>().baseClipRegion = new Vector4(0, -5, 755, OFF_KEYBOARD_CLIPING_HEIGHT);
        }
    }

    /// <summary>
    /// Send-type messages create a bubble from the outgoing or incoming prefab, chosen by Target,
    /// or update an existing bubble with the same ID. Offline and Read only change the state of a
    /// bubble that already exists and are otherwise ignored. The reposition waits one frame so that
    /// new children are laid out first.
    /// </summary>
    public IEnumerator OnViewMessage(STalk talk)
    {
		TalkMessageItem item = null;

		switch (talk.Type)
        {
            case STalk.Types.GameSend:
            case STalk.Types.AppSend:
                item = FindItemByMessageID(talk.MessageID);
                if (item == null)
                {
					if (talk.Target == STalk.RequestTagets.MY)
					{
	                    item = NGUITools.AddChild(_Offset.gameObject, _pfSendMessage).GetComponent<TalkMessageItem>();
					}
					else
					if (talk.Target == STalk.RequestTagets.OUTHER)
					{
	                    item = NGUITools.AddChild(_Offset.gameObject, _pfGetMessage).GetComponent<TalkMessageItem>();
					}
                }
                else
                {
                    item.SetTalkMessage(talk);
                }
                item.SetTalkMessage(talk);
                // Naming the bubble by ticks is what SortByNameReverse sorts on.
                item.name = talk.Ticks.ToString();
                break;
            case STalk.Types.Offline:
                item = FindItemByMessageID(talk.MessageID);
                if (item != null)
                {
                    item.ChangeStateOffline();
                }
                break;
            case STalk.Types.Read:
                item = FindItemByMessageID(talk.MessageID);
                if (item != null)
                {
                    item.ChangeStateRead();
                }
                break;
        }
        yield return null; 
        _Offset.Reposition();
    }

    /// <summary>
    /// Reached through SendMessage from a bubble's resend dialog. The bubble is destroyed only when
    /// the manager confirms that the talk was removed from its cache.
    /// </summary>
    public void  DeleteTalkItem(TalkMessageItem item)
    {
        STalk talk = item._CurrentItem;
        if (_TalkChatMgr.RemoveTalk(_CurrentCharacter.CID, talk))
        {
            NGUITools.DestroyImmediate(item.gameObject);
            _Offset.Reposition();
        }
    }

    private void OnAlretCallback(GameObject go, bool posive)
    {
        if (posive)
        {
            if (go != null)
            {
                CAlret alret = go.GetComponent<CAlret>();
                // PostInt identifies the dialog: OnClickMenuExit posts 0 (leave) and
                // OnClickMenuBlock posts 1 (block). A negative answer only closes the context
                // menu.
                int menu = alret.PostInt;
                //나가기
                if (menu == 0)
                {
                    DoExitWhisper();
                }
                //차단하기
                else if (menu == 1)
                {
                    StartCoroutine(DoAddWhisperBlocks());
                }
            }
        }
        else
        {
            OnClickOutherAreaContexMenu();
        }
    }

    /// <summary>
    /// Removes every cached talk with this recipient, then leaves the screen.
    /// </summary>
    private void DoExitWhisper()
    {
        _TalkChatMgr.RemoveTalksByToName(_CurrentCharacter, _CurrentToName);
        MainTitle.BackScene();
    }

    public void OnClickMenu()
    {
        _lbMenuTitle.text = _CurrentToName;
        CWindow window = CWindow.Get(UIDS.ContextMenu);
        window.OnShowAnimateAlpha(true);
    }

    public void OnClickOutherAreaContexMenu()
    {
        CWindow window = CWindow.Get(UIDS.ContextMenu);
        window.OnHideAnimateAlpha();
    }

    public void OnClickMenuExit()
    {
        CAlret.CreateAlret(PrefabTypes.Alret_TwoButton)
              .SetTitle(Localization.Get("Warning"))
              .SetMessage(Localization.Get("del_chat_notice"))
              .SetEventListener(OnAlretCallback)
              .SetPostInt(0)
              .GetComponentInChildren<CWindow>()
              .OnShowAnimateAlpha(true);
    }

    public void OnClickMenuBlock()
    {
        CAlret.CreateAlret(PrefabTypes.Alret_TwoButton)
              .SetTitle(Localization.Get("Warning"))
              .SetMessage(string.Format(Localization.Get("whisper_block"), _CurrentToName))
              .SetEventListener(OnAlretCallback)
              .SetPostInt(1)
              .GetComponentInChildren<CWindow>()
              .OnShowAnimateAlpha(true);
    }

    /// <summary>
    /// The callback is cleared before Clear and Dispose so that the cancelled request cannot reach
    /// OnResponse. The toast's hide listener is detached either way.
    /// </summary>
    private void CloseRequest()
    {
        if (_CurrentRequest != null)
        {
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

    /// <summary>
    /// OnLoadingToastHide is registered as the toast's hide listener, so hiding the toast calls
    /// CloseRequest. The form carries the selected character's parameters plus the recipient name,
    /// and the reply is handled in OnResponse(HTTPRequest, HTTPResponse).
    /// </summary>
    private IEnumerator DoAddWhisperBlocks()
    {
        LoadingToast.Show(OnLoadingToastHide);

        _CurrentRequest = new HTTPRequest(new Uri(Context.Instance.URL_ADD_WISPER_BLOCK), HTTPMethods.Post, OnResponse);
        _CurrentRequest.DisableCache = true;
		_CurrentRequest.Tag = RequestTag.ADD_WHISPER_BLOCK;
        _CurrentRequest.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
        WWWForm form = CharacterManager.Instance.GetSelectedCharatectParams();
        form.AddField("toName", _CurrentToName);

        _CurrentRequest.SetFields(form);

        if (Debug.isDebugBuild) Debug.Log("URL : "+ _CurrentRequest.Uri + "Request Field : DoAddWhisperBlocks ");

        _CurrentRequest.Send();
        yield return StartCoroutine(_CurrentRequest);
    }
    
    /// <summary>
    /// Handles a reply that arrived over HTTP successfully. ErrorCode decides whether the tagged
    /// action runs; otherwise the server's ErrorMessage is shown. A successful block ends the
    /// conversation through DoExitWhisper.
    /// </summary>
    private void DoResponse(RequestTag tag, HTTPResponse res)
    {
        string strValue = res.DataAsText;
        var node = SimpleJSON.JSONNode.Parse(strValue);
        if (Debug.isDebugBuild) Debug.Log("Talk Response ->>" + strValue);
        int nErrorCode = node["ErrorCode"].AsInt;
		string strErrorMessage = node["ErrorMessage"].Value;
			
		if (nErrorCode == HTTPHelper.ERR_CODE_OK)
		{
			switch (tag)
			{
			case RequestTag.ADD_WHISPER_BLOCK:
				DoExitWhisper();
				break;
			}
		}
		else
		{
			CAlret.CreateAlretSystemError(strErrorMessage);
		}			
		// The toast is hidden on both success and error-code responses; OnResponse hides it on
		// HTTP failures.
		LoadingToast.Hide();
    }

    /// <summary>
    /// Only Finished with a success status reaches DoResponse. Other finished replies, errors and
    /// timeouts show an alert and hide the toast, and any other state passes through with no
    /// action.
    /// </summary>
    private void OnResponse(HTTPRequest req, HTTPResponse res)
    {
        switch (req.State)
        {
            case HTTPRequestStates.Finished:
                if (res.IsSuccess)
                {
                    DoResponse((RequestTag)req.Tag, res);
                }
                else
                {
                    CAlret.CreateAlretSystemError();
                    LoadingToast.Hide();
                }
                break;
            case HTTPRequestStates.Error:
                CAlret.CreateAlretSystemError();
                LoadingToast.Hide();
                break;
            case HTTPRequestStates.TimedOut:
                CAlret.CreateAlretNetowrkNotGood(req.Uri.ToString());
                LoadingToast.Hide();
                break;
        }
    }     

    /// <summary>
    /// Live counterpart of InitMessage: it renders only talks not yet read locally, and it starts
    /// their bubbles without awaiting them. It also sends read receipts under the same conditions
    /// as InitMessage.
    /// </summary>
    public void OnReceveMessageNotifi()
	{
		List<STalk> talks = null;
		if (_TalkChatMgr.GetTalks(_CurrentCharacter.CID, _CurrentToName, out talks))
		{
			for (int i = 0, n = talks.Count; i < n; i++)
			{
				STalk talk = talks[i];
				if (talk.IsLocalRead == false)
				{
                    //make chat message
                    StartCoroutine(OnViewMessage(talk));

					talk.IsLocalRead = true;
					talks[i] = talk;
					
					if (talk.IsServerRead == false && talk.Target != STalk.RequestTagets.MY)
					{
                        if (talk.Type == STalk.Types.AppSend || talk.Type == STalk.Types.GameSend)
                        {
                            talk.IsServerRead = true;
                            DoReadMessage(talk);
                            talks[i] = talk;
                        }
					}
				}
			}
		}
	}

    /// <summary>
    /// Sets the keyboard to resize the layout instead of going full screen, loads the
    /// forbidden-word list from Resources, and installs the tick-name sort on the table before any
    /// bubble is added.
    /// </summary>
    void Awake()
    {
        AndroidKeyboard.AdditionalOptions.fullScreen = false;
        AndroidKeyboard.AdditionalOptions.noSuggestions = true;
        AndroidKeyboard.AdditionalOptions.softInputMode = AndroidKeyboard.InputAdjustType.SOFT_INPUT_ADJUST_RESIZE;
        _Filter = gameObject.AddComponent<ForbiddenWordFilter>();
        _Filter.loadStream(Resources.Load("Text/forbidden") as TextAsset);
        _TalkChatMgr = TalkChatManager.Instance;
        _Offset.onCustomSort = new Comparison<Transform>(SortByNameReverse);
    }

    public void OnClickTestDeConnection()
    {
        _TalkChatMgr.CloseConnection();
    }

    public void OnClickSend()
    {
        string message = _iptMessage.value;
        if (Debug.isDebugBuild) Debug.Log(message);

        // Empty input does nothing.
        if (!string.IsNullOrEmpty(message) && message.Length > 0)
        {
            string ret = string.Empty;
            STalk talk = new STalk();
            // The same tick value serves as message ID, sort key and timestamp, so two sends
            // within one tick would share an ID.
            long ticks = DateTime.Now.Ticks;
            talk.MessageID = ticks.ToString();
            talk.FromName = _CurrentCharacter.Name;
			talk.CID = _CurrentCharacter.CID;
            talk.ToName = _CurrentToName;
            talk.Type = STalk.Types.AppSend;
            talk.ServerName = _CurrentCharacter.ServerName;
            talk.Message = message;
            talk.Ticks = ticks;
            talk.IsLocalRead = false;
            talk.IsServerRead = false;
            talk.IsSend = false;
			talk.Target = STalk.RequestTagets.MY;
            // A message with a forbidden word is still sent, but its text is replaced by a
            // localized notice.
            if (_Filter.hasForbidden(message, out ret))
            {
                talk.Message = Localization.Get("system_whisper_forbidden");
            }
            _TalkChatMgr.SendMessage(talk, false);
            // Scrolls the list back to its origin so that the new message is in view.
            SpringPanelRepostion();
            _iptMessage.ClearText();
        }
    }

    /// <summary>
    /// Springs the scroll view back to position zero at strength 15, and only if it is scrolled
    /// away from y = 0.
    /// </summary>
    private void SpringPanelRepostion()
    {
		_springPanel = _ScrollVeiw.GetComponent<SpringPanel>();

		if (_springPanel != null && _springPanel.transform.localPosition.y != 0f)
		{
			_springPanel.strength = 15f;
			_springPanel.target = Vector3.zero;
			_springPanel.enabled = true;
		}

	}

    void OnDestroy()
    {
        _TalkChatMgr.UnConnctionUIEvent();
        CloseRequest();
    }

    /// <summary>
    /// Clip height used whenever the keyboard is closed; it pairs with the region (0, -5, 755,
    /// height) set in several places.
    /// </summary>
    static readonly int OFF_KEYBOARD_CLIPING_HEIGHT = 1125;
}
