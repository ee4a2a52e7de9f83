/*
 * Shows one quick dye colour as a title label and a tinted sprite, and tells its parent search
 * when its toggle is checked.
 */
using UnityEngine;

public class QuickDyeColorSeachItem : MonoBehaviour {

	[SerializeField]
	private UILabel _lbColorTitle;
	[SerializeField]
	private UISprite _spColor;
	[SerializeField]
	private UIToggle _tgCheked;

	public QuickDyeColor _CurrentItem {
	
		get;
		set;
	}

	private QuickDyeColorSearch _Parent;

	public void SetItem(QuickDyeColor color,QuickDyeColorSearch parent)
	{
		_CurrentItem = color;
		_Parent = parent;
		_lbColorTitle.text = color.ColorTitle;
		string[] values = color.ColorValue.Split('.');
		_spColor.color = Utils.GetVecterToColor(System.Convert.ToInt32(values [0]), System.Convert.ToInt32(values [1]), System.Convert.ToInt32(values [2]));
	}

	public void OnChangedChecked ()
	{

		// Only checking notifies the parent, and unchecking sends nothing. SetItem must run first
		// so that _Parent is set.
		if (_tgCheked.value) {
			_Parent.SetCheckedSearchItem (_CurrentItem);
		}
	}
}
