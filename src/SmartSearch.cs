/*
 * Offers item-name autocomplete while the player types. OnInputed starts DoWordByItem for any
 * trimmed word of two or more characters. That coroutine posts the word, waits, then rebuilds the
 * suggestion table from _CurrentItemAutoCoplete, which DoResponse fills. OnResponse drops any
 * reply whose request is no longer _CurrentRequest, so a newer keystroke replaces an older one. A
 * progress sprite is shown during the request and hidden after the table is laid out.
 */
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using SimpleJSON;
using UnityEngine;

public class SmartSearch : MonoBehaviour
{
    [SerializeField]
    private UIInput _iptItemName = null;

    [SerializeField]
    private UITable _Offset = null;

    [SerializeField]
    private UISprite _Progress = null;

    /// <summary>
    /// Set only by DoResponse for the latest request; it is null until the first good reply.
    /// </summary>
    private List<ItemAutoComplete> _CurrentItemAutoCoplete;

    /// <summary>
    /// Each new call overwrites this, and OnResponse compares against it to ignore stale replies.
    /// </summary>
    private HTTPRequest _CurrentRequest;

    private GameObject _AtComplItemPrefab;

    private bool isStarting = false;
   
    void Awake()
    {
        // Pan mode moves the view instead of resizing it when the Android keyboard opens.
        AndroidKeyboard.AdditionalOptions.softInputMode = AndroidKeyboard.InputAdjustType.SOFT_INPUT_ADJUST_PAN;
        // The list and progress sprite start hidden and appear only once a search runs.
        _Offset.gameObject.SetActive(false);
        _Progress.gameObject.SetActive(false);
    }

    public void OnInputed()
    {
        if (!string.IsNullOrEmpty(_iptItemName.value))
        {
            string word = _iptItemName.value.Trim();
            // A single character, such as "a", is ignored; "ab" or longer triggers a request.
            if (word.Length > 1)
            {
                // Each input starts its own coroutine; only the reply to the latest request fills
                // the list.
                StartCoroutine(DoWordByItem(word));
            }
        }
    }

    IEnumerator DoWordByItem(string word)
    {
        _Progress.gameObject.SetActive(true);

		_CurrentRequest = new HTTPRequest(new System.Uri(Context.Instance.URL_AUTO_COMPLETE),
						HTTPMethods.Post, OnResponse);
		_CurrentRequest.DisableCache = true;
		_CurrentRequest.Tag = RequestTag.WORD_BY_ITEM_NAME;
		_CurrentRequest.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);        
		WWWForm form = CharacterManager.Instance.GetSelectedCharatectParams();
		
		form.AddField( "Word", word );
		_CurrentRequest.SetFields(form);
		_CurrentRequest.Send();
		
        if (Debug.isDebugBuild)
		    Debug.Log("URL : " + _CurrentRequest.Uri + "Request Field : Word " + word.Trim());
		
		yield return StartCoroutine(_CurrentRequest);                        
		
        // The table is shown and cleared after every wait, even when the reply was ignored or
        // failed, and is then refilled from whatever list is stored.
        _Offset.gameObject.SetActive(true);  
        NGUITools.DestroyChildren(_Offset.transform);

        if (_CurrentItemAutoCoplete != null && _CurrentItemAutoCoplete.Count > 0)
        {
            if (_AtComplItemPrefab == null)
            {
                _AtComplItemPrefab = PrefabManager.Instance.GetPrefab(PrefabTypes.SmartSearchListItem);
            }

            foreach (var item in _CurrentItemAutoCoplete)
            {
                var searchitem = NGUITools.AddChild(_Offset.gameObject, _AtComplItemPrefab).GetComponent<SmartSearchListItem>();
                searchitem.SetItem(item);
            }
        }

        // One frame passes before Reposition so the new rows are laid out.
        yield return null;

        _Progress.gameObject.SetActive(false);

        _Offset.Reposition();      
    }

    void DoResponse(RequestTag tag, HTTPResponse res)
    {
        string str = res.DataAsText;
        var N = JSONNode.Parse(str);
        
        if (Debug.isDebugBuild)
            Debug.Log("SmartSearch Response ->>" + str);

        var errorCode = N["ErrorCode"].AsInt;
        var errorMessage = N["ErrorMessage"].Value;
        var currentCharacter = CharacterManager.Instance.SeletedCharacter;
        if (errorCode == HTTPHelper.ERR_CODE_OK)
        {
            switch ( tag )
            {
                case RequestTag.WORD_BY_ITEM_NAME: 
                    List<ItemAutoComplete> datas = new List<ItemAutoComplete>();
                    var iteminfos = N["ItemInfos"];
                    // Each child of ItemInfos becomes an ItemAutoComplete built from its name,
                    // class, trade category, sub-category and required level strings.
                    foreach (var n in iteminfos.Childs) 
	                {                         
		                datas.Add( new ItemAutoComplete(n["ItemName"].Value, 
													n["ItemClass"].Value ,
													n["TradeCategory"].Value,
													n["TradeCategorySub"].Value,
													n["RequiredLevel"].Value));
                    }                        
                    _CurrentItemAutoCoplete = datas;
                break;
            }
        }
        else
        {
            CAlret.CreateAlretSystemError(errorMessage, null);
        }
    }

    #region Request/Response util methods
    /// <summary>
    /// Global response delegate
    /// </summary>
    /// <param name="req">Response request</param>
    /// <param name="res">Response data</param>
    void OnResponse(HTTPRequest req, HTTPResponse res)
    {
        // A reply for a request that has since been replaced is dropped without parsing or alerts.
        if (req != _CurrentRequest)
            return;
        // Check the request's state
        switch (req.State)
        {
            // The request finished without any problem.
            case HTTPRequestStates.Finished:
                if (res.IsSuccess)
                {
                    DoResponse(( RequestTag )req.Tag, res);
                }
                else
                {
                    CAlret.CreateAlretSystemError(string.Empty, null);
                }
                break;

            // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
            case HTTPRequestStates.Error:
                CAlret.CreateAlretSystemError(string.Empty, null);
                break;

            // The request didn't finished in the given time.
            case HTTPRequestStates.TimedOut:
                CAlret.CreateAlretNetowrkNotGood(req.Uri.ToString(), null, string.Empty);
                break;
        }
    }
    #endregion
}
