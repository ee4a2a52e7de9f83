/*
 * Shows one shared text tooltip: the static Show forwards to the instance stored in Awake, which
 * places the label 80 units above the given point with z forced to 0, fades the panel in and
 * schedules a fade-out.
 */
using UnityEngine;
using System.Collections;

public class Tooltip : MonoBehaviour {

	private static Tooltip _Instance;

	private UILabel _lbText;

	private bool IsVisible = false;

	private Coroutine _ShowDuration;

	[SerializeField]
	private UIWidget _lbWidget;

	public void Awake()
	{
		// The last instance to wake wins; calling Show before any Awake throws a null reference.
		_Instance = this;
		_lbText = _lbWidget.GetComponent<UILabel> ();
	}

	// Use this for initialization
	public void Start () {
	}
	
	public static void Show(Vector3 position, UIWidget.Pivot pivot, string text)
	{
		_Instance.DoShow (position, pivot, text);
	}

	private void InitTooltip()
	{
		this.gameObject.GetComponent<UIPanel> ().alpha = 0;
	}
	
	public void DoShow(Vector3 position, UIWidget.Pivot pivot, string text)
	{
		// A tooltip that is still showing is snapped to alpha 0, so the new text fades in from
		// transparent.
		if (IsVisible == true) {
			InitTooltip();
			IsVisible = false;
		}
		_lbText.text = string.Empty;
		IsVisible = true;
		transform.localPosition = new Vector3 (position.x, position.y + 80f, 0);
		_lbWidget.pivot = pivot;
		_lbText.text = text;
		// Fades in over 0.3 s; the hide starts 0.8 s after this call, the earlier show's hide dropped.
		TweenAlpha.Begin (this.gameObject, 0.3f, 1f);
		if (_ShowDuration != null) StopCoroutine (_ShowDuration);
		_ShowDuration = StartCoroutine (ShowDuration ());
	}

	IEnumerator ShowDuration()
	{
		yield return new WaitForSeconds (0.8f);

		DoHide ();
	}

	void DoHide()
	{
		TweenAlpha.Begin (this.gameObject, 0.3f, 0f);
		IsVisible = false;
	}
}
