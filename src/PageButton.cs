/*
 * Page selector button: SetOn fades in its overlay and tints the sprite white, SetOff hides the
 * overlay and tints it back to the 105,105,105 color set in Start, and a click sends SetPage with
 * this button to the target.
 */
using UnityEngine;

public class PageButton : MonoBehaviour {
	public GameObject target;

	[SerializeField] private UISprite _sprite;
	[SerializeField] private UISprite _overay;

	void Start() {
		_overay.alpha = 0f;		
		_sprite.color = Utils.GetVecterToColor(105,105,105);
	}

	public void SetOn() {		
		TweenAlpha.Begin(_overay.gameObject,0.2f, 1f);		
		TweenColor.Begin(_sprite.gameObject, 0.3f,  Color.white);		
	}

	public void SetScale(Vector3 v) {		
		TweenScale.Begin (_sprite.gameObject, 0.1f, v);
		if( _overay )
			TweenScale.Begin (_overay.gameObject, 0.1f, v);		
	}

	public void SetColor(Color c) {
		if( _sprite )
			_sprite.color = c;
	}

	public void SetOff() {
		_overay.alpha = 0;
		TweenColor.Begin(_sprite.gameObject,0.3f ,Utils.GetVecterToColor(105,105,105));
	}
	
	void OnClick() {
		if( target ) 
			target.SendMessage("SetPage", this);
	}
}
