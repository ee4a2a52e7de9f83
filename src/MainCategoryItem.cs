/*
 * Shows a trade category's display text and keeps its `Name`. A click opens the trade item list
 * filtered to that main category, across all subcategories, with no keyword.
 */
using UnityEngine;

public class MainCategoryItem: MonoBehaviour
{
    [SerializeField]
    UILabel _lbName;
    public string MainCategory { get; private set; }
    public void SetItem(TradeCategory category)
    {
        _lbName.text = category.Display;
        MainCategory = category.Name;
    }

    public void OnClickItem()
    {
        StartCoroutine(TradeItemList.OnView(new SearchOption(
            SearchOption.Types.FromMainCategory,
            MainCategory,
            SearchOption.ALL_KEYWORD,
            0, 
            0, 
            string.Empty,
            null)));
    }
}
