/*
 * LetterReader shows one letter's detail. InitLetterDetail sets the title, requests the detail
 * through DoGetLetterReader, and waits. OnResponse and DoResponse fill _detail from the reply, and
 * then the body, the gold line and the item slots are filled. The slots are the LetterItem
 * components found under _Items when the object wakes. Show and hide notifications toggle the
 * back-key capture that Update checks before closing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using SimpleJSON;

public class LetterReader : MonoBehaviour
{
	[SerializeField]
	private UILabel	_lbTitle;
	
	[SerializeField]
	private UILabel _lbContent;
	
	[SerializeField]
	private UILabel _lbCargedGold;
	
	[SerializeField]
	private UILabel _lbFromTO;
	
	[SerializeField]
	private UILabel _lbInclusion;
	
	[SerializeField]
	private UITable	_Items;
	
	[SerializeField]
	private GameObject _GoldGroup;
	
	[SerializeField]
	private UISprite	_spOveray;
	
	[SerializeField]
	private UIButton	_btnClose;
	
	[SerializeField]
	private CWindow _Window;
	
	List< LetterItem > _GetItems;
	
	Letter _letter;
	LetterDetail _detail;
	
	/// <summary>
	/// Slots are collected in the order of the table's children. Slot i later receives the letter's
	/// i-th item.
	/// </summary>
	public void Awake()
	{
		if( _GetItems == null )
		{
			_GetItems = new List< LetterItem > ();
		}
		
		foreach( Transform trItem in _Items.GetChildList() )
		{
			_GetItems.Add( trItem.GetComponent< LetterItem >() );
		}
	}
	void Update()
	{
		// The back key closes the reader only while the window is showing and no alert or loading
		// toast is up.
		if ( MainTitle.IsStealGobackEvent() && _Window.IsShowing  && CAlret.Current == null  && ! LoadingToast.IsShowing )
		{
			if( Input.GetKeyUp( MainTitle.BACK_KEY ) )
			{
				OnClickClose();
			}
		}
	}
	public void ClearText()
	{
		_lbTitle.text = string.Empty;
		_lbCargedGold.text = string.Empty;
		_lbContent.text = string.Empty;
		_lbFromTO.text = string.Empty;
		_lbInclusion.text = string.Empty;

		// Each slot is reset and then shown as an empty background.
		foreach( var item in _GetItems )
		{
			item.Clear();

			item.SetEmptyItem();

		}
	}
	
	public IEnumerator InitLetterDetail( Letter letter )
	{
		_letter = letter;
		
		_lbTitle.text = _letter.Title;
		
		// Waits for the detail request, then one more frame, before reading _detail, which
		// OnResponse sets; a failed request leaves it null and the reader empty.
		_detail = null;
		yield return StartCoroutine( DoGetLetterReader() );

		yield return null;
		
		if( _detail == null )
		{
			yield break;
		}
		
		_lbContent.text = _detail.Content ;
		_lbFromTO.text = (_letter.Type == Letter.Types.Get ? _letter.FromName : _letter.ToName);
				
		_GoldGroup.SetActive( true);
		
		// Charged gold takes precedence over attached gold. If both are zero, the gold group is
		// hidden. "n0" adds group separators, so 1234567 becomes "1,234,567" in an invariant-style
		// culture.
		if( _detail.ChargedGold > 0L )
		{
			_lbInclusion.text = Localization.Get( "charge_golld" );
			_lbCargedGold.text = _detail.ChargedGold.ToString("n0");
		}
		else if( _detail.AttachGold > 0L )
		{
			_lbInclusion.text = Localization.Get( "attach_golld" );
			_lbCargedGold.text = _detail.AttachGold.ToString("n0");
		}
		else
		{
			_GoldGroup.SetActive( false );
		}

		int nCurCnt = _detail.Items.Count;
		int nIndex = 0;

		// nIndex always equals i here, so slot i receives pivot index i.
		for( int i = 0 ; i <  nCurCnt   ; i ++  )
		{
			LetterItem item = _GetItems[i];
			var itemDetail = _detail.Items[i];
			
			// Each slot is filled in turn, and the next one waits for the previous icon download.
			yield return StartCoroutine( item.SetLetterItem( itemDetail , nIndex++ ) );
		}

		// Repositions the table once all slots are filled.
		_Items.Reposition();
	}
	
	public void OnDestroy()
	{
		MainTitle.SetStealGobackEvent( false );
	}
	
	/// <summary>
	/// Called with false when the show animation starts and true when it ends. Text is cleared at
	/// the start, so an old letter never flashes up, and the overlay fades in at the end.
	/// </summary>
	public void OnShowNotify( bool animationFinised )
	{	
		_spOveray.alpha = 0.1f;
		
		MainTitle.SetStealGobackEvent( true );
		
		if( animationFinised )
		{
			TweenAlpha.Begin( _spOveray.gameObject , 0.4f , 0.3f );
		}
		else
		{
			ClearText();
			
			SpringPosition.Begin( _btnClose.gameObject , new Vector3( 0.0f , 550.0f , 0.0f ) , 20.0f );
		}
	}
	
	public void OnHideNotify( bool animationFinised )
	{
		MainTitle.SetStealGobackEvent( false );
		
		if( animationFinised )
		{
			_spOveray.alpha = 0.0f;

		}
	}
	
	
	public void OnClickClose()
	{
		SpringPosition.Begin( _btnClose.gameObject , new Vector3( 0.0f , 350.0f , 0.0f ) , 10.0f );
		
		CWindow.Get( UIDS.LetterReader ).OnHideAnimateMove( true , 10.0f , false );
	}
	
	/// <summary>
	/// Removes the span from the first '[' to the first ']', inclusive, and toasts the rest. For
	/// example, "[abc]Hi" becomes "Hi". With no '[', IndexOf returns -1 and Remove throws
	/// ArgumentOutOfRangeException.
	/// </summary>
	public void OnClickLabel()
	{
		int nStart = _lbTitle.text.IndexOf( '[' );
		int nEnd = _lbTitle.text.IndexOf( ']' );
		
		string strApply = _lbTitle.text.Remove( nStart , nEnd - nStart + 1);
		
		Toast.Show( 1.2f , strApply );
	}
	
	public IEnumerator DoGetLetterReader()
	{
		HTTPRequest request = new HTTPRequest( new System.Uri( Context.Instance.URL_MAIL ) , HTTPMethods.Post , OnResponse );
		
		request.DisableCache = true;
		request.Tag = RequestTag.MailDetail;
		
		request.AddHeader( HTTPHelper.HEADER_USER_AGENT , HTTPHelper.UserAgent );
		request.SetFields( CharacterManager.Instance.GetSelectedCharatectParams() );
		
		
		WWWForm form = CharacterManager.Instance.GetSelectedCharatectParams();
		
		// The only letter-specific field is the MailID of the letter set by InitLetterDetail.
		form.AddField( "MailID" , _letter.MailID.ToString() );
		
		request.SetFields( form );
		request.Send();
		if( Debug.isDebugBuild )
		{
			Debug.Log("URL : " + request.Uri + "Request Field : MailID"  + _letter.MailID  );
		}
		
		yield return StartCoroutine( request );
	}
	
	void OnResponse( HTTPRequest req , HTTPResponse res  )
	{
		switch( req.State )
		{
		case HTTPRequestStates.Finished:	
			if( res.IsSuccess )
			{
				DoResponse( (RequestTag)req.Tag , res );
			}
			else
			{
				CAlret.CreateAlretSystemError( string.Empty , null);
			}
			break;
		case HTTPRequestStates.Error:
			CAlret.CreateAlretSystemError( string.Empty , null );
			break;
		case HTTPRequestStates.TimedOut:
			CAlret.CreateAlretNetowrkNotGood( req.Uri.ToString() , null , string.Empty );
			break;
		}
	}
	
	void DoResponse( RequestTag tag , HTTPResponse res )
	{
		string resultStr = res.DataAsText;
		
		if( Debug.isDebugBuild )
		{
			Debug.Log( "Response LetterReader ->>" + resultStr );
		}
		
		#region JSON_Paring
		JSONNode rootNode 			= JSONNode.Parse( resultStr );
		JSONNode detailNode 		= rootNode[ "MailInfo" ];
		
		JSONNode itemNode;
		
		int ErrorCode				= rootNode [ "ErrorCode" ].AsInt;
		string ErrorMessage				= rootNode [ "ErrorMessage" ].Value;
		#endregion
		if( ErrorCode == HTTPHelper.ERR_CODE_OK )
		{
			
			switch( tag )
			{
			case RequestTag.MailDetail:
				
				// The two gold nodes convert implicitly to strings for long.Parse. Items are added
				// without a contents key, so the key defaults to null.
				_detail = new LetterDetail( detailNode["Content"].Value , detailNode["chargedGold"] , detailNode["Gold"]  );
				
				itemNode = detailNode["ItemList"];
				
				foreach( var node in itemNode.Childs )
				{
					_detail.AddItems( node[ "ItemName" ].Value , node[ "ItemCount" ].AsInt , node[ "Icon" ].Value );
				}
				
				break;
			}
		}
		else
		{
			CAlret.CreateAlretSystemError( ErrorMessage ,  null );
		}
		
	}
}
