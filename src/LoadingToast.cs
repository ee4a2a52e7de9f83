/*
 * Shows and hides a single loading indicator that registers itself as the static instance in
 * Awake; static wrappers forward to that instance. Showing moves the indicator to a fixed
 * position, fades it in and restarts both rotation tweens. Hiding restores the position captured
 * in Awake and fades it out. A callback passed to Show is stored and runs when the back key
 * dismisses the indicator or when OnLoadingHideEventCall is invoked. ShowOnCollider enables the
 * collider, which blocks back-key dismissal, and hides the indicator automatically after ten
 * seconds.
 */
using UnityEngine;
using System.Collections;

public class LoadingToast : MonoBehaviour {

	private static LoadingToast _instance;
	private UILabel _lbText;
	private bool _isShow;
	private Vector3 _StartPostion;

	[SerializeField]
	TweenRotation _RotationAnimIn;

	[SerializeField]
	TweenRotation _RotationAnimOut;

	System.Action OnLoadingHideEvent;

	[SerializeField]
	BoxCollider _Collider;

	public static bool IsShowing
	{
		get
		{
			if(_instance != null)
				return _instance._isShow;

			return false;
		}
	}

	public void Awake()
	{
		_instance = this;
		_StartPostion = this.transform.localPosition;
	}
	public static void OnLoadingHideEventCall()
	{
		if(_instance != null)
			_instance.DoLoadingHideEventCall();
	}
	public void DoLoadingHideEventCall()
	{
		if(OnLoadingHideEvent != null)
			OnLoadingHideEvent();
	}
	
	public static void ShowOnCollider()
	{
		if(_instance != null)
			_instance.DoShowOnCollider();
	}

	public void DoShowOnCollider()
	{
		_Collider.enabled = true;
		DoShow(null);
		StartCoroutine(ShowToastDuration(10.0f));
	}
	public static void Show(System.Action action = null)
	{
		if(_instance != null)
		{	
			_instance.DoShow(action);
		}
	}

    public static void Hide()
    {
        _instance.DoHide();
    }

	public static void UnHideEventListener()
	{
		if(_instance != null)
		{
			_instance.DoUnHideEventListener();
		}
	}
	
	public void DoUnHideEventListener()
	{
	}

	

	private IEnumerator ShowToastDuration(float fDuration)
	{
			yield return new WaitForSeconds(fDuration);
		DoHide();
	}

	private void DoHide()
	{
		if(_isShow)
		{
			this.transform.localPosition = _StartPostion;
			TweenAlpha.Begin(this.gameObject, 0.3f, 0.0f);
			_isShow = false;
			_RotationAnimIn.enabled = false;
			_RotationAnimOut.enabled = false;
			if(_Collider.enabled)
			{
				_Collider.enabled = false;
			}
		}
	}

	void Update()
	{
		if( IsShowing && !_Collider.enabled && Input.GetKeyUp(MainTitle.BACK_KEY))
        {
			Hide();
			if(OnLoadingHideEvent != null)
				OnLoadingHideEvent();
        }
	}
	private void DoShow(System.Action action = null)
	{
		if(!_isShow)
		{
			this.transform.localPosition = new Vector3(0, 250);
			TweenAlpha.Begin(this.gameObject, 0.3f, 1.0f);
			_RotationAnimIn.ResetToBeginning();
			_RotationAnimIn.enabled = true;
			_RotationAnimOut.ResetToBeginning();
			_RotationAnimOut.enabled = true;

			// A null action leaves the previously stored callback in place, so that callback can
			// fire again on a later back-key hide.
			if(action != null)
				OnLoadingHideEvent = action;

			_isShow = true;
		}
		else
		{
			// When already visible, the indicator is forced into the hidden state and DoShow
			// recurses. With _isShow now false, the recursive call takes the first branch once and
			// restarts the tweens from the beginning.
			gameObject.GetComponent<UIPanel>().alpha = 0;
			_RotationAnimIn.enabled = false;
			_RotationAnimOut.enabled = false;
			_isShow = false;
			
			DoShow(action);
		}
	}	
}
