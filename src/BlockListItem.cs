/*
 * One block-list row: SetBlock stores the Block and shows its name, and SetEventDelegaete adds the
 * remove handler to its button.
 */
using UnityEngine;

public class BlockListItem : MonoBehaviour {

	[SerializeField]
	UILabel _lbName;
	[SerializeField]
	UIButton _btnRemove;

	public Block _CurrentItem { get; private set; }

	public void SetBlock (Block item) {
		_CurrentItem = item;
		_lbName.text = item.Name;
	}

	public void SetEventDelegaete (EventDelegate del)
	{
		_btnRemove.onClick.Add(del);
	}

}
