/*
 * Fills one row of the guild user list from a GuildUser. Title rows show an online or offline
 * header with a status sprite. Item rows show a member's name and class, and their kind when
 * online.
 */
using UnityEngine;
using System;
public class GuildUserItem : BaseListItem
{
	[SerializeField]
	private UILabel _lbClass;
	[SerializeField]
	private UILabel _lbType;
	[SerializeField]
	private UILabel _lbNamelv;
	[SerializeField]
	private GameObject _TypeGroup;
	[SerializeField]
	private UISprite _spOnOff;
	public GuildUser _CurrentItem
	{
		get;
		set;
	}
	public override void OnStopedList()
	{
		base.OnStopedList();
	}
	public override void OnSetItemData(int index, object obj)
	{
		base.OnSetItemData(index, obj);
		// An obj of another type throws InvalidCastException on this cast; a null obj leaves the
		// row's widgets unchanged.
		_CurrentItem = (GuildUser)obj;
		if (_CurrentItem != null)
		{

			if (_CurrentItem.Type == GuildUser.Types.Title)
			{
				_TypeGroup.SetActive(false);
				_spOnOff.gameObject.SetActive(true);
				if (_CurrentItem.State == GuildUser.States.Online)
				{
					_spOnOff.spriteName = "07_talk_online";
					// Header text is a colour tag, the localized state word, then the name in
					// parentheses.
					_lbNamelv.text = string.Format("{0}{1} ({2})", "[F91E01FF]", Localization.Get("online"), _CurrentItem.Name);
				}
				else
				{
					_spOnOff.spriteName = "07_talk_offline";
					_lbNamelv.text = string.Format("{0}{1} ({2})", "[444444]", Localization.Get("offline"), _CurrentItem.Name);
				}
				_lbClass.text = string.Empty;
			}
			else if (_CurrentItem.Type == GuildUser.Types.Item)
			{
				_TypeGroup.SetActive(true);
				_spOnOff.gameObject.SetActive(false);
				string offStr = string.Empty;
				if (_CurrentItem.State == GuildUser.States.Online)
				{
					offStr = "[444444]";
				}
				else
				{
					offStr = "[999999]";
				}
				// Online members show their Kind in the type group, with the name at x -270.
				// Offline members hide the group, and the name moves left to -330 to take its
				// space.
				if (_CurrentItem.State == GuildUser.States.Online)
				{
					_lbType.text = _CurrentItem.Kind.ToString();
					_lbNamelv.transform.localPosition = new Vector3(-270f, _lbNamelv.transform.localPosition.y, 0f);
				}
				else
				{
					_TypeGroup.SetActive(false);
					_lbNamelv.transform.localPosition = new Vector3(-330f, _lbNamelv.transform.localPosition.y, 0f);
				}
				_lbNamelv.text = string.Format("{0}{1}", offStr, _CurrentItem.Name);
				_lbClass.text = _CurrentItem.ClassOfGuild;
			}
		}
	}
}
