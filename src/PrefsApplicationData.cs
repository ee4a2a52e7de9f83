/// <summary>
/// Application 정보 및 필드 정보 관련 .
/// Ver 1.0
/// </summary>
public class PrefsApplicationData : CPrefs {	
	
	
		
	#region Application Version
	
	/// <summary>
	/// Stored resource version. IsFristRuntime treats any value not above zero as a first run, and
	/// InitUpdateInfo resets it to 0.
	/// </summary>
	private static readonly string RESOURCE_VERSION = "ResourcesVersion";
	
	private static readonly string META_DATA_VERSION = "UpdateInfo_MetaData_Version";

    public static bool SetResourcesVersion(int version)
    {
        if (UnityEngine.Debug.isDebugBuild)
        {
            UnityEngine.Debug.Log("SetResourcesVersion ->> " + version);
        }

        return PrefsApplicationData.setInt(RESOURCE_VERSION, version);
    }
    public static int GetResourcesVersion()
    {        
        return PrefsApplicationData.getInt(RESOURCE_VERSION);
    }
    /// <summary>
    /// True when GetResourcesVersion returns 0 or a negative value, so it becomes true again after
    /// InitUpdateInfo.
    /// </summary>
    public static bool IsFristRuntime()
    {
        return GetResourcesVersion() > 0 ? false : true;
    }

    public static bool SetUpdateMetaDataVersion(int version)
    {
        if (UnityEngine.Debug.isDebugBuild)
        {
            UnityEngine.Debug.Log("SetUpdateMetaDataVersion ->> " + version);
        }
        return PrefsApplicationData.setInt(META_DATA_VERSION, version);
    }
    public static int GetUpdateMetaDataVersion()
    {
        if (UnityEngine.Debug.isDebugBuild)
        {
            UnityEngine.Debug.Log("SetUpdateMetaDataVersion ->> " + getInt(META_DATA_VERSION));
        }
        return PrefsApplicationData.getInt(META_DATA_VERSION);
    }


    /// <summary>
    /// Resets both stored versions to 0. Afterwards IsFristRuntime reports true and
    /// GetUpdateMetaDataVersion returns 0.
    /// </summary>
    public static void InitUpdateInfo()
	{
		setInt(META_DATA_VERSION, 0);
        setInt(RESOURCE_VERSION, 0);
	}
	#endregion

	/// <summary>
	/// Read-then-clear: when the stored flag reads true, false is written back under the same key
	/// through setNotBool before true is returned.
	/// </summary>
	public static bool IsFirstRuntimeEnterToy()
	{
		bool bBool = PrefsApplicationData.getNotBool("FirstRuntimeEnterToy");
		if(bBool)
		{
			PrefsApplicationData.setNotBool("FirstRuntimeEnterToy", false);			
		}
		return bBool;
	}

	public static int GetLastEventIndex()
	{
		return PrefsApplicationData.getInt("LastEventIndex");
	}

	public static bool SetLastEventIndex(int idx)
	{
		return PrefsApplicationData.setInt("LastEventIndex", idx);
	}

	/// <summary>
	/// Each key gets its own entry; for example, key "A1" is stored under
	/// "TradeRegistrationDay_A1".
	/// </summary>
	public static string GetTradeRegistrationDay(string key)
	{
		return PrefsApplicationData.getString("TradeRegistrationDay_" + key);

	}

	public static bool SetTradeRegistrationDay(string key, string day)
	{
		return PrefsApplicationData.setString("TradeRegistrationDay_" + key, day);

	}
	/// <summary>
	/// Flags are stored through either the setNotBool/getNotBool pair or the setBool/getBool pair.
	/// Each getter below uses the same pair and key as its setter. Changing only one side would
	/// read a value written under the other convention.
	/// </summary>
	public static bool SetIsAutoGuildChat(bool auto)
	{
		return PrefsApplicationData.setNotBool("autoGuildChat", auto);
	}

	public static bool GetIsAutoGuildChat()
	{
		return PrefsApplicationData.getNotBool("autoGuildChat");
	}

	/// <summary>
	/// Shares the "guildchatPush" key with GetIsGuildChatPush, even though the method names differ.
	/// </summary>
	public static bool SetIsGuildChatAlram(bool alram)
	{
		return PrefsApplicationData.setNotBool("guildchatPush", alram);
	}

	public static bool GetIsGuildChatPush()
	{
		return PrefsApplicationData.getNotBool("guildchatPush");
	}

