/*
 * LetterListItem is one row of a letter list. OnSetItemData fills the title, a date-and-name line,
 * and an attachment marker from a Letter. OnClickItem opens the reader window for received or sent
 * letters and shows a tip for queued ones.
 */
using UnityEngine;

public class LetterListItem : BaseListItem
{
	[SerializeField]
	private UILabel _lbTitle;
	
	[SerializeField]
	private UILabel _lbName;
	
	[SerializeField]
	private UILabel _lbDate;
	
	[SerializeField]
	private UISprite	_spIsItem;
	
	[SerializeField]
	private UISprite	_spIsItemBack;

	private Letter	_CurrentItem;

	public override void OnStopedList ()
	{
		base.OnStopedList ();
		
	}
	
	public override void OnSetItemData ( int index , object obj )
	{
		base.OnSetItemData (  index  , obj );

		_CurrentItem = (Letter)obj;
			
		if( _CurrentItem.Type == Letter.Types.Get || _CurrentItem.Type == Letter.Types.Sent )
		{
			// Received rows show arrival time and sender, for example "ArriveTime FromName". Sent
			// rows show posted time and recipient.
			_lbName.text = string.Format( "{0} {1}" , (_CurrentItem.Type == Letter.Types.Get ? _CurrentItem.ArriveTime : _CurrentItem.PostedTime ) , (_CurrentItem.Type == Letter.Types.Get ? _CurrentItem.FromName : _CurrentItem.ToName ) );
			
		}
		else if( _CurrentItem.Type == Letter.Types.Queued )
		{
			_lbName.text = string.Format( "From : {0} / To : {1}" , _CurrentItem.FromName , _CurrentItem.ToName );
		}
		
		// Text mail hides the attachment marker; every other type shows it.
		if( _CurrentItem.MailType == (byte)Letter.MailTypes.TextMail )
		{
			_spIsItemBack.gameObject.SetActive( false );
			_spIsItem.gameObject.SetActive( false );
		}
		else
		{
			_spIsItemBack.gameObject.SetActive( true );
			_spIsItem.gameObject.SetActive( true );
		}
		
		_lbTitle.text = _CurrentItem.Title;
	}
	
	/// <summary>
	/// Queued letters cannot be opened and only show a toast.
	/// </summary>
	public void OnClickItem()
	{
		if( _CurrentItem.Type != Letter.Types.Queued )
		{
			if( _CurrentItem.Type == Letter.Types.Get )
			{
				// Only one substitution happens. "333333" is checked before "d51900", and each
				// match becomes "999999" in the row's title text.
				if( _lbTitle.text.Contains("333333") )
				{
					_lbTitle.text = _lbTitle.text.Replace("333333" , "999999");
				}
				else if( _lbTitle.text.Contains("d51900") )
				{
					_lbTitle.text = _lbTitle.text.Replace("d51900" , "999999");
				}
			}
			
			// The reader window is reused if it exists. Otherwise it is created under the Letter
			// window.
			CWindow reader = CWindow.Get( UIDS.LetterReader );
			
			if( reader == null )
			{
				reader = CWindow.CreateWindow ( CWindow.Get( UIDS.Letter ).gameObject , UIDS.LetterReader );
			}
			
			LetterReader letterReader = reader.GetComponentInParent< LetterReader >();
				
			reader.OnShowAnimateMove( true ,  new Vector3( 0.0f , - 197.0f , 0.0f) , 10.0f );
			
			// The detail coroutine runs on this row, so it stops if the row is disabled or
			// destroyed before it completes.
			StartCoroutine( letterReader.InitLetterDetail( _CurrentItem  ) );
		}
		else
		{
			Toast.Show( 0.8f , Localization.Get( "letter_standby_tip3" ) );
		}
		
	}
	
	void Start () 
	{
	}
	
	void Update () 
	{
	}
}
