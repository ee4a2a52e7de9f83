/*
 * Row that keeps one DetailOption and shows its TypeTitle in a label.
 */
using UnityEngine;

public class SortTypeItem : MonoBehaviour {

	[SerializeField] private UILabel _lbTtiel;
	public DetailOption _CurrentOption{ get; private set; }
	public void SetDetailOption(DetailOption option){
		_CurrentOption = option;
		_lbTtiel.text = option.TypeTitle;
	}
}
