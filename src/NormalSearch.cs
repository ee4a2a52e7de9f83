/*
 * Runs a search form for trade items. It fills the level range and category pickers from
 * DataStructs and reshapes its layout when a category has subcategories. On search, it turns the
 * typed name, level range, categories and rarity toggles into a SearchOption passed to
 * TradeItemList.OnView. Start puts the Android keyboard in resize mode before building the
 * pickers. The show and hide notifications set the MainTitle back-key flag that Update checks
 * before closing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;

public class NormalSearch : MonoBehaviour {
	
	[SerializeField]
	private UIButton _btnClose;
	
	[SerializeField]
	private UIButton _btnSearch;

	[SerializeField]
	private UIButton _btnSearchHistory;
	
	[SerializeField]
	private UIScrollablePopupList _plMainCategory;
	
	[SerializeField]
	private UIScrollablePopupList _plSubCategory;
	
	[SerializeField]
	private UIInput _iptItemName;
	
	[SerializeField]
	private UITable _LevelRanges;

	[SerializeField]
	private UITable _CategoryGroup;

	[SerializeField]
	private GameObject _pfLevelRange;
	
	[SerializeField]
	private GameObject _Rarity;
	
	[SerializeField]
	private UISprite _spOveray;

	[SerializeField]
	private UISprite _spBackGround;

	[SerializeField]
	private CWindow _Window;

	[SerializeField]
	private UIToggle[] _toogleRarity ;
	public void OnClickClose()
	{
		// Closing springs the close button to y 350, whereas a show that has not finished
		// animating springs it to y 550.
		SpringPosition.Begin (_btnClose.gameObject, new Vector3 (0, 350, 0), 25f);
		CWindow.Get (UIDS.NormalSearch).OnHideAnimateMove (true,10f, false);
	}
	public void OnShowNotify(bool animationFinised){
		// The overlay drops to 0.1 on every show notify; only once the animation finishes does it
		// fade to 0.3 over 0.4 seconds.
		_spOveray.alpha = 0.1f;
		MainTitle.SetStealGobackEvent (true);
		if (animationFinised) {
			TweenAlpha.Begin (_spOveray.gameObject, 0.4f, 0.3f);
		}else{
			SpringPosition.Begin (_btnClose.gameObject, new Vector3 (0, 550, 0), 20f);
		}
	}

	public void OnDestroy()
	{
		MainTitle.SetStealGobackEvent (false);
	}

	IEnumerator Start()
	{
		AndroidKeyboard.AdditionalOptions.softInputMode = AndroidKeyboard.InputAdjustType.SOFT_INPUT_ADJUST_RESIZE;
		yield return StartCoroutine (OnView ());
	}

	public void OnHideNotify(bool animationFinised)
	{
		MainTitle.SetStealGobackEvent (false);
		if (animationFinised) {
			_spOveray.alpha = 0.0f;		
		}
	}

	public IEnumerator OnView()
	{
		_iptItemName.defaultText = Localization.Get("search_input_name");
		// Only the first range has its toggle forced on, so when at least one range exists a level
		// is already chosen before search is pressed.
		List<LevelRange> ranges = DataStructs.Get<List<LevelRange>>(RequestTag.TRADE_SEARCH_LEVEL_RANGE);
		if (ranges != null && ranges.Count > 0) {
			bool startCheked = false;
			foreach (LevelRange r in ranges) {
				LevelRangeItem item = NGUITools.AddChild(_LevelRanges.gameObject,_pfLevelRange).GetComponent<LevelRangeItem>();
				item.SetItem(r);
				if(!startCheked)
				{
					UIToggle tg = item.GetComponent<UIToggle>();
					tg.Set(true);
					tg.value = true;
					startCheked = true;
				}
			}
		}
		List<TradeCategory> categorys = DataStructs.Get<List<TradeCategory>>(RequestTag.TRADE_CATEGORY);
		if(categorys != null && categorys.Count > 0)
		{
			foreach(TradeCategory c in categorys)
			{
				_plMainCategory.AddItem(c.Display,c);
			}
		}

		// Waits one frame so the added children exist before both tables lay them out.
		yield return null;
		_LevelRanges.Reposition ();
		_CategoryGroup.Reposition ();
	}

	public void SelectionCategoryItem(UIScrollablePopupList selection)
	{
		TradeCategory item = (TradeCategory)selection.data;
		_plSubCategory.Clear ();


		// The two layouts differ by 100 units: with subcategories the background is 528 high, the
		// search button sits at -363 and rarity at -120; without them it is 428, -263 and -20. The
		// history button moves between 126 and 195.
		if (item.GetSubTradeCategors () != null && item.GetSubTradeCategors ().Count > 0) {
			_plSubCategory.gameObject.SetActive(true);

			_spBackGround.height = 528;
			_btnSearch.transform.localPosition = new Vector3(_btnSearch.transform.localPosition.x,-363f);
			_btnSearchHistory.transform.localPosition = new Vector3(_btnSearchHistory.transform.localPosition.x,126);
			_Rarity.transform.localPosition = new Vector3(_Rarity.transform.localPosition.x,-120f);

			foreach (TradeCategory cate in item.GetSubTradeCategors()) {
				_plSubCategory.AddItem(cate.Display,cate);
			}
			if(_plSubCategory != null && _plSubCategory.items.Count > 0)
			{
				// The first subcategory is preselected, so the sub picker holds a value whenever
				// it is shown.
				_plSubCategory.value = _plSubCategory.items[0];
			}

		} else {
			_spBackGround.height = 428;
			_plSubCategory.gameObject.SetActive(false);
			_btnSearch.transform.localPosition = new Vector3(_btnSearch.transform.localPosition.x,-263f);
			_Rarity.transform.localPosition = new Vector3(_Rarity.transform.localPosition.x,-20f);
			_btnSearchHistory.transform.localPosition = new Vector3(_btnSearchHistory.transform.localPosition.x,195);

		}
		_CategoryGroup.Reposition ();
	}
	


	void Update () {
		// The back key closes the form only while the flag is set, the window is showing, and
		// neither an alert nor a loading toast is up.
		if (MainTitle.IsStealGobackEvent() && _Window.IsShowing && !CAlret.Current && !LoadingToast.IsShowing && Input.GetKeyUp (MainTitle.BACK_KEY)) {
			OnClickClose ();
		}
	}

	public void OnClickSearch()
	{
		string name = _iptItemName.value;
		// The level comes from the active toggle of group 54, which must carry a LevelRangeItem.
		UIToggle level = UIToggle.GetActiveToggle (54);
		LevelRange range = level.GetComponent<LevelRangeItem> ()._CurrentItem;
		TradeCategory cate = (TradeCategory)_plMainCategory.data;
		// The subcategory stays the all keyword unless the sub picker is active, which happens
		// only when the main category has subcategories.
		TradeCategory subCate = new TradeCategory(SearchOption.ALL_KEYWORD,Localization.Get("all"));
		if (_plSubCategory.isActiveAndEnabled) {
			subCate =(TradeCategory)_plSubCategory.data;		
		}
		
		SimpleJSON.JSONClass rarityTopClass = new SimpleJSON.JSONClass ();
		SimpleJSON.JSONArray array = new SimpleJSON.JSONArray ();
		foreach(UIToggle tg in _toogleRarity)
		{
			if(tg.value)
			{
				// The toggle named IsUsed only sets the static used-items flag on
				// TradeItemListItems. Every other toggle's name must parse as an integer, so a
				// checked toggle named 3 adds {Key: Rarity, Value: 3, SearchType: 2} to the array.
				if(tg.name.CompareTo("IsUsed") == 0)
				{
					TradeItemListItems._IsUsedViewItems = true;
				}else{

					int code = System.Convert.ToInt32(tg.name);
					SimpleJSON.JSONClass rarityClass = new SimpleJSON.JSONClass ();
					rarityClass.Add("Key",new SimpleJSON.JSONData("Rarity"));
					rarityClass.Add("Value",new SimpleJSON.JSONData(code));
					rarityClass.Add("SearchType",new SimpleJSON.JSONData("2"));
					array.Add(rarityClass);
				}
			}else{
				if(tg.name.CompareTo("IsUsed") == 0)
				{
					TradeItemListItems._IsUsedViewItems = false;
				}
			}
		}	
		rarityTopClass.Add("Attributes",array);
		// Checking any rarity switches the request to advanced search; with none, Attributes is
		// sent as an empty array.
		SearchOption.Types requestType = SearchOption.Types.FromNormalSearch;
		if (array != null && array.Count > 0) {
			requestType = SearchOption.Types.FromAdvanceSearch;
		}

		SearchOption option = new SearchOption(requestType,cate.Name,subCate.Name,range.Minlevel,range.MaxLevel,name,rarityTopClass);
		// The form starts closing before the search coroutine, which runs on this component.
		OnClickClose ();
		StartCoroutine (StartSearch(option));
	}

	public void SetSearchHistroyName(string name)
	{
		_iptItemName.value = name;
	}

	private IEnumerator StartSearch(SearchOption option)
	{
		yield return StartCoroutine (TradeItemList.OnView (option));
	}

	public void OnClickGoToSearchHistory()
	{
		AnalyticsBox.ClickAnalytics ("ON_TRADE_SEARCH_HISTORY_CLICK");
		// Opens the history window under this object's grandparent, hides the main buy window,
		// then closes this form.
		CWindow mainSearch = CWindow.Get (UIDS.TradePlaceBuy);
		CWindow searchHistory = CWindow.CreateWindow (transform.parent.parent.gameObject, UIDS.SearchHistory);
		searchHistory.OnShowAnimateMove (true, new Vector3 (), 10f);
		mainSearch.OnHideAnimateMove (true, 10f, false);
		OnClickClose();

	}

	private IEnumerator DoSetSearchHistory ()
{
		if(Debug.isDebugBuild) Debug.Log("DoSetSearchHistory Request ->>"+ Context.Instance.URL_SEARCH_HISTORY + "@@" + _iptItemName.value);
		BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new System.Uri(Context.Instance.URL_SEARCH_HISTORY), BestHTTP.HTTPMethods.Post);
		request.DisableCache = true;
		request.Tag = RequestTag.SEARCH_HISTORY;
		request.AddHeader(BestHTTP.HTTPHelper.HEADER_USER_AGENT,BestHTTP.HTTPHelper.UserAgent);
		// Posts the typed name with methodType 0 on top of the selected character's fields; no
		// response callback is attached.
		WWWForm form = CharacterManager.Instance.GetSelectedCharatectParams();
		form.AddField ("searchString", _iptItemName.value);
		form.AddField ("methodType", 0);
		request.SetFields(form);
		request.Send();

		yield return StartCoroutine(request);
	}

	public void OnToggleRarity (UIToggle toggle)
	{
	}
	
}
