/// <summary>
/// Pairs a UIDS key with a CWindow; SceneManager keeps a list of these.
/// </summary>
public class CWindows
{
    public CWindows(UIDS uid, CWindow win)
    {
        this.UID = uid;
        this.Window = win;
    }

    public UIDS UID
    {
        get;
        set;
    }

    public CWindow Window
    {
        get;
        set;
    }
}
