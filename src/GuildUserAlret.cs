/*
 * Hosts the guild user popup. Guild.OnClickGuildUser stores the ChatMember roster here, and it is
 * passed to GuildUsers once the show animation ends. While the popup is shown, it takes over the
 * back key through MainTitle's flag and closes when the key is released.
 */
using UnityEngine;

public class GuildUserAlret : MonoBehaviour
{
	[SerializeField]
	private UIButton _btnClose;
	[SerializeField]
	private UISprite _spOveray;
	[SerializeField]
	private CWindow _Window;
	[SerializeField]
	private GuildUsers _Users;
	private ChatMember _CurrentMember;

	public void SetCurrentConnectedMember(ChatMember member)
	{
		_CurrentMember = member;
	}
	public void OnClickClose()
	{
		var target = new Vector3(0f, 350f, 0f);
		SpringPosition.Begin(_btnClose.gameObject, target, CWindow.POP_DW_STRONG);
		CWindow.Get(UIDS.GuildUser).OnHideAnimateMove(true, 10);
	}
	public void OnDestroy()
	{
		MainTitle.SetStealGobackEvent(false);
	}
	/// <summary>
	/// When the show begins, the close button springs up to y 550. When it ends, the roster is
	/// passed on and the overlay fades from 0.1 to 0.3.
	/// </summary>
	public void OnShowNotify(bool animationFinised)
	{
		_spOveray.alpha = 0.1f;
		MainTitle.SetStealGobackEvent(true);
		if (animationFinised)
		{
			_Users.SetCurrentMember(_CurrentMember);
			TweenAlpha.Begin(_spOveray.gameObject, 0.4f, 0.3f);
		}
		else
		{
			var target = new Vector3(0f, 550f, 0f);
			SpringPosition.Begin(_btnClose.gameObject, target, CWindow.POP_UP_STRONG);
		}
	}
	public void OnHideNotify(bool animationFinised)
	{
		MainTitle.SetStealGobackEvent(false);
		if (animationFinised)
		{
			_spOveray.alpha = 0f;
		}
	}
	private void Update()
	{
		// The back key is ignored while the flag is off, the window is not showing, an alert is
		// open or a loading toast is shown.
		if (!MainTitle.IsStealGobackEvent() || !_Window.IsShowing || CAlret.Current || LoadingToast.IsShowing)
		{
			return;
		}
		if (Input.GetKeyUp(MainTitle.BACK_KEY))
		{
			OnClickClose();
		}
	}
}
