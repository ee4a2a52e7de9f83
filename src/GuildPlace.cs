/*
 * Shows the guild summary screen. Awake fills the name, notice and level/points labels, or shows
 * an error alert and stops when the character has no guild. Its buttons open the guild chat window
 * or the agit web page.
 */
using UnityEngine;
using System;
using System.Text;

public class GuildPlace : MonoBehaviour
{
	[SerializeField]
	private UILabel _lbGuildName;
	[SerializeField]
	private UILabel _lbGuildeNotice;
	[SerializeField]
	private UILabel _lbLevel;
	private void Awake()
	{
		string notJoinedMessage = Localization.Get("not_join_guild");
		var guild = CharacterManager.Instance.SeletedCharacter.GuildInfo;
		if (!guild.hasGuildInfo)
		{

			CAlret alret = CAlret.CreateAlret(PrefabTypes.Alret_OneButton);
			alret.SetTitle(Localization.Get("Error")).SetMessage(notJoinedMessage).SetEventListener(OnNormalityUserArletCallback);
			alret.GetComponentInChildren<CWindow>().OnShowAnimateAlpha();
			return;
		}
		//길드 마을 측면에서 뛰운것이기 때문에 길드정보는 항상 있어야 한다.
		if (String.IsNullOrEmpty(guild.Notice) || guild.Notice.Length <= 0)
		{
			_lbGuildeNotice.text = Localization.Get("guild_not_notice");
		}
		else
		{
			_lbGuildeNotice.text = guild.Notice;
		}
		_lbGuildName.text = guild.Name;
		// Level and guild points, wrapped in NGUI colour tags.
		_lbLevel.text = string.Format("[666666]Lv.[-][FF1F00FF]{0}[-] [666666]/[-] [FF1F00FF]{1}[-] [666666]GP[-]", guild.Level, guild.Point);
	}
	public void OnNormalityUserArletCallback(GameObject go, bool posive)
	{
		if (posive)
		{
			MainTitle.BackScene();
		}
	}
	/// <summary>
	/// Creates the Guild chat window beside this screen, slides it in and slides this screen out.
	/// </summary>
	public void OnClickEnterChat()
    {
		AnalyticsBox.ClickAnalytics("ON_GUILD_ENTER_CHAT_CLICK");
		CWindow chat = CWindow.CreateWindow(transform.parent.gameObject, UIDS.Guild);

		chat.OnShowAnimateMove(true);
		CWindow.Get(UIDS.GuildPlace).OnHideAnimateMove(true, 10f);
	}
	public void OnShowNotify(bool finisedAni)
	{
	}

	/// <summary>
	/// Builds the same query as Guild.OnClickMenuGuild, but does not hide any context menu
	/// afterwards.
	/// </summary>
	public void OnClickEnterAgit()
	{
		AnalyticsBox.ClickAnalytics("ON_GUILD_AGIT_CLICK");
		Account account = Account.Get;
		StringBuilder str = new StringBuilder();
		str.AppendFormat("access_token={0},{1},{2}", account.AccessToken, account.NPID, account.CyletixSN);

		var character = CharacterManager.Instance.SeletedCharacter;
		if(character!=null)
		{
			str.AppendFormat(String.Format("&cid={0}", character.CIDSTR), "");
		}
		MSDK.MSDKGateWay.Instance.OpenWeb(Localization.Get("guild_agit"), Context.Instance.GuildAgit, str.ToString());
		if(Debug.isDebugBuild)
		{
			Debug.Log("Guild Agit Url"+Context.Instance.GuildAgit);
		}
	}

}
