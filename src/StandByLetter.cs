/*
 * StandByLetter is the pop-up window for queued letters. It captures the back key while shown, and
 * closing springs the close button away and hides the window. When the show animation finishes, it
 * shows a tip, fades in the overlay and initialises its letter list.
 */
using UnityEngine;
using System.Collections;

public class StandByLetter : MonoBehaviour {
	[SerializeField]
	private UISprite	_spOveray;
	
	[SerializeField]
	private UIButton	_btnClose;
	
	[SerializeField]
	private LetterList	_LetterList;
	
	[SerializeField]
	private CWindow		_Window;	
	
	public void OnClickClose()
	{
		SpringPosition.Begin( _btnClose.gameObject , new Vector3( 0.0f , 350.0f , 0.0f ) , 25.0f );
		
		CWindow.Get( UIDS.StandByLetter ).OnHideAnimateMove( true , 10.0f , false );
	}
	
	
	public void OnDestroy()
	{
		MainTitle.SetStealGobackEvent( false );
	}
	
	/// <summary>
	/// Called with false when the show animation starts and true when it ends. The list is loaded
	/// only after the window has finished sliding in.
	/// </summary>
	public void OnShowNotify( bool animationFinised )
	{		
		_spOveray.alpha = 0.1f;
		
		MainTitle.SetStealGobackEvent( true );
		
		if( animationFinised )
		{
			Toast.Show( 1.0f , Localization.Get( "letter_standby_tip2" ) );
			TweenAlpha.Begin( _spOveray.gameObject , 0.4f , 0.3f );
			
			StartCoroutine( OnGetStandByLetter() );
		}
		else
		{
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
	
	void Update()
	{
		// Closes on the back key only while this window is showing and no alert or loading toast
		// is open.
		if ( MainTitle.IsStealGobackEvent() && _Window.IsShowing  && CAlret.Current == null  && ! LoadingToast.IsShowing && Input.GetKeyUp( MainTitle.BACK_KEY ) )
		{
			OnClickClose();
		}
	}
	
	public IEnumerator OnGetStandByLetter()
	{
		_LetterList.Init();
		
		yield return null;
	}
}
