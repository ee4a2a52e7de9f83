/*
 * LetterTab switches between the received and sent letter lists through a toggle. The toggle's
 * object name decides which list fades in and reloads. The tab also opens a fresh stand-by letter
 * window, and it destroys that window when the tab hides.
 */
using UnityEngine;

public class LetterTab : MonoBehaviour {

	[SerializeField]private LetterList _GetList;
	[SerializeField]private LetterList _SentList;

	/// <summary>
	/// The active toggle label is coloured with RGB 255,30,0 and the inactive one with 153,153,153.
	/// Names containing "Get" are tested before "Sent".
	/// </summary>
	public void OnToggle(UIToggle current) {
		if ( current.value )
		{
			current.GetComponentInChildren< UILabel >().color = Utils.GetVecterToColor( 255 , 30 , 0 );
			
			if( current.name.Contains( "Get" ) )
			{
				AnalyticsBox.ClickAnalytics("ON_LETTER_GOT_CLICK");
				
				TweenAlpha.Begin( _GetList.gameObject ,  0.2f , 1.0f );
				TweenAlpha.Begin( _SentList.gameObject , 0.2f , 0.0f );
				_GetList.InitLetter();
			}
			else if( current.name.Contains( "Sent" ) )
			{
				AnalyticsBox.ClickAnalytics("ON_LETTER_SENT_CLICK");
				
				TweenAlpha.Begin( _GetList.gameObject ,  0.2f , 0.0f );
				TweenAlpha.Begin( _SentList.gameObject , 0.2f , 1.0f );
				_SentList.InitLetter();
			}
		}
		else
		{
			current.GetComponentInChildren< UILabel >().color = Utils.GetVecterToColor( 153 , 153 , 153 );
		}
	}

	void OnNormalityUserArletCallback( GameObject go, bool posive )
	{
		if( posive )
		{
			MainTitle.BackScene();
		}
	}
	
	public void OnShowNotify( bool finisedanim )
	{
		if( ! finisedanim )
		{

		}
	}
		
	public void OnHideNotify( bool finisedanim  )
	{
		CWindow window = CWindow.Get( UIDS.StandByLetter );
		
		if( window != null )
		{
			// The window's parent object is destroyed, not just the window component's object.
			NGUITools.DestroyImmediate( window.transform.parent.gameObject );
		}
	}
	
	public void OnClickStandByLetter()
	{
		AnalyticsBox.ClickAnalytics("ON_LETTER_STANDBY_CLICK");
		
		// Any existing stand-by window is destroyed first, so each click builds a new one under
		// this object's parent.
		CWindow window = CWindow.Get( UIDS.StandByLetter );

		if( window != null )
		{
			NGUITools.DestroyImmediate( window.transform.parent.gameObject );
		}
		
		window = CWindow.CreateWindow( this.gameObject.transform.parent.gameObject , UIDS.StandByLetter );
		
		window.OnShowAnimateMove( true , new Vector3(  ) , 10.0f );
	}
}
