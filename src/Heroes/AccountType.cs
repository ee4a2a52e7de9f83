namespace Heroes
{
    /// <summary>
    /// Sign-in provider for MSDKGateWay.Login: None is the SDK's own login, Cyletix the Cyletix
    /// account, NaverChanneling the Naver channel.
    /// </summary>
    public enum AccountType
    {
        None,
        Cyletix,
        NaverChanneling,
    }
}
