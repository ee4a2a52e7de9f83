/*
 * Shows a popup of detail options for the trade category of the chosen autocomplete item, lets the
 * player tick up to five, and hands the ticked options to a search-result window. When the show
 * animation finishes with an item set, DoGetSortType posts the category, OnResponse and DoResponse
 * turn the JSON reply into _CurrentDetailOpt, and the coroutine then builds one SortTypeItem
 * toggle per usable option under _Offset. The pending request is cancelled through CloseRequest
 * when the loading toast is hidden or this object is destroyed, and SetAutoCompleteItem must run
 * before the popup finishes showing or no request is sent.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using BestHTTP;
using SimpleJSON;

public class SortType : MonoBehaviour {

	[SerializeField] private UITable _Offset;
	[SerializeField] private UILabel _lbNoting;
    [SerializeField] private UIButton _btnClose;
    [SerializeField] private UISprite _spOveray;
    [SerializeField]
    private CWindow _Window;
	/// <summary>
	/// Row transforms under _Offset; replaced after each build and read by OnChangedToggle and
	/// OnClickSearch.
	/// </summary>
	[SerializeField] private List<Transform> _CurrentToggle;
	private GameObject _DetailOptPrefab;

	void Awake(){
		// Replaces the serialized reference with the first CWindow on this object or its children.
		_Window = GetComponentInChildren<CWindow> ();
	}

    public void SetAutoCompleteItem(ItemAutoComplete item)
    {
        _CurrentItem = item;
    }

	#region closes

	public void OnClickClose(){
		// Springs the close button up to y 350, then hides this popup with a move animation.
		SpringPosition.Begin(_btnClose.gameObject, new Vector3(0,350,0), 25f);
        CWindow.Get(UIDS.SortType).OnHideAnimateMove(true, 10f, false);
	}

    IEnumerator DelayTime()
    {
        yield return new WaitForSeconds(0.2f);
        CWindow.Get(UIDS.SortType).OnHideAnimateMove(true, 10f, false);
    }

	#endregion

	#region notify
    public void OnShowNotify(bool animationFinised)
    {
        // With animationFinised false, only the close button springs down to y 550; with true, the
        // overlay fades from 0.1 to 0.3 alpha and the option request starts if an item is set.
        _spOveray.alpha = 0.1f;
        _lbNoting.text = string.Empty;
        // Claiming the back key through MainTitle lets Update close this popup on it; OnHideNotify
        // and OnDestroy release it.
        MainTitle.SetStealGobackEvent(true);
        if (animationFinised)
        {
            TweenAlpha.Begin(_spOveray.gameObject, 0.4f, 0.3f);
            if (_CurrentItem != null)
                StartCoroutine(DoGetSortType());
        }
        else
        {
            SpringPosition.Begin(_btnClose.gameObject, new Vector3(0, 550, 0), 20f);
        }
    }

    private void Update()
    {
        // Closes on back-key release only while this popup holds the back key, its window is
        // showing, and neither an alert nor the loading toast is up.
        if (MainTitle.IsStealGobackEvent() && _Window.IsShowing && !CAlret.Current && !LoadingToast.IsShowing && Input.GetKeyUp(MainTitle.BACK_KEY) && _Window.IsShowing)
           OnClickClose();
    }

    public void OnDestroy()
    {
        CloseRequest();
        MainTitle.SetStealGobackEvent(false);
    }

    public void OnHideNotify(bool animationFinised)
    {
        MainTitle.SetStealGobackEvent(false);
        if (animationFinised)
        {
            _spOveray.alpha = 0;
        }
    }
	#endregion

	public void OnClickSearch(){
		// Collects the DetailOption of every ticked row, opens SmartSearchResult under this
		// popup's parent, passes it the options and item, then hides SmartSearch and this popup.
		List<Transform> searches = _CurrentToggle.FindAll(t => t.GetComponent<UIToggle>().value);
		List<DetailOption> options = new List<DetailOption>();
		foreach(Transform t in searches){
			options.Add(t.GetComponent<SortTypeItem>()._CurrentOption);
		}
		CWindow window = CWindow.CreateWindow(transform.parent.gameObject, UIDS.SmartSearchResult);
		window.OnShowAnimateMove(true, default(Vector3), 10f);
		window.transform.parent.GetComponent<SmartSearchResult>().SetOption(options, _CurrentItem);
        CWindow.Get(UIDS.SmartSearch).OnHideAnimateMove(true, 10f, false);
		OnClickClose();
	}

	#region request
    
    public HTTPRequest _CurrentRequest { get; private set; }

    void CloseRequest()
    {
        if (_CurrentRequest != null)
        {
            // Clearing Callback first keeps OnResponse from running for a cancelled request.
            _CurrentRequest.Callback = null;
            _CurrentRequest.Clear();
            _CurrentRequest.Dispose();
        }
        LoadingToast.UnHideEventListener();    
    }

    /// <summary>
    /// Given to LoadingToast.Show, so hiding the toast cancels the pending request.
    /// </summary>
    void OnLoadingToastHide() { CloseRequest(); }

    public List<DetailOption> _CurrentDetailOpt { get; private set; }
    public ItemAutoComplete _CurrentItem { get; private set; }

    IEnumerator DoGetSortType()
    {
        LoadingToast.Show(OnLoadingToastHide);
        _CurrentRequest = new HTTPRequest(new Uri(Context.Instance.URL_DETAIL_OPTION), HTTPMethods.Post, OnResponse);
        _CurrentRequest.DisableCache = true;
        _CurrentRequest.Tag = RequestTag.GET_DETAIL_OPTION;
        _CurrentRequest.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
        // The form starts from the selected character's parameters; TradeCategory is added from
        // the current item.
        WWWForm form = CharacterManager.Instance.GetSelectedCharatectParams();
		form.AddField("TradeCategory", _CurrentItem.Category);
        _CurrentRequest.SetFields(form);
        if (Debug.isDebugBuild) Debug.Log("URL : " + _CurrentRequest.Uri + "Request Field : TradeCategory " + _CurrentItem.Category);
        _CurrentRequest.Send();
        // Resumes after the request completes, so rows are built from the list DoResponse stored.
        yield return StartCoroutine(_CurrentRequest);
        _Offset.gameObject.SetActive(true);
        NGUITools.DestroyChildren(_Offset.transform);
        if ((_CurrentDetailOpt != null) && _CurrentDetailOpt.Count > 0)
        {
            if (_DetailOptPrefab == null)
                _DetailOptPrefab = PrefabManager.Instance.GetPrefab(PrefabTypes.SortTypeItem);
            foreach (DetailOption opt in _CurrentDetailOpt)
            {
                if (string.IsNullOrEmpty(opt.TypeTitle)) continue;
                // 옵션 타입이 10은 총합옵션이므로 제외 
                // 옵션타입 6, 5, 4, 1은 재련 폭이 다 달라서 제외
                if (opt.OperatorType == 10 || opt.OperatorType == 6 || opt.OperatorType == 5 || opt.OperatorType == 4 || opt.OperatorType == 1)
                    continue;
                SortTypeItem item = NGUITools.AddChild(_Offset.gameObject, _DetailOptPrefab).GetComponent<SortTypeItem>();
                item.SetDetailOption(opt);
                item.GetComponent<UIToggle>().onChange.Add(new EventDelegate(this, "OnChangedToggle"));
            }
            // If every option was filtered out, the label shows the localized sorttype_noting
            // text.
            if (_Offset.GetChildList().Count <= 0)
                _lbNoting.text = Localization.Get("sorttype_noting");
        }
        // Waits one frame before the child list is read and the table repositioned, so the rows
        // destroyed above are gone by then.
        yield return null;
        _CurrentToggle = _Offset.GetChildList();
        _Offset.Reposition();
    }

    public void OnChangedToggle()
    {
        if (_CurrentToggle != null && _CurrentToggle.Count > 0)
        {
            // Once five or more rows are ticked, every unticked toggle is disabled; below five all
            // are enabled again. E.g. ticking a fifth row disables the rest, and unticking any of
            // the five re-enables them.
            int trueCount = _CurrentToggle.Count(c => c.GetComponent<UIToggle>().value);
            if (trueCount >= 5)
            {
                foreach (Transform obj in _CurrentToggle)
                {
                    if (!obj.GetComponent<UIToggle>().value)
                        obj.GetComponent<UIToggle>().enabled = false;
                }
            }
            else
            {
                foreach (Transform obj in _CurrentToggle)
                {
                    if (!obj.GetComponent<UIToggle>().enabled)
                        obj.GetComponent<UIToggle>().enabled = true;
                }
            }
        }
    }

    void DoResponse(RequestTag tag, HTTPResponse res)
    {
        string text = res.DataAsText;
        JSONNode node = JSONNode.Parse(text);
        if (Debug.isDebugBuild) Debug.Log("SortTpye Response ->>" + text);
        // On OK with the detail-option tag, each DetailOptions element becomes a DetailOption
        // built from its StatType, TypeTitle, OperatorType, OperatorTypeTitle and IsNumber fields,
        // replacing _CurrentDetailOpt; any other code shows ErrorMessage in a system alert.
        int errorCode = node["ErrorCode"].AsInt;
        string errorMessage = node["ErrorMessage"].Value;
        if (errorCode == HTTPHelper.ERR_CODE_OK)
        {
            if (tag == RequestTag.GET_DETAIL_OPTION)
            {
                List<DetailOption> options = new List<DetailOption>();
                JSONNode details = node["DetailOptions"];
                foreach (JSONNode ch in details.Childs)
                {
                    options.Add(new DetailOption(
                        ch["StatType"].Value,
                        ch["TypeTitle"].Value,
                        ch["OperatorType"].AsInt,
                        ch["OperatorTypeTitle"].Value,
                        ch["IsNumber"].AsBool
                        ));
                }
                _CurrentDetailOpt = options;
            }
        }
        else
        {
            CAlret.CreateAlretSystemError(errorMessage, null);
        }
        // Hides the toast on both branches; OnResponse hides it for a failed request.
        LoadingToast.Hide();
    }

    void OnResponse(HTTPRequest req, HTTPResponse res)
    {
        // A finished request with a failing status and an errored one both show a generic system
        // alert; a timeout shows the network alert with the URL. Other states only hide the toast.
        switch (req.State)
        {
            case HTTPRequestStates.Finished:
                if (res.IsSuccess)
                    DoResponse((RequestTag)req.Tag, res);
                else
                    CAlret.CreateAlretSystemError(string.Empty, null);
                break;
            case HTTPRequestStates.Error:
                CAlret.CreateAlretSystemError(string.Empty, null);
                break;
            case HTTPRequestStates.TimedOut:
                CAlret.CreateAlretNetowrkNotGood(req.Uri.ToString(), null, string.Empty);
                break;
        }
        LoadingToast.Hide();
    }

    #endregion
}
