/*
 * Runs the guild chat screen. Awake checks guild membership, loads the forbidden-word filter and
 * opens or reconnects the shared GuildChatManager socket. When the show animation ends,
 * InitMessage replays the manager's cached SChat list into the UITable and then registers
 * OnReceveMessageNotifi, which renders each later unread entry through OnViewMessage.
 * OnViewMessage turns each status code into an SMessage on one of four prefabs and keeps the
 * ChatMember roster that feeds the user count label. LateUpdate watches the Android touch keyboard
 * and shrinks the scroll view's clip region while it is open.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using AndroidKeyboard;
public class Guild : MonoBehaviour
{
	[SerializeField]
	private UIInput _iptMessage;
	[SerializeField]
	private UITable _Offset;
	[SerializeField]
	private UILabel _lbTitle;
	[SerializeField]
	private UILabel _lbGuildUsers;
	[SerializeField]
	private UILabel _lbMenuTitle;
	[SerializeField]
	private GameObject _pfSendMessage;
	[SerializeField]
	private GameObject _pfGetMessage;
	[SerializeField]
	private GameObject _pfSysMessage;
	[SerializeField]
	private GameObject _pfGetInOut;
	[SerializeField]
	private UIButton _btnMenu;
	[SerializeField]
	private GameObject _btnSend;
	[SerializeField]
	private GameObject _window;
	[SerializeField]
	private GameObject _bottom;
	[SerializeField]
	private UIScrollView _ScrollVeiw;
	private GuildChatManager _GuildChatMgr;
	private ChatMember _Member;
	private ForbiddenWordFilter _Filter;
	private GameCharacter _CurrentCharacter;
	private bool IsGuildChatKeyboardFrist = true;
	/// <summary>
	/// Full clip height with no keyboard shown; StartGetHeight scales the keyboard-open clip from
	/// it.
	/// </summary>
	private static readonly int OFF_KEYBOARD_CLIPING_HEIGHT = 1030;

	/// <summary>
	/// Records that the keyboard-open clip has been started, so LateUpdate launches StartGetHeight
	/// only once per keyboard opening.
	/// </summary>
	private bool bKeyboardOn = false;
	private SpringPanel _springPanel;

	/// <summary>
	/// Closes the touch keyboard when the message list is tapped and restores the full clip at
	/// once, without waiting for LateUpdate.
	/// </summary>
	public void OnClickListArea()
	{
		if(Debug.isDebugBuild)
		{
			Debug.Log("OnClickListArea@@@@@@@@@@@");
		}

		if(AndroidKeyboard.TouchScreenKeyboard.instance!=null)
		{
			AndroidKeyboard.TouchScreenKeyboard.instance.active = false;
		}
		
		_ScrollVeiw.GetComponent<UIPanel>().baseClipRegion = new Vector4(0f, 0f, 755, OFF_KEYBOARD_CLIPING_HEIGHT);	
		bKeyboardOn = false;
	}

	void OnApplicationPause(bool pauseStatus)
	{
		// Runs only on resume and restores the full clip with the same -5 offset LateUpdate uses
		// for a closed keyboard.
		if(!pauseStatus)
		{
			_ScrollVeiw.GetComponent<UIPanel>().baseClipRegion = new Vector4(0f, -5f, 755, OFF_KEYBOARD_CLIPING_HEIGHT);	
		}
	}

	/// <summary>
	/// There are three cases. A newly active keyboard starts the height measurement once. A
	/// keyboard instance that is present but inactive resets the full clip every frame. When the
	/// instance is gone, the clip is reset once if it had been on.
	/// </summary>
	void LateUpdate()
	{
		if(AndroidKeyboard.TouchScreenKeyboard.instance!=null)
		{
			if(AndroidKeyboard.TouchScreenKeyboard.instance.active)
			{
				if(!bKeyboardOn)
				{
					bKeyboardOn = true;
					StartCoroutine(StartGetHeight());
				}	
			}
			else
			{
				_ScrollVeiw.GetComponent<UIPanel>().baseClipRegion = new Vector4(0f, -5f, 755, OFF_KEYBOARD_CLIPING_HEIGHT);	
				bKeyboardOn = false;
			}
		}
		else
		{
			if(bKeyboardOn)
			{	
				_ScrollVeiw.GetComponent<UIPanel>().baseClipRegion = new Vector4(0f, 0f, 755, OFF_KEYBOARD_CLIPING_HEIGHT);	
				bKeyboardOn = false;
			}
		}
	}
	/// <summary>
	/// Waits for a positive keyboard height, then sizes the clip to the screen fraction the
	/// keyboard leaves free, plus 90 units. Example: a keyboard of 600 on a 1920 screen gives
	/// 0.3125, so height = 1030 - 321.875 + 90 = 798.125 and centre = -115.9375. The centre is
	/// always -(1030 - height)/2, so the bottom edge stays at -515 and only the top edge moves
	/// down.
	/// </summary>
	private IEnumerator StartGetHeight()
	{
		yield return StartCoroutine(DelayGetHeight());
		if(Debug.isDebugBuild)
			Debug.Log( $"{Utils.KeyBoardHeight}KeyBoardHeight" );

		float screenheight = Utils.ScreenHeight;

		var percent = Utils.KeyBoardHeight/screenheight*100;
		percent /= 100f;

		var height = OFF_KEYBOARD_CLIPING_HEIGHT*percent;
		height = OFF_KEYBOARD_CLIPING_HEIGHT -height + 90;
		var size =  -((OFF_KEYBOARD_CLIPING_HEIGHT-height)/2);
		if(Debug.isDebugBuild)
		{
				Debug.Log($"GuildKeyboard Percent Height11 ->{Utils.KeyBoardHeight}");
				Debug.Log($"GuildKeyboard Percent Height ->{height}");
				Debug.Log($"GuildKeyboard Percent Size ->{size}");
				Debug.Log($"{height+size}@@@@@@");
		}
	

		_ScrollVeiw.GetComponent<UIPanel>().baseClipRegion = new Vector4(0f, size, 755, height);	
		
	}
	private IEnumerator DelayGetHeight()
	{
		
	
		// Seeds from the receiver's value. If that value is not yet positive, the loop polls it
		// once per frame, so this coroutine does not end until a positive height arrives.
		Utils.KeyBoardHeight = KeyboardMessageReceiver.KeyBoardHeight;
		if(Utils.KeyBoardHeight<=0)
		{
			while(true)
			{
				if(Utils.KeyBoardHeight>0)
				break;

				if(KeyboardMessageReceiver.KeyBoardHeight>0)
				{
					Utils.KeyBoardHeight = KeyboardMessageReceiver.KeyBoardHeight;
				}
				yield return null;
			}
		}

		 // One more frame passes before StartGetHeight reads the stored height.
		 yield return null;
	}
	/// <summary>
	/// Callback for the alert shown when the character has no guild; confirming leaves the scene.
	/// </summary>
	public void OnNormalityUserArletCallback(GameObject go, bool posive)
	{
		if (posive)
		{
			MainTitle.BackScene();
		}
	}
	public void OnShowNotify(bool animationFinised)
	{
		// History is replayed only after the show animation has finished.
		if (animationFinised)
		{
			StartCoroutine(InitMessage());
		}
	}
	IEnumerator InitMessage()
	{
		// _GuildChatMgr stays null when Awake returned early for a character without a guild; the
		// replay is then skipped and only the menu button is shown.
		if (_GuildChatMgr != null)
		{
			if (_GuildChatMgr.IsNullOrClose())
			{
				LoadingToast.ShowOnCollider();
			}

			var guildName = _CurrentCharacter.GuildInfo.Name;
			_lbTitle.text = _lbMenuTitle.text = guildName;
		

			if (_GuildChatMgr.IsCachedMessage())
			{
				// The list is hidden and a loading toast shown during the replay; OnResponse fades
				// the list back in after the single Reposition below.
				_ScrollVeiw.panel.alpha = 0f;
				LoadingToast.Show();
				List<SChat> chats = _GuildChatMgr._CachedMessage;
				for (int i = 0, n = chats.Count; i < n; i++)
				{
					SChat chat = chats[i];
					// Each cached entry is rendered with isResponse false, so the table is not
					// repositioned per message. The changed entry is stored back so IsRead lands
					// in the cached list and OnReceveMessageNotifi skips it.
					yield return StartCoroutine(DealyOnViewMessage(chat));
					chat.IsRead = true;
					chats[i] = chat;
				}

				_Offset.onReposition = OnResponse;
				_Offset.Reposition();
			}

			// Registered only after the replay, so later notifications render just the entries
			// still unread.
			_GuildChatMgr.ConnectionUI(OnReceveMessageNotifi);
		}
		_btnMenu.gameObject.SetActive(true);
	}
	public void OnResponse()
	{
		LoadingToast.Hide();
		TweenAlpha.Begin(_ScrollVeiw.gameObject, 0.3f, 1f);
	}
	IEnumerator DealyOnViewMessage(SChat chat)
	{
		yield return StartCoroutine(OnViewMessage(chat, false));
	}
	public void OnHideNotify(bool animationFinised)
	{
		Debug.Log("???");
		
		// Acts when animationFinised is false, as the hide begins: the menu button is hidden and
		// the manager stops calling back into this screen.
		if (!animationFinised)
		{
			_btnMenu.gameObject.SetActive(false);
			if (_GuildChatMgr != null)
			{
				_GuildChatMgr.UnConnectionUI();
			}
		}
	}
	public void OnClickSend()
	{
		
		string msg = _iptMessage.value;
		if(Debug.isDebugBuild)
		{	
			Debug.Log($"{_iptMessage.value}@@@@@@@@@");
		}
		
		// Empty input sends nothing. After a send, the list springs back to its rest position and
		// the input is cleared.
		if (!String.IsNullOrEmpty(msg) && msg.Length > 0)
		{
			_GuildChatMgr.Send(msg);	
			SpringPanelRepostion();
			_iptMessage.ClearText();
		}
	}

	/// <summary>
	/// Moves the scroll view only when it already has a SpringPanel and sits off y 0; it then
	/// springs to the origin with strength 15.
	/// </summary>
	void SpringPanelRepostion()
	{
		_springPanel = _ScrollVeiw.GetComponent<SpringPanel>();
		if(_springPanel!=null)
		{
			if(_springPanel.transform.localPosition.y!=0f)
			{
				_springPanel.strength = 15f;
				_springPanel.target = Vector3.zero;
				_springPanel.enabled = true;
			}
			
		}
		
	}
	/// <summary>
	/// Compares GameObject names in descending order. AddOnUI names each row by its message Tick,
	/// so rows are ordered by tick text, largest first, using string rather than numeric
	/// comparison.
	/// </summary>
	public static int SortByNameReverse(Transform a, Transform b)
	{
		
		return string.Compare(b.name, a.name);
	}
	private void Awake()
	{
		string notJoinedMessage = Localization.Get("not_join_guild");
		// Without guild info, an alert is shown and Awake returns before any field is set. This is
		// why later handlers test _GuildChatMgr for null.
		if (!CharacterManager.Instance.SeletedCharacter.GuildInfo.hasGuildInfo)
		{

			CAlret alret = CAlret.CreateAlret(PrefabTypes.Alret_OneButton);
			alret.SetTitle(Localization.Get("Error")).SetMessage(notJoinedMessage).SetEventListener(OnNormalityUserArletCallback);
			alret.GetComponentInChildren<CWindow>().OnShowAnimateAlpha();
			return;
		}
		AndroidKeyboard.AdditionalOptions.softInputMode = AndroidKeyboard.InputAdjustType.SOFT_INPUT_ADJUST_RESIZE;
		_Filter = this.gameObject.AddComponent<ForbiddenWordFilter>();
		_Filter.loadStream(Resources.Load("Text/forbidden") as TextAsset);
		
		_GuildChatMgr = GuildChatManager.Instance;
		_CurrentCharacter = CharacterManager.Instance.SeletedCharacter;
		// A manager with no socket gets a new one. One that exists but is not open reconnects in a
		// coroutine. An open one is reused as it is.
		if (_GuildChatMgr.IsNull())
		{
			_GuildChatMgr.InitSocket(_CurrentCharacter);
		}
		else if(!_GuildChatMgr.IsOpne())
		{
			StartCoroutine(_GuildChatMgr.ReConnection(_CurrentCharacter));
		}
		// Rows are sorted with SortByNameReverse, which orders by the tick names set in AddOnUI.
		_Offset.onCustomSort = new Comparison<Transform>(SortByNameReverse);

		_Member = new ChatMember();
	}
	private void SetGuildUserLabel(int cCnt)
	{
		// Shows the connected roster count over the guild's RealUserCount, wrapped in NGUI colour
		// tags.
		_lbGuildUsers.text = string.Format("[666666]{0} : [-][FF1F00FF]{1}[-][666666]/{2}", Localization.Get("guild_user"), cCnt,_CurrentCharacter.GuildInfo.RealUserCount);
	}
	/// <summary>
	/// When a chat carries both a game and an app member, both are added, but only the app member's
	/// result is returned because it is assigned last.
	/// </summary>
	private string DoAddMemeber(SChat chat)
	{
		string returnStr = string.Empty;
		if (chat.HasGameMember)
		{
			returnStr = _Member.AddMember(ChatMember.Kind.GAME, chat.GameMember);
		}
		if (chat.HasAppMember)
		{
			returnStr = _Member.AddMember(ChatMember.Kind.APP, chat.AppMember);
		}

		return returnStr;
	}
	private void DoAddMembers(SChat chat)
	{
		if (chat.HasGameMembers)
		{
			foreach (string gameMember in chat.GameMembers)
			{
				_Member.AddMember(ChatMember.Kind.GAME, gameMember);
			}
		}
		if (chat.HasAppMembers)
		{
			foreach (string appMember in chat.AppMembers)
			{
				_Member.AddMember(ChatMember.Kind.APP, appMember);
			}
		}
	}
	/// <summary>
	/// Uses the same order as DoAddMemeber: when both kinds are present, the returned name and flag
	/// come from the app member's removal.
	/// </summary>
	private bool DoRemoveMember(SChat chat, out string name)
	{
		bool remove = false;
		string removMemeber = string.Empty;
		if (chat.HasGameMember)
		{
			removMemeber = chat.GameMember;
			remove = _Member.RemoveMember(ChatMember.Kind.GAME, removMemeber);
		}
		if (chat.HasAppMember)
		{
			removMemeber = chat.AppMember;
			remove = _Member.RemoveMember(ChatMember.Kind.APP, removMemeber);
		}
		name = removMemeber;
		return remove;
	}
	/// <summary>
	/// Adds one row under the table and names its GameObject by the message Tick, the key used by
	/// SortByNameReverse.
	/// </summary>
	private void AddOnUI(SMessage message, GameObject prefab)
	{
		GameObject go = NGUITools.AddChild(_Offset.gameObject, prefab);
		go.GetComponent<ChatMessageItem>().SetMessage(message);
		go.name = message.Tick.ToString();
	}
	/// <summary>
	/// Renders one SChat by its status; statuses not listed add nothing. With isResponse true, it
	/// waits a frame after adding the row and then repositions the table. InitMessage passes false
	/// and repositions once at the end.
	/// </summary>
	public IEnumerator OnViewMessage(SChat chat, bool isResponse = true)
	{
		SMessage message = new SMessage();
		string strMessage = string.Empty;

		if(Debug.isDebugBuild)
			Debug.Log($"GuildChat OnViewMessage Status ->{chat.Status}");
		
		switch (chat.Status)
		{
			case SChat.ReceiveCode.MESSAGE_CONNECTED:
				message = new SMessage(chat.Tick, SMessage.Types.CONNECTION_DATE);
				AddOnUI(message, _pfGetInOut);
				if (chat.HasGuild)
				{
					// A connection message with guild data seeds the roster from the full member
					// lists.
					DoAddMembers(chat);
				}
				break;
			case SChat.ReceiveCode.MESSAGE_JOIN:
				strMessage = string.Format(Localization.Get("chat_join"), DoAddMemeber(chat));
				message = new SMessage(chat.Tick, SMessage.Types.GET_IN, strMessage);
				AddOnUI(message, _pfGetInOut);
				SetGuildUserLabel(_Member.GetMemberCount());
				break;
			case SChat.ReceiveCode.MESSAGE_LEAVE:
				string strName = string.Empty;
				bool removed = DoRemoveMember(chat, out strName);
				// A leave for a name not in the roster adds no row and leaves the count unchanged.
				if (removed)
				{
					strMessage = string.Format(Localization.Get("chat_leave"), strName);
					message = new SMessage(chat.Tick, SMessage.Types.GET_OUT, strMessage);
					AddOnUI(message, _pfGetInOut);
					SetGuildUserLabel(_Member.GetMemberCount());
				}
				break;
			case SChat.ReceiveCode.MESSAGE_JOINFAIL:
				message = new SMessage(chat.Tick, SMessage.Types.ERROR, Localization.Get("error_join_fail"));
				AddOnUI(message, _pfSysMessage);
				if(Debug.isDebugBuild)
				{
					Toast.Show(1,"MESSAGE_JOINFAIL");
				}

				break;
			case SChat.ReceiveCode.MESSAGE_CHAT:
				if (chat.HasChatacterName && chat.HasMessage)
				{
					bool isGameMember = _Member.IsGameMember(chat.CharacterName);
					string filterMessage = string.Empty;
					// A message containing forbidden words is not shown; a system tip row replaces
					// it.
					if (!_Filter.hasForbidden(chat.Message, out filterMessage))
					{
						// A message whose sender name compares equal to the current character's
						// name uses the send prefab. When its text holds a security number, a
						// system warning row is added after it.
						if (String.Compare(_CurrentCharacter.Name, chat.CharacterName) == 0)
						{
							message = new SMessage(chat.Tick, SMessage.Types.MY, chat.Message, chat.CharacterName, isGameMember);
							AddOnUI(message, _pfSendMessage);

							if (_Filter.hasSecurityNumber(chat.Message))
							{
								message = new SMessage(chat.Tick, SMessage.Types.SYSTEM, Localization.Get("chat_security_warning"));
								AddOnUI(message, _pfSysMessage);
							}
						}
						else
						{
							string ret = chat.Message;
							List<KeyValuePair<string, string>> itemTooltips = new List<KeyValuePair<string, string>>();
							// Tag parsing into item tooltips runs only for game members; app
							// members' text is shown as received.
							if (isGameMember)
							{
								ret = Utils.CheckHeroesMMLTag(chat.Message, itemTooltips, "[000000]");
							}
							message = new SMessage(chat.Tick, SMessage.Types.OUTHER, ret, chat.CharacterName, isGameMember, itemTooltips);
							AddOnUI(message, _pfGetMessage);
						}
					}
					else
					{
                        message = new SMessage(chat.Tick, SMessage.Types.SYSTEM, Localization.Get("chat_filter_tip"));
                        AddOnUI(message, _pfSysMessage);
					}
				}
				break;
			case SChat.ReceiveCode.MESSAGE_UNCONNECTION:
			case SChat.ReceiveCode.MESSAGE_DISCONNECTED:
				message = new SMessage(chat.Tick, SMessage.Types.ERROR, Localization.Get("chat_connection_closed"));
				AddOnUI(message, _pfSysMessage);
				break;
			case SChat.ReceiveCode.MESSAGE_NOTICE:
				message = new SMessage(chat.Tick, SMessage.Types.NOTICE, chat.Message);
				AddOnUI(message, _pfSysMessage);
				break;
		}
		yield return null;
			
		if (isResponse)
		{
			_Offset.Reposition();
		}
	}
	/// <summary>
	/// Scans the whole cache on each notification and starts a render coroutine for every unread
	/// entry. Entries are marked read as they are started, so a later notification does not render
	/// them again.
	/// </summary>
	public void OnReceveMessageNotifi()
	{
		List<SChat> chats = _GuildChatMgr._CachedMessage;
		for (int i = 0, n = chats.Count; i < n; i++)
		{
			SChat chat = chats[i];
			if (!chat.IsRead)
			{
				StartCoroutine(OnViewMessage(chats[i]));
				chat.IsRead = true;
			}
			chats[i] = chat;
		}
	}
	public void OnClickGuildUser()
	{
		// Reuses an open user window or creates one, hands it the live ChatMember roster and
		// slides it in.
		CWindow window = CWindow.Get(UIDS.GuildUser);
		if (window == null)
		{
			window = CWindow.CreateWindow(SceneManager.Instance._UIContainer, UIDS.GuildUser);
		}
		GuildUserAlret user = window.transform.parent.GetComponent<GuildUserAlret>();

		user.SetCurrentConnectedMember(_Member);
		window.OnShowAnimateMove(true, new Vector3(0f, -245f, 0f), 10);
	}

	/// <summary>
	/// Stops the manager's UI callbacks; the connection itself is closed only in OnAlretCallback.
	/// </summary>
	public void OnDestroy()
	{
		if (_GuildChatMgr != null)
		{
			_GuildChatMgr.UnConnectionUI();
		}
		Application.runInBackground = false;
	}
	/// <summary>
	/// Builds the agit page query from the account credentials, adds cid when a character is
	/// selected, opens the page and then hides the context menu.
	/// </summary>
	public void OnClickMenuGuild()
	{
		Account account = Account.Get;
		StringBuilder str = new StringBuilder();
		// Token, NPID and CyletixSN go into one comma-separated access_token value.
		str.AppendFormat("access_token={0},{1},{2}", account.AccessToken, account.NPID, account.CyletixSN);

		var character = CharacterManager.Instance.SeletedCharacter;
		if(character!=null)
		{
			str.AppendFormat(String.Format("&cid={0}", character.CIDSTR), "");
		}
		
		MSDK.MSDKGateWay.Instance.OpenWeb(Localization.Get("guild_agit"), Context.Instance.GuildAgit, str.ToString());
		if(Debug.isDebugBuild)
		{
			Debug.Log("Guild Agit Url"+Context.Instance.GuildAgit);
		}

		OnClickOutherAreaContexMenu();
	}
	public void OnClickMenuExit()
	{
		CAlret alret = CAlret.CreateAlret(PrefabTypes.Alret_TwoButton);
		alret.SetTitle(Localization.Get("Warning")).SetMessage(Localization.Get("guild_chat_exit")).SetEventListener(OnAlretCallback);
		alret.GetComponentInChildren<CWindow>().OnShowAnimateAlpha();
	}
	public void OnClickOutherAreaContexMenu()
	{
		CWindow menu = CWindow.Get(UIDS.ContextMenu);
		menu.OnHideAnimateAlpha();
	}
	public void OnClickMenu()
	{
		CWindow menu = CWindow.Get(UIDS.ContextMenu);
		menu.OnShowAnimateAlpha(true);
	}
	/// <summary>
	/// Confirming exit closes the chat connection and leaves the scene; cancelling only hides the
	/// context menu.
	/// </summary>
	void OnAlretCallback(GameObject go, bool posive)
	{
		if (posive)
		{
			_GuildChatMgr.CloseConnection();
			MainTitle.BackScene();
		}
		else
		{
			OnClickOutherAreaContexMenu();
		}
	}
}
