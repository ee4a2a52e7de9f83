/*
 * Loads pages of trade listings from the server into a DefaultList. SetSearchOption merges the new
 * option into _CurrentSearchOption. It then starts the base AsyncInit on the first search and
 * Clear(false) on later ones; DoInit asks for page 1. DoGetAPIData silences any outstanding
 * request and posts the filters. OnResponse passes a successful reply to DoResponse, which filters
 * and sorts the items before SetListData. The loading toast's hide callback and OnDestroy both
 * close the active request.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using System;
using SimpleJSON;
using System.Linq;

public class TradeItemListItems : DefaultList
{
	private UILabel _lbError;

	/// <summary>
	/// Static, so the flag is shared by every list. When true, DoResponse drops items the selected
	/// character cannot use by class or level.
	/// </summary>
	public static bool _IsUsedViewItems = false;
	
	public HTTPRequest _CurrentRequest { get; private set; }
	
	public SearchOption _CurrentSearchOption
	{
		get; private set;
	}


	public void SetSearchOption(SearchOption option, UILabel lbError)
	{
		_lbError = lbError;
		_lbError.text = string.Empty;

		// A null option means this list has not searched yet.
		if(_CurrentSearchOption == null)
		{
			_CurrentSearchOption = option.ReassemblyOtion(option, _CurrentSearchOption);
			StartCoroutine(AsyncInit());
		}
		else
		{
			_CurrentSearchOption = option.ReassemblyOtion(option, _CurrentSearchOption);
			StartCoroutine(Clear(false));
		}
	}


	protected override void DoInit ()
	{
		StartCoroutine(DoGetAPIData(1));
	}


	protected override IEnumerator DoGetAPIData (int page = 1, bool isReflash = false)
	{
		if(!isReflash)
		{
			LoadingToast.Show(OnLoadingToastHide);
		}
		
		// Clearing the previous request and removing its callback keeps a late reply to an older
		// search out of OnResponse.
		if(_CurrentRequest != null)
		{
			_CurrentRequest.Clear();
			_CurrentRequest.Callback = null;
		}
		
		_CurrentRequest = new HTTPRequest(new System.Uri(Context.Instance.URL_TRADE_ITEM), HTTPMethods.Post, OnResponse);
		_CurrentRequest.DisableCache = true;
		_CurrentRequest.Tag = BestHTTP.RequestTag.TRADE_ITEM;
		_CurrentRequest.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);

		WWWForm form = CharacterManager.Instance.GetSelectedCharatectParams();

		// ALL_KEYWORD is replaced with an empty string in the stored option itself, so later pages
		// send the empty value too.
		if(_CurrentSearchOption.MainCategory.CompareTo(SearchOption.ALL_KEYWORD) == 0)
		{
			_CurrentSearchOption.MainCategory = string.Empty;
		}
		form.AddField("tradeCategory", _CurrentSearchOption.MainCategory);


		if(_CurrentSearchOption.SubCategory.CompareTo(SearchOption.ALL_KEYWORD) == 0)
		{
			_CurrentSearchOption.SubCategory = string.Empty;
		}
		form.AddField("tradeCategorySub", _CurrentSearchOption.SubCategory);

		form.AddField("minLevel", _CurrentSearchOption.MinLevel.ToString());
		form.AddField("maxlevel", _CurrentSearchOption.MaxLevel.ToString());

		if(!string.IsNullOrEmpty(_CurrentSearchOption.SearchKeyword))
		{			
			form.AddField("search", _CurrentSearchOption.SearchKeyword);
		}

		form.AddField("listCount", SearchOption.DEFALUT_LIST_COUNT.ToString());
		form.AddField("orderColumn", SearchOption.DEFALUT_ORDER_COLUMN.ToString());
		form.AddField("OrderType", SearchOption.DEFALUT_ORDER_TYPE.ToString());
		form.AddField("pageNo", page.ToString());

		// Detail attributes are sent only for searches from the advanced search.
		if(_CurrentSearchOption.SearchType == SearchOption.Types.FromAdvanceSearch)
		{
			form.AddField("Attributes", _CurrentSearchOption.DetailOption.ToString());
			if(Debug.isDebugBuild)
		    {
				Debug.Log("KeyWord : " + _CurrentSearchOption.SearchKeyword 
					+ "minLevel : " + _CurrentSearchOption.MinLevel.ToString()
					+ "maxLevel : " + _CurrentSearchOption.MaxLevel.ToString()
					+ "main : " + _CurrentSearchOption.MainCategory
					+ "sub : " + _CurrentSearchOption.SubCategory
					+ "Detail : " + _CurrentSearchOption.DetailOption.ToString());
			}
		}
		else
		{

		if(Debug.isDebugBuild)
		    {
				Debug.Log(SearchOption.DEFALUT_ORDER_COLUMN.ToString()
					+ "@@" + SearchOption.DEFALUT_ORDER_TYPE.ToString() + 
					"KeyWord : " + _CurrentSearchOption.SearchKeyword 
					+ "minLevel : " + _CurrentSearchOption.MinLevel.ToString()
			          + "maxLevel : " + _CurrentSearchOption.MaxLevel.ToString()
			          + "main : " + _CurrentSearchOption.MainCategory
			          + "sub : " + _CurrentSearchOption.SubCategory);
			}
		}
		
		_CurrentRequest.SetFields(form);
		_CurrentRequest.Send();

		// Results arrive through OnResponse, not through this coroutine.
		yield return null;
	}





	/// <summary>
	/// Matches by TID. A count of 0 removes the listing; any other count overwrites the stored one,
	/// so 5 becomes 2 after a partial sale. ResetData runs even when nothing matched.
	/// </summary>
	public void DeleteTradeItem(TradeItem item)
	{
		for(int i = 0, j= _container.Count; i<j; i++)
		{
			TradeItem t = (TradeItem)_container[i];
			if(t.TID == item.TID)
			{
				if(item.ItemCount == 0)
				{
					_container.Remove(t);
				}
				else
				{
					t.ItemCount = item.ItemCount;
					_container[i] = t;
				}
				break;
			}
		}

		ResetData();
	}


	private void DoResponse (RequestTag tag, HTTPResponse res)
	{
		string strJSON = res.DataAsText;
		if(Debug.isDebugBuild)
		{
			Debug.Log(strJSON);
		}

		JSONNode node = JSONNode.Parse( strJSON );

		string strErrorMessage = node["ErrorMessage"].Value;
		int nErrorCode = node["ErrorCode"].AsInt;

		
		if(nErrorCode == HTTPHelper.ERR_CODE_OK)
		{
			switch(tag)
			{
			
			case RequestTag.TRADE_ITEM: 
				JSONArray array = node["Items"].AsArray;
				List<object> containner = new List<object>();


				List<TradeItem> tInfos = new List<TradeItem>();
				for(int i = 0, j= array.Count; i < j;i++)
				{
					// Empty entries are skipped before parsing.
					if(array[i].Count <= 0) 
						continue;

					TradeItem item = TradeItem.ParserTradeItem(array[i]);

					if(_IsUsedViewItems)
					{
						var character = CharacterManager.Instance.SeletedCharacter;
						if(!string.IsNullOrEmpty(item.ClassRestriction) && !item.ClassRestriction.Contains(character.ClassName))
						{
							continue;
						}

						if(character.LevelInt < item.RequiredLevel)
						{
							continue;
						}
						else
						{
							tInfos.Add(item);
						}
					}
					else
					{
						tInfos.Add(item);
					}
				}

				// Groups keep the order in which each ItemClass first appears, and each group is
				// sorted by Enchance, then SortLevel, both descending. Classes A, B, A with
				// enchants 1, 5, 3 become A3, A1, B5.
				tInfos = tInfos.GroupBy(s => s.ItemContainer.ItemClass).SelectMany(s => s.OrderByDescending(t => t.Enchance)
				                                                            .ThenByDescending(t => t.SortLevel)).ToList();
				for(int i = 0,j = tInfos.Count; i<j;i++)
				{
					containner.Add(tInfos[i]);
				}

		
				// An empty page shows the "not found" text only if the list holds no rows, so
				// later empty pages leave existing rows visible.
				if(containner.Count > 0)
				{
					SetListData(containner);
				}
				else
				{
					if(_container.Count <= 0)
					{
						_lbError.text = Localization.Get("not_trade_item");
					}
				}
				break;
			}
		}
		else
		{
			CAlret.CreateAlretSystemError(strErrorMessage);
		}

		LoadingToast.Hide();
	}


	private void CloseRequest()
	{
		if(_CurrentRequest != null)
		{
			_CurrentRequest.Callback = null;
			_CurrentRequest.Clear();
			_CurrentRequest.Dispose();
		}
	}

	private void OnLoadingToastHide()
	{
		CloseRequest();
	}

	private void OnDestroy()
	{
		CloseRequest();
	}

	private void OnResponse(HTTPRequest req, HTTPResponse res)
	{
		// A finished request with a failed status and the Error state both get the generic alert,
		// and a timeout gets the network alert. Any other state only hides the toast.
		switch (req.State)
		{
		case HTTPRequestStates.Finished:
			if (res.IsSuccess)
			{
				DoResponse((RequestTag)req.Tag, res);
			}
			else
			{
				CAlret.CreateAlretSystemError(string.Empty);
			}
			break;
		case HTTPRequestStates.Error:
		{
			CAlret.CreateAlretSystemError(string.Empty);
		}
		break;
		case HTTPRequestStates.TimedOut:
			CAlret.CreateAlretNetowrkNotGood(req.Uri.ToString(), null, string.Empty);
			break;
		}
		LoadingToast.Hide();
	}
}
