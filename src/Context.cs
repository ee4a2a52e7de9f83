/*
 * Loads one JSON configuration document and serves it as typed settings and assembled server and
 * web URLs through a singleton that persists across scenes. Init calls ReadContext, which takes
 * the text from Resources or from TextAssetsLoader. PassingContext then parses it into
 * OriginalData, and PassingGroupURL picks the sub-object for the current server state into
 * GroupURL. Every other property reads these two nodes on demand. So the state must be set before
 * Init, and Init must run before any property except Feature is read.
 */
using System;

using UnityEngine;

using SimpleJSON;

///게임의 어느 상황에서도 문제가 발생하지 않는 환경설정성격의 전역변수를 담고있는 싱글톤객체 입니다.
public class Context : MonoBehaviour
{
	/// <summary>
	/// Selects which URL group is used: PassingGroupURL turns the name into a key, e.g. LIVE_TEST
	/// becomes URL_LIVE_TEST.
	/// </summary>
	public enum States
	{
		STAGE,
		LIVE_TEST,
		LIVE,
	}

	/// <summary>
	/// Cached instance, resolved lazily by Instance.
	/// </summary>
	private static Context _instance;
	private bool _isFileReadDone;


	/// <summary>
	/// Defaults to LIVE, so without an explicit change the URL_LIVE group is loaded.
	/// </summary>
	private States _currentState = States.LIVE;
	/// <summary>
	/// Changing this after Init leaves GroupURL as it was until PassingContext runs again, so set
	/// it before Init.
	/// </summary>
	public States _CurrentState
	{ 
		set { _currentState = value; } 
		get { return _currentState; }
	}

	//Singleton
	public static Context Instance {
		// Reuses a Context already in the scene before creating one, and only a newly created one
		// is kept across scene loads; the lookup repeats whenever the cached reference compares as
		// destroyed.
		get {
			if( !_instance ) {
				_instance = GameObject.FindObjectOfType( typeof( Context ) ) as Context;
				if( !_instance ) {
					GameObject _container = new GameObject { name = "Context" };
					_instance = _container.AddComponent( typeof( Context ) ) as Context;
					DontDestroyOnLoad( _instance );
				}
			}
			return _instance;
		}
	}

	/// <summary>
	/// Must run before reading settings: OriginalData and GroupURL stay null until then, and
	/// getters that index them throw a NullReferenceException.
	/// </summary>
	public void Init() { ReadContext(); }

	/// <summary>
	/// Root of the parsed document, replaced as a whole on each PassingContext call.
	/// </summary>
	private JSONNode OriginalData { get; set; }
	/// <summary>
	/// The URL_&lt;state&gt; sub-object of OriginalData, chosen once per parse; all group-based URL
	/// properties read from it.
	/// </summary>
	private JSONNode GroupURL { get; set; }

	private void ReadContext()
	{
		try {
			// Debug builds always read the bundled Resources copy and release builds read the
			// TextAssetsLoader asset; any exception in either path, including a parse failure,
			// falls back to the local read.
			if(Debug.isDebugBuild)
				ReadContextOnLocal();
			else
				PassingContext( TextAssetsLoader.Instance.GetTextAsset( TextAssetsLoader.TextAssets.Context ).text );
		}
		catch(System.Exception e) {
			Debug.LogWarning("ReadContext Error" + e.Message );
			ReadContextOnLocal();
		}
	}

	private void ReadContextOnLocal()
	{
		// Builds a Resources path such as Config/KO_KR/Context; on the first load OriginalData is
		// still null, so Feature returns KO_KR, while a later reload uses the loaded Feature
		// value.
		string path = string.Format( "{0}/{1}/{2}"
			, new string[]{ "Config", Feature, "Context"  } );
		// Resources.Load takes the path without extension; if nothing is found the cast yields
		// null and reading text throws.
		PassingContext( (Resources.Load( path ) as TextAsset).text );
	}

	private void PassingContext( string strjson )
	{
		// Parsing must come before PassingGroupURL, which indexes the new OriginalData.
		OriginalData = JSON.Parse( strjson );
		PassingGroupURL();
	}

