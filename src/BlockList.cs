/*
 * Shows and edits the selected character's whisper block list. OnView fetches the list,
 * OnClickAddBlock opens an input alert whose positive answer posts a name, and each row's remove
 * button posts that row's ID. All three coroutines share the one _CurrentRequest field and the
 * OnResponse callback, which passes successful responses to DoResponse by request tag. A removal
 * result reaches the waiting coroutine only through the IsRemoveBlock flag. Each request shows a
 * loading toast registered with OnLoadingToastHide, which closes the current request.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using BestHTTP;
using SimpleJSON;

public class BlockList : MonoBehaviour {

	[SerializeField]
	UITable _Offset;
	[SerializeField]
	GameObject _pfBlockItem;
	[SerializeField]
	UILabel _lbNoting;

	/// <summary>
	/// Set by DoResponse when the server accepts a removal and cleared by DoRemoveWhisperBlocks
	/// once the row is gone; it is the only link from the callback back to that coroutine.
	/// </summary>
	private bool IsRemoveBlock = false;
	/// <summary>
	/// Holds only the latest request: starting another overwrites it, so CloseRequest can cancel
	/// only the most recent one.
	/// </summary>
	public HTTPRequest _CurrentRequest { get; private set; }
	public AlretInput _CurrentAlret  { get; private set; }
	
	/// <summary>
	/// Listener for the add alert; a negative answer does nothing, a positive one reads the typed
	/// name from the alert's CAlret and posts it.
	/// </summary>
	public void OnAddInputedNickName(GameObject go, bool Positive) {
		if(Positive) {
			string name = go.GetComponent<CAlret>().PostString; 
			StartCoroutine(DoAddWhisperBlocks(name));
		}
	}
	
	public void OnView () {
		StartCoroutine(DoGetWhisperBlocks());
	}

	public void OnClickAddBlock () {
		_CurrentAlret = AlretInput.CreateInputAlret();
		_CurrentAlret
			.SetTitle(Localization.Get("add_block"))
			.SetMessage(Localization.Get("add_block_tip"))
			.SetEventListener(OnAddInputedNickName)
			.GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);
	}

	public void OnClickRemoveWhisper (Block block)
	{
		StartCoroutine(DoRemoveWhisperBlocks(block));	
	}

	/// <summary>
	/// The callback is detached before clearing and disposing, so OnResponse is not run for a
	/// request that was closed. The toast listener is released even when no request exists.
	/// </summary>
	private void CloseRequest()
	{
		if( _CurrentRequest != null )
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

	private void SetLabelForNotingBlockList() {
		_lbNoting.text = Localization.Get("not_blocklist");
	}

	//// 차단 삭제 
	IEnumerator DoRemoveWhisperBlocks (Block block)
	{
		LoadingToast.Show(OnLoadingToastHide);

		_CurrentRequest = new HTTPRequest( new Uri(Context.Instance.URL_ADD_WISPER_BLOCK), HTTPMethods.Post, OnResponse );
		_CurrentRequest.DisableCache = true;
		// The tag is what lets DoResponse tell a removal from an addition.
		_CurrentRequest.Tag = RequestTag.REMOVE_WHISPER_BLOCK;
		_CurrentRequest.AddHeader( HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent );

		WWWForm form = CharacterManager.Instance.GetSelectedCharatectParams();
		// The row ID is appended to the selected character's parameters to name the server row.
		form.AddField ("rowID", block.RowID.ToString() );
		
		_CurrentRequest.SetFields(form);
		
		if (Debug.isDebugBuild) {
			Debug.Log("URL : " + _CurrentRequest.Uri +  "Request Field : "+"DoRemoveWhisperBlocks " );
		}
		
		_CurrentRequest.Send();
		// The IsRemoveBlock check below relies on OnResponse having run by the time this wait
		// ends.
		yield return StartCoroutine(_CurrentRequest);

		if ( IsRemoveBlock ) 
		{
			Transform target_transform =null;
			// Rows are matched by name, not row ID; if several rows share a name, the last one
			// found is the one destroyed.
			foreach ( Transform tf in _Offset.GetChildList()) {
				Block cur = tf.GetComponent<BlockListItem>()._CurrentItem;
				if (cur.Name.CompareTo(block.Name) == 0) {
					target_transform = tf;
				}
			}
			if ( target_transform != null ) {
				// Destroyed immediately so the child count checked next already leaves this row
				// out.
				NGUITools.DestroyImmediate(target_transform.gameObject);
			}
			
			if (_Offset.GetChildList().Count <= 0 ) {
				SetLabelForNotingBlockList();
			}

			// Keeps the cached Blocks in step with the screen; Get returns null if the list was
			// never fetched.
			Blocks bs = Blocks.Get();
			if (bs != null ) {
				bs.Remove(block.FromCID, block.Name);
			}
			IsRemoveBlock = false;
		}

		// Waits one frame so the table repositions after this frame's child changes.
		yield return null;
		_Offset.Reposition();
	}


	// 차단 추가 
	IEnumerator DoAddWhisperBlocks (string name)
	{
		LoadingToast.Show(OnLoadingToastHide);

		_CurrentRequest = new HTTPRequest( new Uri(Context.Instance.URL_ADD_WISPER_BLOCK), HTTPMethods.Post, OnResponse );
		_CurrentRequest.DisableCache = true;
		_CurrentRequest.Tag = RequestTag.ADD_WHISPER_BLOCK;
		_CurrentRequest.AddHeader( HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent );
		
		
		WWWForm form = CharacterManager.Instance.GetSelectedCharatectParams();
		form.AddField ("toName", name);

		_CurrentRequest.SetFields(form);
		
		if (Debug.isDebugBuild) {
			Debug.Log("URL : " + _CurrentRequest.Uri +  "Request Field : "+"DoAddWhisperBlocks " );
		}
		
		_CurrentRequest.Send();
		
		// The visible list is refreshed from DoResponse, which starts DoGetWhisperBlocks after a
		// successful add.
		yield return StartCoroutine(_CurrentRequest);

		yield return null;
		_Offset.Reposition();
	}



	IEnumerator DoGetWhisperBlocks()
	{
		LoadingToast.Show(OnLoadingToastHide);
	
		//0 첫요청
		_CurrentRequest = new HTTPRequest( new Uri(Context.Instance.URL_WISPER_BLOCK), HTTPMethods.Post, OnResponse );
		_CurrentRequest.DisableCache = true;
		_CurrentRequest.Tag = RequestTag.WHISPER_BLOCK;
		_CurrentRequest.AddHeader( HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent );
		
		if (Debug.isDebugBuild) {
			Debug.Log("URL : " + _CurrentRequest.Uri +  "Request Field : "+"DoGetWhisperBlocks " );
		}
		
		_CurrentRequest.Send();

		// Old rows are cleared right after sending, so only rows from the new response appear.
		NGUITools.DestroyChildren(_Offset.transform);

		yield return StartCoroutine(_CurrentRequest);

		yield return null;
		_Offset.Reposition();
	}
	
	
	/// <summary>
	/// Parses ErrorCode and ErrorMessage; on failure the message is used as a localization key in a
	/// 2-second toast. The loading toast is hidden on both paths.
	/// </summary>
	void DoResponse (RequestTag tag, HTTPResponse res)
	{
		string data = res.DataAsText;
		
		JSONNode json = JSONNode.Parse(data);
		if ( Debug.isDebugBuild ) {
			Debug.Log (data);
		}
		int ecode = json["ErrorCode"].AsInt;
		string emsg = json["ErrorMessage"].Value;
		
		if( ecode == HTTPHelper.ERR_CODE_OK )
		{
			switch(tag)
			{
			case RequestTag.WHISPER_BLOCK:
				{
					JSONArray blockNodes = json["Blocks"].AsArray;

					// A new Blocks is built each time and stored under WHISPER_BLOCK, replacing
					// any cached list.
					Blocks blocks = new Blocks();
					if( blockNodes != null && blockNodes.Count > 0 )
					{
						_lbNoting.text = string.Empty;
						foreach( JSONNode node in blockNodes )
						{
							Block block = new Block(node["ServerCode"].AsInt, node["FromCID"].Value, node["rowID"].AsInt, node["Name"].Value, node["Level"].AsInt, node["Class"].AsInt);
							blocks.Add(block);

							DataStructs.Add<Blocks>(blocks, RequestTag.WHISPER_BLOCK);

							// 캐릭터 를 검증하는 부분.--------------------------
							GameCharacter gc = CharacterManager.Instance.SeletedCharacter;
							// Only blocks made by the selected character get a row; others stay in
							// the cache alone. So the cache can be non-empty while the label below
							// still shows the empty text.
							if ( gc.CID == block.FromCID ) 
							{
								BlockListItem item = NGUITools.AddChild(_Offset.gameObject, _pfBlockItem).GetComponent<BlockListItem>();
								item.SetBlock(block);
								
								// Delegate Parameter setting.
								EventDelegate.Parameter blockParameter = new EventDelegate.Parameter();
								blockParameter.obj = item;
								blockParameter.field = "_CurrentItem";
								
								EventDelegate removeDelegate = new EventDelegate(this, "OnClickRemoveWhisper");
								removeDelegate.parameters[0] = blockParameter;
								item.SetEventDelegaete( removeDelegate );
							}
						}
						if (_Offset.GetChildList().Count <= 0 ) {
							SetLabelForNotingBlockList();
						}
					}
					else
					{
						// No blocks left: the cache must not keep the old ones.
						DataStructs.Add<Blocks>(blocks, RequestTag.WHISPER_BLOCK);
						SetLabelForNotingBlockList();
					}
				}
				break;
			case RequestTag.REMOVE_WHISPER_BLOCK:
				{
					// Only a flag; DoRemoveWhisperBlocks removes the row after its request wait
					// ends.
					IsRemoveBlock = true;
			
				}
				break;
			case RequestTag.ADD_WHISPER_BLOCK:
				{
					// A successful add refetches the whole list; the alert reference is dropped so
					// OnDestroy will not destroy it.
					StartCoroutine ( DoGetWhisperBlocks() );
					_CurrentAlret = null;
				}
				break;
				
			}	
		}
		else
		{
		//call Error PopUp
			Toast.Show(2f, Localization.Get(emsg));
		}
		LoadingToast.Hide();
	}
	
	/// <summary>
	/// A finished request with a failing status and an Error state both show a system error, and a
	/// timeout shows a network alert. Success returns early because DoResponse hides the toast
	/// itself.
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

	/// <summary>
	/// Cancels any pending request and destroys an add alert that is still referenced.
	/// </summary>
	void OnDestroy()
	{
		CloseRequest();
		if ( _CurrentAlret != null ) {
			NGUITools.DestroyImmediate(_CurrentAlret.gameObject);
		}
	}
	

	// Use this for initialization
	void Start ()
	{
	}

	
	// Update is called once per frame
	void Update () {
	
	}
}
