/*
 * Sets a popup menu title, ignoring calls with no label assigned.
 */
using UnityEngine;

public class ContextPopupMenu : MonoBehaviour 
{
	[SerializeField]
	private UILabel _lbTitle = null;

	public void SetMeneTitle( string title )
	{
		if( _lbTitle != null )
		{
			_lbTitle.text = title;
		}
	}
}
