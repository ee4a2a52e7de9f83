/*
 * Runs the gold transfer between two of the player's own characters. The screen lists every
 * character other than the selected one as a receiver. The amount comes back from an input window.
 * Sending is a two-step server exchange. A confirm alert leads to a check request (CheckGold), and
 * a successful check opens an auth alert. The alert's callback then makes the final transfer
 * request (SendGoldAPI). Both requests share _CurrentRequest and OnResponse, which routes by the
 * request tag. CloseRequest detaches and disposes whichever request is current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using SimpleJSON;
using UnityEngine;

public class SendGold : MonoBehaviour
{
	[SerializeField]
	private UITable _RecevierCharacters;
	[SerializeField]
	private UILabel _lbTotGold;

	/// <summary>
	/// Receiver list items. OnInit fills this list, and GetCheckedCharacter searches it.
	/// </summary>
	private List<MyCharacterListItem> _Items = new List<MyCharacterListItem>();
	private CharacterManager _CharacterMgr;
	/// <summary>
	/// Amount to send. It is set only by CallBackInputGold, and OnClickSend requires it to be above
	/// 99999.
	/// </summary>
	private long _lSendGold;
	[SerializeField]
	private UILabel _lbNickName;
	[SerializeField]
	private UILabel _lbLevelNClass;
	[SerializeField]
	private UILabel _lbHaveGold;
	[SerializeField]
	private UISprite _spCharacterPicture;

	/// <summary>
	/// The latest request from CheckGold or SendGoldAPI. Each new request replaces it.
	/// </summary>
	public HTTPRequest _CurrentRequest { get; private set; }

	/// <summary>
	/// Fills the sender labels from the selected character. It then adds a list item for every
	/// other character and collects the MyCharacterListItem component from each child of the table.
	/// </summary>
	private IEnumerator OnInit()
	{
		_CharacterMgr = CharacterManager.Instance;
		var selected = _CharacterMgr.SeletedCharacter;
		if (selected != null)
		{
			_lbNickName.text = selected.Name;
			_lbHaveGold.text = selected.Gold.ToString("n0");
			_lbLevelNClass.text = string.Format("{0}Lv. {1}", selected.Level, selected.ClassName);
			_spCharacterPicture.spriteName = Utils.GetCharacterClassToSpriteName(selected.Class);
		}

		foreach (var character in _CharacterMgr.Characters)
		{
			if (!selected.Equals(character))
			{
				var item = NGUITools.AddChild(_RecevierCharacters.gameObject, PrefabManager.Instance.GetPrefab(PrefabTypes.MyCharacterListItem)).GetComponent<MyCharacterListItem>();
				item.SetCharacter(character);
			}
		}
		foreach (var t in _RecevierCharacters.GetChildList())
		{
			this._Items.Add(t.GetComponent<MyCharacterListItem>());
		}
		yield return null;
	}

	/// <summary>
	/// Loads the localization CSV from Resources at "Localization/Localization" before Start runs.
	/// The later Localization.Get calls depend on this.
	/// </summary>
	private void Awake()
	{
		const string _R = "Localization";
		string path = string.Format("{0}/{1}", _R, _R);
		var textasset = Resources.Load(path) as TextAsset;
		Localization.LoadCSV(textasset.bytes);
	}

	private void Start()
	{
		StartCoroutine(OnInit());
	}

	public void OnClickIptMoney()
	{
		var window = CWindow.Get(UIDS.InputGold);
		// Reuses an open input window if one exists, so only one is created.
		if (window == null) window = CWindow.CreateWindow(gameObject, UIDS.InputGold);
		var iptgold = window.GetComponentInParent<InputGold>();
		// Hands the input window the sender, the current amount and the callback that stores the
		// new amount.
		iptgold.SetSeletedCharacter(_CharacterMgr.SeletedCharacter, _lSendGold, CallBackInputGold);
		window.OnShowAnimateMove(true, new Vector3(0, -197, 0));
	}

	private void CallBackInputGold(GameObject go, float gold)
	{
		// The float is truncated toward zero: 150000.7 becomes 150000.
		_lSendGold = (long)gold;
		_lbTotGold.text = _lSendGold.ToString("n0");
	}

	public void OnHideNotify(bool animation)
	{
		var window = CWindow.Get(UIDS.SendGoldHistory);
		// Destroys the parent of the history window, not just the window component.
		if (window != null) NGUITools.DestroyImmediate(window.transform.parent.gameObject);
	}

	private MyCharacterListItem GetCheckedCharacter()
	{
		if (this._Items != null && this._Items.Count > 0)
		{
			// Returns the first item whose character is checked. It returns null if none is
			// checked.
			return this._Items.Find(s => s.GetCharacterBeChecked() != null);
		}
		return null;
	}

	private void CloseRequest()
	{
		// Clearing Callback before disposing keeps OnResponse from running for this request.
		if (this._CurrentRequest != null)
		{
			this._CurrentRequest.Callback = null;
			this._CurrentRequest.Clear();
			this._CurrentRequest.Dispose();
		}
		LoadingToast.UnHideEventListener();
	}

	private void OnLoadingToastHide()
	{
		CloseRequest();
	}

	private void OnDestroy()
	{
		CloseRequest();
	}

	public void OnClickSend()
	{
		var selected = GetCheckedCharacter();
		if (selected == null)
		{
			Toast.Show(1, Localization.Get("not_send_char"));
			return;
		}

		// The amount must be at least 100000. For example, 99999 shows the lack-of-gold toast and
		// 100000 goes on.
		if (this._lSendGold <= 99999)
		{
			Toast.Show(1, Localization.Get("lack_send_gold"));
			return;
		}
		var toCharacter = selected.GetCharacterBeChecked();
		var FromCharacter = this._CharacterMgr.SeletedCharacter;
		string msg = string.Format(Localization.Get("send_gold_question"), FromCharacter.Name, toCharacter.Name, this._lSendGold);
		var alret = CAlret.CreateAlret(PrefabTypes.Alret_TwoButton).SetMessage(msg);
		alret.SetTitle(Localization.Get("send_gold"));
		// The two-button alert calls OnCallBackDoSendGold, and only its positive answer starts the
		// check request.
		alret.SetEventListener(this.OnCallBackDoSendGold);
		alret.GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);
	}

	public void OnCallBackDoSendGold(GameObject go, bool isSend)
	{
		if (isSend) StartCoroutine(this.CheckGold());
	}


	private IEnumerator SendGoldAPI(string sendgold, string tocid, string pass, bool isotp)
	{
		LoadingToast.Show(OnLoadingToastHide);

		// Final transfer step. It is reached only from AuthAlretCallback after a successful check.
		_CurrentRequest = new HTTPRequest(new Uri(Context.Instance.URL_SEND_GOLD), HTTPMethods.Post, OnResponse);
		_CurrentRequest.DisableCache = true;
		_CurrentRequest.Tag = RequestTag.SEND_GOLD;

		//Request Header
		_CurrentRequest.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
		//Request Field
		var form = CharacterManager.Instance.GetSelectedCharatectParams();
		form.AddField("sendCount", sendgold);
		form.AddField("toCID", tocid);
		// isotp decides the field name, so the server receives the code as either authCode or
		// secondpassword.
		if (isotp)
		{
			form.AddField("authCode", pass);
		}
		else
		{
			form.AddField("secondpassword", pass);
		}

		_CurrentRequest.SetFields(form);
		//send request
		_CurrentRequest.Send();

		// The logged line shows a masked placeholder in place of the code or password.
		if (Debug.isDebugBuild) Debug.Log("URL : " + _CurrentRequest.Uri + "Request Field  sendCount toCID authCode secondpassword:" + sendgold + "@" + isotp + "@" + tocid + "@" + "****");

		yield return StartCoroutine(_CurrentRequest);
		// Runs only after the request coroutine has finished and clears the local copy of the
		// code.
		pass = string.Empty;
	}


	private IEnumerator CheckGold()
	{
		LoadingToast.Show(OnLoadingToastHide);

		_CurrentRequest = new HTTPRequest(new Uri(Context.Instance.URL_CHECK_GOLD), HTTPMethods.Post, OnResponse);
		_CurrentRequest.DisableCache = true;
		_CurrentRequest.Tag = RequestTag.GOLD_CHECK;

		//Request Header
		_CurrentRequest.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);

		//Request Field 
		var form = CharacterManager.Instance.GetSelectedCharatectParams();
		form.AddField("sendCount", _lSendGold.ToString());

		// The receiver is read from the active toggle in group 3. Its parent's list item supplies
		// CIDSTR, so this step does not use GetCheckedCharacter.
		var active = UIToggle.GetActiveToggle(3);
		var item = active.transform.parent.GetComponent<MyCharacterListItem>();
		form.AddField("toCID", item._CurrentItem.CIDSTR);
		_CurrentRequest.SetFields(form);
		_CurrentRequest.Send();
		if (Debug.isDebugBuild) Debug.Log("URL : " + _CurrentRequest.Uri + "Request Field  sendCount toCID authCode secondpassword:" + item._CurrentItem.CIDSTR + "@" + _lSendGold);
		yield return StartCoroutine(_CurrentRequest);
	}

	private void OnResponse(HTTPRequest req, HTTPResponse res)
	{
		// Only a Finished request with a successful response reaches DoResponse. Error and
		// TimedOut show alerts, and any other state is ignored.
		switch (req.State)
		{
			case HTTPRequestStates.Finished:
				if (res.IsSuccess)
				{
					DoResponse((RequestTag)req.Tag, res);
				}
				else
				{
					CAlret.CreateAlretSystemError(string.Empty);
				}
				break;
			case HTTPRequestStates.Error:
				CAlret.CreateAlretSystemError(string.Empty);
				break;
			case HTTPRequestStates.TimedOut:
				CAlret.CreateAlretNetowrkNotGood(req.Uri.ToString());
				break;
		}
	}

	public void AuthAlretCallback(GameObject go, bool isnegative)
	{
		// A negative answer, or an alert without post data, sends nothing.
		if (!isnegative)
		{
			var auth = go.GetComponent<AuthAlret>();
			if (auth.IsPost)
			{
				// The receiver and amount for the final request come from the check response JSON
				// stored on the alert, not from this screen's fields.
				var requestList = auth.PostJsonNode;
				string tocid = requestList["toCID"].Value;
				string gold = requestList["sendCount"].Value;
				string authCodeorPassword = auth.PostString;
				bool isotp = auth.PostBool;
				StartCoroutine(this.SendGoldAPI(gold, tocid, authCodeorPassword, isotp));
			}
		}
	}

	private void DoResponse(RequestTag tag, HTTPResponse res)
	{
		string data = res.DataAsText;
		JSONNode jsonNode = JSON.Parse(data);
		if (Debug.isDebugBuild) Debug.Log(data);
		// Any ErrorCode other than ERR_CODE_OK shows the server's ErrorMessage in a system error
		// alert.
		int errorcode = jsonNode["ErrorCode"].AsInt;
		string errmsg = jsonNode["ErrorMessage"].Value;
		var selectedCharacter = CharacterManager.Instance.SeletedCharacter;
		if (errorcode == HTTPHelper.ERR_CODE_OK)
		{
			switch (tag)
			{
				case RequestTag.GOLD_CHECK:
					{ //Check Response Ok. 2차비밀번호입력창 또는 , OTP입력 화면. 
						var authwindow = AuthAlret.CreateAuthAlret(this.gameObject, PrefabTypes.Alret_Auth);
						// The selected character's OTP flag picks the auth title. The same flag is
						// posted back as isotp, which decides which field carries the code.
						authwindow.SetAuthTitle(selectedCharacter.OTP);
						authwindow.SetEventListener(this.AuthAlretCallback);
						authwindow.SetPostBool(selectedCharacter.OTP);
						authwindow.SetPostJson(jsonNode);
						authwindow.SetMessage(Localization.Get("send_gold_notice"));
						authwindow.GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);
						break;
					}
				case RequestTag.SEND_GOLD:
					{ //최종 골드 송금 확인 Response
						long result = -1;
						// The new balance is applied only if Gold parses. Otherwise nothing
						// changes and no toast appears.
						if (long.TryParse(jsonNode["Gold"].Value, out result))
						{
							selectedCharacter.Gold = result;
							_lbHaveGold.text = result.ToString("n0");
							Toast.Show(1.2f, Localization.Get("send_gold_done"));
						}
						break;
					}
			}

		}
		else
		{
			//에러 팝업 
			CAlret.CreateAlretSystemError(errmsg);
		}
		// Hides the loading toast for every tag and error code once the response is parsed.
		LoadingToast.Hide();
	}

	public void OnClickHistory()
	{ //송금내역보기 
		var window = CWindow.Get(UIDS.SendGoldHistory);
		if (window != null)
		{
			NGUITools.DestroyImmediate(window.transform.parent.gameObject);
		}
		// Any old history window is destroyed first, so only one fresh window sits under the scene
		// UI container.
		window = CWindow.CreateWindow(SceneManager.Instance._UIContainer, UIDS.SendGoldHistory);
		window.OnShowAnimateMove(true);
	}
}
