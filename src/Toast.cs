/*
 * Displays a message label that fades in, then fades out after a duration. It uses the instance
 * registered in Awake or, failing that, the object tagged "Toast". A call made while visible
 * replaces the text and restarts the timer but keeps the first duration.
 */
using UnityEngine;
using System.Collections;

public class Toast : MonoBehaviour {

	private static Toast _instance;
	private UILabel _lbText;
	private bool _isShow;
	
	float _fDuration, _fSum;

	public void Awake()
	{
		_instance = this;
		_lbText = GetComponentInChildren<UILabel>();
	}

	public static void Show(float duration, string message)
	{
		if(_instance != null)
		{	
			_instance.DoShow(duration, message);
		}
		else
		{
			GameObject.FindWithTag("Toast").GetComponent<Toast>().DoShow(duration, message);
		}
	}
	
	private void DoShow(float duration, string message)
	{
		if(!_isShow)
		{
			_fDuration = duration;
			_lbText.text = message;
			TweenAlpha.Begin(this.gameObject, 0.3f, 1.0f);
			_isShow = true;
			StartCoroutine( ShowToastDuration());
		}
		else
		{
			_fSum = 0;
			_lbText.text = message;
		}
	}

	private IEnumerator ShowToastDuration()
	{
		while(true)
		{
			// Counts in 0.1-second steps, so a duration of 2.0 hides the toast after about twenty
			// ticks.
			_fSum += 0.1f;
			if(_fSum >= _fDuration)
				break;

			yield return new WaitForSeconds(0.1f);

		}

		DoHide();
	}

	private void DoHide()
	{
		if(_isShow)
		{
			_fSum = 0.0f;
			TweenAlpha.Begin(this.gameObject, 0.3f, 0.0f);
			_isShow = false;
		}
	}
}
