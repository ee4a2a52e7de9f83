/*
 * Displays one row of the whisper history list, either as a character header that shows an
 * unread-count badge or as a conversation row. A row can remove its conversation after
 * confirmation and then call the listener given in SetTalk. Tapping a row opens a Talk window for
 * that character and name, which replaces the friend list only when the recipient is accepted.
 */
using UnityEngine;
using System;

public class TalkHistoryItem : MonoBehaviour
{
    [SerializeField] private UILabel _lbName;
    [SerializeField] private UILabel _lbMessage;
    [SerializeField] private UISprite _spCnt;
    public GameCharacter _CurrentCharacter { get; private set; }
    public STalk _CurrentItem { get; private set; }

    public Types Type { get; set; }

    private System.Action RemoveEventListener;

    public enum Types
    {
        MY_CHARACTER,
        TALK,
    }

    private float GetTextWidth()
    {
        _lbName.AssumeNaturalSize();
        return _lbName.width;
    }

    /// <summary>
    /// The row shows the other party's name: ToName for messages we sent and FromName otherwise.
    /// Game-sent messages from others have their markup tags processed with a black color code
    /// before the text is displayed. A null talk is only reported to analytics.
    /// </summary>
    public void SetTalk(STalk talk, Action action)
    {
        _CurrentItem = talk;
        if (talk != null)
        {
			if (talk.Target == STalk.RequestTagets.MY)
			{
				_lbName.text = talk.ToName;
			}
			else
			{
				_lbName.text = talk.FromName;
				if (talk.Type == STalk.Types.GameSend && talk.Target == STalk.RequestTagets.OUTHER)
				{
					talk.Message = Utils.CheckHeroesMMLTag(talk.Message, null, "[000000]");
				}
			}
            _lbMessage.text = talk.Message;
        }
        else
        {
            AnalyticsBox.ClickAnalytics("SetTalk :: talk null");
        }
        RemoveEventListener = action;
    }

    /// <summary>
    /// With writeLable false, the label keeps its existing text, which is used both to measure the
    /// name and as the key for the new-message count. The badge is placed 10 units right of the
    /// name at y 18; for example, x 0 and a width of 120 give x 130. It is shown only when the
    /// count is positive.
    /// </summary>
    public void SetTalkGroupRepresent(GameCharacter character, bool writeLable = true)
    {
        _CurrentCharacter = character;
        //Add NewCount
        if (writeLable)
        {
            _lbName.text = character.Name;
        }
        else
        {
            float textWidth = GetTextWidth();
            int newCount = TalkChatManager.Instance.GetNewReceviedCount(character.CID, _lbName.text);
            if (newCount > 0)
            {
                _spCnt.gameObject.SetActive(true);
                _spCnt.transform.localPosition = new Vector3(_spCnt.transform.localPosition.x + textWidth + 10f, 18f, 0f);
                _spCnt.GetComponentInChildren<UILabel>().text = newCount.ToString();
			}
        }
    }

    public void OnAlretEvent(GameObject go, bool positive)
    {
        if (positive)
        {
            CAlret alret = go.GetComponent<CAlret>();
            // PostString was set to the row's name in OnClickRemove, so the listener runs only
            // after that recipient's talks are removed.
            string toname = alret.PostString;
			if (TalkChatManager.Instance.RemoveTalksByToName(_CurrentCharacter, toname))
			{
                if(RemoveEventListener != null)
                    RemoveEventListener();
			}
        }
    }

    public void OnClickRemove()
    {
        string name = _lbName.text;
        CAlret.CreateAlret(PrefabTypes.Alret_TwoButton)
              .SetTitle(Localization.Get("Notice"))
              .SetMessage(string.Format(Localization.Get("doyou_exit_whisper"), name))
              .SetEventListener(OnAlretEvent)
              .SetPostString(name)
			  .GetComponentInChildren<CWindow>()
			  .OnShowAnimateAlpha(true);
    }

    public void OnClickHistory()
    {        
        string name = _lbName.text;
        if (Debug.isDebugBuild) Debug.Log(name + "@@" + _CurrentCharacter);
        if (!string.IsNullOrEmpty(name) && _CurrentCharacter != null)
        {
            CWindow window = CWindow.CreateWindow(SceneManager.Instance._UIContainer, UIDS.Talk);
            if (window != null)
            {
                Talk talk = window.transform.parent.GetComponent<Talk>();
				// On refusal (self or blocked), the new Talk window is destroyed and the friend
				// list title is restored, and the window is never pushed.
				if (talk.SetFromToCharacter(_CurrentCharacter, name))
				{
	                CWindow.PushWindow(new CWindows(UIDS.Talk, window));	
	                window.OnShowAnimateMove(true, new Vector3());	

	                window = CWindow.Get(UIDS.FriendList);	
	                window.OnHideAnimateMove(true);
				}
				else
				{
					MainTitle.SetTitle(UIDS.FriendList);
					NGUITools.Destroy(talk.gameObject);
					CAlret.CreateAlretSystemError("target_is_wrong");					
				}
            }
        }
    }
}
