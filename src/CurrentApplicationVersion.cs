public static class CurrentApplicationVersion
{
    /// <summary>
    /// Static readonly, so it is fixed for the running build.
    /// </summary>
    public static readonly string version = "1.0.204";
}
