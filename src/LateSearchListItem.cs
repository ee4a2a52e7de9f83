/*
 * Row in the recent-search list; a click opens the trade item list searching every category for
 * this row's item name.
 */
using UnityEngine;
using SimpleJSON;

public class LateSearchListItem: ItemContainerListItem
{
    public void OnClickItem()
    {
        SearchOption option = new SearchOption(
            SearchOption.Types.FromMyTrade, 
            SearchOption.ALL_KEYWORD, 
            SearchOption.ALL_KEYWORD,
            0, 
            0, 
            _CurrentItem.ItemName, 
            null);
        StartCoroutine(TradeItemList.OnViewWithMyTrade(option));
    }
}