	private void PassingGroupURL()
	{
		// Key is URL_ plus the enum name, e.g. STAGE gives URL_STAGE.
		string urlGroupKey = string.Format("{0}{1}","URL_",_CurrentState.ToString());

		if(Debug.isDebugBuild)
		Debug.Log("Current Server"+_CurrentState.ToString());

		GroupURL = OriginalData[ urlGroupKey ];
	}

	/// <summary>
	/// AsBool always yields a value, so this nullable, like GetLocalMetaVersion, is never null.
	/// </summary>
	public bool? IsLocalResource { get { return OriginalData[ "LocalResource" ].AsBool; } }
	public string ContextVersion { get { return ( string )OriginalData[ "ContextVersion" ]; } }
	public string AWSAccessKey { get { return OriginalData[ "AWSAccessKey" ].Value; } }
	public int DealyEventAlramTime { get { return OriginalData[ "EventAlramDealyTimer" ].AsInt; } }
	public string AWSSecretKey { get { return OriginalData[ "AWSecretKey" ].Value; } }
	public string AWSS3ServiceURL { get { return OriginalData[ "AWSS3ServiceURL" ].Value; } }
	/// <summary>
	/// Debug builds read the test bucket key instead, in line with the debug-only Resources read in
	/// ReadContext.
	/// </summary>
	public string AWSS3BucketName { get {
			if(Debug.isDebugBuild)
			{
				return OriginalData["AWSS3BucketNameTest"].Value;
			}
			return OriginalData[ "AWSS3BucketName" ].Value;
		} 
	}
	/// <summary>
	/// An empty or missing RedirectURL falls back to the bare query prefix ?redirectUrl=.
	/// </summary>
	public string URL_REDIRECT
	{ 
		get
		{ 
			string retUrl = OriginalData[ "RedirectURL" ].Value;
			if( string.IsNullOrEmpty( retUrl ) )
			{
				retUrl = "?redirectUrl=";
			}

			return retUrl;
		} 
	}

