namespace Heroes
{
    /// <summary>
    /// Bookmark operation, sent as the favourites "Type" field. The server counts the calls from 1:
    /// BookMarkList asks the list with Type 1, so add and remove follow it.
    /// </summary>
    public enum Favorites
    {
        ADD = 2,
        REMOVE = 3,
    }
}