	public static bool SetIsWhisperAlram(bool alram)
	{
		return PrefsApplicationData.setNotBool("whisperAlram", alram);
	}

	public static bool GetIsWhisperAlram()
	{
		return PrefsApplicationData.getNotBool("whisperAlram");
	}

	public static bool SetIsWhisperOnlyFriend(bool only)
	{
		return PrefsApplicationData.setBool("whisperOnlyFriend", only);
	}

	public static bool GetIsWhisperOnlyFriend()
	{
		return PrefsApplicationData.getBool("whisperOnlyFriend");
	}

	public static bool SetIsQualityLow(bool low)
	{
		return PrefsApplicationData.setBool("qualityLow", low);
	}

	public static bool GetIsQualityLow()
	{
		return PrefsApplicationData.getBool("qualityLow");
	}

	public static bool SetIsLetterAlram(bool alram)
	{
		return PrefsApplicationData.setNotBool("letterAlram", alram);
	}

	public static bool GetIsLetterAlram()
	{
		return PrefsApplicationData.getNotBool("letterAlram");
	}

	public static bool SetIsTradeAlram(bool alram)
	{
		return PrefsApplicationData.setNotBool("tradeAlram", alram);
	}

	public static bool GetIsTradeAlram()
	{
		return PrefsApplicationData.getNotBool("tradeAlram");
	}

	public static bool SetIsFriendAlram(bool alram)
	{
		return PrefsApplicationData.setNotBool("friendAlram", alram);
	}

	public static bool GetIsFriendAlram()
	{
		return PrefsApplicationData.getNotBool("friendAlram");
	}

	public static bool SetIsAllAlram(bool alram)
	{
		return PrefsApplicationData.setNotBool("allAlram", alram);
	}

	public static bool GetIsAllAlram()
	{
		return PrefsApplicationData.getNotBool("allAlram");
	}


	public static bool SetIsEventAlram(bool alram)
	{
		return PrefsApplicationData.setNotBool("eventAlram", alram);
	}

	public static bool GetIsEventAlram()
	{
		return PrefsApplicationData.getNotBool("eventAlram");
	}


	public static bool SetIsTerms(bool terms)
	{
		return PrefsApplicationData.setBool("IsTerms", terms);
	}
	public static bool getIsTerms()
	{
		return PrefsApplicationData.getBool("IsTerms");
	}	

	public static bool SetIsEntryOnSound(bool on)
	{
		return PrefsApplicationData.setNotBool("IsEntryOnSound", on);
	}

	public static bool GetIsEntryOnSound()
	{
		return PrefsApplicationData.getNotBool("IsEntryOnSound");
	}


	/// <summary>
	/// In debug builds the friends string is also shown in a two-second Toast before it is stored.
	/// </summary>
	public static bool SetMyFriends(string friends)
	{
		if(UnityEngine.Debug.isDebugBuild)
			Toast.Show(2.0f, "친구저장" + friends);
		return PrefsApplicationData.setString("MyFriends", friends, true);
		
	}

	/// <summary>
	/// Both notification counters are reset to 0 together.
	/// </summary>
	public static void ClearPushCount()
	{
		PrefsApplicationData.setInt("NotifiCnt", 0);
		PrefsApplicationData.setInt("TalkNotifiCnt", 0);
	}

    /// <summary>
    /// Consumes the stored notification type: it is read and then overwritten with -1, so a second
    /// call returns -1 until a new type is stored.
    /// </summary>
    public static int GetNotifiGroup()
    {
        int type = PrefsApplicationData.getInt("NotifiType");
        PrefsApplicationData.setInt("NotifiType", -1);

        return type;
    }



    /// <summary>
    /// Reads NotifiType without clearing it, so call this before GetNotifiGroup. After
    /// GetNotifiGroup the type is -1, and this method returns an empty string.
    /// </summary>
    public static string GetNotifiToName()
    {
        int type = PrefsApplicationData.getInt("NotifiType");
        string to = string.Empty;
        // Type 0 reads the talk name and type 1 reads the plain name. Each branch clears the name
        // it read, and any other type returns string.Empty.
        if (type == 0)
        {
            to = PrefsApplicationData.getString("NotifiTalkToName");
            PrefsApplicationData.setString("NotifiTalkToName", string.Empty);
        }
        else if (type == 1)
        {
            to = PrefsApplicationData.getString("NotifiToName");
            PrefsApplicationData.setString("NotifiToName", string.Empty);
        }
            


        return to;

    }
}
