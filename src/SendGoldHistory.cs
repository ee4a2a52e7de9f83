/*
 * Panel that shows the transfer history. While it is shown it takes over the back key, and it
 * releases the key when hidden or destroyed. After the show animation it fades in an overlay,
 * springs the close button into place and starts loading the list. Closing springs the button away
 * and hides the window 0.2 seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SendGoldHistory : MonoBehaviour
{
	[SerializeField]
	private UISprite _spOveray;
	[SerializeField]
	private UIButton _btnClose;

	[SerializeField]
	private SendGoldHistoryList _HistoryList;

	[SerializeField]
	private CWindow _Window;

	public void OnClickClose()
	{
		// Springs the close button to y 350 with strength 25. The delay below lets it move before
		// the window hides.
		SpringPosition.Begin(_btnClose.gameObject, new Vector3(0, 350, 0), 25);
		StartCoroutine(DelayTime());
	}

	private IEnumerator DelayTime()
	{
		yield return new WaitForSeconds(0.2f);
		CWindow.Get(UIDS.SendGoldHistory).OnHideAnimateMove(true);
	}

	public void OnDestroy()
	{
		MainTitle.SetStealGobackEvent(false);
	}


	public void OnShowNotify(bool animationFinised)
	{
		// The overlay starts at 0.1 alpha. Once the animation is done it tweens to 0.3 over 0.4
		// seconds.
		_spOveray.alpha = 0.1f;
		MainTitle.SetStealGobackEvent(true);
		if (animationFinised)
		{
			TweenAlpha.Begin(_spOveray.gameObject, 0.4f, 0.3f);
			SpringPosition.Begin(_btnClose.gameObject, new Vector3(0, 550, 0), 20);
			StartCoroutine(OnGetSendHistoryList());
		}
	}

	public void OnHideNotify(bool animationFinised)
	{
		MainTitle.SetStealGobackEvent(false);
		if (animationFinised)
		{
			_spOveray.alpha = 0;
		}
	}

	private void Update()
	{
		// The back key closes the panel only when this panel holds the back-key event, its window
		// is showing, and no alert or loading toast is open.
		if (MainTitle.IsStealGobackEvent() &&
		_Window.IsShowing &&
		!CAlret.Current &&
		!LoadingToast.IsShowing &&
		Input.GetKeyUp(MainTitle.BACK_KEY)
		)
		{
			OnClickClose();
		}
	}
	public IEnumerator OnGetSendHistoryList()
	{
		_HistoryList.Init();
		yield return null;
	}


}
