/*
 * One category toggle in the notice menu. It keeps its category and a listener, calls the listener
 * with its own GameObject when switched on, and recolours its label on each toggle change.
 */
using UnityEngine;

public class NoticeSubMenuItem : MonoBehaviour {
	
	public NoticeCategory _CurrentCateogry{get; private set;}

	[SerializeField] UILabel _lbTitle;

	[SerializeField] UIToggle _toggle;

	public UIEventListener.VoidDelegate _EventListener;

	public void SetSubMenu(NoticeCategory category, UIEventListener.VoidDelegate listener, bool isFirst)
	{
		_CurrentCateogry = category;
		_EventListener = listener;
		
		// A null category leaves the label text unchanged but is still stored.
		if(_CurrentCateogry != null)
		{
			_lbTitle.text = category.Name;
		}

		// The entry flagged as first switches itself on during setup.
		if(isFirst)
			SetToggle();

	}
	
	public void OnClickToggle(bool toggle)
	{
		// Only switching on notifies the listener; switching off does not.
		if(toggle && _EventListener != null)
		{
			_EventListener(gameObject);
		}
	}

	public void OnToggle(UIToggle toggle)
	{
		if(toggle.value)
		{
			_lbTitle.color = Utils.HexToColor("FF1E00");
		}
		else
		{
			_lbTitle.color = Utils.HexToColor("999999");
		}
	}
	
	public void SetToggle()
	{
		_toggle.Set(true);
	}

}
