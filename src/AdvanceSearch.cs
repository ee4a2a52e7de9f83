/*
 * Drives an advanced trade search window: the user picks a main and sub category, a level range,
 * an item name and up to OPTIONCOUNT detail-option rows, and a search option is built and handed
 * to TradeItemList. Start runs Doinit before OnView, so the localized empty label held in NOT is
 * ready before the category popups are filled. Choosing a main category clears the option rows.
 * For a category not yet cached, it also posts a request whose reply OnResponse and DoResponse
 * parse into _Detailoptions. AddChild reads that cache when it creates a row, and OnClickSearch
 * reads every row back into a JSON attribute array.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using BestHTTP;
using SimpleJSON;



public class AdvanceSearch : MonoBehaviour
{
    /// <summary>
    /// Upper bound on option rows: DoAddDetailOption adds only while the row counter, which starts
    /// at 1, is at most this value, so rows are numbered 1 to 5.
    /// </summary>
    private const int OPTIONCOUNT = 5;
    [SerializeField]
    private UISprite _spOveray;

    [SerializeField]
    private UIButton _btnClose;

    [SerializeField]
    private UISprite _spBack;

    [SerializeField]
    private UIInput _iptItemName;

    [SerializeField]
    private UIInput _iptMinLevel;

    [SerializeField]
    private UIInput _iptMaxLevel;

    [SerializeField]
    private UIScrollablePopupList _plMainCategory;

    [SerializeField]
    private UIScrollablePopupList _plSubCategory;

    [SerializeField]
    private UITable _OptionOffset;

    [SerializeField]
    private UIScrollView sc;

    /// <summary>
    /// Detail options per category Name, filled from server replies in DoResponse and read by
    /// AddChild; a category with no entry yet yields rows with no options.
    /// </summary>
    private Dictionary<string, List<DetailOption>> _Detailoptions;

    /// <summary>
    /// Index for the next option row; it starts at 1, advances only when AddChild fills a row, and
    /// returns to 1 when the main category changes.
    /// </summary>
    private int _nOptionItemCount = 1;
    
    private GameObject _OptionPrefab;

    [SerializeField]
    private CWindow _Window;

    /// <summary>
    /// Static, so every instance shares it; Doinit sets it to localized text, which is shown in
    /// place of the all-categories entry and as the empty sub-category choice.
    /// </summary>
    private static string NOT = string.Empty;
    public void OnClickAddOption()
    {
        StartCoroutine(DoAddDetailOption());
    }

    /// <summary>
    /// Instantiates a row under the table and suffixes its name with the current counter. Only when
    /// options are cached for the category is the row filled and the counter advanced; otherwise
    /// the row stays empty. After one frame the table is laid out again and the scroll view springs
    /// to the row's negated local y plus 280.
    /// </summary>
    private IEnumerator AddChild(TradeCategory seleted)
    {
        var row = NGUITools.AddChild(_OptionOffset.gameObject, _OptionPrefab).GetComponent<AdvanceSearchItem>();
        row.name = string.Format("{0}{1}", row.name, _nOptionItemCount);
        if (_Detailoptions.ContainsKey(seleted.Name))
        {
            List<DetailOption> options = _Detailoptions[seleted.Name];
            row.SetItem(options, _nOptionItemCount, sc);
            _nOptionItemCount++;
        }
        yield return null;
        _OptionOffset.Reposition();
        SpringPanel.Begin(sc.gameObject, new Vector3(0, -row.transform.localPosition.y + 280, 0), 8F);
    }
    /// <summary>
    /// Adds a row only while under the limit and when a real main category, not the all keyword, is
    /// chosen. Example: with no rows and the counter at 1, the first row is added; with row 1
    /// present and the counter at 2, row 2 is added only if row 1 has a non-empty selection,
    /// otherwise row 1 flashes its warning.
    /// </summary>
    private IEnumerator DoAddDetailOption()
    {
        List<AdvanceSearchItem> chils = _OptionOffset.GetComponentsInChildren<AdvanceSearchItem>().ToList();
        // The last row is the one whose Index is one below the counter.
        AdvanceSearchItem current = chils.Find(c => c.Index == _nOptionItemCount - 1);
        TradeCategory seleted = (TradeCategory)_plMainCategory.data;
        if (_nOptionItemCount <= OPTIONCOUNT)
        {
            if (seleted != null && seleted.Name.CompareTo(SearchOption.ALL_KEYWORD) != 0)
            {
                if (current != null && !current.IsNoting())
                {
                    yield return StartCoroutine(AddChild(seleted));
                }
                else if (current == null && _nOptionItemCount == 1)
                {
                    yield return StartCoroutine(AddChild(seleted));
                }
                else
                {
                    current.ViewWarring();
                }
            }
        }
       

    }

    /// <summary>
    /// Switches the Android soft keyboard to resize mode, then initialises and fills the popups;
    /// Doinit must run first because OnView reads NOT.
    /// </summary>
    private IEnumerator Start()
    {
        AndroidKeyboard.AdditionalOptions.softInputMode = AndroidKeyboard.InputAdjustType.SOFT_INPUT_ADJUST_RESIZE;
        Doinit();
        yield return StartCoroutine(OnView());

    }

    private void Doinit()
    {
        _Detailoptions = new Dictionary<string, List<DetailOption>>();
        _OptionPrefab = PrefabManager.Instance.GetPrefab(PrefabTypes.EAdvanceStandardItem);
      
        NOT = Localization.Get("noting");
        _iptItemName.defaultText = Localization.Get("search_input_name");
        // Level inputs start at the full range, from 1 to the trade maximum.
        _iptMinLevel.value = "1";
        _iptMaxLevel.value = Context.Instance.TradeItemMaxLevel.ToString();
       
    }

    /// <summary>
    /// Builds a new TradeCategory from each shared category, so the Display rename of the all entry
    /// is made on the new objects; each is added to the main popup with itself as data. After one
    /// frame the sub popup gets a single empty entry and selects it.
    /// </summary>
    public IEnumerator OnView()
    {
        List<TradeCategory> categorys = DataStructs.Get<List<TradeCategory>>(RequestTag.TRADE_CATEGORY);

        List<TradeCategory> deepCopy = categorys.Select(s => new TradeCategory(s.Name, s.Display, s.GetSubTradeCategors())).ToList();
        if (deepCopy != null && deepCopy.Count>0)
        {
            foreach (TradeCategory c in deepCopy)
            {
                if (c.Name == SearchOption.ALL_KEYWORD)
                {
                    c.Display = NOT;
                }
                _plMainCategory.AddItem(c.Display, c);

            }
        }
        yield return null;
        _plSubCategory.AddItem(NOT);
        _plSubCategory.value = NOT;

    }

    /// <summary>
    /// Resets the option rows and the sub-category list for the new main category. Every table
    /// child whose name lacks "QStandardPlus" is destroyed and the row counter returns to 1. Sub
    /// categories are listed with the all entry shown as NOT, and the first one is selected.
    /// </summary>
    public void OnSeletionCategory(UIScrollablePopupList selection)
    {
        TradeCategory seleted = ((TradeCategory)selection.data);
        _plSubCategory.Clear();
        if (seleted != null)
        {
            foreach(Transform t in _OptionOffset.GetChildList())
            {
                if (!t.name.Contains("QStandardPlus"))
                {
                    NGUITools.DestroyImmediate(t.gameObject);
                }
                _nOptionItemCount = 1;
            }
            if (seleted.GetSubTradeCategors() != null && seleted.GetSubTradeCategors().Count>0)
            {
                foreach (TradeCategory tc in seleted.GetSubTradeCategors())
                {
                    if (tc.Name == SearchOption.ALL_KEYWORD)
                    {
                        tc.Display = NOT;
                    }
                    _plSubCategory.AddItem(tc.Display, tc);
                }
                _plSubCategory.value = _plSubCategory.items[0];
            }
            // Requests options only once per category; the response fills the cache entry, and a
            // second request sent before that arrives replaces it.
            if (!_Detailoptions.ContainsKey(seleted.Name))
            {
                StartCoroutine(DoGetDetailOption(seleted.Name));
            }
            _OptionOffset.Reposition();
            
        }
    }
    
    public void OnDestroy()
    {
        MainTitle.SetStealGobackEvent(false);
    }

    /// <summary>
    /// Releases the back key; the overlay goes fully transparent only once the hide animation has
    /// finished.
    /// </summary>
    public void OnHideNotify(bool animationFinised)
    {
        MainTitle.SetStealGobackEvent(false);
        if (animationFinised)
        {
            _spOveray.alpha = 0.0F;
        }
        
    }

    /// <summary>
    /// Clamps a parsed minimum to between 1 and the trade maximum: with a maximum of 50, "0"
    /// becomes "1" and "70" becomes "50"; text that does not parse is left as it is.
    /// </summary>
    public void IpuntedMinLevel()
    {
        int currentLevel = 0;
        if (int.TryParse(_iptMinLevel.value, out currentLevel))
        {
            if (currentLevel <= 0)
            {
                _iptMinLevel.value = "1";
            }
            else if (currentLevel > Context.Instance.TradeItemMaxLevel)
            {
                _iptMinLevel.value = Context.Instance.TradeItemMaxLevel.ToString();
            }
        }
    }
    /// <summary>
    /// Applies the same clamp to the maximum, checking the upper bound first; text that does not
    /// parse is left unchanged.
    /// </summary>
    public void InputedMaxLevel()
    {
        int currentLevel = 0;
        if (int.TryParse(_iptMaxLevel.value, out currentLevel))
        {
            if (currentLevel > Context.Instance.TradeItemMaxLevel)
            {
                _iptMaxLevel.value = Context.Instance.TradeItemMaxLevel.ToString();
            }
            else if (currentLevel <= 0)
            {
                _iptMaxLevel.value = "1";
            }
        }
    }

    /// <summary>
    /// Validates the form and starts a search. A main category is required and may not be the all
    /// keyword; for COMBINE_PART a specific sub category is also required. Rows set to the empty
    /// choice are dropped. If any rows remain, each becomes an attribute entry and the search is of
    /// the advanced type; otherwise a normal search with null options is made. The window closes
    /// before the search coroutine starts.
    /// </summary>
    public void OnClickSearch()
    {
        
        List<AdvanceSearchItem> chils = _OptionOffset.GetComponentsInChildren<AdvanceSearchItem>().ToList();
        chils = chils.FindAll(c => c.IsNoting() == false).ToList();
        var selectedMainCategory = (TradeCategory)_plMainCategory.data;
        string mainCategory = selectedMainCategory != null ? selectedMainCategory.Name : null;
        var subCategory = (TradeCategory) _plSubCategory.data;
        // With no sub selection, the search covers all sub categories.
        string subCategoryName = SearchOption.ALL_KEYWORD;
        if (subCategory != null)
        {
            subCategoryName = subCategory.Name;
        }

        if (string.IsNullOrEmpty(mainCategory) || mainCategory.CompareTo(SearchOption.ALL_KEYWORD)==0)
        {
            CAlret.CreateAlretDefalut(Localization.Get("err_trade_search"), string.Empty);
            return;
        }
        
        if (mainCategory.CompareTo("COMBINE_PART")==0)
        {
            if (string.IsNullOrEmpty(subCategoryName) || subCategoryName.CompareTo(SearchOption.ALL_KEYWORD)==0)
            {
                CAlret.CreateAlretDefalut(Localization.Get("err_trade_search"), string.Empty);
                return;
            }
        }

        // int.TryParse writes 0 on failure, so an unparsable minimum is rejected by the check
        // below.
        int minlv = 0;
        int.TryParse(_iptMinLevel.value, out minlv);
        int maxlv = Context.Instance.TradeItemMaxLevel;
        // The out value replaces the default above even when parsing fails, giving 0.
        int.TryParse(_iptMaxLevel.value, out maxlv);
        if (Debug.isDebugBuild)
            Debug.Log("Minlevel ->" + minlv + "MaxLevel ->" + maxlv);
        // Rejects a minimum below 1 or a maximum above the trade limit.
        if (minlv <= 0 || maxlv > Context.Instance.TradeItemMaxLevel)
        {
            CAlret.CreateAlretDefalut(Localization.Get("input_wrong_valid"), Localization.Get("Error"));
            return;
        }
        string itemName = _iptItemName.value;

       if(chils!=null && chils.Count>0)
        {
            JSONClass options = new JSONClass();
            JSONArray array = new JSONArray();
            foreach (AdvanceSearchItem item in chils)
            {
                DetailOption selectedOption = item.GetDetailOption();
                // A colour row must pass its range check and then contributes six entries, one per
                // channel bound, with the bound text in Value; a row that fails aborts the whole
                // search with an alert.
                if (item.IsActiveColors())
                {
                    if (item.CheckInputValid())
                    {
                        List<DetailOption> colorOption = item.GetColorsDetailoption();
                        foreach (DetailOption c in colorOption)
                        {
                            JSONClass o = new JSONClass();
                            o.Add("Key", new JSONData(c.StatType));
                            o.Add("Value", new JSONData(c.OperatorTypeTitle));
                            o.Add("SearchType", new JSONData(c.OperatorType));
                            array.Add(o);

                        }
                    }
                    else
                    {
                        CAlret.CreateAlretDefalut(Localization.Get("input_wrong_valid"), Localization.Get("Error"));
                        return;
                    }
                }
                else
                {
                    // Other rows send the stat type, the typed text and the operator type; the
                    // text is sent even when empty.
                    string input = item.GetInputText();
                    JSONClass o = new JSONClass();
                    o.Add("Key", new JSONData(selectedOption.StatType));
                    o.Add("Value", new JSONData(input));
                    o.Add("SearchType", new JSONData(selectedOption.OperatorType));
                    array.Add(o);
                }
                
            }
            options.Add("Attributes", array);
            SearchOption option = new SearchOption(SearchOption.Types.FromAdvanceSearch, mainCategory, subCategoryName, minlv, maxlv, itemName, options);
            OnClickClose();
            StartCoroutine(StartSearch(option));
        }
        else
        {
            SearchOption option = new SearchOption(SearchOption.Types.FromNormalSearch, mainCategory, subCategoryName, minlv, maxlv, itemName, null);
            OnClickClose();
            StartCoroutine(StartSearch(option));
        }
        
    }


    private IEnumerator StartSearch(SearchOption option)
    {
        yield return StartCoroutine(TradeItemList.OnView(option));
    }

    public void OnSeletionSubCategory(UIPopupList selection)
    {

    }
    /// <summary>
    /// The back key closes the window only while it has taken over the go-back event, is showing,
    /// and no alert or loading toast is up.
    /// </summary>
    private void Update()
    {
        if (MainTitle.IsStealGobackEvent()&&_Window.IsShowing && !CAlret.Current && !LoadingToast.IsShowing)
        {
            if (Input.GetKeyUp(MainTitle.BACK_KEY))
            {
                OnClickClose();
            }
        }
    }
    /// <summary>
    /// Springs the close button to its hidden position and starts the window's hide animation.
    /// </summary>
    public void OnClickClose()
    {
        SpringPosition.Begin(_btnClose.gameObject, new Vector3(0, 350, 0), 25);
        CWindow.Get(UIDS.AdvanceSearch).OnHideAnimateMove(true, 10, false);
    }

    /// <summary>
    /// Takes over the back key and dims the overlay. Once the show animation finishes, the overlay
    /// fades to 0.3 alpha over 0.4 s; before that, the close button springs into place.
    /// </summary>
    public void OnShowNotify(bool animationFinised)
    {
        _spOveray.alpha = 0.1F;
        MainTitle.SetStealGobackEvent(true);
        if (animationFinised)
        {
            TweenAlpha.Begin(_spOveray.gameObject, 0.4F, 0.3F);
        }
        else
        {
            SpringPosition.Begin(_btnClose.gameObject, new Vector3(0, 550, 0), 20);
        }
    }

    /// <summary>
    /// Posts the selected character's parameters plus the category; OnResponse receives the reply,
    /// and the tag lets DoResponse cache it.
    /// </summary>
    public IEnumerator DoGetDetailOption(string cateogry)
    {

        HTTPRequest request = new HTTPRequest(new System.Uri(Context.Instance.URL_DETAIL_OPTION), HTTPMethods.Post, OnResponse);
        request.DisableCache = true;
        request.Tag = RequestTag.GET_DETAIL_OPTION;
        request.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
        WWWForm form = CharacterManager.Instance.GetSelectedCharatectParams();
        form.AddField("TradeCategory", cateogry);
        request.SetFields(form);
        request.Send();
        if (Debug.isDebugBuild)
            Debug.Log("URL : " + request.Uri + "Request Field : TradeCategory" + cateogry);
        yield return request;

    }

    /// <summary>
    /// Parses the reply body, and a non-OK ErrorCode shows the server message. For detail-option
    /// replies, each child of DetailOptions becomes a DetailOption, and the list is cached under
    /// the TradeCategory value in the reply.
    /// </summary>
    private void DoResponse(RequestTag tag, HTTPResponse res)
    {
        string str = res.DataAsText;
        JSONNode rootNode = JSONNode.Parse(str);
        if (Debug.isDebugBuild)
            Debug.Log("AdvanceSearch Response ->>>>>>>>" + str);
        int code = rootNode["ErrorCode"].AsInt;
        string message = rootNode["ErrorMessage"].Value;
        GameCharacter selected = CharacterManager.Instance.SeletedCharacter;
        if (code == HTTPHelper.ERR_CODE_OK)
        {
            switch (tag)
            {
                case RequestTag.GET_DETAIL_OPTION:
                    List<DetailOption> options = new List<DetailOption>();
                    JSONNode optionsNode = rootNode["DetailOptions"];
                    foreach (JSONNode n in optionsNode.Childs)
                    {
                        Debug.Log(n["TypeTitle"].Value);
                        options.Add(new DetailOption(n["StatType"].Value, n["TypeTitle"].Value, n["OperatorType"].AsInt, n["OperatorTypeTitle"].Value, n["IsNumber"].AsBool));
                        
                    }
                    // A second reply for the same category replaces the cached options.
                    _Detailoptions[rootNode["TradeCategory"].Value] = options;
                    break;
            }

        }
        else
        {
            CAlret.CreateAlretSystemError(message, null);

        }
    }

    /// <summary>
    /// Routes by request state: a finished, successful reply is parsed, a finished failure or an
    /// error shows a system error, and a timeout shows the network alert with the URL; other states
    /// do nothing.
    /// </summary>
    private void OnResponse(HTTPRequest req, HTTPResponse res)
    {
        switch (req.State)
        {
            case HTTPRequestStates.Finished:
                if (res.IsSuccess)
                {
                    this.DoResponse((RequestTag)req.Tag, res);
                }
                else
                {
                    CAlret.CreateAlretSystemError(string.Empty, null);

                }
                break;
            case HTTPRequestStates.Error:
                CAlret.CreateAlretSystemError(string.Empty, null);
                break;
            case HTTPRequestStates.TimedOut:
                CAlret.CreateAlretNetowrkNotGood(req.Uri.ToString(), null, string.Empty);
                break;
        }
    }

    /// <summary>
    /// Opens the search history window under this window's grandparent, hides the buy window and
    /// closes this one.
    /// </summary>
    public void OnClickGoToSearchHistory()
    {
        AnalyticsBox.ClickAnalytics("ON_TRADE_SEARCH_HISTORY_CLICK");
        CWindow w = CWindow.Get(UIDS.TradePlaceBuy);
        CWindow history = CWindow.CreateWindow(transform.parent.parent.gameObject, UIDS.SearchHistory);
        history.OnShowAnimateMove(true, default(Vector3), 10);
        w.OnHideAnimateMove(true, 10, false);
        OnClickClose();
    }

    /// <summary>
    /// Posts the item name field as the search string, with method type 0, using the selected
    /// character's parameters.
    /// </summary>
    private IEnumerator DoSetSearchHistory()
    {
        if (Debug.isDebugBuild)
            Debug.Log("DoSetSearchHistory Request ->>" + Context.Instance.URL_SEARCH_HISTORY + "@@" + _iptItemName.value);
        HTTPRequest request = new HTTPRequest(new System.Uri(Context.Instance.URL_SEARCH_HISTORY), HTTPMethods.Post);
        request.DisableCache = true;
        request.Tag = RequestTag.SEARCH_HISTORY;
        request.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
        WWWForm form = CharacterManager.Instance.GetSelectedCharatectParams();
        form.AddField("searchString", _iptItemName.value);
        form.AddField("methodType", 0);
        request.SetFields(form);
        request.Send();
        yield return StartCoroutine(request);
    }

    public void SetSearchHistroyName(string name)
    {
        _iptItemName.value = name;
    }
}
