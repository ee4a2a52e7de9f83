/*
 * Character row with a check toggle, which returns its character only while the toggle is on and
 * null otherwise.
 */
using UnityEngine;
public class MyCharacterListItem : MonoBehaviour {

	[SerializeField] UILabel _lbName;
	[SerializeField] UIToggle _tgCheck;

	public GameCharacter _CurrentItem {
		get; private set;
	}

	public void SetCharacter(GameCharacter character) {
		_CurrentItem = character;
		_lbName.text = character.Name;
	}

	public GameCharacter GetCharacterBeChecked() {
		if( _tgCheck.value )
			return _CurrentItem;
		return null;
	}

}
