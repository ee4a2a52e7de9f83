/*
 * Fills the side menu's character panel. It shows a guest view with a login button when no account
 * is logged in, a prompt when no character is selected, and otherwise the selected character's
 * name, level, class picture, server and guild.
 */
using UnityEngine;

public class SideMenuCharacterInfomaion : MonoBehaviour
{
    [SerializeField] private UISprite _spPicture;
    [SerializeField] private UILabel _lbTitle;
    [SerializeField] private UILabel _lbLevel;
    [SerializeField] private UILabel _lbServerName;
    [SerializeField] private UILabel _lbGuild;
    [SerializeField] private UIButton _btnLogin;
    [SerializeField] private UIButton _btnChaInfo;

    CharacterManager _CharMgr { get { return CharacterManager.Instance; } }

    public void InitCharacterInfomation()
    {
        // The guest branch hides the level, blanks the server and guild, disables the info button,
        // shows the login button and uses the placeholder picture. It then returns early.
        if (!Account.IsLogin())
        {
            _lbLevel.gameObject.SetActive(false);
            _lbTitle.text = Localization.Get("heroes_plus_title"); 
			_lbServerName.text = string.Empty;
			_lbGuild.text = string.Empty;
            _btnChaInfo.enabled = false;
            _btnLogin.gameObject.SetActive(true);
            _spPicture.spriteName = "00_menu_character_no";
			return;
        }
        _lbLevel.gameObject.SetActive(true);
        _btnLogin.gameObject.SetActive(false);
        GameCharacter character = _CharMgr.SeletedCharacter;

        // With no selected character, the picture, server and guild labels are not touched, so
        // they keep whatever was set before.
        if (character == null)
        {
            _btnLogin.gameObject.SetActive(false);
            _btnChaInfo.enabled = false;
            _lbTitle.text = Localization.Get("set_character");
            _lbLevel.text = string.Empty;
        }
        else
        {
            _lbTitle.text = character.Name;
            // With no guild info, the guild label keeps its previous text instead of being
            // cleared.
            if (character.GuildInfo != null) _lbGuild.text = character.GuildInfo.Name;
            _lbLevel.text = string.Format("Lv.{0} {1}", character.Level, character.ClassName);
            _spPicture.spriteName = GetClassSprite(character.Class);
            _lbServerName.text = string.Format("[{0}]", Localization.Get(character.ServerName));
            _btnChaInfo.enabled = true;
        }
    }

    public string GetClassSprite(byte cls)
    {
        // Adds one to the class byte, so class 0 gives "00_menu_character_1" and class 2 gives
        // "00_menu_character_3".
        var id = cls+ 1;
        return string.Format("{0}{1}", "00_menu_character_", id);
    }


    public void OnClickSeletedCharacterToInfomation()
    {
    }

    public void OnClickLogin()
    {
        LoginAlret.OnShowLoginAlret();
    }
}