	public int LateTradeHistoryMaxCnt { get { return OriginalData[ "LateTradeHistoryMaxCnt" ].AsInt; } }
	public string FaceBookURL { get { return OriginalData[ "FaceBookURL" ].Value; } }
	public int InventoryCount { get { return OriginalData[ "InventoryCount" ].AsInt; } }
	public string TwitterURL { get { return OriginalData[ "TwitterURL" ].Value; } }
	public string YouTobeURL { get { return OriginalData[ "YouTobeURL" ].Value; } }
	/// <summary>
	/// Concatenates base web address, account path and URL_DevNote with no separators; URL_DevNote
	/// itself starts with URL_BASE_WEB, so that part occurs twice in the result.
	/// </summary>
	public string DevNoteWeb { get { return string.Format("{0}{1}{2}",URL_BASE_WEB,URL_MWEB_ACCOUNT,URL_DevNote); } }
	/// <summary>
	/// Same three-part concatenation with no separators, the last part taken raw from the group, as
	/// in the four properties after it.
	/// </summary>
	public string GuildAgit{ get { return string.Format("{0}{1}{2}",URL_BASE_WEB,URL_MWEB_ACCOUNT,GroupURL["GuildAgit"].Value);  } } 
	public string URL_TBOARD_SELL_WRITE { get { return string.Format("{0}{1}{2}",URL_BASE_WEB,URL_MWEB_ACCOUNT,GroupURL["TradeBoardSellWrite"].Value); } }
	public string URL_TBOARD_BUY_WRITE { get { return string.Format("{0}{1}{2}",URL_BASE_WEB,URL_MWEB_ACCOUNT,GroupURL["TradeBoardBuyWrite"].Value); } }
	public string URL_SECURITY_INIT { get { return string.Format("{0}{1}{2}",URL_BASE_WEB,URL_MWEB_ACCOUNT,GroupURL["WebSecurity"].Value); } }
	public string URL_IPT_COUPON{ get { return string.Format("{0}{1}{2}",URL_BASE_WEB,URL_MWEB_ACCOUNT,GroupURL["WebCupon"].Value); } }
	/// <summary>
	/// Platforms other than Android and iPhone, such as the editor, get an empty string, as with
	/// PushSenderID.
	/// </summary>
	public string MarketURL{ get { if(Application.platform == RuntimePlatform.Android) return AndroidStore; else if(Application.platform == RuntimePlatform.IPhonePlayer) return IOSStore; return string.Empty; } }
	public string IOSStore { get { return OriginalData[ "IOSStore" ].Value; } }
	public string AndroidStore { get { return OriginalData[ "AndroidStore" ].Value; } }
	public int TradeItemMaxLevel { get { return OriginalData[ "TradeItemMaxLevel" ].AsInt; } }
	public int DefaultTradeListCount { get { return OriginalData[ "DefaultTradeListCount" ].AsInt; } }
	public int DefalutTradeOrderColumn { get { return OriginalData[ "DefalutTradeOrderColumn" ].AsInt; } }
	public int DefalutTradeOrderType { get { return OriginalData[ "DefalutTradeOrderType" ].AsInt; } }
	public string PushSenderID{ get { if(Application.platform == RuntimePlatform.Android) return PushAndroidSenderID; else if(Application.platform == RuntimePlatform.IPhonePlayer) return PushIOSSenderID; return string.Empty; } }
	/// <summary>
	/// Unlike the concatenated web URLs, this inserts a slash between base web address and account
	/// path; LookARound appends its group path directly after it.
	/// </summary>
	public string MobileWebPage { get { return string.Format( "{0}/{1}", URL_BASE_WEB, URL_MWEB_ACCOUNT ); } }
	public string LookARound { get { return string.Format( "{0}{1}", MobileWebPage, GroupURL[ "LookARound" ].Value ); } }
	public bool IsTail { get { return OriginalData[ "IsTail" ].AsBool; } }
	public bool IsInputCoupon { get { return OriginalData[ "IsInputCoupon" ].AsBool; } }
	private string PushAndroidSenderID { get { return OriginalData[ "PushAndroidSenderID" ].Value; } }
	private string PushIOSSenderID { get { return OriginalData[ "PushIOSSenderID" ].Value; } }
	/// <summary>
	/// Uppercases the configured value, e.g. ko_kr gives KO_KR, and returns KO_KR while nothing is
	/// loaded; ReadContextOnLocal relies on this to find the first file.
	/// </summary>
	public string Feature { get {
			if(OriginalData != null && OriginalData[ "Feature" ] != null) { 
				return OriginalData[ "Feature" ].Value.ToUpper();
			} else {
				return "KO_KR";
			}
		} 
	}
	public int? GetLocalMetaVersion { get { return OriginalData[ "LocalMetaVersion" ].AsInt; } }
	/// <summary>
	/// Constant result, independent of the loaded Feature.
	/// </summary>
	public string GetLanaguage() { 
		return "Korea"; 
	}
	/// <summary>
	/// Static, so it is readable without an instance or Init.
	/// </summary>
	public static string ASSETBUNDLE_DIRECTORY_HEADER = "AssetBundles";

	/// <summary>
	/// Root for server API URLs; most below are Base/&lt;path&gt; or Base/Market/&lt;path&gt;, e.g.
	/// Base h, Market m and TradeItem t give h/m/t.
	/// </summary>
	public string URL_BASE { get { return  (string)GroupURL[ "Base" ]; } }
	public string URL_MARKET { get { return  (string)GroupURL[ "Market" ]; } }
	public string URL_TODAYNEWS { get { return  (string)GroupURL[ "TodayNews" ]; } }

