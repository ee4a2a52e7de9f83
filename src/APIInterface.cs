using UnityEngine;
using System.Collections.Generic;

using BestHTTP;
using SimpleJSON;


/// <summary>
/// Sends the market's requests as BestHTTP form POSTs and passes every successful reply to
/// DoResponse, which chooses how to parse it by the RequestTag stored on the request.
/// </summary>
public class APIInterface
{
    /// <summary>
    /// Kinds of favourite call, numbered 0 to 2.
    /// </summary>
    public enum FavoriteCallType : byte
    {
        GET = 0,
        ADD = 1,
        REMOVE = 2,
    }
  
    public APIInterface()
    {

    }

    /// <summary>
    /// This is looked up on every access, so Context.Instance must exist before any request is
    /// built.
    /// </summary>
    Context _Context { get { return Context.Instance; } }


    #region favorite items
    /// <summary>
    /// The tag's integer value is sent as "Type", so the server reads the RequestTag numbering
    /// directly. Renumbering RequestTag changes which favourite call is made. When itemclass is
    /// omitted, an empty field is still sent.
    /// </summary>
    public void DoFavoriteItmes(RequestTag tag, string itemclass = "")
    {
        HTTPRequest req = new HTTPRequest(new System.Uri(_Context.URL_FAVORITES_ITEM), HTTPMethods.Post, OnResponse_FavoriteItems);
        // With caching off, every call reaches the server instead of returning a stored reply.
        req.DisableCache = true;
        req.Tag = tag;
        // Every request in this class carries the same user-agent header.
        req.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);

        req.AddField("Type", ((int)tag).ToString());
        req.AddField("ItemClass", itemclass);
        // The stored token is read at send time, so a token saved after login is picked up without
        // rebuilding anything.
        req.AddField("AccessToken", PrefsUserData.GetAccessToken());

