/*
 * Tracks the player's characters and which one is selected. The list is read from DataStructs
 * under the LOGIN tag on every access, while the selection is cached in _seletedCharacter and
 * saved through PrefsUserData as a CID string. When nothing is cached, the getter first looks up
 * the saved CID and otherwise picks the middle character, selecting it so the choice is saved and
 * the main menu refreshed. Every change through the private setter also drops the guild chat
 * socket through GuildChatManager.ChagedCharacterInit. The selected character then supplies the
 * cid, access token and server name for web forms and headers.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;
using BestHTTP;

public class CharacterManager : MonoBehaviour
{
    private static CharacterManager _instance;

    public static CharacterManager Instance
    {
        get
        {
            if (!_instance)
            {
                _instance = FindObjectOfType(typeof(CharacterManager)) as CharacterManager;

                if (!_instance)
                {
                    _instance = new GameObject { name = "CharacterManager" }.AddComponent(typeof(CharacterManager)) as CharacterManager;

					DontDestroyOnLoad(_instance);
                }
            }
            return _instance;
        }
    }

	/// <summary>
	/// Returns null until login data has been stored under the LOGIN tag.
	/// </summary>
	public List<GameCharacter> Characters
	{
		get
		{
			if(DataStructs.IsContainsKey(RequestTag.LOGIN))
			{
				return DataStructs.Get<List<GameCharacter>>(RequestTag.LOGIN);
			}

			return null;
		}
	}   

	bool _bBlock = false;
	public bool IsBlock { get{ return _bBlock; } set{ _bBlock = value; } }


	GameCharacter _seletedCharacter;
	public GameCharacter SeletedCharacter
	{
		get
		{
			// Resolution only runs while nothing is cached, so a selection sticks until the setter
			// changes it.
			if(_seletedCharacter == null)
			{
				List<GameCharacter> characters = Characters;
				if(characters == null)
				{
					return null;
				}

				// An empty saved CID means nothing was saved and falls straight through to the
				// middle pick.
				string strCid = PrefsUserData.GetSelectedCharacterCID();

				if(!string.IsNullOrEmpty(strCid))
				{
					_seletedCharacter = characters.Find(c=>c.CIDSTR.CompareTo(strCid) == 0);
				}

				// With 5 characters, middle is 5/2 = 2, the third one. With 0, ElementAt(0) throws
				// ArgumentOutOfRangeException, which derives from ArgumentException and is caught;
				// cnt > 0 is false, so character stays null and the getter returns null.
				if(_seletedCharacter == null)
				{
					int cnt = characters.Count;
					int middle = cnt/2;

					GameCharacter character = null;
					try
					{
						character = characters.ElementAt(middle);
					}
					catch(System.ArgumentException ex)
					{
						if(cnt > 0)
						{
							character = characters[0];
						}
					}

					if(character!=null)
					{
						// Going through SelectionCharacter sets the cached field, saves the CID
						// and refreshes the main menu, so the next read returns the cached
						// character.
						CharacterManager.Instance.SelectionCharacter(character);
					}
				}
			}

			return _seletedCharacter;
		}
		// Any change, including null, resets the guild chat socket and its cached messages, so the
		// next InitSocket connects as the new character.
		private set
		{
			_seletedCharacter = value;
            GuildChatManager.Instance.ChagedCharacterInit();
		}
	}

	/// <summary>
	/// The setter runs first so guild chat is reset before the CID is saved; the MainMenu is found
	/// two parents above the Main window's transform.
	/// </summary>
	public void SelectionCharacter(GameCharacter character)
	{
		SeletedCharacter = character;

		SetSaveSeletedCharacter(character.CIDSTR);

		CWindow main = CWindow.Get(UIDS.Main);
		if(main != null)
		{
			main.transform.parent.parent.GetComponent<MainMenu>().SeletedCharacterChangeUI();
		}
	}

	public void SetSaveSeletedCharacter(string cid)
	{
		PrefsUserData.SetSelectedCharacterCID(cid);
	}

	/// <summary>
	/// Saving an empty CID means the next read of SeletedCharacter finds no saved match and falls
	/// back to the middle pick again.
	/// </summary>
	public void UnSeletedCharaacter()
	{
		SeletedCharacter = null;

		SetSaveSeletedCharacter(string.Empty);
	}

	/// <summary>
	/// Matches names case-sensitively. Unlike SelectionCharacter(GameCharacter), it neither saves
	/// the CID nor refreshes the main menu, but it still resets guild chat through the setter.
	/// </summary>
	public bool SeletionCharacterByName(string name)
	{
		List<GameCharacter> characters = DataStructs.Get<List<GameCharacter>>(RequestTag.LOGIN);

		GameCharacter character = characters.Find(c=>c.Name.CompareTo(name) == 0);
		
		if(character != null) 
		{
			SeletedCharacter = character;
			return true;
		}

		return false;
	}

	public bool SelectionCharacter(string cid)
	{
		List<GameCharacter> characters = DataStructs.Get<List<GameCharacter>>(RequestTag.LOGIN);
		
		GameCharacter character = characters.Find(c=>c.CIDSTR.CompareTo(cid) == 0);
		if(character != null) 
		{
			SeletedCharacter = character;
			return true;
		}
		return false;
	}

	public GameCharacter GetCharacter(string cid)
	{		
		List<GameCharacter> characters = DataStructs.Get<List<GameCharacter>>(RequestTag.LOGIN);
		return characters.Find(c=>c.CIDSTR == cid);
	}

	/// <summary>
	/// Each character is written as its ToString, a slash and its CID, followed by " || ",
	/// including after the last one.
	/// </summary>
	public string GetCharacterAllName()
	{
		List<GameCharacter> characters = DataStructs.Get<List<GameCharacter>>(RequestTag.LOGIN);
		StringBuilder builder = new StringBuilder();
		foreach(var c in characters)
		{
			builder.Append(c).Append("/").Append(c.CID).Append(" || ");
		}
		
		return builder.ToString();
	}

	public GameCharacter GetCharacter(long cid)
	{		
		List<GameCharacter> characters = DataStructs.Get<List<GameCharacter>>(RequestTag.LOGIN);
		return characters.Find(c=>c.CID == cid);
	}

	/// <summary>
	/// Compares names ignoring case, unlike SeletionCharacterByName.
	/// </summary>
	public bool GetCharacterByName(string name,out GameCharacter character)
	{		
		List<GameCharacter> characters = DataStructs.Get<List<GameCharacter>>(RequestTag.LOGIN);
		character = characters.Find(c=> string.Compare(c.Name,name,true) == 0);
		if(character == null)
		{
			return false;
		}

		return true;
	}

	public int Count()
	{
		return Characters.Count;
	}

	enum Normality
	{
		NORMALITY,
		BLOCK,
		UN_SELETED,
		NOT_LOGIN,
	}

	bool _bContentBlock{ get; set; }
	public bool IsContentBlock { get{ return _bContentBlock; } set{ _bContentBlock = value; } }

	Normality _normality;

	/// <summary>
	/// The checks run in a fixed order, so a user who is not logged in gets the login message even
	/// when blocked, and a blocked user gets the block message even with no character. Reading
	/// SeletedCharacter here may auto-select one. The message stays empty only when the result is
	/// true.
	/// </summary>
	public bool IsNormalityUser(out string message)
	{
		if(!Account.IsLogin())
		{
			_normality = Normality.NOT_LOGIN;
		}
		else if(IsBlock)
		{
			_normality = Normality.BLOCK; 
		}
		else if(SeletedCharacter == null)
		{
			_normality = Normality.UN_SELETED;
		}
		else
		{
			_normality = Normality.NORMALITY;
		}


		message = string.Empty;

		if(_normality == Normality.NOT_LOGIN)
		{
			message = Localization.Get("login_after_use");
		}
		else if(_normality == Normality.UN_SELETED)
		{
			message = Localization.Get("set_character");
		}
		else if(_normality == Normality.BLOCK)
		{
			message = Localization.Get("ERR_CODE_IS_BLOCK_USER");
		}

		return _normality == Normality.NORMALITY;
	}

    /// <summary>
    /// Expects a selected character. The accesstoken value joins AccessToken, NPID and CyletixSN
    /// with commas, the same format the guild chat socket sends.
    /// </summary>
    public WWWForm GetSelectedCharatectParams()
    {
        WWWForm form = new WWWForm();
        var account = Account.Get;

        form.AddField("cid", SeletedCharacter.CIDSTR);

        form.AddField("accesstoken", string.Format("{0},{1},{2}", account.AccessToken, account.NPID, account.CyletixSN));
        form.AddField("servername", SeletedCharacter.ServerName);

        return form;
    }

    /// <summary>
    /// Carries the same three values as the form, as header pairs.
    /// </summary>
    public List<KeyValuePair<string, string>> GetSelectedCharatectHeader()
    {
        List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        var account = Account.Get;

        headers.Add(new KeyValuePair<string, string>("cid", SeletedCharacter.CIDSTR));

        headers.Add(new KeyValuePair<string, string>("accesstoken", string.Format("{0},{1},{2}", account.AccessToken, account.NPID, account.CyletixSN)));
        headers.Add(new KeyValuePair<string, string>("servername", SeletedCharacter.ServerName));

        return headers;
    }
}