	// ICON FILE
	public string URL_ICON_DIR { get { return string.Format( "{0}/{1}/", URL_BASE, URL_MARKET ); } }
	public string URL_CHECKSERVER { get { return string.Format( "{0}/{1}", URL_BASE, GroupURL[ "CheckServer" ].Value ); } }
	public string URL_MEGAPHONE_LIST { get { return string.Format( "{0}/{1}", URL_BASE, GroupURL[ "MegaPhoneList" ].Value ); } }
	/// <summary>
	/// Only the base comes from config; the file name is fixed.
	/// </summary>
	public string URL_ERROR_LOG { get { return string.Format( "{0}/{1}", URL_BASE, "WriteChatErrorLog.cshtml" ); } }
	public string URL_LOGIN_API { get { return string.Format( "{0}/{1}", URL_BASE, GroupURL[ "LoginAPI" ].Value ); } }
	public string URL_LOGOUT_API { get { return string.Format( "{0}/{1}", URL_BASE, GroupURL[ "LogoutAPI" ].Value ); } }
	public string URL_GUILD_USER { get { return string.Format( "{0}/{1}", URL_BASE, GroupURL[ "GuildUser" ].Value ); } }
	public string URL_BEST { get { return string.Format( "{0}/{1}", URL_BASE, GroupURL[ "Best" ].Value ); } }
	public string URL_CEHCK_BLOCK { get { return string.Format( "{0}/{1}", URL_BASE, GroupURL[ "CheckBlock" ].Value ); } }
	public string URL_MAIL { get { return string.Format( "{0}/{1}", URL_BASE, GroupURL[ "Mail" ].Value ); } }
	public string URL_ITEMCLASS_BY_CURRENT_PRICE { get { return string.Format( "{0}/{1}", URL_BASE, GroupURL[ "ItemClassByCurrentPrice" ].Value ); } }
	public string URL_ITEM_RECOMMEND { get { return string.Format( "{0}/{1}", URL_BASE, GroupURL[ "ItemRecommend" ].Value ); } }
	public string URL_ITEM_INVEN { get { return string.Format( "{0}/{1}", URL_BASE, GroupURL[ "Inventory" ].Value ); } }
	public string URL_SERVER_NOTICE { get { return string.Format( "{0}/{1}", URL_BASE, GroupURL[ "ServerNotice" ].Value ); } }
	public string URL_ITEM_TOOLTIP { get { return string.Format( "{0}/{1}", URL_BASE, GroupURL[ "ItemToolTip" ].Value ); } }
	public string URL_MAKE_CACHE_AYSNC { get { return string.Format( "{0}/{1}", URL_BASE, GroupURL[ "MakeCacheAsyncHandler" ].Value ); } }
	/// <summary>
	/// Used as given, with no base prefix, unlike the other API URLs.
	/// </summary>
	public string URL_WHISPER { get { return GroupURL[ "WSWhisper" ].Value; } }
	public string URL_STORAGE_STATUS { get { return string.Format( "{0}/{1}", URL_BASE, GroupURL[ "StorageStatus" ].Value ); } }
	public string URL_SEND_GOLD { get { return string.Format( "{0}/{1}", URL_BASE, GroupURL[ "GoldTransfer" ].Value ); } }
	public string URL_CHECK_GOLD { get { return string.Format( "{0}/{1}", URL_BASE, GroupURL[ "GoldTransferCheck" ].Value ); } }
	/// <summary>
	/// The GCM group value is the middle segment here instead of Market.
	/// </summary>
	public string URL_CHECK_NAME { get { return string.Format( "{0}/{1}/{2}", URL_BASE, URL_GCM, GroupURL[ "CheckCharacterName" ].Value ); } }
	public string URL_TRADE_CATEGORY { get { return string.Format( "{0}/{1}/{2}", URL_BASE, URL_MARKET, GroupURL[ "TradeCategory" ].Value ); } }
	public string URL_LEVEL_RANGES { get { return string.Format( "{0}/{1}/{2}", URL_BASE, URL_MARKET, GroupURL[ "LevelRanges" ].Value ); } }
	public string URL_FAVORITES_ITEM { get { return string.Format( "{0}/{1}/{2}", URL_BASE, URL_MARKET, GroupURL[ "FavoritesItem" ].Value ); } }
	public string URL_AUTO_COMPLETE { get { return string.Format( "{0}/{1}/{2}", URL_BASE, URL_MARKET, GroupURL[ "WordByItemInfos" ].Value ); } }
	public string URL_SEARCH_HISTORY { get { return string.Format( "{0}/{1}/{2}", URL_BASE, URL_MARKET, GroupURL[ "TradeItemSearchString" ].Value ); } }
	public string URL_QUICK_DYE_COLOR { get { return string.Format( "{0}/{1}/{2}", URL_BASE, URL_MARKET, GroupURL[ "QuickDyeColor" ].Value ); } }
	public string URL_ENCHANT_INFO { get { return string.Format( "{0}/{1}", URL_BASE, GroupURL[ "EnchantInfo" ].Value ); } }
	public string URL_ABILITY_INFO { get { return string.Format( "{0}/{1}", URL_BASE, GroupURL[ "AbilityInfo" ].Value ); } }
	public string URL_CATEGORY_BY_DETAIL_OPTION { get { return string.Format( "{0}/{1}", URL_BASE, GroupURL[ "CategoryByDeatilOption" ].Value ); } }
	public string URL_WISPER_BLOCK { get { return string.Format( "{0}/{1}", URL_BASE, GroupURL[ "GetWhisperBlock" ].Value ); } }
	public string URL_ADD_WISPER_BLOCK { get { return string.Format( "{0}/{1}", URL_BASE, GroupURL[ "AddWhisperBlock" ].Value ); } }

