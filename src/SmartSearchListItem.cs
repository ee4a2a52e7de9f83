/*
 * Shows one autocomplete suggestion, and on click opens the sort-type window for that item. The
 * window is reused if it exists; otherwise it is created under the SmartSearch window's parent.
 * The item is handed to the SortType component on the window's parent before the window slides in.
 */
using UnityEngine;

public class SmartSearchListItem : MonoBehaviour
{
    [SerializeField]
    private UILabel _lbName = null;

    [SerializeField]
    private UILabel _lbLv = null;

    public ItemAutoComplete _CurrentItem { get; private set; }

    public void SetItem(ItemAutoComplete item)
    {
        _CurrentItem = item;

        if (item != null)
        {
            _lbName.text = item.ItemName;
            // The level comes before the suffix, so a required level of 30 shows as "30Lv.".
            _lbLv.text = string.Format("{0}Lv.", item.RequiredLevel);
        }
    }

    public void OnClickItem()
    {        
        CWindow w = CWindow.Get(UIDS.SortType);
        if (w == null)
        {
            w = CWindow.CreateWindow(CWindow.Get(UIDS.SmartSearch).transform.parent.gameObject, UIDS.SortType);
        }

        // The item is set before the show animation starts.
        w.transform.parent.GetComponent<SortType>().SetAutoCompleteItem(_CurrentItem);
        w.OnShowAnimateMove(true, new Vector3(0, -245, 0), 10);
    }
}
