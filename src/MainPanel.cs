/*
 * Finds the MainMenu on its parent in Awake and, on a show notification whose animation has not
 * finished, starts that menu's Reflash coroutine on this panel.
 */
using UnityEngine;

public class MainPanel : MonoBehaviour
{
    private MainMenu _CurrentMMenu;

    private void Awake()
    {
        _CurrentMMenu = transform.parent.GetComponent<MainMenu>();
    }

    public void OnShowNotify(bool animationFinised)
    {
        if (animationFinised)
            return;
        StartCoroutine(_CurrentMMenu.Reflash());
    }

    public void OnHideNotify(bool animationFinised)
    {
    }
}