	// TRADE
	public string URL_BUY_TRADE_ITEM_CHECK { get { return string.Format( "{0}/{1}/{2}", URL_BASE, URL_MARKET, GroupURL[ "BuyTradeItemCheck" ].Value ); } }
	public string URL_BUY_TRADE_ITEM { get { return string.Format( "{0}/{1}/{2}", URL_BASE, URL_MARKET, GroupURL[ "BuyTradeItem" ].Value ); } }
	public string URL_TRADE_ITEM { get { return string.Format( "{0}/{1}/{2}", URL_BASE, URL_MARKET, GroupURL[ "TradeItem" ].Value ); } }
	public string URL_TRADE_ITEM_CANCEL { get { return string.Format( "{0}/{1}/{2}", URL_BASE, URL_MARKET, GroupURL[ "CancelTradeItem" ].Value ); } }
	public string URL_SMART_SEARCH_ITEM { get { return string.Format( "{0}/{1}/{2}", URL_BASE, URL_MARKET, GroupURL[ "SmartSearch" ].Value ); } }

	// WEB
	public string URL_BASE_WEB { get { return GroupURL[ "BaseMWeb" ].Value; } }
	public string URL_MWEB_ACCOUNT { get { return GroupURL[ "WebAccount" ].Value; } }
	public string URL_COMMON_VIEW { get { return string.Format("{0}{1}",URL_BASE_WEB,GroupURL[ "WebCommonView" ].Value ); } }
	public string URL_GAME_TERMS { get { return GroupURL[ "WebGameTerms" ].Value; } }
	/// <summary>
	/// Read from the document root rather than the state group, so it is the same for every state.
	/// </summary>
	public string URL_LEAVE_COMMENT { get { return OriginalData[ "LeaveComment" ].Value; } }
	public string URL_CYLETIX_MOBILE_TERMS { get { return GroupURL[ "CyletixMobileTerms" ].Value; } }
	public string URL_CUSTOMER_CENTER { get { return GroupURL[ "CustomerCenter" ].Value; } }
	public string URL_WEB_FAQ { get { return GroupURL[ "WebFAQ" ].Value; } }
	public string URL_NOTICE { get { return string.Format( "{0}{1}", URL_BASE_WEB, GroupURL[ "Notice" ].Value ); } }
	public string URL_NOTICELIST{get { return string.Format( "{0}{1}", URL_BASE_WEB, GroupURL[ "NoticeList" ].Value ); } }
	public string URL_TRADEBOARD{get { return string.Format( "{0}{1}", URL_BASE_WEB, GroupURL[ "TradeBoard" ].Value ); } }
	public string URL_FRIENDLSIT { get { return string.Format( "{0}/{1}", URL_BASE, GroupURL[ "FriendList" ].Value ); } }
	public string URL_LETTER { get { return string.Format( "{0}/{1}", URL_BASE, GroupURL[ "Letter" ].Value ); } }
	public string URL_GOLD_TRANS_HISTORY { get { return string.Format( "{0}/{1}", URL_BASE, GroupURL[ "GoldTransferHistory" ].Value ); } }
	public string URL_EVENT { get { return string.Format( "{0}{1}", URL_BASE_WEB, GroupURL[ "Event" ].Value ); } }
	public string URL_PACTHLIST{ get { return string.Format( "{0}{1}", URL_BASE_WEB, GroupURL[ "PacthNote" ].Value ); } }
	public string URL_EVENTLIST{ get { return string.Format( "{0}{1}", URL_BASE_WEB, GroupURL[ "EventList" ].Value ); } }
	public string URL_LOBBY { get { return string.Format( "{0}/{1}", URL_BASE, GroupURL[ "Lobby" ].Value ); } }
	/// <summary>
	/// TodayNews takes the middle segment in place of Market, as in the next property.
	/// </summary>
	public string URL_HOTSPRING { get { return string.Format( "{0}/{1}/{2}", URL_BASE, URL_TODAYNEWS, GroupURL[ "HotSpring" ].Value ); } }
	public string URL_DAILY_COMBAT { get { return string.Format( "{0}/{1}/{2}", URL_BASE, URL_TODAYNEWS, GroupURL[ "DailyCombats" ].Value ); } }
	public string URL_GET_PRICE { get { return string.Format( "{0}/{1}/{2}", URL_BASE, URL_MARKET, GroupURL[ "GetPrice" ].Value ); } }
	public string URL_GET_TOT_PRICE { get { return string.Format( "{0}/{1}/{2}", URL_BASE, URL_MARKET, GroupURL[ "AddTradeItemCheck" ].Value ); } }
	public string URL_DETAIL_OPTION { get { return string.Format( "{0}/{1}/{2}", URL_BASE, URL_MARKET, GroupURL[ "DetailOption" ].Value ); } }
	public string URL_ADD_TRADEITEM { get { return string.Format( "{0}/{1}/{2}", URL_BASE, URL_MARKET, GroupURL[ "AddTradeItem" ].Value ); } }

