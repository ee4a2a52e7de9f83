/*
 * Reads and writes per-user values through CPrefs: the selected character, the login account
 * fields, the saved account name and a JSON list of recent searches. The four Account fields are
 * stored under separate keys, which GetLoginData reads back in the constructor's argument order.
 * The "AccessToken" key is shared with Get/SetAccessToken. The recent-search list is a JSON object
 * whose "Letes" array holds ItemName, ItemClass and IconUrl entries, appended with duplicates
 * skipped.
 */
using System.Collections.Generic;

/// <summary>
/// 사용자별 정보 
/// Ver 1.0
/// </summary>
public class PrefsUserData : CPrefs
{

    public static string GetSelectedCharacterCID()
    {
        return PrefsUserData.getString("SelectedCharacterCID");
    }
    public static bool SetSelectedCharacterCID(string cid)
    {
        return PrefsUserData.setString("SelectedCharacterCID", cid);
    }
	public static string GetAccessToken()
    {
        return PrefsUserData.getString("AccessToken");
    }
    public static bool SetAccessToken(string token)
    {
        return PrefsUserData.setString("AccessToken", token);
    }	

	public static bool IsSaveAccountName()
	{
		return PrefsUserData.getNotBool("IsSaveAccountName");
	}

	public static bool IsSetSaveAccountName(bool isSave)
	{
		return PrefsUserData.setNotBool("IsSaveAccountName", isSave);
	}

	public static string GetSaveAccountName()
	{
		return PrefsUserData.getString("SaveAccountName");
	}
	public static bool SetSaveAccountName(string account)
	{
		return PrefsUserData.setString("SaveAccountName", account);
	}

	public static bool SetIsLogin(bool islogin) 
	{
		return PrefsUserData.setBool("IsLogin", islogin);
	}
	
	public static bool IsLogin()
	{
		return PrefsUserData.getBool("IsLogin");
	}

	public static bool SetLoginData(Account account)
	{
		// Each setString result overwrites bSet, so the returned value reflects only the
		// AccountName write.
		bool bSet = PrefsUserData.setString("AccessToken", account.AccessToken);
		bSet = PrefsUserData.setString("NPID", account.NPID);
		bSet = PrefsUserData.setString("CyletixSN", account.CyletixSN);
		bSet = PrefsUserData.setString("AccountName", account.AccountName);
		return bSet;
	}

	public static Account GetLoginData()
	{
		Account account = new Account(
			PrefsUserData.getString("AccessToken"),
			PrefsUserData.getString("NPID"),
			PrefsUserData.getString("CyletixSN"),
			PrefsUserData.getString("AccountName")
		);
		return account;
	}


	public static List<Itemcontainer> GetLateSearchList()
	{
		// Returns null, not an empty list, when nothing is stored.
		string json = PrefsUserData.getString("LeteSearchList");
		if(!string.IsNullOrEmpty(json))
		{
			List<Itemcontainer> conList = new List<Itemcontainer>();
			var jcon = SimpleJSON.JSONNode.Parse(json);
			foreach(var lete in jcon["Letes"].Childs)
			{
				conList.Add(new Itemcontainer(lete["ItemClass"].Value,lete["ItemName"].Value, lete["IconUrl"].Value));
			}
			return conList;
		}
		return null;
	}

	public static void AddLateSearchList(Itemcontainer container)
	{
		var jlete = new SimpleJSON.JSONClass();
		jlete.Add("ItemName", container.OriginalItemName);
		jlete.Add("ItemClass", container.ItemClass);
		jlete.Add("IconUrl", container.ItemIconUrlOrigin);
		
		string json = PrefsUserData.getString("LeteSearchList");

		if(!string.IsNullOrEmpty(json))
		{	
			SimpleJSON.JSONNode jcon = SimpleJSON.JSONNode.Parse(json);
			SimpleJSON.JSONArray jarray = jcon["Letes"].AsArray;
			foreach (SimpleJSON.JSONNode jnode in jarray)
			{
				string itemName = jnode["ItemName"].Value;
				// An existing entry with the same ItemName ends the add with nothing written.
				if(!string.IsNullOrEmpty(itemName) && (itemName.CompareTo(container.OriginalItemName) == 0))
					return;
			}

			// Once the count exceeds the limit, the new entry is appended and the oldest at index
			// 0 is removed, so the size stays the same. With a limit of 10, an 11-entry list gains
			// one entry, drops one and remains at 11.
			if(jarray.Count > Context.Instance.LateTradeHistoryMaxCnt)
			{
				jarray.Add(jlete);
				jarray.Remove(0);
			}
			else
				jarray.Add(jlete);

			jcon["Letes"] = jarray;
			PrefsUserData.setString("LeteSearchList", jcon.ToString());
		}
		else
		{
			var jconNew = new SimpleJSON.JSONClass();
			var jarray = new SimpleJSON.JSONArray();
			jarray.Add(jlete);
			jconNew.Add("Letes", jarray);
			PrefsUserData.setString("LeteSearchList", jconNew.ToString());
		}
		

	}
    
}
