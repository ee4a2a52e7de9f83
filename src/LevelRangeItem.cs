/*
 * Keeps a `LevelRange` and shows its `Title` on the toggle's child label.
 */
using UnityEngine;

public class LevelRangeItem: MonoBehaviour
{
    [SerializeField]
    UIToggle _tgRange;

    public LevelRange _CurrentItem;

    public void SetItem(LevelRange item)
    {
        _CurrentItem = item;
        _tgRange.GetComponentInChildren<UILabel>().text = item.Title;
    }
}
