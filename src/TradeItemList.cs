/*
 * Hosts trade-item search results: a row of sub-category toggles above a TradeItemListItems grid.
 * Both static entry points create this window next to the current one (TradePlaceBuy or MyTrade),
 * slide it in and the old one out, then run SetSubCategory. That builds the toggles, waits, then
 * checks and scrolls to the toggle matching the option. Switching a toggle on passes its option to
 * the grid, which performs the search.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TradeItemList : MonoBehaviour 
{
	[SerializeField]
	private UITable _SubCateogryOffset = null;

	[SerializeField]
	private UILabel _lbError = null;

	[SerializeField]
	private GameObject _ItemGridPrefab;

	[SerializeField]
	private GameObject _Content;
	
	[SerializeField]
	private GameObject _SubCategoryPrefab;

	[SerializeField]
	private GameObject _GoReflash;

	[SerializeField]
	private TradeItemListItems _grid;



	public static IEnumerator OnView (SearchOption option)
	{
		CWindow currentWin = CWindow.Get(UIDS.TradePlaceBuy);
		// The current window's grandparent is used as the container, so the new window becomes a
		// sibling of the old one.
		CWindow window = CWindow.CreateWindow(currentWin.transform.parent.parent.gameObject, UIDS.TradeItemList);
		window.OnShowAnimateMove(true, Vector3.zero, 10f);
		TradeItemList t = window.transform.parent.GetComponent<TradeItemList>();

		currentWin.OnHideAnimateMove(true, 10f);

		yield return t.StartCoroutine(t.SetSubCategory(option));
		
	}

	public static IEnumerator OnViewWithMyTrade (SearchOption option)
	{
		CWindow currentWin = CWindow.Get(UIDS.MyTrade);
		CWindow window = CWindow.CreateWindow(currentWin.transform.parent.parent.gameObject, UIDS.TradeItemList);
		window.OnShowAnimateMove(true, Vector3.zero, 10f);
		TradeItemList t = window.transform.parent.GetComponent<TradeItemList>();

		currentWin.OnHideAnimateMove(true, 10f);

		yield return t.StartCoroutine(t.SetSubCategory(option));
		
	}

	public IEnumerator SetSubCategory(SearchOption option)
	{
		if(!string.IsNullOrEmpty(option.MainCategory))
		{
			// The category list must already be cached in DataStructs under TRADE_CATEGORY.
			List<TradeCategory> categorys = DataStructs.Get<List<TradeCategory>>(BestHTTP.RequestTag.TRADE_CATEGORY);
			TradeCategory currentCategory = categorys.Find(c => c.Name.CompareTo(option.MainCategory) == 0);

			// A category without sub-categories gets one "all" toggle keyed by ALL_KEYWORD, which
			// the grid later sends as an empty field.
			if(currentCategory.IsEmptySubCategory())
			{
				SubCategoryItem item = NGUITools.AddChild(_SubCateogryOffset.gameObject, _SubCategoryPrefab).GetComponent<SubCategoryItem>();
				item.SetCategory(option, new TradeCategory(SearchOption.ALL_KEYWORD, Localization.Get("all")), OnToggle);
			}
			else
			{
				foreach(TradeCategory sub in currentCategory.GetSubTradeCategors())
				{
					SubCategoryItem item = NGUITools.AddChild(_SubCateogryOffset.gameObject, _SubCategoryPrefab).GetComponent<SubCategoryItem>();
					item.SetCategory(option, sub, OnToggle);
				}
			}		
		}
		
		_SubCateogryOffset.Reposition();
		yield return new WaitForSeconds(0.3f);

		// Child positions are read after Reposition and the 0.3 second wait.
		List<Transform> ts = _SubCateogryOffset.GetChildList();
		foreach(Transform t in ts)
		{
			SubCategoryItem item = t.GetComponentInChildren<SubCategoryItem>();
			// Only the toggle matching option.SubCategory reports true. The scroll view springs so
			// that toggle's x lands at 90; a toggle at x=400 moves the panel to -310.
			if(item.SetChecked(option.SubCategory))
			{
				UIScrollView scrollview = _SubCateogryOffset.gameObject.transform.parent.GetComponent<UIScrollView>();

				SpringPanel.Begin(scrollview.gameObject, 
				                  new Vector3(-(t.localPosition.x - 90f), 
				            scrollview.transform.localPosition.y, 
				            0), 8f);
			}
		}
	}
	
	private void OnViewItemGrid(SearchOption option, string subcategory)
	{
		if(!string.IsNullOrEmpty(subcategory))
		{
			// An empty sub-category keeps the one already set on the option.
			option.SubCategory = subcategory;
		}
		_grid.SetSearchOption(option, _lbError);
	}




	
	/// <summary>
	/// Only switching a toggle on starts a search; switching it off does nothing.
	/// </summary>
	public void OnToggle(GameObject go, bool istoggle)
	{
		SubCategoryItem item = go.GetComponent<SubCategoryItem>();
		if(istoggle)
		{
			OnViewItemGrid(item._SearchOption, item._SubCategoy.Name);
		}
		else
		{
			
		}
	}
	
	/// <summary>
	/// Deletes the trade item.
	/// </summary>
	/// <param name="item">Item.</param>
	public void DeleteTradeitem(TradeItem item)
	{
		_grid.DeleteTradeItem (item);
	}
}
