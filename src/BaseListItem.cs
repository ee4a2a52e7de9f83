/*
 * Base for list rows: subclasses override the drag and stop hooks and OnSetItemData, and call the
 * base version so nItemIndex records the row's index.
 */
using UnityEngine;

public class BaseListItem : MonoBehaviour
{
    protected UIEventListener.VoidDelegate _EventListener;
    /// <summary>
    /// Stays -1 until OnSetItemData assigns an index.
    /// </summary>
    public int nItemIndex = -1;

    public virtual void SetItemStateChagedListener(UIEventListener.VoidDelegate del)
    {
        _EventListener = del;
    }

    public virtual void OnStopedList()
    {

    }

    public virtual void OnDrageList()
    {

    }

    public virtual void OnSetItemData(int index, object obj)
    {
        nItemIndex = index;
    }
}
