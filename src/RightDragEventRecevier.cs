/*
 * Each drag event with a rightward delta above 1 triggers the side menu's show-and-move animation.
 */
using UnityEngine;

public class RightDragEventRecevier : MonoBehaviour {

	void OnDrag(Vector2 delta)
	{
		if(delta.x > 1.0f)
		{
			CWindow.Get(UIDS.SideMenu).OnShowAnimateMove(true, new Vector3(-70, 0, 0), 10.0f);
		}
	}
}
