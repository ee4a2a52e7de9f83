/*
 * Keeps one websocket to the selected character's guild chat server and a list of the latest
 * received messages. InitSocket builds the socket with character and account headers and opens it;
 * OnOpen, OnMessageReceived and OnClosed then move _CurrentState, and each message is added to the
 * cache. A screen that registers a callback with ConnectionUI is told of each message; with none
 * registered, join and chat messages may appear as alarm toasts instead. A character change drops
 * the socket through ChagedCharacterInit, and resuming from pause reconnects through ReConnection.
 */
using UnityEngine;
using System.Collections;
using BestHTTP.WebSocket;
using BestHTTP;
using BestHTTP.Caching;
using System;
using SimpleJSON;
using System.Collections.Generic;
using System.Linq;

public class GuildChatManager : MonoBehaviour
{
    /// <summary>
    /// Only SOCKET_OPEN, CONNECTED and DISCONNECTED are set here.
    /// </summary>
    public enum State
    {
        INITALIZED,
        SOCKET_OPEN,
        CONNECTED,
        DISCONNECTED,
        FINISHED
    }

    /// <summary>
    /// Set by ConnectionUI. When present, messages go to this callback instead of a toast, and
    /// OnOpen hides the loading toast.
    /// </summary>
    Action _notifyConntionUi;

    GameCharacter _CurrentCharacter;

    /// <summary>
    /// Set by OnApplicationPause. While true, messages are still cached but neither notify the UI
    /// nor show a toast.
    /// </summary>
    bool isApplicationPause = false;

    private static GuildChatManager _instance;
    public static GuildChatManager Instance
    {
        get
        {
            if (!_instance)
            {
                _instance = FindObjectOfType(typeof(GuildChatManager)) as GuildChatManager;

                if (!_instance)
                {
                    _instance = new GameObject { name = "GuildChatManager" }.AddComponent(typeof(GuildChatManager)) as GuildChatManager;

                    DontDestroyOnLoad(_instance);
                }
            }
            return _instance;
        }
    }

    List<SChat> _cachedmessage = new List<SChat>();

    public List<SChat> _CachedMessage
    {
        get { return _cachedmessage; }
        set { _cachedmessage = value; }
    }

    public State _CurrentState { get; private set; }

    private WebSocket _Socket { get; set; }

