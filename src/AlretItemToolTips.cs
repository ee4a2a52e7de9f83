/*
 * Builds a tooltip alert from a prefab and fills its table with one ToolTipsItem per key/value
 * pair. SetItemToolTips first records FromName and ParentID. It then gives each item the pair's
 * key as ItemName, its value as MMLTag and a reference back to this alert. Unlike the other alerts
 * here, creating it does not set CAlret.Current.
 */
using System.Collections.Generic;
using UnityEngine;

public class AlretItemToolTips : CAlret
{
    [SerializeField]
    private GameObject _itemToolTips;

    public static AlretItemToolTips CreateToolTipsAlret()
    {
        GameObject go = PrefabManager.Instance.GetPrefab(PrefabTypes.Alret_ItemToolTips);
        return NGUITools.AddChild(SceneManager.Instance._UIContainer, go).GetComponent<AlretItemToolTips>();
    }

    public string FromName
    {
        get;
        private set;
    }

    public UIDS ParentID
    {
        get;
        private set;
    }

    public AlretItemToolTips SetItemToolTips(List<KeyValuePair<string, string>> tooltips, string fromname, UIDS parentID)
    {
        GameObject prefabTooltipItem = PrefabManager.Instance.GetPrefab(PrefabTypes.ToolTipItem);
        UITable parent = _itemToolTips.transform.GetChild(0).GetComponent<UITable>();

        FromName = fromname;
        ParentID = parentID;
        foreach(var tooltip in tooltips)
        {
            ToolTipsItem item = NGUITools.AddChild(parent.gameObject, prefabTooltipItem).GetComponent<ToolTipsItem>();
            item.ItemName = tooltip.Key;
            item.MMLTag = tooltip.Value;
            item.Alret = this;
        }
        parent.Reposition();
        return this;
    }
}
