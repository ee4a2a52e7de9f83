/*
 * Loads the megaphone feed from the server page by page into the inherited list. DoGetAPIData
 * sends a POST with the selected character's fields, OnResponse routes a finished request to
 * DoResponse, and DoResponse parses the JSON into MegaPhone rows. Closing the loading toast or
 * destroying the list drops the current request.
 */
using UnityEngine;
using BestHTTP;
using SimpleJSON;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class MegaphoneList : DefaultList {
	[SerializeField]	UILabel			_lbError;
	
	public HTTPRequest _CurrentRequest {
		get; private set;
	}

	public void InitMegaphoneList() {
		// Before any request has been made this runs the base AsyncInit; afterwards it runs the
		// base Clear(false) instead.
		if( _CurrentRequest == null ) {
			StartCoroutine( AsyncInit(null) );
		} else {
			StartCoroutine( Clear(false) );
		}
	}

	protected override void DoInit() {
		StartCoroutine (DoGetAPIData (1,false));
	}

	void CloseRequest() {		
		if( _CurrentRequest != null ) {
			// Detaching the callback first means a dropped request no longer calls OnResponse.
			_CurrentRequest.Callback = null;
			_CurrentRequest.Clear();
			_CurrentRequest.Dispose();
		}
		LoadingToast.UnHideEventListener ();
	}

	void OnLoadingToastHide() {
		CloseRequest ();
	}

	void OnDestroy() {
		CloseRequest ();
	}

	protected override IEnumerator DoGetAPIData(int page = 1, bool isReflash = false) {
		if( !isReflash ) {
			LoadingToast.Show(OnLoadingToastHide);
		}
		_CurrentRequest = new HTTPRequest(new System.Uri(Context.Instance.URL_MEGAPHONE_LIST), HTTPMethods.Post, OnResponse);
		_CurrentRequest.DisableCache = true;
		_CurrentRequest.Tag = RequestTag.MEGAPHONE_LIST;
		_CurrentRequest.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
		
		WWWForm form = CharacterManager.Instance.GetSelectedCharatectParams();
		form.AddField("count", _LimitListCount);
		// Later pages send the RID of the last loaded entry, and paging stops without a request
		// once that entry is over a day old, e.g. 25 hours gives TotalDays about 1.04.
		if (page > 1) {
			MegaPhone lastMegaphone = _container[(_container.Count - 1)] as MegaPhone;
			form.AddField("lastMegaphoneID", lastMegaphone.RID.ToString());
			System.DateTime regDate = lastMegaphone.RegDate;
			System.DateTime current = System.DateTime.Now.ToLocalTime();
			System.TimeSpan span = current - regDate;	
			if (span.TotalDays > 1) {					
				LoadingToast.Hide();	
				yield break;
			}					
		} else {
			form.AddField("lastMegaphoneID", "0");
		}
		_CurrentRequest.SetFields(form);
		_CurrentRequest.Send();

		// HTTPRequest is itself an enumerator, so this waits until the request is done.
		yield return StartCoroutine(_CurrentRequest);
	}

	void DoResponse(RequestTag tag, HTTPResponse res) {
		string strJson = res.DataAsText;
	
		if (Debug.isDebugBuild) 
			Debug.Log("MegaphoneList Response ->>" + strJson);
		
		JSONNode js = JSONNode.Parse(strJson);
		
		JSONNode jsonResult = js["Result"];
		int code = js["ErrorCode"].AsInt;
		string message = js["ErrorMessage"].Value;
		
		// Only a success code adds rows; any other code shows the server's message in an alert.
		if (code == HTTPHelper.ERR_CODE_OK) {
			switch (tag) {
				case RequestTag.MEGAPHONE_LIST:
				{
					List<object> megaphones = new List<object>();
					foreach (JSONNode elem in jsonResult.Childs) 						
					{																		
						string CharName = elem["CharName"].Value;
						string CID = elem["CID"].Value;
						string Content = elem["Content"].Value;
						double RegDate = elem["RegDate"].AsDouble;
						string RID = elem["RID"].Value;
						megaphones.Add(new MegaPhone (CharName, CID, Content, RegDate, RID));
					}
					
					if(megaphones.Count > 0) {
						_lbError.gameObject.SetActive(false);						
						SetListData(megaphones);
					} else {
						// An empty page shows the no-megaphone text only when nothing is loaded
						// yet, so running out of older entries keeps the existing rows.
						if (_container.Count <= 0) {
							_lbError.gameObject.SetActive(true);
							_lbError.text = Localization.Get("not_megaphone_list");	
						}
					}
				}
				break;
			}
		} else {
			CAlret.CreateAlretSystemError(message);
		}
		// The toast is hidden on both success and server error codes; OnResponse hides it on HTTP failures.
		LoadingToast.Hide();
	}


	void OnResponse(HTTPRequest req, HTTPResponse res) {
		// Each failure state shows its own alert and hides the toast here, since DoResponse is
		// reached only for successful finished responses.
		switch (req.State) {
			case HTTPRequestStates.Finished:
				if (res.IsSuccess) {
					DoResponse((RequestTag)req.Tag, res);
				} else {
					CAlret.CreateAlretSystemError();
					LoadingToast.Hide();
				}
				break;			
			case HTTPRequestStates.Error:
				CAlret.CreateAlretSystemError();
				LoadingToast.Hide();
				break;			
			case HTTPRequestStates.TimedOut:	
			CAlret.CreateAlretNetowrkNotGood(req.Uri.ToString(), null);
				LoadingToast.Hide();
				break;
		}
	}
}
