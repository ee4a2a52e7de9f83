public class Account
{
    public Account(string token, string npid, string nxsn, string accountName)
    {
        AccessToken = token;
        NPID = npid;
        CyletixSN = nxsn;
        AccountName = accountName;
    }

    public string AccessToken { get; set; }
    public string NPID { get; set; }
    public string CyletixSN { get; set; }
    public string AccountName { get; set; }

    /// <summary>
    /// The login flag is set before the account is stored.
    /// </summary>
    public static void Save(Account account)
    {
        SetIsLogin(true);
        PrefsUserData.SetLoginData(account);
    }

    public static Account Get
    {
        get
        {
            return PrefsUserData.GetLoginData();
        }
    }

    public static void Clear()
    {
        SetIsLogin(false);
        // Clear overwrites stored data with four empty strings rather than deleting it.
        PrefsUserData.SetLoginData(new Account(string.Empty,string.Empty,string.Empty,string.Empty));
    }

    public static bool IsLogin()
    {
        return PrefsUserData.IsLogin();
    }

    public static void SetIsLogin(bool login)
    {
        PrefsUserData.SetIsLogin(login);
    }

}
