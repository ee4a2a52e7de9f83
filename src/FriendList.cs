/*
 * Fetches the selected character's friend list when the DefaultList initializes. The response
 * becomes one flat list for SetListData: an online title row, online friends, an offline title
 * row, offline friends, then empty padding rows. Only page 1 sends a request, and a refresh skips
 * the loading toast. Transport failures raise alerts in OnResponse, and server errors raise a
 * system error with the server's message.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using System;

using BestHTTP;
using SimpleJSON;

public class FriendList : DefaultList {

	public HTTPRequest _CurrentRequest { get; private set; }

	protected override void DoInit ()
	{
		StartCoroutine(DoGetAPIData());
	}

	void Start () {
		
	}

	void OnStopMoving () {
		
	}

	//// 친구목록 가져오기
	protected override IEnumerator DoGetAPIData (int page = 1, bool isReflash = false) {	
		// Any other page yields nothing, so the coroutine ends at once.
		if (page == 1) {

			if (!isReflash)
				LoadingToast.Show(OnLoadingToastHide);

			//0 첫요청
			_CurrentRequest = new HTTPRequest( new Uri(Context.Instance.URL_FRIENDLSIT), HTTPMethods.Post, OnResponse );
			_CurrentRequest.DisableCache = true;
			_CurrentRequest.Tag = RequestTag.FRIEND_LIST;
			_CurrentRequest.AddHeader( HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent );
			/*Field*/
			_CurrentRequest.SetFields(CharacterManager.Instance.GetSelectedCharatectParams());

			if (Debug.isDebugBuild) {
				Debug.Log("URL : " + _CurrentRequest.Uri +  "Request Field :"  );
			}
			
			_CurrentRequest.Send();
			
			yield return StartCoroutine(_CurrentRequest);
		}
	}
	
		
	/// <summary>
	/// Detaches the callback before clearing and disposing, so a cancelled request never reaches
	/// OnResponse.
	/// </summary>
	private void CloseRequest()
	{
		if( _CurrentRequest != null )
		{
			_CurrentRequest.Callback = null;
			_CurrentRequest.Clear();
			_CurrentRequest.Dispose();
		}
	}
	
	private void OnLoadingToastHide()
	{
		CloseRequest();
	}

	private void OnDestroy() {
		CloseRequest();
	}
	
	void DoResponse (RequestTag tag, HTTPResponse res)
	{
		string data = res.DataAsText;

		
		JSONNode json = JSONNode.Parse(data);
		// Read before the error check; it is used only in the success branch.
		JSONNode friends = json ["Friends"];

		if ( Debug.isDebugBuild ) {
			Debug.Log("FriendList Response ->" +data);
		}
		int ecode = json["ErrorCode"].AsInt;
		string emsg = json["ErrorMessage"].Value;
		
		if( ecode == HTTPHelper.ERR_CODE_OK )
		{
			switch(tag)
			{
			case RequestTag.FRIEND_LIST :
				{
					List<object> result = new List<object>();

					JSONNode online = friends ["Online"];
					JSONNode offline = friends ["Offline"];// 오프라인
					
					// Each group starts with a title row that carries the group's online flag and
					// its node count.
					result.Add ( new GameFriend(true, true, online.Count) );
					foreach( JSONNode node in online.Childs )
					{
						result.Add (new GameFriend ( node["Name"].Value, node["Level"].Value, node["LastConnectTime"].Value, true, (byte)node["Class"].AsInt) );
					}

					result.Add ( new GameFriend(true, false, offline.Count) );
					foreach( JSONNode node in offline.Childs )
					{
						result.Add (new GameFriend ( node["Name"].Value, node["Level"].Value, node["LastConnectTime"].Value, false, (byte)node["Class"].AsInt) );
					}

					_container.Clear();

					if( result.Count > 0 )
					{
						// Pads the list to 16 rows: 3 online and 2 offline friends plus 2 titles
						// make 7 rows, so 9 empty rows are added; 16 or more rows get none.
						if ( result.Count < 16 ) {
							for ( int i = 0, max = 16 - result.Count; i < max; i++ ) {
								result.Add(new GameFriend(string.Empty));
							}
						}
						SetListData(result);
					}
				}
				break;
			}	
		}
		else
		{
			CAlret.CreateAlretSystemError(emsg);
		}
		LoadingToast.Hide();
	}
	
	/// <summary>
	/// A finished request with a failing status and an Error state both show a system error, and a
	/// timeout shows a network alert; success returns early because DoResponse hides the toast.
	/// </summary>
	void OnResponse(HTTPRequest req, HTTPResponse res)
	{
		switch( req.State )
		{
		case HTTPRequestStates.Finished:
			if( res.IsSuccess )
			{
				DoResponse( (RequestTag) req.Tag, res );
				return;
			}
			//Connection Failed
			CAlret.CreateAlretSystemError(string.Empty);
			break;
			
		case HTTPRequestStates.Error:
			
			CAlret.CreateAlretSystemError(string.Empty);	
			break;
			
		case HTTPRequestStates.TimedOut:
			
			//Net Connection Need
			CAlret.CreateAlretNetowrkNotGood(req.Uri.ToString(), null, string.Empty);
			break;	
		}
		LoadingToast.Hide();
	}

}