        req.Send();
    }

    /// <summary>
    /// Only a finished request with a success status is parsed. An error or a timeout stops here
    /// and nothing is passed on.
    /// </summary>
    void OnResponse_FavoriteItems(HTTPRequest req, HTTPResponse res)
    {
        switch (req.State)
        {
            // The request finished without any problem.
            case HTTPRequestStates.Finished:
                if (res.IsSuccess)
                    DoResponse((RequestTag)req.Tag, res);
                break;

            // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
            case HTTPRequestStates.Error:
                break;

            // The request didn't finished in the given time.
            case HTTPRequestStates.TimedOut:
                break;
        }
    }
    #endregion

    #region Get TradeCategory
    /// <summary>
    /// Asks for the full category tree. Only the access token is sent.
    /// </summary>
    public void DoGetTradeCategory()
    {
        HTTPRequest req = new HTTPRequest(new System.Uri(_Context.URL_TRADE_CATEGORY), HTTPMethods.Post, OnResponse_TradeCategory);
        req.DisableCache = true;
        req.Tag = RequestTag.TRADE_CATEGORY;
        req.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
        req.AddField("AccessToken", PrefsUserData.GetAccessToken());
        req.Send();
    }

    void OnResponse_TradeCategory(HTTPRequest req, HTTPResponse res)
    {
        switch (req.State)
        {
            // The request finished without any problem.
            case HTTPRequestStates.Finished:
                if (res.IsSuccess)
                    DoResponse((RequestTag)req.Tag, res);
                break;

            // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
            case HTTPRequestStates.Error:
                break;

            // The request didn't finished in the given time.
            case HTTPRequestStates.TimedOut:
                break;
        }
    }
    #endregion

    #region Get DetailOption
    /// <summary>
    /// Only the category's Name is sent, not its sub categories.
    /// </summary>
    public void DoGetCategoryByDetailOption(TradeCategory searchCategory)
    {
        HTTPRequest req = new HTTPRequest(new System.Uri(_Context.URL_CATEGORY_BY_DETAIL_OPTION), HTTPMethods.Post, OnResponse_CategoryByDetailOption);
        req.DisableCache = true;
        req.Tag = RequestTag.CATEGORY_BY_DETAIL_OPTION;
        req.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);

        req.AddField("TradeCategory", searchCategory.Name);

        req.Send();
    }

    void OnResponse_CategoryByDetailOption(HTTPRequest req, HTTPResponse res)
    {
        switch (req.State)
        {
            // The request finished without any problem.
            case HTTPRequestStates.Finished:
                if (res.IsSuccess)
                    DoResponse((RequestTag)req.Tag, res);
                break;

            // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
            case HTTPRequestStates.Error:
                break;

            // The request didn't finished in the given time.
            case HTTPRequestStates.TimedOut:
                break;
        }
    }
    #endregion

    #region Get BEST Items
    /// <summary>
    /// Requests the best items for one category, identified by its Name.
    /// </summary>
    public void DoGetBestOfCategory(TradeCategory searchCategory)
    {
        HTTPRequest req = new HTTPRequest(new System.Uri(_Context.URL_BEST), HTTPMethods.Post, OnResponse_Best);
        req.DisableCache = true;
        req.Tag = RequestTag.BEST;
        req.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);

        req.AddField("TradeCategory", searchCategory.Name);
        req.Send();
    }

    void OnResponse_Best(HTTPRequest req, HTTPResponse res)
    {
        switch (req.State)
        {
            // The request finished without any problem.
            case HTTPRequestStates.Finished:
                if (res.IsSuccess)
                    DoResponse((RequestTag)req.Tag, res);
                break;

            // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
            case HTTPRequestStates.Error:
                break;

            // The request didn't finished in the given time.
            case HTTPRequestStates.TimedOut:
                break;
        }
    }
    #endregion

    #region Get ItemClassByCurrentPrice
    /// <summary>
    /// Builds {"ItemClass":[...]} from the sub containers in their order, for example ["A","B"] for
    /// two containers. With no sub containers, an empty array is still sent.
    /// </summary>
    public void DoGetItemClassByCurrentPrice(Itemcontainers items)
    {
        JSONClass request = new JSONClass();
        JSONArray itemClasses = new JSONArray();
        foreach (var itm in items.GetSubItemContainers())
        {
            itemClasses.Add(new JSONData(itm.ItemClass));
        }
        request.Add("ItemClass", itemClasses);

        HTTPRequest req = new HTTPRequest(new System.Uri(_Context.URL_ITEMCLASS_BY_CURRENT_PRICE), HTTPMethods.Post, OnResponse_ItemClassByCurrentPrice);

        req.DisableCache = true;
        req.Tag = RequestTag.ITEMCLASS_BY_CURRENT_PRICE;
        req.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);

        // The whole JSON text goes in a single form field named "Items", not as the request body.
        req.AddField("Items", request.ToString());
        req.Send();
    }

    void OnResponse_ItemClassByCurrentPrice(HTTPRequest req, HTTPResponse res)
    {
        switch (req.State)
        {
            // The request finished without any problem.
            case HTTPRequestStates.Finished:
                if (res.IsSuccess)
                    DoResponse((RequestTag)req.Tag, res);
                break;

            // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
            case HTTPRequestStates.Error:
                break;

            // The request didn't finished in the given time.
            case HTTPRequestStates.TimedOut:
                break;
        }
    }
    #endregion

    #region Get Ittem Reccomd
    /// <summary>
    /// No fields are sent. The tag alone decides how the reply is parsed.
    /// </summary>
    public void DoGetItemRecommend()
    {
        HTTPRequest req = new HTTPRequest(new System.Uri(_Context.URL_ITEM_RECOMMEND), HTTPMethods.Post, OnResponse_ItemRecommend);
        req.DisableCache = true;
        req.Tag = RequestTag.ITEM_RECOMMEND;
        req.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);

        req.Send();
    }

    void OnResponse_ItemRecommend(HTTPRequest req, HTTPResponse res)
    {
        switch (req.State)
        {
            // The request finished without any problem.
            case HTTPRequestStates.Finished:
                if (res.IsSuccess)
                    DoResponse((RequestTag)req.Tag, res);
                break;

            // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
            case HTTPRequestStates.Error:
                break;

            // The request didn't finished in the given time.
            case HTTPRequestStates.TimedOut:
                break;
        }
    }
    #endregion

    #region Character
    public void DoGetCharacterInfomation()
    {
      

    }

    void OnResponse_GetCharacterInfomation(HTTPRequest req, HTTPResponse res)
    {
        switch (req.State)
        {
            // The request finished without any problem.
            case HTTPRequestStates.Finished:
                if (res.IsSuccess)
                    DoResponse((RequestTag)req.Tag, res);
                break;

            // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
            case HTTPRequestStates.Error:
                break;

            // The request didn't finished in the given time.
            case HTTPRequestStates.TimedOut:
                break;
        }
    }

    #endregion

    #region 거래하기
    /// <summary>
    /// buycount is sent as a decimal string, for example 3 becomes "3". authCode is passed through
    /// unchanged.
    /// </summary>
    public void DoBuyTradeItem(int buycount, string authcode)
    {
       
        HTTPRequest req = new HTTPRequest(new System.Uri(_Context.URL_BUY_TRADE_ITEM), HTTPMethods.Post, OnResponse_DoBuyTradeItem);
        req.DisableCache = true;
        req.Tag = RequestTag.BUY_TRADE_ITEM;
        req.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);

        req.AddField("buycount", System.Convert.ToString(buycount));
        req.AddField("authCode", authcode);

        req.Send();
    }

    void OnResponse_DoBuyTradeItem(HTTPRequest req, HTTPResponse res)
    {
        switch (req.State)
        {
            // The request finished without any problem.
            case HTTPRequestStates.Finished:
                if (res.IsSuccess)
                    DoResponse((RequestTag)req.Tag, res);
                break;

            // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
            case HTTPRequestStates.Error:
                break;

            // The request didn't finished in the given time.
            case HTTPRequestStates.TimedOut:
                break;
        }
    }
    #endregion

    #region GetTradeItem
    /// <summary>
    /// A maxlevel of 0 means "no limit given" and is replaced by the context's TradeItemMaxLevel.
    /// </summary>
    public void DoGetTradeItem(TradeCategory category,
                                string word = "",
                                int page = 0, 
                                int minlevel = 0,
                                int maxlevel = 0)
    {
        if (maxlevel == 0)
        {
            maxlevel = Context.Instance.TradeItemMaxLevel;
        }

        HTTPRequest req = new HTTPRequest(new System.Uri(_Context.URL_TRADE_ITEM), HTTPMethods.Post, OnResponse_DoGetTradeItem);
        req.DisableCache = true;
        req.Tag = RequestTag.TRADE_ITEM;
        req.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);

        req.Send();
    }

    void OnResponse_DoGetTradeItem(HTTPRequest req, HTTPResponse res)
    {
        switch (req.State)
        {
            // The request finished without any problem.
            case HTTPRequestStates.Finished:
                if (res.IsSuccess)
                    DoResponse((RequestTag)req.Tag, res);
                break;

            // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
            case HTTPRequestStates.Error:
                break;

            // The request didn't finished in the given time.
            case HTTPRequestStates.TimedOut:
                break;
        }
    }

    #endregion

    #region 인챈트 리스트 가져오기
    /// <summary>
    /// Requests the enchant list, which is parsed under ENCHANT_INFO.
    /// </summary>
    public void DoGetEnchantByWord()
    {
        HTTPRequest req = new HTTPRequest(new System.Uri(_Context.URL_ENCHANT_INFO), HTTPMethods.Post, OnResponse_EnchantInfo);
        req.DisableCache = true;
        req.Tag = RequestTag.ENCHANT_INFO;
        req.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
        req.Send();
    }

    void OnResponse_EnchantInfo(HTTPRequest req, HTTPResponse res)
    {
        switch (req.State)
        {
            // The request finished without any problem.
            case HTTPRequestStates.Finished:
                if (res.IsSuccess)
                    DoResponse((RequestTag)req.Tag, res);
                break;

            // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
            case HTTPRequestStates.Error:
                break;

            // The request didn't finished in the given time.
            case HTTPRequestStates.TimedOut:
                break;
        }
    }
    #endregion

    #region 어빌리티 리스트 가져오기
    /// <summary>
    /// Requests the ability list, which is parsed under ABILITY_INFO.
    /// </summary>
    public void DoAbilityInfoByWord()
    {
        HTTPRequest req = new HTTPRequest(new System.Uri(_Context.URL_ABILITY_INFO), HTTPMethods.Post, OnResponse_AbilityInfo);
        req.DisableCache = true;
        req.Tag = RequestTag.ABILITY_INFO;
        req.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
        req.Send();
    }

    void OnResponse_AbilityInfo(HTTPRequest req, HTTPResponse res)
    {
        switch (req.State)
        {
            // The request finished without any problem.
            case HTTPRequestStates.Finished:
                if (res.IsSuccess)
                    DoResponse((RequestTag)req.Tag, res);
                break;

            // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
            case HTTPRequestStates.Error:
                break;

            // The request didn't finished in the given time.
            case HTTPRequestStates.TimedOut:
                break;
        }
    }
    #endregion

    /// <summary>
    /// Expects a JSON body with a common "ErrorCode" field. Any code other than ERR_CODE_OK skips
    /// all tag handling without notice.
    /// </summary>
    void DoResponse(RequestTag tag, HTTPResponse res)
    {
        string json = res.DataAsText;
        JSONNode node = JSONNode.Parse(json);

        // Response Common Field..
        int nErrCode = node["ErrorCode"].AsInt;

        // The per-tag field names below are case-sensitive and differ in style, for example
        // "tradeCategory" and "NAME" against "ItemClass". They must match the server's spelling
        // exactly.
        if (nErrCode == HTTPHelper.ERR_CODE_OK)
        {
            switch (tag)
            {
                // Favorite..
                case RequestTag.FAVORITE_GET_ITEM:
                    {
                        JSONNode favorites = node["Favorites"];
                        Itemcontainers ret = new Itemcontainers();
                        // Each favourite becomes one container with class, name and icon URL, in
                        // reply order.
                        foreach (JSONNode favorite in favorites.Childs)
                        {
                            ret.AddSubItemContainer(new Itemcontainer(
                                                        favorite["ItemClass"].Value,
                                                        favorite["ItemName"].Value,
                                                        favorite["ItemIconUrl"].Value));
                        }
                    }
                    break;
				case RequestTag.FAVORITE_ADD_ITEM:
					{
						// An add reply carries the single added item at the top level, not inside
						// an array.
						Itemcontainer added = new Itemcontainer(node["ItemClass"].Value, node["ItemName"].Value, node["ItemIconUrl"].Value);
					}
					break;

				case RequestTag.FAVORITE_REMOVE_ITME:
					{
	
					}
					break;
				case RequestTag.TRADE_CATEGORY:
					{
						List<TradeCategory> ret = new List<TradeCategory>();

						JSONNode tradeCategoryNode = node["tradeCategory"];
						foreach (JSONNode itm in tradeCategoryNode.Childs)
						{
                            // "Category" is the key name and "CategoryLocal" is its display text.
                            // Sub entries use "NAME" and "LOCAL" in the same roles.
                            TradeCategory category = new TradeCategory(itm["Category"].Value, itm["CategoryLocal"].Value);

							JSONNode categoryNode = itm["CategorySub"];
							foreach (JSONNode sub in categoryNode.Childs)
							{
								category.AddSubTradeCategory(sub["NAME"].Value, sub["LOCAL"].Value);
							}
							ret.Add(category);
						}
					}
					break;
				case RequestTag.BEST:
					{
						JSONNode bests = node["BestItems"];
                        Itemcontainers ret = new Itemcontainers();
                        foreach (JSONNode best in bests.Childs)
                        {
                            ret.AddSubItemContainer(new Itemcontainer(
                                                        best["ItemClass"].Value,
                                                        best["ItemName"].Value,
                                                        best["ItemIconUrl"].Value));
                        }
					}
					break;
				case RequestTag.ITEMCLASS_BY_CURRENT_PRICE:
					{
						JSONNode itms = node["Items"];
                        ItemPrices ret = new ItemPrices();
						// Prices are read as doubles, so large gold values are not cut off at int
						// range.
						foreach (JSONNode itm in itms.AsArray)
						{
                            ret.AddItemPrice(new ItemPrice(
                                                    itm["LowestPrice"].AsDouble,
                                                    itm["HighestPrice"].AsDouble,
                                                    itm["ItemClass"].Value, itm["ItemAttributeEx"].Value));
						}
					}
					break;
				case RequestTag.ENCHANT_INFO:
					{
						JSONNode itms = node["Enchants"];
                        EnchantInfos ret = new EnchantInfos();
						foreach (JSONNode itm in itms.AsArray)
						{
                            ret.AddEnchantInfo(new EnchantInfo(
                                                        itm["EnchantClass"].Value,
                                                        itm["EnchantName"].Value));
                        }
					}
					break;
				case RequestTag.ITEM_RECOMMEND:
					{
						JSONNode recommedItems = node["Recommeds"];
                        Itemcontainers ret = new Itemcontainers();
                        foreach (JSONNode reccomeds in recommedItems.AsArray)
						{
                            // Recommendation entries carry no icon URL, so only class and name are
                            // passed.
                            ret.AddSubItemContainer(new Itemcontainer(
                                                        reccomeds["ItemClass"].Value,
                                                        reccomeds["ItemName"].Value));
						}
					}
					break;
				case RequestTag.ABILITY_INFO:
					{
						JSONNode abilitys = node["Abilitys"];
                        AbilityInfos ret = new AbilityInfos();
                        foreach (JSONNode ability in abilitys.AsArray)
						{
                            ret.AddAbilityInfo(new AbilityInfo(
                                                        ability["AbilityClass"].Value,
                                                        ability["AbilityName"].Value));
						}
					}
					break;
                case RequestTag.CATEGORY_BY_DETAIL_OPTION:
                    {

                    }
                    break;
				case RequestTag.BUY_TRADE_ITEM:
					{
						// The gold balance is read as a double.
						double nGold = node["gold"].AsDouble;
					}
					break;
				case RequestTag.CHARACTER_INFO:
					{
					}
					break;
                   
            }
        }
    }
}
