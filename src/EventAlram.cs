/*
 * Drives a popup window with two tabs: a server notice list, and a news area whose sub-tabs show
 * hot spring items and the daily mission, equal quest, giant raid and today combat lists. Show
 * opens the window through the static instance set in Awake, and the toggles then call
 * ViewEventAlram, ViewNews or ToggleNewsSub. Those methods draw rows from data cached in
 * DataStructs under a request tag, or send a POST to the game server. All three requests report to
 * the two-argument OnResponse, which passes successful replies to DoResponse to update the cache
 * or redraw. Each list draw hides its panel, rebuilds the rows, lets the UITable reposition and
 * fades the panel back in; OnHideNotify destroys the window after the hide animation.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using BestHTTP;
using System.Linq;
using System.Text;
using Heroes;

public class EventAlram : MonoBehaviour
{
	/// <summary>
	/// _Offset holds the server notice rows and _NewsOffset holds the rows of every news sub-tab;
	/// the draw methods activate one table and deactivate the other, and fade the UIPanel on the
	/// table's parent.
	/// </summary>
	[SerializeField] private UITable	_Offset;
	[SerializeField] private UITable	_NewsOffset;
	/// <summary>
	/// Notice row prefabs: messages of type SEventAlram.Types.TYPE_1 use _pfType1, every other type
	/// uses _pfType2, and _pfTitle heads each message.
	/// </summary>
	[SerializeField] private GameObject	_pfType1;
	[SerializeField] private GameObject	_pfType2;
	[SerializeField] private GameObject _pfTitle;
	
	/// <summary>
	/// Faded in after each news list draw, and its panel alpha is set to 0 after the notice list
	/// draw.
	/// </summary>
	[SerializeField] private GameObject _scrollNewsSubMenu;
	[SerializeField] private GameObject _newsScroll;
	
	[SerializeField] private GameObject _pfHotSpringItem;
	[SerializeField] private GameObject _pfHotSpringTitle;
	[SerializeField] private GameObject _pfTdoayCombatTitle;
	[SerializeField] private GameObject _pfTdoayCombatListItem;
	
	/// <summary>
	/// The giant raid list reuses these equal quest prefabs.
	/// </summary>
	[SerializeField] private GameObject _pfEqualListItem;
	[SerializeField] private GameObject _pfEqualTitle;
	
	[SerializeField] private GameObject _pfDailyMissionTitle;
	[SerializeField] private GameObject _pfDailyMissionListItem;
	
	/// <summary>
	/// Overlay alpha is 0.01 while the show animation runs, 0.4 once OnShowNotify reports it
	/// finished, and 0 on hide.
	/// </summary>
	[SerializeField] private UISprite _spOveray;
	
	[SerializeField] private UIToggle _toggleNews;
	[SerializeField] private UIToggle _toogleEventAlram;
	[SerializeField] private UIToggle _toogleHotspring;
	
	/// <summary>
	/// Carries the empty-list message on the news tabs and is hidden on the notice tab.
	/// </summary>
	[SerializeField] private UILabel _lberror;
	
	/// <summary>
	/// Bit flags combined in DoGetDailyCombats; all four together make 1|2|4|8 = 15.
	/// </summary>
	public enum Options : byte
	{
		             TodayCombats = 0x00000001,
		              EqualQuest  = 0x00000002,
		            DailyMission  = 0x00000004,
		               GiantRaid  = 0x00000008,	
	}
	
	/// <summary>
	/// Set in DoShow and Hide; Update reads IsShowing from it to decide whether the back key closes
	/// the window.
	/// </summary>
	CWindow _Window;
	
	/// <summary>
	/// Set in Awake; the static Show calls DoShow through it, so it refers to the most recently
	/// awakened instance.
	/// </summary>
	static EventAlram _instance=null;
	
	public void Start()
	{
		// EventDelegate binds by method name, so renaming OnToggleForNews or OnToggleForEventAlram
		// stops these toggles from reaching them.
		_toggleNews.onChange.Add( new EventDelegate(this,"OnToggleForNews") );
		_toogleEventAlram.onChange.Add( new EventDelegate(this,"OnToggleForEventAlram") );
	}
		
	
	public static void Show()
	{
		CWindow window = CWindow.CreateWindow( SceneManager.Instance._UIContainer, UIDS.EventAlram );
		
		// DoShow runs only when CreateWindow returned a window.
		if (window != null)
		{
			_instance.DoShow();
				
		}	
	}
	
	
	
	
	public void DoShow()
	{
		// While the side menu is showing, nothing is animated and the overlay is left as it was.
		if( SideMenu.IsShowing () == false )
		{
		_Window = CWindow.Get( UIDS.EventAlram );
		_Window.OnShowAnimateMove( true, new Vector3(67,0), 10.0f );
		_spOveray.alpha = 0.01f;
		}
	}
	

	
	public void Hide()
	{
		
		_Window = CWindow.Get( UIDS.EventAlram );
		// The object is not destroyed here; OnHideNotify destroys it once the hide reports
		// finished.
		_Window.OnHideAnimateMove( true, 10.0f , false );		
		_spOveray.alpha = 0;
	}
	
	
	public void OnDestroy()
	{
		// Releases the back-key interception taken by ViewEventAlram and ViewNews so it does not
		// outlast the window.
		MainTitle.SetStealGobackEvent(false);	
	}
	
	
	
	// 이벤트알람
	void ViewEventAlram( bool finished )
	{
		// Work happens only for finished == false, which every caller here passes. With no
		// SERVER_NOTICE entry cached, the user gets a toast and the news tab is switched on
		// instead, so no request is sent.
		if( finished == false )
		{
			_lberror.gameObject.SetActive(false);
			if( DataStructs.IsContainsKey( BestHTTP.RequestTag.SERVER_NOTICE ) == false )
			{
				Toast.Show(1.2f, Localization.Get ("geting_eventalram") );
				_toggleNews.Set(true);
				_toggleNews.value = true;
				        		
				return;
			}		
			
			MainTitle.SetStealGobackEvent(true);
			
			SEventAlrams nodes = DataStructs.Get<SEventAlrams>( BestHTTP.RequestTag.SERVER_NOTICE ); 
	
		
			
				
			// Cached notices are drawn once: IsRead is set after the first draw, so later visits,
			// or an empty node list, call GetEventAlram and the reply is drawn by DoResponse.
			if( nodes != null && nodes.Node.Count > 0 && !nodes.IsRead)
			{
				StartCoroutine( DoSetList( nodes.Node ) );
				nodes.IsRead = true;
			}
			else
			{
				GetEventAlram();
			}
			
		}	
	}
	
	// 소식
	IEnumerator ViewNews( bool finished )
	{
		if( finished == false )
		{
			// The news table replaces the notice table, and the error label is shown because the
			// news tabs use it for their empty-list messages.
			_lberror.gameObject.SetActive(true);
			_NewsOffset.gameObject.SetActive(true);
			_Offset.gameObject.SetActive(false);
			if( _toogleHotspring.value == false )
			{
				_toogleHotspring.Set(true);
				_toogleHotspring.value = true;
			}
			
			// From here Update lets the back key close the window until OnHideNotify or OnDestroy
			// clears the flag.
			MainTitle.SetStealGobackEvent(true);			
			
			SimpleJSON.JSONNode hotspringNodes = DataStructs.Get<SimpleJSON.JSONNode>( BestHTTP.RequestTag.HOT_SPRING );
			
			// Without a cache entry nothing is drawn until the server replies to DoGetHotSpring.
			if( hotspringNodes != null && hotspringNodes.Count > 0 )
			{
				// Any cached hot spring list is drawn first. DoGetHotSpring then asks the server,
				// and its response replaces the cache and redraws the list.
				yield return StartCoroutine ( DoSetHotSpringList ( hotspringNodes ) );
			}			
			
			yield return StartCoroutine( DoGetHotSpring() );

		}
	}
	
	/// <summary>
	/// Builds one HotSpring per child, in child order, reading each field by name; a node with no
	/// children gives an empty list.
	/// </summary>
	public List<HotSpring> ParseHotSpring( SimpleJSON.JSONNode nodes )
	{
		List<HotSpring> list = new List<HotSpring>();
		
		
		foreach( SimpleJSON.JSONNode node in nodes.Childs )
		{
		var hs = new HotSpring(			
			                   node["Channel"].AsInt,
			                   node["Name"].Value,
			                   node["TownName"].Value,
						       node["ItemName"].Value,
						       node["ItemClass"].Value,
							   node["RemainingTime"].Value);
			list.Add(hs);
		}
		
		
		
		return list;
		
	}
	

	public void OnShowNotify( bool finished )
	{
		// Only the finished call raises the overlay to its resting 0.4.
		if( finished == true )
		{
			_spOveray.alpha = 0.4f;	
		}
	}
	
	public void OnHideNotify( bool finished )
	{
		// The interception flag is dropped on every call, finished or not; destruction waits for
		// the finished one.
		MainTitle.SetStealGobackEvent(false);
		if( finished == true )
		{
			NGUITools.DestroyImmediate(gameObject);	
		}
	}
	
	
	
	
	
	
	public void OnClickClose()
	{
		Hide();
		// A daily combats request is sent while the window hides; its reply only refreshes the
		// DAILY_COMBATS cache that the mission, quest, raid and combat tabs read.
		StartCoroutine( DoGetDailyCombats() );
	}
	
	
	IEnumerator DoSetDailyMission()
	{
		// The four daily list builders share one sequence: switch to the news table, clear its
		// rows, hide the panel, wait 0.1 s, read their list from the cached DailyCombats, then let
		// NewsOffsetDelay lay out and fade the panel back in.
		_NewsOffset.Reposition();
		_NewsOffset.gameObject.SetActive(true);
		_Offset.gameObject.SetActive(false);
		NGUITools.DestroyChildren(_NewsOffset.transform);
		_NewsOffset.transform.parent.GetComponent<UIPanel>().alpha = 0;
		
		_NewsOffset.Reposition();
		yield return new WaitForSeconds(0.1f);
		
	List<DailyMission> missions = null;
		
	if( DataStructs.IsContainsKey( BestHTTP.RequestTag.DAILY_COMBATS ) )
	{
		missions = DataStructs.Get<DailyCombats>( BestHTTP.RequestTag.DAILY_COMBATS ).DailyMission;
	}
	
	// A missing cache entry and an empty list both show the message and add no title row.
	if( missions == null || missions.Count <= 0 )
	{
		_lberror.text = "오늘의미션이 없습니다.";
	}
	else
	{
		NGUITools.AddChild( _NewsOffset.gameObject , _pfDailyMissionTitle );
		_lberror.text = string.Empty;
	}
		
		
		if( missions != null )
		foreach( var mission in missions )
		{
		GameObject go = NGUITools.AddChild( _NewsOffset.gameObject, _pfDailyMissionListItem );
			
		// GetComponentInChildren is used, so the DailyMissionListItem may sit on a child of the
		// prefab root.
		var realItem = go.GetComponentInChildren<DailyMissionListItem>();
			realItem.Set(mission);
		}
		
		yield return StartCoroutine ( NewsOffsetDelay() );	
		
		// Fades the sub-menu back in after DoSetList set its panel alpha to 0.
		TweenAlpha.Begin( _scrollNewsSubMenu,0.3f,1 );
		
		
	}
	
	public void OnClickRewaard()
	{
	}
	
	
	IEnumerator DoSetEqualQuest()
	{
		_NewsOffset.gameObject.SetActive(true);
		_Offset.gameObject.SetActive(false);
		NGUITools.DestroyChildren(_NewsOffset.transform);
		_NewsOffset.transform.parent.GetComponent<UIPanel>().alpha = 0;
		
		_NewsOffset.Reposition();
		yield return new WaitForSeconds(0.1f);
	
	
	
	List<EqualQuest> equalQues = null;
		
	// Equal quests, giant raids and today combats all come from the same DAILY_COMBATS entry,
	// which DoResponse fills after DoGetDailyCombats.
	if( DataStructs.IsContainsKey( BestHTTP.RequestTag.DAILY_COMBATS ) )
	{
		equalQues = DataStructs.Get<DailyCombats>( BestHTTP.RequestTag.DAILY_COMBATS ).EqualQuest;
	}
	
	if( equalQues == null || equalQues.Count <= 0 )
	{
		_lberror.text = "아인라허가 없습니다.";
	}
	else
	{
		NGUITools.AddChild( _NewsOffset.gameObject , _pfEqualTitle );
		_lberror.text = string.Empty;
	}
	
	
		if( equalQues != null )
		foreach( var equalQue in equalQues )
		{
		var equalQuestItem = NGUITools.AddChild( _NewsOffset.gameObject, _pfEqualListItem );
		equalQuestItem.GetComponentInChildren<UILabel>().text = equalQue.Title;
			// The row's first UISprite marks raid entries: alpha 1 for IsRaid, 0 otherwise.
			if( equalQue.IsRaid )
			{
				equalQuestItem.GetComponentInChildren<UISprite>().alpha = 1;
			}
			else
			{
				equalQuestItem.GetComponentInChildren<UISprite>().alpha = 0;
			}
		}
		
		yield return StartCoroutine ( NewsOffsetDelay() );	
	
		TweenAlpha.Begin( _scrollNewsSubMenu,0.3f,1 );
	}
	
	IEnumerator DoSetGiant()
	{
		_NewsOffset.gameObject.SetActive(true);
		_Offset.gameObject.SetActive(false);
		NGUITools.DestroyChildren(_NewsOffset.transform);
		_NewsOffset.transform.parent.GetComponent<UIPanel>().alpha = 0;
		
		_NewsOffset.Reposition();
		yield return new WaitForSeconds(0.1f);
	
	
	List<GiantRaid> raids = null;
	
	if( DataStructs.IsContainsKey( BestHTTP.RequestTag.DAILY_COMBATS ) )
	{
		raids = DataStructs.Get<DailyCombats>( BestHTTP.RequestTag.DAILY_COMBATS ).GiantRaid;
	}
	
	if( raids == null || raids.Count <= 0 )
	{
		_lberror.text = "기사단 레이드가 없습니다.";
	}
	else
	{
		NGUITools.AddChild( _NewsOffset.gameObject , _pfEqualTitle );
		_lberror.text = string.Empty;
	}
		
		if( raids != null )
		foreach( var raid in raids )
	{
			var item = NGUITools.AddChild( _NewsOffset.gameObject, _pfEqualListItem );
		item.GetComponentInChildren<UILabel>().text = raid.Title;
		// Raid rows always set this sprite's alpha to 0.
		item.GetComponentInChildren<UISprite>().alpha = 0;
		}		
		
		yield return StartCoroutine ( NewsOffsetDelay() );
		
		TweenAlpha.Begin( _scrollNewsSubMenu,0.3f,1 );
	}
	
	
	IEnumerator DoSetTodayCombts()
	{
		_NewsOffset.gameObject.SetActive(true);
		_Offset.gameObject.SetActive(false);
		NGUITools.DestroyChildren(_NewsOffset.transform);
		_NewsOffset.transform.parent.GetComponent<UIPanel>().alpha = 0;
		
		_NewsOffset.Reposition();
		
		yield return new WaitForSeconds(0.1f);
	
	
	List<TodayCombats> todays = null;
			
	if( DataStructs.IsContainsKey( BestHTTP.RequestTag.DAILY_COMBATS ) )
	{
		todays = DataStructs.Get<DailyCombats>( BestHTTP.RequestTag.DAILY_COMBATS ).TodayCombats;
	}
	
	if( todays == null || todays.Count <= 0 )
	{
		_lberror.text = "오늘의 전투가 없습니다.";
	}
	else
	{
		NGUITools.AddChild( _NewsOffset.gameObject , _pfTdoayCombatTitle );
		_lberror.text = string.Empty;
	}
	
		
		if( todays != null )
		foreach( var todayitem in todays )
		{
			GameObject go = NGUITools.AddChild( _NewsOffset.gameObject, _pfTdoayCombatListItem );
		
		// GetComponent searches only the root, so TodayCombatListItem must be on the prefab root
		// itself.
		var realItem = go.GetComponent<TodayCombatListItem>();
			realItem.Set(todayitem.Title,todayitem.Stage);
		}	
		
		yield return StartCoroutine ( NewsOffsetDelay() );
		
		TweenAlpha.Begin( _scrollNewsSubMenu,0.3f,1 );
	}
	
	IEnumerator DoSetHotSpringList( SimpleJSON.JSONNode node )
	{
	List<HotSpring> hotSprings = ParseHotSpring(node);
		// Rows are grouped by the pair Channel and TownName, so one town on two channels makes two
		// groups; groups keep the order in which each pair first appears.
		var groups =
			from hotspring in hotSprings
			group hotspring by new
		{
         Channel = hotspring.Channel,
         TownName = hotspring.TownName
		} 	into g
		select new {
						 Channel = g.Key.Channel, 
				          TownName = g.Key.TownName,
				          Item = g
				} 	;
	
	List<HotSpringListItem> items = new List<HotSpringListItem>();	
	List<object> objects = new List<object>();
	
	// The rows shown before this draw are queued for removal once the new rows are laid out.
	foreach( Transform old in _NewsOffset.transform )
	{
		objects.Add(old.gameObject);
	}
	
	foreach ( var g in groups )
	{
	// Each group adds a header row followed by one title row per hot spring, all siblings in the
	// same table.
	var item = NGUITools.AddChild( _NewsOffset.gameObject , _pfHotSpringItem );
		var realItem = item.GetComponent<HotSpringListItem>();
		realItem.Summit = g.TownName;//──	오우거의숲	-[1채널]────────────────────────
		items.Add( realItem );

		var sb = new StringBuilder();
		var count = 0;
		
		foreach ( var s in g.Item )
		{
			var titleItem = NGUITools.AddChild( _NewsOffset.gameObject , _pfHotSpringTitle );
			
			var realTitle = titleItem.GetComponent<HotSpringTitle>();
			
			realTitle.ItemClass = s.ItemClass;
			realTitle.ItemName = s.ItemName;
			realTitle.Time = s.RemainingTime;
			// 샘이 없어졌다.
		
			s.IsRemoved = true;
			
			realTitle.New = true;
			
			
			{
			// Names are joined with commas, and every fifth one ends with a line break instead:
			// six names A to F give "A,B,C,D,E\nF,", keeping the trailing comma.
			count++;
			string str = null;
			if( count >= 5 )
			{
				str = string.Format("{0}\n",s.ItemName);
				count = 0;
					}
				else
				{
				str = string.Format("{0},",s.ItemName);
				}
					sb.Append(str);
			}
		}
		
		// The header receives the joined names before it is shown and its time text refreshed.
		realItem.Titles = sb.ToString();
	
		realItem.Show();
		
			realItem.ReflashTime();
	}
	
	
		// One frame is yielded before each header's Reposition is scheduled through DelayExe.
		foreach( var item in items )
		{
			yield return null;
			DelayExe.Delay(1,item,"Reposition");
		}
		
		// The previous rows stay beside the new ones for one more second and are then destroyed.
		yield return new WaitForSeconds(1);
		
		foreach( GameObject obj in objects )
		{
		GameObject.DestroyImmediate(obj);
		}
		
		yield return StartCoroutine ( NewsOffsetDelay() );
		
		TweenAlpha.Begin( _scrollNewsSubMenu,0.3f,1 );
	}
	
	/// <summary>
	/// Reads the node's "Messages" array: each message adds a title row, then one row per entry in
	/// its "lists" array, and its "type" picks the row prefab.
	/// </summary>
	IEnumerator DoSetList( SimpleJSON.JSONNode node )
	{
		
		
		_NewsOffset.gameObject.SetActive(false);
		_Offset.gameObject.SetActive(true);
		
		NGUITools.DestroyChildren(_Offset.transform); // 기존에 표시되어있던것은 모두 지운다.
		// The panel stays invisible until the reposition callback set in Delay fades it in.
		_Offset.transform.parent.GetComponent<UIPanel>().alpha = 0;
		
		
		SimpleJSON.JSONArray arrNodes = node["Messages"].AsArray;
		
		int count = arrNodes.Count;
		for( int i = 0; i < count; ++i )
		{
			SEventAlram alram = new SEventAlram((SEventAlram.Types)arrNodes[i]["type"].AsInt,arrNodes[i]["Name"].Value);
		
		GameObject go = NGUITools.AddChild( _Offset.gameObject , _pfTitle );
		go.GetComponentInChildren<UILabel>().text = alram.Title;
		
			SimpleJSON.JSONArray arrItems = arrNodes[i]["lists"].AsArray;
			int itemCount = arrItems.Count;
			for( int j = 0; j < itemCount; ++j )
		{
				bool isfinished = arrItems[j]["IsFinished"].AsBool;
				SEventAlramItem item=alram.AddItem(arrItems[j]["Title"].Value,arrItems[j]["Content"].Value,arrItems[j]["Link"].Value,isfinished);
			   
			   GameObject child = null;
				
				if( alram.Type == SEventAlram.Types.TYPE_1 )
				{
				child = NGUITools.AddChild( _Offset.gameObject , _pfType1 );
			}
			else
			{
				child = NGUITools.AddChild( _Offset.gameObject , _pfType2 );
				
			}
				
				EventAlramItem realItem = child.GetComponent<EventAlramItem>();
				// The row gets the item built by AddItem together with the table object.
				realItem.SetItem(item, _Offset.gameObject );
			}
		}
		
		
		yield return StartCoroutine ( Delay () );
		// The news sub-menu is hidden while notices show; each news builder fades it back in.
		_scrollNewsSubMenu.GetComponent<UIPanel>().alpha = 0;
	}
	
	public IEnumerator NewsOffsetDelay()
	{
		// Waits one frame so the new rows exist before layout; the callback is set before
		// Reposition so OnResponseNews runs for this layout.
		yield return null;
		_NewsOffset.onReposition = OnResponseNews;
		_NewsOffset.Reposition();
	}
	
	
	public IEnumerator Delay()
	{
		yield return null;
		_Offset.onReposition = OnResponse;
		_Offset.Reposition();
	}
	
	
	void OnResponseNews()
	{
		// Before fading in, the clip offset is cleared and the panel's parent is moved back to a
		// fixed position.
		_NewsOffset.transform.parent.GetComponent<UIPanel>().clipOffset = Vector2.zero;
		_NewsOffset.transform.parent.localPosition = new Vector3(4,-91,0);
		
		TweenAlpha.Begin( _NewsOffset.transform.parent.gameObject , 0.3f , 1);
	}
	
	
	
	void OnResponse()
	{
		TweenAlpha.Begin( _Offset.transform.parent.gameObject , 0.3f , 1);
	}
	
	
	void GetEventAlram()
	{
		// Posts the selected character's parameters under tag SERVER_NOTICE; DoResponse draws the
		// reply directly and does not cache it.
		HTTPRequest request = new HTTPRequest( new Uri(Context.Instance.URL_SERVER_NOTICE), HTTPMethods.Post, OnResponse );
		
		request.DisableCache = true; // no read/write from the cache	
		request.Tag = BestHTTP.RequestTag.SERVER_NOTICE;
		request.AddHeader(HTTPHelper.HEADER_USER_AGENT , HTTPHelper.UserAgent );
		
		request.SetFields( CharacterManager.Instance.GetSelectedCharatectParams() );
		
		if( UnityEngine.Debug.isDebugBuild )
		{
		UnityEngine.Debug.Log("URL : "+request.Uri+"Request Field :" );
			
		}
		
		request.Send();		
	}
	
	/// <summary>
	/// The tag copied from the request chooses the handler. Any ErrorCode other than ERR_CODE_OK
	/// shows the server's ErrorMessage in a system error alert and changes nothing.
	/// </summary>
	void DoResponse( BestHTTP.RequestTag tag,HTTPResponse res )
	{
		string serverOutput = res.DataAsText;
		
		SimpleJSON.JSONNode node = SimpleJSON.JSONNode.Parse (serverOutput);
		
		if( UnityEngine.Debug.isDebugBuild )
		{
		UnityEngine.Debug.Log("EventAlram Callback" + serverOutput );
		}
		
		int errNo = node["ErrorCode"].AsInt;
		string errMsg = node["ErrorMessage"].Value;

		if( errNo == HTTPHelper.ERR_CODE_OK )
		{
			SimpleJSON.JSONNode result = null;
			SimpleJSON.JSONNode cached = null;
			
			switch( tag )
			{
			case RequestTag.SERVER_NOTICE : //서버 공지
				// The whole reply node goes to DoSetList, which reads "Messages" from it.
				StartCoroutine( DoSetList(node) );
				break;
			case RequestTag.HOT_SPRING :
				result = node["Result"];
				
				cached = DataStructs.Get<SimpleJSON.JSONNode>( RequestTag.HOT_SPRING );
				
				if( cached != null && result.ToString().CompareTo(cached.ToString()) != 0 )
				{
				}
				
				// The fresh result replaces the cached copy that ViewNews draws first, and the
				// list is redrawn from it.
				DataStructs.Add<SimpleJSON.JSONNode>( result , RequestTag.HOT_SPRING );
				StartCoroutine( DoSetHotSpringList(result) );
				
				break;
			case RequestTag.DAILY_COMBATS :
				// Daily data is only cached; a tab reads it the next time it is selected.
				DataStructs.Add<DailyCombats>( SInitialization.ParseDailyCombats(node["Result"]) , RequestTag.DAILY_COMBATS );
				break;
			
			default:
				break;
			}
		}
		else
		{
			CAlret.CreateAlretSystemError( errMsg, null );
		}
	}
	
	IEnumerator DoGetHotSpring()
	{
		UnityEngine.Debug.Log ( Context.Instance.URL_HOTSPRING );
		// The HTTPRequest callback type takes a request and a response, so this binds the
		// two-argument OnResponse, not the parameterless layout callback.
		HTTPRequest request = new HTTPRequest( new Uri(Context.Instance.URL_HOTSPRING), HTTPMethods.Post, OnResponse );
		request.Tag = BestHTTP.RequestTag.HOT_SPRING;
		request.DisableCache = true; // no read/write from the cache
		request.AddHeader(HTTPHelper.HEADER_USER_AGENT , HTTPHelper.UserAgent );
		
		request.AddField("servername" , HereosGlobal.SERVER_NAME );
		
		request.Send();
		
		// HTTPRequest is enumerable as a coroutine, so this coroutine resumes once the request
		// completes.
		yield return StartCoroutine( request );
	}
	
	
	
	IEnumerator DoGetDailyCombats()
	{
		byte option = (byte)(Options.DailyMission | Options.EqualQuest | Options.TodayCombats | Options.GiantRaid);
		
		HTTPRequest request = new HTTPRequest( new Uri(Context.Instance.URL_DAILY_COMBAT), HTTPMethods.Post, OnResponse );
		request.Tag = BestHTTP.RequestTag.DAILY_COMBATS;
		request.DisableCache = true; // no read/write from the cache	
		request.AddHeader(HTTPHelper.HEADER_USER_AGENT , HTTPHelper.UserAgent );
		
		request.AddField( "servername" , HereosGlobal.SERVER_NAME );
		// With all four flags set, Options is sent as the text "15".
		request.AddField( "Options" , option.ToString() );
		
		request.Send();
		
		
		yield return StartCoroutine( request );
	}
	
	
	void OnResponse(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse res)
	{
		// Only a Finished request with a success status reaches DoResponse. A failed status or an
		// Error state shows a blank system error, a timeout shows the network alert with the URL,
		// and any other state is ignored.
		switch (req.State)
		{
        	// The request finished without any problem.
		case BestHTTP.HTTPRequestStates.Finished:
            
			if (res.IsSuccess)
			{
				DoResponse((RequestTag)req.Tag , res );
			}
            else
			{
					CAlret.CreateAlretSystemError( string.Empty, null );
			}
			
			break;
			// The request finished with an unexpected error. The request's Exception property may contain more info about the error.
		case BestHTTP.HTTPRequestStates.Error:
			
				CAlret.CreateAlretSystemError( string.Empty, null );
			
				break;
			
		case BestHTTP.HTTPRequestStates.TimedOut:
				CAlret.CreateAlretNetowrkNotGood(req.Uri.ToString(),null,string.Empty);
            // The request timed out.
			break;
			
		default:
			break;
		}
	}
	
	public void ToggleNewsSub( UIToggle toggle )
	{
		// Acts only for the toggle being switched on. Sub-tabs are matched by GameObject name, so
		// renaming a toggle object detaches it from its list.
		if(toggle.value)
		{
			if( toggle.name.CompareTo("toggleHot") == 0)
			{
				
				StartCoroutine( ViewNews(false) );
				
			}
			else if ( toggle.name.CompareTo("toggleMission") == 0)
			{
				
				StartCoroutine( DoSetDailyMission() );
			}
			else if ( toggle.name.CompareTo("toggleQuest") == 0)
			{
				
				StartCoroutine( DoSetEqualQuest() );
			}
			else if ( toggle.name.CompareTo("toggleGaint") == 0)
			{

				StartCoroutine( DoSetGiant() );
			}
			else if ( toggle.name.CompareTo("toggleCombat") == 0)
			{

				StartCoroutine( DoSetTodayCombts() );
			}
		}
	}
	
	void Update ()
	{
			if (MainTitle.IsStealGobackEvent()  // 뒤로가기 가로채기 모드이고~ 
				&& _Window.IsShowing				// 창이 활성화되어있고~
				&& (CAlret.Current == null)		// 메세지 창은 모두 닫혀있고~ 
				&& (LoadingToast.IsShowing == false) // 로딩창도 없고~ 
				&& Input.GetKeyUp(MainTitle.BACK_KEY) )
			{
				OnClickClose();
			}
	}
	
	void Awake()
	{
		// A later instance overwrites an earlier one here.
		_instance = this;
	}
	
	public void OnToggleForNews()
	{
		// Only switching on triggers a draw; switching off does nothing.
		if(_toggleNews.value)
		{
			StartCoroutine( ViewNews(false) );
		}
	}
	
	public void OnToggleForEventAlram()
	{
		// Only switching on triggers the notice view.
		if(_toogleEventAlram.value)
		{
			ViewEventAlram(false);
		}	
	}
}
