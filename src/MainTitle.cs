using UnityEngine;
using System.Collections;

/// <summary>
/// Title bar of the main screen and owner of the back key: back goes one window down the window
/// stack, and at the first window a second press within 2 seconds quits. A popup that handles the
/// back key itself steals it with SetStealGobackEvent(true) while it is shown.
/// </summary>
public class MainTitle : MonoBehaviour
{
    public static KeyCode BACK_KEY = KeyCode.Escape;

    private static MainTitle _instance;
    private static bool _IsStealGoback;

    [SerializeField] private UILabel _lbTitle;

    private bool _bIsBackSpace;

    void Awake()
    {
        _instance = this;
        // A new title bar starts owning the back key.
        _IsStealGoback = false;
    }

    public static void SetStealGobackEvent(bool steal)
    {
        _IsStealGoback = steal;
    }

    public static bool IsStealGobackEvent()
    {
        return _IsStealGoback;
    }

    /// <summary>
    /// The caption is the window's localized name, keyed by the UID's name, e.g. "Setting".
    /// </summary>
    public static void SetTitle(UIDS uid)
    {
        SetTitleName(Localization.Get(uid.ToString()));
    }

    public static void SetTitleName(string title)
    {
        if (_instance)
            _instance._lbTitle.text = title;
    }

    /// <summary>
    /// Closes the top window of the stack and shows the one under it. Home goes through the side
    /// menu so its toggle follows. The first window is never closed.
    /// </summary>
    public static void BackScene()
    {
        if (CWindow.PeekCurrentWindow() == null || CWindow.IsFirstWindow())
            return;

        CWindows current = CWindow.PopCurrentWindow();
        if (current.Window != null)
            current.Window.OnHideAnimateMove(true, 10f);

        CWindows prev = CWindow.PeekCurrentWindow();
        CWindow side = CWindow.Get(UIDS.SideMenu);
        if (prev.UID == UIDS.Main && side != null)
        {
            side.transform.parent.GetComponent<SideMenu>().GoHome();
            return;
        }

        if (prev.Window != null && !prev.Window.IsShowing)
        {
            if (prev.UID == UIDS.Main) prev.Window.OnShowAnimateAlpha(true);
            else prev.Window.OnShowAnimateMove(true);
        }
        SetTitle(prev.UID);
    }

    void Update()
    {
        if (!_IsStealGoback && !CAlret.Current && !LoadingToast.IsShowing && Input.GetKeyUp(BACK_KEY))
        {
            if (!CWindow.IsFirstWindow())
            {
                BackScene();
            }
            else if (!_bIsBackSpace)
            {
                Toast.Show(2f, Localization.Get("exit_application"));
                _bIsBackSpace = true;
                StartCoroutine(OnDoubleBackSpaceTimerCheck());
            }
            else
            {
                Application.Quit();
            }
        }
    }

    private IEnumerator OnDoubleBackSpaceTimerCheck()
    {
        yield return new WaitForSeconds(2f);
        _bIsBackSpace = false;
    }
}