    /// <summary>
    /// A null character is ignored. The character is remembered even when a socket already exists,
    /// but then nothing else happens, so a character change needs the socket dropped first, as
    /// ChagedCharacterInit does. A missing URL leaves _Socket null, so IsNull keeps returning true.
    /// </summary>
    public void InitSocket(GameCharacter seleted)
    {
        if (seleted == null)
        {
            return;
        }

        _CurrentCharacter = seleted;

        if (_Socket == null)
        {
            var url = seleted.GuildChatURI;

            if (string.IsNullOrEmpty(url))
            {
                Debug.LogWarning("Guild Url Is Not Exist");
                return;
            }

            _Socket = new WebSocket(new Uri(url));
            // The handshake carries the same cid, accesstoken and servername values as
            // CharacterManager's request headers.
            _Socket.InternalRequest.AddHeader("cid", _CurrentCharacter.CIDSTR);

            var account = Account.Get;

            _Socket.InternalRequest.AddHeader("accesstoken", string.Format("{0},{1},{2}", account.AccessToken, account.NPID, account.CyletixSN));
            _Socket.InternalRequest.AddHeader("servername", _CurrentCharacter.ServerName);
            _Socket.InternalRequest.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);

            // OnResponse receives the HTTP result of the handshake request.
            _Socket.InternalRequest.Callback = OnResponse;

            // Copies the global proxy address and credentials onto this request.
            if (HTTPManager.Proxy != null)
            {
                _Socket.InternalRequest.Proxy = new HTTPProxy(HTTPManager.Proxy.Address, HTTPManager.Proxy.Credentials, false);
            }

            _Socket.OnOpen = OnOpen;
            _Socket.OnMessage = OnMessageReceived;
            _Socket.OnClosed = OnClosed;
            _Socket.OnError = OnError;

            Connection();
        }
    }

    /// <summary>
    /// A finished, successful response is parsed as JSON with ErrorCode and ErrorMessage. A non-OK
    /// code shows an alert with the localized message while the guild window is open, and a toast
    /// otherwise. While _CurrentAlret is set, later error codes show neither alert nor toast. Error
    /// and timeout states do nothing.
    /// </summary>
    void OnResponse(HTTPRequest req, HTTPResponse res)
    {
        switch (req.State)
        {
            case HTTPRequestStates.Finished:
                if (res.IsSuccess)
                {
                    if (Debug.isDebugBuild)
                    {
                        Debug.Log(res.DataAsText);
                    }

                    var json = JSONNode.Parse(res.DataAsText);

                    int code = json["ErrorCode"].AsInt;

                    string message = json["ErrorMessage"].Value;

                    if (code != HTTPHelper.ERR_CODE_OK && _CurrentAlret == null)
                    {
                        CWindow window = CWindow.Get(UIDS.Guild);

                        if (window != null)
                        {
                            _CurrentAlret = CAlret.CreateAlret(PrefabTypes.Alret_OneButton)
                                .SetTitle(Localization.Get("Error"))
                                .SetMessage(Localization.Get(message))
                                .SetEventListener(OnArletCallBack);

                            _CurrentAlret.GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);

                        }
                        else
                        {
                            Toast.Show(1.5f, Localization.Get("fail_guildchat_join"));
                        }
                    }
                }
                break;

            case HTTPRequestStates.Error:
                break;
            case HTTPRequestStates.TimedOut:
				break;
        }
    }

    CAlret _CurrentAlret;

    /// <summary>
    /// Only a positive answer, with a UI callback registered and the guild window open, goes back a
    /// scene and clears _CurrentAlret; in other cases the alert reference stays set.
    /// </summary>
    public void OnArletCallBack(GameObject go, bool posive)
    {
        if (posive && _notifyConntionUi != null)
        {
            CWindow window = CWindow.Get(UIDS.Guild);
            if (window != null)
            {
                MainTitle.BackScene();
                _CurrentAlret = null;
            }
        }
    }

    /// <summary>
    /// Needs an earlier InitSocket, since it reads _CurrentCharacter. A different character gets
    /// its headers swapped onto the existing socket; then an open socket is closed and reopened,
    /// and the coroutine waits until it opens. A null character does nothing.
    /// </summary>
    public IEnumerator ReConnection(GameCharacter seleted)
    {
        if (seleted != null)
        {
            if (seleted.CID != _CurrentCharacter.CID)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.Log(seleted.CID + "@@" + _CurrentCharacter.CID);
                }
                // The old values are removed first so the request carries only the new character's
                // values.
                _Socket.InternalRequest.RemoveHeader("cid");
                _Socket.InternalRequest.RemoveHeader("accesstoken");
                _Socket.InternalRequest.RemoveHeader("servername");

                _Socket.InternalRequest.AddHeader("cid", seleted.CIDSTR);

                var account = Account.Get;

                _Socket.InternalRequest.AddHeader("accesstoken", string.Format("{0},{1},{2}", account.AccessToken, account.NPID, account.CyletixSN));
                _Socket.InternalRequest.AddHeader("servername", seleted.ServerName);
                _CurrentCharacter = seleted;
            }

            if (Debug.isDebugBuild)
            {
                Toast.Show(1.0f, "ReConnection!!!!!!");
            }

            if (_Socket != null && _Socket.IsOpen)
            {
                _Socket.Close();
            }

            Connection();

            // Polls once per fixed-update step until the socket reports open or has been set to
            // null.
            while (_Socket != null && !_Socket.IsOpen)
            {
                yield return new WaitForFixedUpdate();
            }
        }
    }

    public bool IsCachedMessage()
    {
        return _cachedmessage != null && _cachedmessage.Count > 0;
    }

    public void ConnectionUI(Action recevied)
    {
        _notifyConntionUi = recevied;
    }

    public void UnConnectionUI()
    {
        _notifyConntionUi = null;
    }

    /// <summary>
    /// Opens only a socket that exists and is not open; otherwise nothing happens.
    /// </summary>
    public void Connection()
    {
        if (_Socket != null && !_Socket.IsOpen)
        {
            _Socket.Open();
        }
    }

    /// <summary>
    /// Drops the socket, open or not, and the cached messages, so InitSocket builds a new socket
    /// for the next character.
    /// </summary>
    public void ChagedCharacterInit()
    {
        if (_Socket != null)
        {
            _Socket.Close();
            _Socket = null;
        }
        _CachedMessage.Clear();
    }

    /// <summary>
    /// Unlike ClearConnection and FullyCloseSocket, it also unregisters the UI callback and empties
    /// the message cache.
    /// </summary>
    public void CloseConnection()
    {
        UnConnectionUI();

        if (_cachedmessage != null)
        {
            ClearData();
        }

        if (_Socket != null)
            _Socket.Close();

        _Socket = null;
    }

    public void ClearConnection()
    {
        if (_Socket != null)
        {
            _Socket.Close();
            _Socket = null;
        }
    }

    public bool IsNull()
    {
        return _Socket == null;
    }

    /// <summary>
    /// Requires a socket; use IsNullOrClose when it may be null.
    /// </summary>
    public bool IsOpne()
    {
        return _Socket.IsOpen;
    }

    public bool IsNullOrClose()
    {
        if (_Socket == null || !_Socket.IsOpen)
        {
            return true;
        }

        return false;
    }

    public void ClearData()
    {
        _CachedMessage.Clear();
    }

    /// <summary>
    /// Messages are dropped without notice when there is no open socket.
    /// </summary>
    public void Send(string message)
    {
        if (_Socket != null && _Socket.IsOpen)
        {
            _Socket.Send(message);
        }
    }

    void OnOpen(WebSocket ws)
    {
        if (Debug.isDebugBuild)
        {
            Toast.Show(1.0f, "오픈");
        }

        _CurrentState = State.SOCKET_OPEN;

        if (_notifyConntionUi != null)
        {
            LoadingToast.Hide();
        }
    }

    /// <summary>
    /// Builds an SChat from the JSON, stamped with the local time in ticks at receipt. A CONNECTED
    /// status also collects the "Key" of each game and web member; each list is assigned only when
    /// its array is non-empty.
    /// </summary>
    void OnMessageReceived(WebSocket ws, string message)
    {
        long tick = System.DateTime.Now.Ticks;

        if (Debug.isDebugBuild)
        {
            Debug.Log(message);
        }

        JSONNode obj = JSONNode.Parse(message);

        SChat chat = new SChat();

        chat.IsRead = false;
        chat.Status = (SChat.ReceiveCode)obj["status"].AsInt;
        chat.Message = obj["Message"].Value;
        chat.CharacterName = obj["CharacterName"].Value;
        chat.GuildName = obj["GuildName"].Value;
        chat.AppMember = obj["WebMember"].Value;
        chat.GameMember = obj["GameMember"].Value;

        if (chat.Status == SChat.ReceiveCode.MESSAGE_CONNECTED)
        {
            _CurrentState = State.CONNECTED;

            List<string> game = new List<string>();
            var gameMembers = obj["GameMembers"].AsArray;
            if (gameMembers != null && gameMembers.Count > 0)
            {
                foreach (JSONNode member in gameMembers)
                {
                    game.Add(member["Key"].Value);
                }
                chat.GameMembers = game;
            }

            List<string> apps = new List<string>();
            var appMembers = obj["WebMembers"].AsArray;
            if (appMembers != null && appMembers.Count > 0)
            {
                foreach (JSONNode member in appMembers)
                {
                    apps.Add(member["Key"].Value);
                }
                chat.AppMembers = apps;
            }
        }

        chat.Tick = tick;

        // With 100 entries the check fails and the count grows to 101; from then on each new
        // message first removes the oldest, so the list holds at most 101.
        if (_CachedMessage.Count() > 100)
        {
            _CachedMessage.RemoveAt(0);
        }
        _CachedMessage.Add(chat);

        if (Debug.isDebugBuild)
        {
            Toast.Show(1f, _notifyConntionUi == null ? "유아이연결안됨" : "됨");
        }

        string txt = string.Empty;
        string name = string.Empty;

        // For a join, a game member name overrides an app member name when both are present.
        switch (chat.Status)
        {
            case SChat.ReceiveCode.MESSAGE_JOIN:
                if (chat.HasAppMember)
                {
                    name = chat.AppMember;
                }
                if (chat.HasGameMember)
                {
                    name = chat.GameMember;
                }
                txt = string.Format(Localization.Get("chat_join"), name);
                break;

            case SChat.ReceiveCode.MESSAGE_CHAT:
                if (chat.HasMessage)
                {
                    txt = string.Format("{0} : {1}", chat.CharacterName, chat.Message);
                }
                break;
        }

        // While paused, the message is cached but no callback or toast fires.
        if (isApplicationPause)
        {

        }
        else if (_notifyConntionUi != null)
        {
            _notifyConntionUi();
        }
        else
        {
            if (chat.Status == SChat.ReceiveCode.MESSAGE_JOIN || chat.Status == SChat.ReceiveCode.MESSAGE_CHAT)
            {
                // For a chat message, name stays empty, so any non-empty character name passes
                // this check; for a join, the player's own join is skipped. The guild chat push
                // preference must also be on.
                if (_CurrentCharacter.Name.CompareTo(name) != 0 && PrefsApplicationData.GetIsGuildChatPush())
                {
                    if (chat.Status == SChat.ReceiveCode.MESSAGE_CHAT)
                    {
                        // Only chat text passes through the tag check before the toast.
                        txt = Utils.CheckHeroesMMLTag(txt);
                    }

                    AlramToast.Show(txt);
                }
            }
        }
    }

    /// <summary>
    /// Only records the state; reconnection is attempted on resume in OnApplicationPause.
    /// </summary>
    void OnClosed(WebSocket ws, UInt16 code, string message)
    {
        _CurrentState = State.DISCONNECTED;
    }

    /// <summary>
    /// The server status code and message are added only when the handshake got a response.
    /// </summary>
    void OnError(WebSocket ws, System.Exception ex)
    {
        string errorMsg = string.Empty;
        if (ws.InternalRequest.Response != null)
            errorMsg = string.Format("Status Code from Server: {0} and Message: {1}", ws.InternalRequest.Response.StatusCode, ws.InternalRequest.Response.Message);

        if (Debug.isDebugBuild)
        {
            Debug.Log("GuildChat Socket Error " + ex.Message + errorMsg);
        }
    }

    void OnDestroy()
    {
        if (_Socket != null)
        {
            _Socket.Close();
        }
    }

    /// <summary>
    /// On resume, a null or closed socket starts ReConnection with the last character; with no
    /// character yet, ReConnection does nothing.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        isApplicationPause = pauseStatus;

        if (!pauseStatus && IsNullOrClose())
        {
            StartCoroutine(ReConnection(_CurrentCharacter));
        }
    }

    /// <summary>
    /// Drops the socket but keeps the cached messages and the UI callback.
    /// </summary>
    public void FullyCloseSocket()
    {
        if (_Socket != null)
        {
            _Socket.Close();
        }
        _Socket = null;
    }

    /// <summary>
    /// Feeds a synthetic message carrying only a status through OnMessageReceived with a null
    /// socket, so it is cached and reaches the UI callback like a server message.
    /// </summary>
    public void NetworkUnconnection()
    {
        JSONClass obj = new JSONClass();
        obj.Add("status",new JSONData((int)SChat.ReceiveCode.MESSAGE_UNCONNECTION));
    
		OnMessageReceived(null,obj.ToString());
    }

    /// <summary>
    /// A positive answer rebuilds the socket for the last character; InitSocket does so only when
    /// no socket exists.
    /// </summary>
    void AlretReConnection(GameObject go, bool posive)
    {
        if (posive)
        {
            InitSocket(_CurrentCharacter);
        }
    }
}
