/*
 * Shows one search-history entry, and on click reopens the normal search window with that entry's
 * text. It goes back a scene, reuses or creates the NormalSearch window under this object,
 * animates it in, and passes the stored SearchString to the NormalSearch component above it.
 */
using UnityEngine;

public class SearchHistoryListItem : MonoBehaviour
{
    [SerializeField]
    private UILabel _lbName = null;

    public SearchHistoryItem _CurrentItem { get; private set; }

    public void SetItem(SearchHistoryItem item)
    {
        _CurrentItem = item;

        // A null item is still stored, but the label keeps its earlier text.
        if (item != null)
        {
            _lbName.text = item.SearchString;
        }
    }

    public void OnClickItem()
    {
        MainTitle.BackScene();

        CWindow w = CWindow.Get(UIDS.NormalSearch);
        if (w == null)
        {
            w = CWindow.CreateWindow(gameObject, UIDS.NormalSearch);
        }
        // The window slides to y=-245 before the search text is set, so the text is set while the
        // window is already animating.
        w.OnShowAnimateMove(true, new Vector3(0, -245, 0), 10);

        w.GetComponentInParent<NormalSearch>().SetSearchHistroyName(_CurrentItem.SearchString);
    }
}
