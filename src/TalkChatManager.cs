/*
 * Holds one WebSocket connection for whisper chat and an in-memory cache of talks, keyed by the
 * own character's CID and then by the other party's name. InitSocket builds the socket with
 * account, server and user-agent headers, attaches the handlers and opens it. OnMessageReceived
 * turns each JSON frame into an STalk, stores it through AddData, then calls the UI callback from
 * SetConnectionUIEvent or shows an alarm toast. SendMessage writes to the open socket, or caches
 * the talk locally when it is closed. ReConnection and the pause handler reopen the socket; after
 * ClearConnection or FullyCloseSocket, only InitSocket builds a new one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using BestHTTP.WebSocket;
using MSDK;
using UnityEngine;
using System.Linq;
using SimpleJSON;

public class TalkChatManager : MonoBehaviour
{

    public enum State
    {
        INITALIZED,
        SOCKET_OPEN,
        CONNECTED,
        DISCONNECTED,
        FINISHED
    }

    private static TalkChatManager _instance;

    private string _talkChaturl = string.Empty;

    private WebSocket _Socket { get; set; }

    /// <summary>
    /// Becomes SOCKET_OPEN in OnOpen, CONNECTED when a Receive batch arrives, and DISCONNECTED in
    /// OnClosed.
    /// </summary>
    public State _CurrentState { get; private set; }

    /// <summary>
    /// Assigned in InitSocket; GetCIDByCharacterName, and so AddData, depend on it.
    /// </summary>
    public CharacterManager _CharMgr { get; set; }

    /// <summary>
    /// Set by SetConnectionUIEvent and cleared by UnConnctionUIEvent. It is called after a talk is
    /// cached, when the open UI should refresh.
    /// </summary>
    public Action OnReceveOnNotifiMessageReceived;

    /// <summary>
    /// Name of the conversation partner the open UI shows. Incoming talks from this name go to the
    /// callback instead of raising an alarm toast.
    /// </summary>
    private string _CurrentUIWithName = string.Empty;

    public string TalkChatUrl
    {
        get
        {
            // An empty URL is read again from Context on each get, so setting it to empty brings
            // back the Context value.
            if (string.IsNullOrEmpty(_talkChaturl))
            {
                _talkChaturl = Context.Instance.URL_WHISPER;
            }
            return _talkChaturl;
        }

        set
        {
            _talkChaturl = value;
        }
    }

    /// <summary>
    /// The outer key is the own character's CID, or -1 when CharacterManager does not find the
    /// name. The inner key is the other party's name, and each list keeps talks in the order they
    /// were added.
    /// </summary>
    private Dictionary<long, Dictionary<string, List<STalk>>> _cachedTalk;

    public Dictionary<long, Dictionary<string, List<STalk>>> _CachedTalk
    {
        get
        {
            if (_cachedTalk == null)
            {
                _cachedTalk = new Dictionary<long, Dictionary<string, List<STalk>>>();
            }
            return _cachedTalk;
        }
    }

    /// <summary>
    /// Limits Connection's recovery to one nested InitSocket: the value is 1 only during that retry
    /// and is reset to 0 afterwards.
    /// </summary>
    public int _nErrorReconnectionCnt = 0;
    /// <summary>
    /// Returns the scene's existing manager, or creates one on a new object that survives scene
    /// loads.
    /// </summary>
    public static TalkChatManager Instance
    {
        get
        {
            if (!_instance)
            {
                _instance = FindObjectOfType(typeof(TalkChatManager)) as TalkChatManager;

                if (!_instance)
                {
                    var obj = new GameObject { name = "TalkChatManager" };
                    _instance = obj.AddComponent(typeof(TalkChatManager)) as TalkChatManager;
                    DontDestroyOnLoad(_instance);
                }
            }
            return _instance;
        }
    }

    private IEnumerator StartDelayedConnection()
    {
        while (_Socket != null)
        {
            yield return new WaitForSeconds(60);
            if (!_Socket.IsOpen)
            {
                StartCoroutine(ReConnection());
            }
        }
    }


    /// <summary>
    /// Only one UI can listen at a time; a later call replaces the earlier callback and name.
    /// </summary>
    public void SetConnectionUIEvent(Action action, string name)
    {
        OnReceveOnNotifiMessageReceived = action;
        _CurrentUIWithName = name;
    }

    public void UnConnctionUIEvent()
    {
        OnReceveOnNotifiMessageReceived = null;
        _CurrentUIWithName = string.Empty;
    }

    public bool IsCachedMessage(long fromcid)
    {
        // True only when the CID has at least one conversation-partner entry, even if that entry's
        // list is empty.
        if (_CachedTalk != null && _CachedTalk.ContainsKey(fromcid) && _CachedTalk[fromcid].Count > 0)
        {
            return true;
        }
        return false;
    }

    private IEnumerator DoWriteErrorLog(string tag, string text)
    {
        // Posts the tag, the text and the selected character's form fields to the error log URL
        // with caching disabled. The coroutine ends when the request finishes.
        HTTPRequest request = new HTTPRequest(new Uri(Context.Instance.URL_ERROR_LOG), HTTPMethods.Post);

        request.Tag = RequestTag.ERROR_LOG;

        request.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);

        WWWForm form = CharacterManager.Instance.GetSelectedCharatectParams();
        form.AddField("Tag", tag);
        form.AddField("Text", text);

        request.DisableCache = true;
        request.SetFields(form);
        request.Send();


        yield return StartCoroutine(request);
    }

  
    /// <summary>
    /// 캐릭터가 현재 갖고 있는 특정 캐릭터에 대한 새로 수신한 메세지 갯수
    /// </summary>
    /// <param name="fromcid"></param>
    /// <param name="toname"></param>
    /// <returns></returns>
    public int GetNewReceviedCount(long fromcid, string toname)
    {
        if (_CachedTalk != null && _CachedTalk.ContainsKey(fromcid))
        {
            if (_CachedTalk[fromcid].ContainsKey(toname))
            {
                // Counts talks from the other party, sent from game or app, that the server has
                // not marked read. For example, three unread AppSend talks plus one read talk give
                // 3.
                return _CachedTalk[fromcid][toname].Count(s => !s.IsServerRead && (s.Type == STalk.Types.GameSend || s.Type == STalk.Types.AppSend) && (s.Target == STalk.RequestTagets.OUTHER));
            }
        }
        return 0;
    }


    /// <summary>
    /// 유저가 보낸 메세지가 하나라도 있다면 True를 반환합니다.
    /// </summary>
    /// <returns></returns>
    public bool IsExistTalkMessage()
    {
        if (_CachedTalk != null)
        {
            if (_CachedTalk.Count <= 0)
            {
                return false;
            }
            bool result = false;
            var root_enumerator = _CachedTalk.GetEnumerator();
            if (root_enumerator.MoveNext())
            {
                var enumerator = _CachedTalk[root_enumerator.Current.Key].GetEnumerator();
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current.Value != null)
                    {
                        if (enumerator.Current.Value.Count(t => t.Type == STalk.Types.GameSend || t.Type == STalk.Types.AppSend) > 0)
                        {
                            result = true;
                        }
                    }
                }
            }

            return result;
        }
        return false;
    }

    /// <summary>
    /// 톡을 관리하는 Dictionary에 추가합니다.
    /// </summary>
    /// <param name="talk"></param>
    public void AddData(STalk talk)
    {
        // Own outgoing talks are filed under the CID of FromName and keyed by ToName; incoming
        // talks, Offline notices and Read notices swap the two. For example, a talk from Y to own
        // character X with Target OUTHER is stored at [CID of X]["Y"].
        string mine = talk.FromName;
        string other = talk.ToName;
        if (talk.Target == STalk.RequestTagets.OUTHER
            || talk.Type == STalk.Types.Offline
            || talk.Type == STalk.Types.Read)
        {
            mine = talk.ToName;
            other = talk.FromName;
        }
        if (Debug.isDebugBuild)
        {
            Debug.Log(mine + "from" + other + "to");
        }

        long cid = this.GetCIDByCharacterName(mine);
        if (_CachedTalk.ContainsKey(cid))
        {
            if (_CachedTalk[cid].ContainsKey(other))
            {
                // A cached talk with the same MessageID and Type is removed first, so a repeated
                // delivery replaces it instead of duplicating it. The new talk is always appended
                // at the end.
                STalk repeat = _CachedTalk[cid][other].Find(s => s.MessageID == talk.MessageID);
                if (repeat.Type.Equals(talk.Type))
                {
                    _CachedTalk[cid][other].Remove(repeat);
                }
                _CachedTalk[cid][other].Add(talk);
            }
            else
            {
                _CachedTalk[cid].Add(other, new List<STalk>());
                _CachedTalk[cid][other].Add(talk);
            }
        }
        else
        {
            _CachedTalk.Add(cid, new Dictionary<string, List<STalk>>());
            _CachedTalk[cid].Add(other, new List<STalk>());
            _CachedTalk[cid][other].Add(talk);
        }
    }

    /// <summary>
    /// 캐릭터의 CID로 cachedTalks를 불러옵니다.
    /// </summary>
    /// <param name="cid"></param>
    /// <returns></returns>
    public Dictionary<string, List<STalk>> GetAllTalksByCID(long cid)
    {
        if (_CachedTalk.ContainsKey(cid))
        {
            return _CachedTalk[cid];
        }
        return null;
    }

    /// <summary>
    /// 특정 톡의 정보를 리스트에서 삭제합니다.ㅇ
    /// </summary>
    /// <param name="cid"></param>
    /// <param name="talk"></param>
    /// <returns></returns>
    public bool RemoveTalk(long cid, STalk talk)
    {
        // Looks up the list under talk.ToName and drops every entry matching both MessageID and
        // Type. It returns true whenever that list exists, even if nothing matched.
        if (_CachedTalk.ContainsKey(cid) && _CachedTalk[cid].ContainsKey(talk.ToName))
        {
            List<STalk> talks = _CachedTalk[cid][talk.ToName];
            talks.RemoveAll(s => s.MessageID == talk.MessageID && s.Type == talk.Type);
            return true;
        }
        return false;
    }

    /// <summary>
    /// 특정 캐릭터의 Key(캐릭터 이름)를 삭제합니다.
    /// </summary>
    /// <param name="character"></param>
    /// <param name="toname"></param>
    /// <returns></returns>
    public bool RemoveTalksByToName(GameCharacter character, string toname)
    {
        if (_CachedTalk.ContainsKey(character.CID) && _CachedTalk[character.CID].ContainsKey(toname))
        {
            // Removes the whole conversation with that name for the character's CID.
            _CachedTalk[character.CID].Remove(toname);
            return true;
        }
        return false;
    }

    /// <summary>
    /// 캐릭터가 가진 채팅 로그를 불러옵니다.
    /// 만약 채팅 로그가 없다면 null을 반환합니다.
    /// </summary>
    /// <param name="fromcid"></param>
    /// <param name="toName"></param>
    /// <param name="talks"></param>
    /// <returns></returns>
    public bool GetTalks(long fromcid, string toName, out List<STalk> talks)
    {
        if (_CachedTalk.ContainsKey(fromcid) && _CachedTalk[fromcid].ContainsKey(toName))
        {
            // The cached list itself is handed out, so changes made by the caller change the
            // cache.
            talks = _CachedTalk[fromcid][toName];
            return true;
        }
        talks = null;
        return false;
    }



    /// <summary>
    /// 캐릭터 이름으로 cid를 가져옵니다.
    /// 캐릭터가 없다면 -1을 반환합니다.
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public long GetCIDByCharacterName(string name)
    {
        // Returns -1 when the name is not found, and AddData then uses -1 as a cache key.
        GameCharacter c;
        if (_CharMgr.GetCharacterByName(name, out c)){
            return c.CID; 
        }
        return -1;
    }

    public IEnumerator ReConnection()
    {
        if(Debug.isDebugBuild){
            Toast.Show(1, "ReConnection!!!!!!");
            Debug.Log(_Socket == null ? "SocketNull!!!!!!!!!!!" : "NotNullSocket!!!!");
            Debug.Log("NotOpen!!!!");
        }
       
        // An open socket is closed first so that Connection, which opens only a socket that is not
        // open, starts a new connection. The coroutine then waits fixed-update steps until the
        // socket reports open or is gone.
        if (_Socket != null && _Socket.IsOpen)
        {
            _Socket.Close();
        }
        Connection();
	    while(_Socket != null && !_Socket.IsOpen)
        {
             yield return new WaitForFixedUpdate();
        }
    }

    public void InitSocket()
    {
        if(Debug.isDebugBuild) { Toast.Show(1, "귓속말 소켓 초기화"); }
        _CharMgr = CharacterManager.Instance;
        // Without a URL nothing is created, and any existing socket is left as it is.
        if (string.IsNullOrEmpty(TalkChatUrl))
        {
            if (Debug.isDebugBuild)
            {
                Toast.Show(1.2f, "url없음 토크챗");
            }
            return;
        }
        _Socket = new WebSocket(new Uri(TalkChatUrl));
        string servername = string.Empty;
        GameCharacter character = _CharMgr.SeletedCharacter;
        if (character != null)
        {
            servername = character.ServerName;
        }
        Account account = Account.Get;
        // The access token header joins the account's AccessToken, NPID and CyletixSN with commas,
        // the same form BannerItem sends to the web page.
        _Socket.InternalRequest.AddHeader("accesstoken", string.Format("{0},{1},{2}", account.AccessToken, account.NPID, account.CyletixSN));
        // The servername header is empty when no character is selected.
        _Socket.InternalRequest.AddHeader("servername", servername);
        _Socket.InternalRequest.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
        if (HTTPManager.Proxy != null)
        {
            // A configured global HTTP proxy is copied onto the socket's request.
            _Socket.InternalRequest.Proxy = new HTTPProxy(HTTPManager.Proxy.Address, HTTPManager.Proxy.Credentials, false);
        }
        _Socket.OnOpen = OnOpen;
        // Incoming frames are handled only when whisper alarms or friends-only whispers are on in
        // the preferences. Otherwise no message handler is attached, and frames are not cached.
        if (PrefsApplicationData.GetIsWhisperAlram() || PrefsApplicationData.GetIsWhisperOnlyFriend())
        {
            _Socket.OnMessage = OnMessageReceived;
        }
        _Socket.OnClosed = OnClosed;
        _Socket.OnError = OnError;
        Connection();

    }

    private void Connection()
    {
        // Does nothing when the socket is null or already open.
        if (_Socket != null && !_Socket.IsOpen)
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("Connection!!");
                Toast.Show(1, "귓속말 소켓 재연결 Connection");
            }
            try
            {
                _Socket.Open();
            }
            catch (Exception e)
            {
                // If Open throws, the socket is closed and InitSocket builds a new one and tries
                // once more; a second failure in a row stops there.
                Debug.LogException(e);
                if(_Socket != null)
                {
                _Socket.Close();
                }
                if (_nErrorReconnectionCnt == 0)
                {
                    _nErrorReconnectionCnt++;
                    InitSocket();
                    _nErrorReconnectionCnt = 0;
                }
            }
        }
    }

    public void CloseConnection()
    {
        _Socket.Close();
    }

    public void ClearConnection()
    {
        // Clears the talk cache and drops the socket. After this only InitSocket creates a
        // connection, because Connection and ReConnection need a socket.
        if (_CachedTalk != null)
        {
            _CachedTalk.Clear();
        }
        if (_Socket != null)
        {
            _Socket.Close();
            _Socket = null;
        }
    }
	public void SendMessage(STalk talk, bool isReSend = false)
    {
        // The payload carries Type as its integer value and CID as a string, and it sends FromName
        // under the key CharacterName.
        JSONClass messageJson = new JSONClass();
        messageJson.Add("Type", new JSONData((int)talk.Type));
        messageJson.Add("ServerName", new JSONData(talk.ServerName));
        messageJson.Add("CID", new JSONData(talk.CID + ""));
        messageJson.Add("CharacterName", new JSONData(talk.FromName));
        messageJson.Add("ToName", new JSONData(talk.ToName));
        messageJson.Add("Message", new JSONData(talk.Message));
        messageJson.Add("MessageID", new JSONData(talk.MessageID));
        // Over an open socket the talk is sent and marked IsSend. Otherwise a first attempt is
        // cached through AddData and the UI callback fires, while a resend with a closed socket
        // does nothing.
        if (_Socket != null && _Socket.IsOpen)
        {   
            _Socket.Send(messageJson.ToString());
            talk.IsSend = true;
        }
        else
        {
            if (!isReSend)
            {
                AddData(talk);
                if (OnReceveOnNotifiMessageReceived != null)
                {
                    OnReceveOnNotifiMessageReceived();
                }
            }
        }
    }

    void OnOpen(WebSocket ws)
    {
        if(Debug.isDebugBuild)
        {
            Toast.Show(1, "귓속말 소켓 오픈");
        }
        _CurrentState = State.SOCKET_OPEN;
    }
    void OnMessageReceived(WebSocket ws, string message)
    {
        STalk talk = new STalk();
        var root = JSONNode.Parse(message);
        // Type Receive is a batch: each element of Messages is turned back into text and handled
        // by a recursive call, and the batch frame itself is not cached.
        talk.Type = (STalk.Types)root["Type"].AsInt;

        if (talk.Type == STalk.Types.Receive)
        {
            _CurrentState = State.CONNECTED;
            var array = root["Messages"].AsArray;
            if (array != null && array.Count > 0)
            {
                var enumerator = array.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    this.OnMessageReceived(ws, enumerator.Current.ToString());
                }
            }
            return;
        }
        // A CharacterName field marks an echo of the own character's message (Target MY, already
        // sent). Without it, the talk came from FromName (Target OUTHER).
        string fromName = root["CharacterName"].Value;
        if (!string.IsNullOrEmpty(fromName))
        {
            talk.FromName = fromName;
            talk.Target = STalk.RequestTagets.MY;
            talk.IsSend = true;
        }
        else
        {
            talk.FromName = root["FromName"].Value;
            talk.Target = STalk.RequestTagets.OUTHER;
        }
        long ticks = 0;
        // A missing or non-numeric Ticks value leaves 0.
        long.TryParse(root["Ticks"].Value, out ticks);
        talk.Ticks = ticks;
        talk.MessageID = root["MessageID"].Value;
        talk.ServerName = root["ServerName"].Value;
        talk.ToName = root["ToName"].Value;
        talk.Message = root["Message"].Value;
        // New talks start unread, both on the server and locally.
        talk.IsServerRead = talk.IsLocalRead = false;
        AddData(talk);
        if (OnReceveOnNotifiMessageReceived != null)
        {
 
            // With a UI listening, talks from the partner it shows and own echoes refresh it.
            // Other incoming GameSend or AppSend talks raise an alarm toast, but only when alarms
            // are on. Without a listener, only that toast path applies.
            if(_CurrentUIWithName.CompareTo(talk.FromName) == 0 || talk.Target == STalk.RequestTagets.MY)
            {
                OnReceveOnNotifiMessageReceived();
            }
            else
            {
                if (PrefsApplicationData.GetIsWhisperAlram() && talk.Target == STalk.RequestTagets.OUTHER)
                {
                    if (talk.Type == STalk.Types.GameSend || talk.Type == STalk.Types.AppSend)
                    {
                        OnTalkAlramToast(talk);
                    }
                }
            }
        }
        else
        {
            if (PrefsApplicationData.GetIsWhisperAlram() && talk.Target == STalk.RequestTagets.OUTHER)
            {
                if (talk.Type == STalk.Types.GameSend || talk.Type == STalk.Types.AppSend)
                {
                    OnTalkAlramToast(talk);
                }
            }

        }
        // With alarms off no toast refreshes the friend list, so the talk history is refreshed
        // here instead.
        if (PrefsApplicationData.GetIsWhisperAlram() == false)
        {
            OnTalkHistoryReflash();
        }
    }

    public void OnTalkAlramToast(STalk talk)
    {
        // Only game-sent talks from others pass through CheckHeroesMMLTag before they are
        // displayed.
        if (talk.Type == STalk.Types.GameSend && talk.Target == STalk.RequestTagets.OUTHER)
        {
            talk.Message = Utils.CheckHeroesMMLTag(talk.Message, null, "[FFFFFF]");
        }
        AlramToast.Show(string.Format(Localization.Get("alram_talk_chat_message"), talk.FromName, talk.Message));
        OnTalkHistoryReflash();
    }

    public void OnTalkHistoryReflash()
    {
        // Refreshes only while the friend list window is registered, and expects the Friends
        // component on the window's parent.
        CWindow win = CWindow.Get(UIDS.FriendList);

        if (win != null)
        {
             Friends friendlist = win.transform.parent.GetComponent<Friends>();
             friendlist.InitTalkHistory();
        }
    }

    public bool IsNullOrClose()
    {
        if (_Socket == null || !_Socket.IsOpen)
        {
            return true;
        }
        return false;
    }

    void OnClosed(WebSocket ws, UInt16 code, string message)
    {
        _CurrentState = State.DISCONNECTED;
        if (Debug.isDebugBuild)
        {
            Toast.Show(1, "귓속말 소켓 닫힘" + code + "@@" + message);
        }
    }


    void OnError(WebSocket ws, Exception ex)
    {
        string errorMsg = string.Empty;
        if (ws.InternalRequest.Response != null)
            errorMsg = string.Format("Status Code from Server: {0} and Message: {1}", ws.InternalRequest.Response.StatusCode, ws.InternalRequest.Response.Message);
        if (Debug.isDebugBuild)
        {
            Toast.Show(1.2f, "소켓 에러" + ex.Message);
        }


    }

    private IEnumerator StartErrorReConnection()
    {
        yield return StartCoroutine(ReConnection());
    }


    void OnDestroy()
    {
        if (_Socket != null)
            _Socket.Close();
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus)
        {
            // On resume, a missing or closed socket is reopened; with no socket at all,
            // ReConnection has nothing to open and ends at once. On pause the socket is closed but
            // kept for that reopen.
            if (this.IsNullOrClose())
            {
                StartCoroutine(this.ReConnection());
            }
        }
        else
        {
            if (_Socket != null)
            {
                _Socket.Close();
            }
        }
    }

    public void FullyCloseSocket()
    {
        if (_Socket != null)
            _Socket.Close();
        // Unlike ClearConnection, this keeps the talk cache.
        _Socket = null;
    }
}
