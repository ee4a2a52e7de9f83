/*
 * Builds a quick dye-color search panel and turns the chosen color and dye type into a trade-item
 * search. OnView fills a table with one child per cached QuickDyeColor, and each child reports the
 * player's pick back through SetCheckedSearchItem. OnClickSearch reads the checked toggle, packs
 * the item's detail options into JSON, closes the panel and starts TradeItemList.OnView with the
 * result. The show and hide callbacks switch the shared back-key capture in MainTitle on and off,
 * and Update uses that flag so the back key acts like the close button.
 */
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using SimpleJSON;
using UnityEngine;

public class QuickDyeColorSearch : MonoBehaviour
{
    [SerializeField]
    private UIButton _btnClose = null;
    [SerializeField]
    private UIButton _btnSearch = null;
    [SerializeField]
    private UISprite _spOveray = null;
    [SerializeField]
    private CWindow _Window = null;
    [SerializeField]
    private UITable _Colors = null;
    [SerializeField]
    private GameObject _pfColors = null;
    [SerializeField]
    private UIToggle[] _tgDyeType = null;

    /// <summary>
    /// Set only by SetCheckedSearchItem; while it is null, OnClickSearch does nothing.
    /// </summary>
    private QuickDyeColor _CurrentItem;
    
    //닫기버튼 클릭시
    public void OnClickClose()
    {
        // Springs the close button up to y=350 while the window plays its hide animation.
        SpringPosition.Begin(_btnClose.gameObject, new Vector3(0, 350, 0), 25);
        CWindow.Get(UIDS.QuickDyeSearch).OnHideAnimateMove(true, 10);
    }

    public void OnShowNotify(bool animationFinised)
    {
        // Starts the overlay nearly transparent; once the show animation ends it fades to 0.3
        // alpha over 0.4 seconds.
        _spOveray.alpha = 0.1f;
        MainTitle.SetStealGobackEvent(true);
        if (animationFinised)
        {
            TweenAlpha.Begin(_spOveray.gameObject, 0.4f, 0.3f);
        }
        else
        {
            // Before the animation ends, the close button springs to y=550, a different target
            // from the 350 used when closing.
            SpringPosition.Begin(_btnClose.gameObject, new Vector3(0, 550, 0), 20);
        }
    }

    public void OnDestroy()
    {
        // Releases the back-key capture even if the panel is destroyed without a hide
        // notification.
        MainTitle.SetStealGobackEvent(false);
    }

    public void OnHideNotify(bool animationFinised)
    {
        MainTitle.SetStealGobackEvent(false);
        if (animationFinised)
            _spOveray.alpha = 0.0f;
    }

    private IEnumerator Start()
    {
        yield return StartCoroutine(OnView());
    }

    public IEnumerator OnView()
    {
        // The colors come from data already stored under RequestTag.QUICK_DYE_SEARCH, so no
        // request is made here; a null or empty list leaves the table empty.
        List<QuickDyeColor> colors = DataStructs.Get<List<QuickDyeColor>>( RequestTag.QUICK_DYE_SEARCH );
        if (colors != null && colors.Count > 0)
        {
            foreach (var c in colors)
            {
                var item = NGUITools.AddChild(_Colors.gameObject, _pfColors).GetComponent<QuickDyeColorSeachItem>();
                item.SetItem(c, this);
            }
        }

        // Waits one frame so the new children exist before the table lays them out.
        yield return null;

        _Colors.Reposition();
    }

    private void Update()
    {
        // The back key closes the panel only while this panel holds the capture, its window is
        // showing, and neither an alert nor the loading toast is up.
        if (MainTitle.IsStealGobackEvent() &&
                    _Window.IsShowing &&
                    !CAlret.Current &&
                    !LoadingToast.IsShowing &&
                    Input.GetKeyUp(MainTitle.BACK_KEY))
        {
            OnClickClose();
        }
    }

    public void SetCheckedSearchItem(QuickDyeColor item)
    {
        _CurrentItem = item;
    }

    public void OnClickSearch()
    {
        if (_CurrentItem != null)
        {
            string dyetype = string.Empty;
            // Every toggle is checked with no early exit, so if several are on, the label of the
            // last one wins; if none is on, dyetype stays empty.
            foreach (var toggle in _tgDyeType)
            {
                if (toggle.value)
                {
                    dyetype = toggle.GetComponentInChildren<UILabel>().text;
                }
            }
            List<DetailOption> options = _CurrentItem.GetColorsDetailoption();
            // Produces
            // {"Attributes":[{"Key":StatType,"Value":OperatorTypeTitle,"SearchType":OperatorType},
            // ...]}, one entry per detail option.
            JSONClass root = new JSONClass();
            JSONArray array = new JSONArray();
            foreach (var option in options)
            {
                JSONClass arrayitem = new JSONClass();
                arrayitem.Add("Key", new JSONData(option.StatType));
                arrayitem.Add("Value", new JSONData(option.OperatorTypeTitle));
                arrayitem.Add("SearchType", new JSONData(option.OperatorType));

                array.Add(arrayitem);
            }

            root.Add("Attributes", array);
            SearchOption item = new SearchOption(SearchOption.Types.FromAdvanceSearch,
                SearchOption.ALL_KEYWORD,
                SearchOption.ALL_KEYWORD,                
                0,0,
                dyetype,
                root);

            // The panel starts closing before the result list's coroutine begins.
            OnClickClose();
            StartCoroutine(TradeItemList.OnView(item));
        }
    }
}
