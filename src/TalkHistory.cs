/*
 * Builds the talk history list from the chat manager's cached talks: one title row per character,
 * followed by that character's latest talks. It also starts a new chat by checking a typed name
 * with the server. That path runs OnClickNewChat, OnArletInputed and DoCharacterCheckName, with
 * OnResponse and DoResponse as the request callback. DoResponse sets _IsCheck, which
 * DoCharacterCheckName reads once its request coroutine ends and then clears. Failures while
 * building rows are posted to the error log URL rather than thrown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using BestHTTP;
using SimpleJSON;

public class TalkHistory : MonoBehaviour {

	[SerializeField]
	UILabel _lbNoting;
	[SerializeField]
	UITable _Offset;
	[SerializeField]
	GameObject _pfTalkitem;
	[SerializeField]
	GameObject _pfTalkTitle;

	/// <summary>
	/// False by default, so a failed or unanswered name check leaves the Talk window unopened.
	/// </summary>
	bool _IsCheck;

	TalkChatManager _ChatMgr {
		get { return TalkChatManager.Instance; }
	}

	void OnChatBugLog (string title, string message) {
		StartCoroutine (DoWriteErrorLog(title, message));
	}

	public void Init () {
		List<STalk> talks = new List<STalk> ();
		Dictionary<long, Dictionary<string, List<STalk>>> cachedTalk = _ChatMgr._CachedTalk;
		if (cachedTalk != null && cachedTalk.Count > 0) {
			_lbNoting.text = string.Empty;
			NGUITools.DestroyChildren(_Offset.transform);

			foreach (KeyValuePair<long, Dictionary<string, List<STalk>>> kt in cachedTalk) {
				// Talk 첫화면에서 표시되는 대화목록. <Character ID, Talk>
				foreach (List<STalk> conversation in cachedTalk[kt.Key].Values) {
					// Takes the last sent talk, game or app, in each conversation and ignores
					// other talk types, so each conversation adds at most one row.
					STalk talk = conversation.FindLast (s => {
						return s.Type == STalk.Types.GameSend || s.Type == STalk.Types.AppSend;
					});

					if (talk != null && !string.IsNullOrEmpty (talk.Message) && talk.Message.Length > 0) {
						// The outer key, a character ID, is stamped on the talk so the flat list
						// can be grouped by it afterwards.
						talk.SortGroupCID = kt.Key;
						talks.Add (talk);
					}
				}
			}

			// Sorting by Ticks before grouping keeps each group's talks newest first. GroupBy
			// yields groups in the order their first element appears, so the character with the
			// most recent talk comes first. Example: CID 7 at ticks 300 and 100 and CID 3 at tick
			// 200 give group 7 (300, 100), then group 3 (200).
			var orderedTalk = from talkGroup in talks.OrderByDescending( t => t.Ticks ).GroupBy( talk => talk.SortGroupCID, talk => talk )
				select new { CID = talkGroup.Key, Talks = talkGroup };

			if (talks != null && talks.Count <= 0) {
				_lbNoting.text = Localization.Get ("noting_talk");
			}

			foreach (var talkGroup in orderedTalk) {
				// Groups with a character ID of zero or less get no rows.
				if (talkGroup.CID > 0) {
					GameCharacter character = CharacterManager.Instance.GetCharacter (talkGroup.CID);
					try {
						if (talkGroup.Talks.Count() > 0) {
							TalkHistoryItem titleItem = NGUITools.AddChild (_Offset.gameObject, _pfTalkTitle).GetComponent<TalkHistoryItem> ();
							titleItem.SetTalkGroupRepresent (character, true);
						}

						// A failure while adding talk rows logs every talk of the group, with
						// fields separated by @@. A failure while adding the title row skips the
						// group's talk rows and logs its ID joined with the selected character's
						// ID.
						try {
							foreach (STalk t in talkGroup.Talks) {
								TalkHistoryItem item = NGUITools.AddChild (_Offset.gameObject, _pfTalkitem).GetComponent<TalkHistoryItem> ();
								// Each item gets OnRepostionOffset as its callback, which rebuilds
								// the whole list through Init.
								item.SetTalk (t, OnRepostionOffset);
								item.SetTalkGroupRepresent(character, false);
							}
						} catch(Exception) {
							foreach(STalk t in talkGroup.Talks) {
								string tlog = string.Format("{0}@@to{1}@@from{2}@@cid{3}@@{4}@@{5}", talkGroup.CID, t.ToName, t.FromName, t.CID, t.Message, t.MessageID);
								OnChatBugLog("Chat Error2", tlog);
							}
						}

					} catch(Exception) {
						OnChatBugLog("Chat Error", talkGroup.CID + string.Empty + CharacterManager.Instance.SeletedCharacter.CIDSTR);
					}
				}
			}

		} else {
			NGUITools.DestroyChildren(_Offset.transform);
			_lbNoting.text = Localization.Get ("noting_talk");
		}

		_Offset.Reposition();
	}

	public void OnRepostionOffset () {
		Init ();
	}

	public void OnArletInputed (GameObject go, bool positve) {
		if (positve == true) {
			CAlret alret = go.GetComponent<CAlret>();
			string name = alret.PostString;
			// A cancelled dialog or an empty name sends no request.
			if(!string.IsNullOrEmpty(name)) {
				StartCoroutine(DoCharacterCheckName(name));
			}
		}
	}

	public void OnClickNewChat () {
		GameObject dialog = AlretInput.CreateInputAlret ().SetTitle (Localization.Get ("new_chat"))
                                                          .SetMessage (Localization.Get ("input_new_chat_name"))
                                                          .SetEventListener (OnArletInputed).gameObject;
		
		dialog.GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);
	}

	// 로그전송(test)
	IEnumerator DoWriteErrorLog(string tag, string text) {
		if (UnityEngine.Debug.isDebugBuild) {
			Debug.Log (Context.Instance.URL_ERROR_LOG);
		}

		// Posts the tag and text along with the selected character's form fields and has no
		// response callback. The coroutine waits until the request finishes.
		HTTPRequest request = new HTTPRequest (new Uri (Context.Instance.URL_ERROR_LOG), HTTPMethods.Post);
		request.Tag = RequestTag.ERROR_LOG;
		request.AddHeader (HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);

		var form = CharacterManager.Instance.GetSelectedCharatectParams ();
		form.AddField ("Tag", tag);
		form.AddField ("Text", text);
		request.DisableCache = true;
		request.SetFields (form);
		request.Send ();
		yield return StartCoroutine (request);
	}
	
	// 캐릭터 이름 유효성 체크(ACK)
	IEnumerator DoCharacterCheckName (string name) {
		LoadingToast.Show (null);
		HTTPRequest request = new HTTPRequest (new Uri (Context.Instance.URL_CHECK_NAME), HTTPMethods.Post, OnResponse);
		request.DisableCache = true;
		request.Tag = RequestTag.CHECK_CHARACTER_NAME;
		request.AddHeader (HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
		
		var form = CharacterManager.Instance.GetSelectedCharatectParams ();
		form.AddField ("CharacterName", name);
		request.SetFields (form);
		request.Send ();
		yield return StartCoroutine (request);
		
		// The Talk window is opened only after the request coroutine ends, and only for a checked name.
		CWindow window = _IsCheck ? CWindow.CreateWindow (SceneManager.Instance._UIContainer, UIDS.Talk) : null;
		if (window != null) {
			GameCharacter character = CharacterManager.Instance.SeletedCharacter;
			Talk talk = window.transform.parent.GetComponent<Talk>();
			// On success, the Talk window is pushed and slides in while the friend list slides
			// out. Otherwise, the new window's Talk object is destroyed and an error alert is
			// shown.
			if(talk.SetFromToCharacter(character, name)) {
				CWindow.PushWindow(new CWindows(UIDS.Talk, window));
				window.OnShowAnimateMove(true, default(Vector3), 10f);
				
				window = CWindow.Get(UIDS.FriendList);
				window.OnHideAnimateMove(true, 10f, false);
			} else {
				MainTitle.SetTitle(UIDS.FriendList);
				NGUITools.Destroy(talk.gameObject);
				CAlret.CreateAlretSystemError("target_is_wrong", null);
			}
		}

		_IsCheck = false;
	}

	void DoResponse (RequestTag tag, HTTPResponse res) {
		string text = res.DataAsText;
		var json = JSONNode.Parse (text);
		if (UnityEngine.Debug.isDebugBuild) {
			Debug.Log ("TalkHistory Response ->" + text);
		}
		
		JSONNode response = json ["Response"];
		string errString = json ["ErrorMessage"].Value;
		int errCode = json ["ErrorCode"].AsInt;
		
		// Only CHECK_CHARACTER_NAME changes state on success. A nonzero error code shows the
		// server's message, and confirming that alert goes back a scene through OnArletCallback.
		if (errCode == HTTPHelper.ERR_CODE_OK) {
			switch (tag) {
			case RequestTag.CHECK_CHARACTER_NAME:
				_IsCheck = true;
				break;
			}
		} else {
			CAlret.CreateAlretSystemError (errString, OnArletCallback);
		}
		
		// Hidden here on a reply; OnResponse hides it when the request fails or times out.
		LoadingToast.Hide ();
	}

	void OnArletCallback (GameObject go, bool posive) {
		if (posive) {
			MainTitle.BackScene ();
		}
	}

	void OnResponse (HTTPRequest req, HTTPResponse res) {
		// Only the Finished, Error and TimedOut states are handled. A finished but unsuccessful
		// response and an error both show a system error with an empty message, and a timeout
		// shows the network alert with the request URI.
		switch (req.State) {
		case HTTPRequestStates.Finished:
			if (res.IsSuccess) {
				DoResponse (( RequestTag )req.Tag, res);
			} else {
				CAlret.CreateAlretSystemError (string.Empty, null);
				LoadingToast.Hide ();
			}
			break;
		case HTTPRequestStates.Error:
			CAlret.CreateAlretSystemError (string.Empty, null);
			LoadingToast.Hide ();
			break;
		case HTTPRequestStates.TimedOut:
			CAlret.CreateAlretNetowrkNotGood (req.Uri.ToString (), null, string.Empty);
			LoadingToast.Hide ();
			break;
		}
	}

	void Awake () {
	}
}
