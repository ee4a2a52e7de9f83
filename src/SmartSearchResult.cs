/*
 * Holds the chosen detail options and autocomplete item for a smart-search result window. It hands
 * them to its grid only when the show animation finishes, so SetOption must be called before the
 * window is shown. Deletions are forwarded to the grid.
 */
using System.Collections.Generic;
using UnityEngine;

public class SmartSearchResult : MonoBehaviour
{
    [SerializeField]
    private SmartSearchResultGrid _Grid = null;

    public List<DetailOption> _CurrentSearchOptions { get; private set; }

    public ItemAutoComplete _CurrentAutoComplete { get; private set; }

    public void SetOption(List<DetailOption> options, ItemAutoComplete auto)
    {
        _CurrentSearchOptions = options;
        _CurrentAutoComplete = auto;
    }

    public void OnShowNotify(bool finisedanim)
    {
        if (finisedanim)
        {
            // The options are pushed to the grid just before Init, so Init sends the request with
            // the latest options.
            _Grid.SetSearchOption(_CurrentSearchOptions, _CurrentAutoComplete);            
            _Grid.Init();
        }
    }

    public void OnHideNotify(bool finisedanim)
    {

    }

    public void DeleteTradeitem( TradeItem item )
    {
        _Grid.DeleteTradeItem(item);
    }
}
