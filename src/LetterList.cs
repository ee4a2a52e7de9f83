/*
 * LetterList is a paged list of received, sent or queued letters, chosen by LetterType. A page is
 * requested with DoGetAPIData. The BestHTTP callback OnResponse passes successful replies to
 * DoResponse, which parses the JSON into Letter objects and hands them to SetListData.
 * _CurrentRequest holds the latest request, so CloseRequest can detach and dispose it when the
 * loading toast is dismissed or the object is destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using SimpleJSON;


public class LetterList : DefaultList 
{
	[SerializeField] private Letter.Types LetterType ;
	[SerializeField] private UILabel _lbError ;
	
	
	public HTTPRequest _CurrentRequest { get ; private set ;}
	
	/// <summary>
	/// With no request made yet, the list runs its first-time init. Otherwise it runs Clear(false)
	/// on the existing list.
	/// </summary>
	public void InitLetter()
	{	
		if( _CurrentRequest == null )
		{
			StartCoroutine( AsyncInit( null ) );
		}
		else
		{
			StartCoroutine( Clear( false ) );
		}
	}
	protected override void DoInit ()
	{
		StartCoroutine (DoGetAPIData (1));
	}
	
	/// <summary>
	/// The callback is nulled before Clear and Dispose, so a reply arriving later no longer reaches
	/// OnResponse.
	/// </summary>
	void CloseRequest()
	{
		if( _CurrentRequest != null )
		{
			_CurrentRequest.Callback = null;
			_CurrentRequest.Clear();
			_CurrentRequest.Dispose();
		}

		LoadingToast.UnHideEventListener ();
	}
	
	void OnLoadingToastHide()
	{
		CloseRequest();
	}
	
	void OnDestroy()
	{
		CloseRequest();
	}
	
	/// <summary>
	/// A refresh skips the loading toast. The toast's hide callback cancels the request.
	/// </summary>
	protected override IEnumerator DoGetAPIData (int page = 1 , bool isReflash = false )
	{
		if( !isReflash )
			LoadingToast.Show( OnLoadingToastHide );
		
		_CurrentRequest	= new HTTPRequest( new System.Uri( Context.Instance.URL_LETTER ) , HTTPMethods.Post , OnResponse );
		_CurrentRequest.DisableCache = true;
		_CurrentRequest.Tag = RequestTag.Mail;
		_CurrentRequest.AddHeader( HTTPHelper.HEADER_USER_AGENT , HTTPHelper.UserAgent );
		
		WWWForm form = CharacterManager.Instance.GetSelectedCharatectParams ();
		
		string strType = string.Empty;
		
		if( LetterType == Letter.Types.Get )
		{
			strType = "receive";
		}
		else if( LetterType == Letter.Types.Sent )
		{
			strType = "send";
		}
		else if( LetterType == Letter.Types.Queued )
		{
			strType = "queued";
		}
		
		// A LetterType outside the three handled cases sends an empty ListType.
		form.AddField ("ListType" , strType);
		
		// Later pages send the MailID of the last letter already in _container as the cursor. Page
		// 1 sends "0".
		if( page > 1 )
		{
			Letter lastLetter = _container[ _container.Count - 1 ] as Letter;
			
			form.AddField ("lastMailID" , lastLetter.MailID.ToString() );
		}
		else
		{
			form.AddField ("lastMailID" , "0" );
		}
		_CurrentRequest.SetFields( form );
		_CurrentRequest.Send();
		
		
		// Yielding the request keeps the coroutine alive until BestHTTP finishes it. The data
		// itself arrives through OnResponse.
		yield return StartCoroutine( _CurrentRequest );
	}
	
	void DoResponse( RequestTag tag , HTTPResponse res  )
	{
		string resultStr = res.DataAsText;
		
		if( Debug.isDebugBuild )
		{
			Debug.Log( "LetterList Response ->>" + resultStr );
		}
		
		#region JSON_Paring	
		JSONNode rootNode = JSONNode.Parse( resultStr );
		JSONNode lettersNodes = rootNode[ "MailListItems" ];
		
		int ErrorCode					= rootNode [ "ErrorCode" ].AsInt;
		string ErrorMessage				= rootNode [ "ErrorMessage" ].Value;
		#endregion
		if( ErrorCode == HTTPHelper.ERR_CODE_OK )
		{
			switch( tag )
			{
			case RequestTag.Mail:
				List<object>	letterList = new List<object>();
				
				// Received and sent letters carry times, mail type and both names. Queued entries
				// are built from only the ID, title and both names.
				if( LetterType == Letter.Types.Get || LetterType == Letter.Types.Sent  )
				{
					foreach( var node in lettersNodes.Childs )
					{
						letterList.Add( 
							new Letter( node[ "ArriveTime" ].Value , 
							            node[ "MailID" ].Value , 
							            (byte)node[ "MailType" ].AsInt , 
							            node[ "PostedTime" ].Value , 
							            node[ "Title" ].Value , 
							            node [ "ToName" ].Value , 
							            node [ "FromName" ].Value , 
							            LetterType )
									);
					}
				}
				else if( LetterType == Letter.Types.Queued  )
				{
					foreach( var node in lettersNodes.Childs )
					{
						letterList.Add( 
							new Letter( node[ "MailID" ].Value , 
							                                  
													  node[ "Title" ].Value , 
													 node [ "ToName" ].Value , 
													 node [ "FromName" ].Value   )
									);
					}
				}
				
				if( letterList.Count > 0 )
				{
					_lbError.gameObject.SetActive( false );
					SetListData( letterList );
				}
				else
				{
					// The empty-list message appears only when nothing is listed at all. An empty
					// later page leaves the rows already shown in place.
					if( _container.Count <= 0 )
					{
						_lbError.gameObject.SetActive( true  );
					
						if( LetterType == Letter.Types.Get )
						{
							_lbError.text = Localization.Get( "noting_mail" );
						}
						else if( LetterType == Letter.Types.Sent )
						{
							_lbError.text = Localization.Get( "noting_send_mail" );
						}
						else if( LetterType == Letter.Types.Queued )
						{
							_lbError.text = Localization.Get( "noting_standby_mail" );
						}
					}
				}

				break;
			}	
		}
		else
		{
			CAlret.CreateAlretSystemError( ErrorMessage ,  null );
		}	
		// Runs after both the OK and error-code branches. It is reached only through DoResponse,
		// so OnResponse's failure cases don't call it.
		LoadingToast.Hide();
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
}
