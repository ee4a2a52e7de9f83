/*
 * Toggle row for one sub-category: SetCategory stores the search option, category and callback and
 * formats the label, OnToggle recolors the label and forwards the new state with this GameObject
 * to the callback, and SetChecked ticks the row when a name matches.
 */
using UnityEngine;
using System.Collections.Generic;

public class SubCategoryItem : MonoBehaviour {

	[SerializeField] private UIToggle _toggle;
	[SerializeField] private UILabel _lbTitle;
	public TradeCategory _SubCategoy{ get; private set; }
	public SearchOption _SearchOption{ get; private set; }

	UIEventListener.BoolDelegate _Listener;

	public void SetCategory(SearchOption option, TradeCategory subcategory,UIEventListener.BoolDelegate del){
		string display = subcategory.Display;
		// A display longer than six characters with a space gets its first space turned into a
		// line break, e.g. "Long Sword" becomes "Long\nSword".
		if (display.Length > 6 && display.IndexOf (' ') >= 0) { 
			display = display.Insert (display.IndexOf (' '),"\n");
			display = display.Remove (display.IndexOf (' '), 1);
		}
		_lbTitle.text = display;
		_Listener = del;
		_SubCategoy = subcategory;
		_SearchOption = option;
	}

	public bool SetChecked(string currentSub){
		if(currentSub.CompareTo (_SubCategoy.Name) == 0){
			_toggle.Set (true);
			_toggle.value = true;
			return true;
		}
		return false;
	}
	public void OnToggle(UIToggle toggle){
		if (toggle.value) {
			_lbTitle.color = Utils.HexToColor ("FF1E00");
		} else {
			_lbTitle.color = Utils.HexToColor ("999999");
		}
		_Listener.Invoke(gameObject,toggle.value);
	}
}
