/*
 * Shows one daily mission row: Set writes the title with its goal count and the reward count, then
 * starts the reward icon download, and a click toasts the reward item's name.
 */
using UnityEngine;
using System.Collections;

public class DailyMissionListItem : MonoBehaviour {

    [SerializeField]
    private UILabel _lbtitle;
    [SerializeField]
    private UILabel _lbcount;
    [SerializeField]
    private UITexture _itemTexture;

    DailyMission _currentItem;

	public void Set(DailyMission ms)
    {
        _lbtitle.text = string.Format("{0} [{1}회]", ms.Title, ms.GoalCount);
        // The icon path is a query on the icon service keyed by reward item class with all three
        // colors at 0, e.g. class 5 gives ItemIcon.cshtml?icon=5&color1=0&color2=0&color3=0.
        string itemname = string.Format("{0}{1}{2}", "ItemIcon.cshtml?icon=", ms.RewardItemClass, "&color1=0&color2=0&color3=0");
        StartCoroutine(StartItemIconTextureDownload(itemname));
        _lbcount.text = string.Format("X {0}", ms.Count.ToString());
        Debug.Log(itemname);
        _currentItem = ms;
    }

    public IEnumerator StartItemIconTextureDownload(string itemname)
    {
        IconContainer con = IconContainer.Instance;
        string strUrl = Context.Instance.URL_ICON_DIR + itemname;
        Debug.Log(strUrl);
        yield return con.StartCoroutine(con.StartItemIconTextureDownload(strUrl, _itemTexture));
    }
    public void OnClickItem()
    {
        Toast.Show(1f, _currentItem.RewardItemName);
    }
}
