namespace MSDK
{
    /// <summary>
    /// Kind of result the gateway hands over; only the sign-in SDK (Toy) so far.
    /// </summary>
    public enum MSDKTypes
    {
        Toy,
    }
}
