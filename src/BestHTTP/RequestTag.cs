namespace BestHTTP
{
    /// <summary>
    /// Says which API call a request belongs to; stored in HTTPRequest.Tag. The favourite calls send
    /// the number as "Type": GET is 1 (BookMarkList sends "1"), ADD 2 and REMOVE 3, the same numbers
    /// as Heroes.Favorites ADD and REMOVE. The rest are only names.
    /// </summary>
    public enum RequestTag
    {
        FAVORITE_GET_ITEM = 1,
        FAVORITE_ADD_ITEM = 2,
        FAVORITE_REMOVE_ITME = 3,

        CHECK_SERVER,
        LOGIN,
        LOGIN_API,
        LOGOUT_API,
        CHECK_BLOCK,
        NOTICE,
        NOTICE_CATEGORY,
        NOTICE_LIST,
        SERVER_NOTICE,
        EVENT,
        EVENTLIST,
        DEV_TALK,
        PATCH_LIST,
        HOT_SPRING,
        DAILY_COMBATS,
        ERROR_LOG,

        TRADE_CATEGORY,
        TRADE_ITEM,
        TRADE_SEARCH_LEVEL_RANGE,
        SEARCH_HISTORY,
        WORD_BY_ITEM_NAME,
        SMART_SEARCH_RESULT,
        QUICK_DYE_SEARCH,
        GET_DETAIL_OPTION,
        CATEGORY_BY_DETAIL_OPTION,
        ITEMCLASS_BY_CURRENT_PRICE,
        ITEM_RECOMMEND,
        ITEM_TOOLTIP,
        BEST,
        ABILITY_INFO,
        ENCHANT_INFO,
        CHARACTER_INFO,
        BUY_TRADE_ITEM_CHECK,
        BUY_TRADE_ITEM,
        GET_TRADE_TOT_PRICE,
        ADD_TRADE_ITEM,
        TRADE_ITEM_CANCEL,
        MY_TRADE_ITEM,
        MY_TRADE_ITEM_STORY,
        TRADE_BOARD,
        TBOARD_COMPLETION,
        TBOARD_REMOVE,
        Inventory,
        CombatInventory,
        STORAGE_STATUS,

        Mail,
        MailDetail,
        GOLD_CHECK,
        SEND_GOLD,
        SENT_GOLD_HISTORY,
        FRIEND_LIST,
        GUILD_USER,
        CHECK_CHARACTER_NAME,
        WHISPER_BLOCK,
        ADD_WHISPER_BLOCK,
        REMOVE_WHISPER_BLOCK,
        MEGAPHONE_LIST,
    }
}
