/*
 * Contract for items shown on a page, letting the page toggle, style and click them and hand them
 * their character, index and scene objects.
 */
using UnityEngine;

public interface IPageChildren {

	void SetOn();
	void SetOff();
	void SetColor();
	void OnClick();
	void SetScale(Vector3 v);
	void SetTarget(GameObject target);
	void SetCharacter (GameCharacter character);
	void SetLevelBar(LevelProgressBar levelbar);
	void SetIndex(int index);
	void SetBoxColider(Vector3 size, Vector3 center);
	void SetVerticalScollView (UIScrollView view);
	GameCharacter GetCharacter ();
}
