/*
 * Displays one chat bubble, with its time, its sender, a kind tag (GAME or APP) and a read or
 * resend marker chosen by direction and send state. Game messages with item markup become tappable
 * and open an item tooltip list. A failed send offers resend, which reconnects first if needed, or
 * delete, which is passed to the parent Talk through SendMessage.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using System;

public class TalkMessageItem : MonoBehaviour
{
    [SerializeField] private UILabel _lbMessage;
    [SerializeField] private UILabel _lbDate;

    [SerializeField] private UILabel _lbKind;
    [SerializeField] private UILabel _lbSender;

    [SerializeField] private UILabel _lbRead;
    [SerializeField] private UISprite _spKind;
    [SerializeField] private UISprite _spbtnResend;
    [SerializeField] private UISprite _spbtnResendR;

    public STalk _CurrentItem { get; private set; }
    private List<KeyValuePair<string, string>> _ToolTips;

	/// <summary>
	/// Game-sent messages from others are parsed for markup tags, which collects tooltip entries
	/// into _ToolTips. When any are found, the label turns white and its collider is enabled,
	/// making the text tappable. _lbSender exists only on some prefabs, so it is optional.
	/// </summary>
	public void SetTalkMessage(STalk talk)
	{
        _CurrentItem = talk;
        if (talk.Type == STalk.Types.GameSend && talk.Target == STalk.RequestTagets.OUTHER)
        {
			_ToolTips = new List<KeyValuePair<string, string>>();
			talk.Message = Utils.CheckHeroesMMLTag(talk.Message, _ToolTips, "[000000]");
			if (_ToolTips != null && _ToolTips.Count > 0)
			{
				_lbMessage.color = Color.white;
				_lbMessage.GetComponent<BoxCollider>().enabled = true;
			}
        }
		_lbMessage.text = talk.Message;
        _lbMessage.pivot = UIWidget.Pivot.TopLeft;

        _lbDate.text = Utils.GetAmPm(new DateTime(talk.Ticks, DateTimeKind.Local));

        if (_lbSender != null)
        {
            _lbSender.text = talk.FromName;
        }
		if (talk.Target == STalk.RequestTagets.MY)
		{
			_lbKind.gameObject.SetActive(false);
			_spKind.gameObject.SetActive(false);
			_lbRead.gameObject.SetActive(true);
            _spbtnResend.gameObject.SetActive(false);
            // An outgoing message not yet sent shows the resend button in place of the read
            // marker.
            if (!talk.IsSend)
            {
                _lbRead.gameObject.SetActive(false);
                _spbtnResend.gameObject.SetActive(true);
            }
		}
		else
		if (talk.Target == STalk.RequestTagets.OUTHER)
		{
			_spKind.gameObject.SetActive(true);
			_lbKind.gameObject.SetActive(true);
			// Any incoming type other than GameSend is labeled APP.
			_lbKind.text = (talk.Type == STalk.Types.GameSend) ? "GAME" : "APP";
		}
	}

	public void ChangeStateRead()
	{
		_lbRead.gameObject.SetActive(false);
	}

    public void ChangeResend()
    {
        _spbtnResend.gameObject.SetActive(true);
    }

	public void ChangeStateOffline()
	{
		_lbRead.gameObject.SetActive(false);
		_spKind.gameObject.SetActive(true);
		_lbKind.gameObject.SetActive(true);
	}

    /// <summary>
    /// Yes spins the resend icon and retries the send. No deletes the bubble through the Talk
    /// window's DeleteTalkItem, found by its UI ID.
    /// </summary>
    private void OnResendAlretEvent(GameObject go, bool posive)
    {
        if (posive)
        {
            _spbtnResendR.GetComponent<TweenRotation>().enabled = true;         
            StartCoroutine(StartWaitForSocketOpen());
        }
        else
        {
            CWindow window = CWindow.Get(UIDS.Talk);	
            window.transform.parent.SendMessage("DeleteTalkItem", this);
        }
    }

	public void OnClickReSend()
	{
        CAlret.CreateAlret(PrefabTypes.Alret_TwoButton)
              .SetTitle(Localization.Get("whisper"))
              .SetMessage(Localization.Get("resend_title"))
              .SetEventListener(OnResendAlretEvent)
			  .SetPositveName(Localization.Get("send"))
			  .SetNegativeName(Localization.Get("delete"))
              .GetComponentInChildren<CWindow>()
              .OnShowAnimateAlpha(true);
	}

    /// <summary>
    /// Waits for a reconnect when the socket is null or closed, so the resend is not attempted on a
    /// dead connection.
    /// </summary>
    public IEnumerator StartWaitForSocketOpen()
    {
        if (TalkChatManager.Instance.IsNullOrClose())
        {
            yield return StartCoroutine(TalkChatManager.Instance.ReConnection());
        }
        TalkChatManager.Instance.SendMessage(_CurrentItem, true);
    }

	/// <summary>
	/// Closes the keyboard and resets the list height first, then shows the tooltip entries
	/// collected in SetTalkMessage along with the sender's name.
	/// </summary>
	public void OnClickToolTip()
	{
        CWindow window = CWindow.Get(UIDS.Talk);	
        Talk talk = window.GetComponentInParent<Talk>();
        talk.OnClickListArea(); 
        AlretItemToolTips.CreateToolTipsAlret()
                  .SetItemToolTips(_ToolTips, _CurrentItem.FromName, UIDS.Talk)
                  .SetTitle(Localization.Get("choose_item_tooltip"))
                  .GetComponentInChildren<CWindow>()
                  .OnShowAnimateAlpha(true);
	}
}