	// GCM
	public string URL_DEV_TALK { get { return string.Format( "{0}{1}", URL_BASE_WEB, GroupURL[ "DevTalk" ].Value ); } }
	public string URL_GCM { get { return GroupURL[ "GCM" ].Value; } }
	
	public string URL_TradeBoard_Remove{get { return string.Format( "{0}{1}",URL_BASE_WEB,GroupURL[ "TradeBoardDelete"].Value); } }
	public string URL_TradeBoard_Completion{get { return string.Format( "{0}{1}",URL_BASE_WEB,GroupURL[ "TradeBoardCompletion"].Value); } }

	public string URL_DevNote{get { return string.Format( "{0}{1}",URL_BASE_WEB,GroupURL[ "DevNote"].Value); } }

	//ServerBoard
	public string ServerBoardWeb{get { return string.Format( "{0}{1}{2}{3}", URL_BASE_WEB, URL_MWEB_ACCOUNT,URL_SVBoard,"&type=1"); } }
	public string URL_SVBoard{get { return string.Format( "{0}{1}",URL_BASE_WEB,GroupURL[ "ServerBoard"].Value); } }
	//Tip
	public string TipBoardWeb{get { return string.Format( "{0}{1}{2}{3}", URL_BASE_WEB, URL_MWEB_ACCOUNT,URL_TIPBoard,"&type=1"); } }
	public string URL_TIPBoard{get { return string.Format( "{0}{1}",URL_BASE_WEB,GroupURL[ "TipBoard"].Value); } }
	//event
	public string EventBoardWeb{get { return string.Format( "{0}{1}{2}{3}", URL_BASE_WEB, URL_MWEB_ACCOUNT,URL_EventBoard,"&type=1"); } }
	public string URL_EventBoard{get { return string.Format( "{0}{1}",URL_BASE_WEB,GroupURL[ "EventBoard"].Value); } }
	//screen
	public string ScreenBoardWeb{get { return string.Format( "{0}{1}{2}{3}", URL_BASE_WEB, URL_MWEB_ACCOUNT,URL_ScreenBoard,"&type=1"); } }
	public string URL_ScreenBoard{get { return string.Format( "{0}{1}",URL_BASE_WEB,GroupURL[ "ScreenBoard"].Value); } }
	//FanArt
	public string FanArtBoardWeb{get { return string.Format( "{0}{1}{2}{3}", URL_BASE_WEB, URL_MWEB_ACCOUNT,URL_FanArtBoard,"&type=1"); } }
	public string URL_FanArtBoard{get { return string.Format( "{0}{1}",URL_BASE_WEB,GroupURL[ "FanArtBoard"].Value); } }
	//cartoon
	public string CartoonBoardWeb{get { return string.Format( "{0}{1}{2}{3}", URL_BASE_WEB, URL_MWEB_ACCOUNT,URL_CartoonBoard,"&type=1"); } }
	public string URL_CartoonBoard{get { return string.Format( "{0}{1}",URL_BASE_WEB,GroupURL[ "CartoonBoard"].Value); } }
}
