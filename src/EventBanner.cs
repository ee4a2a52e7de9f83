/*
 * Builds the main-screen event banner carousel from the cached event list: one banner item and one
 * indicator dot for each event. When no list is cached, the default banner is shown instead.
 * Banners are named by their index, and OnInitializeItem parses that name from the centered banner
 * to highlight the matching dot. The left and right buttons on each banner spring the scroll panel
 * sideways by 755 units.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;



public class EventBanner : MonoBehaviour {
  /// <summary>
  /// Index 0 is the sprite for unselected dots and index 1 is the sprite for the highlighted dot.
  /// </summary>
  private static readonly string[] SPIRTE_NAME = new string[] { "01_main_banner_ic2", "01_main_banner_ic1"};
  [SerializeField] private GameObject _Offset;
  [SerializeField] private UITable _DotOffset;
  [SerializeField] private UIAtlas _DotAtlas;
  [SerializeField] private UISprite _spDefalultBanner;

  private int count;
  private bool IsMove;

  private List<UISprite> _sprites = new List<UISprite>();

  public IEnumerator OnStart() {
    List<SEvent> sEvents = DataStructs.Get<List<SEvent>>(BestHTTP.RequestTag.EVENT);
    if(sEvents != null) {
      NGUITools.DestroyChildren(_Offset.transform);

      int i = 0;
      count = sEvents.Count;

      if (Debug.isDebugBuild) {
        Debug.Log("EventBanner Count : " + sEvents.Count);
      }

      foreach (SEvent sEvent in sEvents) {
        GameObject go = NGUITools.AddChild(_Offset, PrefabManager.Instance.GetPrefab(PrefabTypes.BannerItem));
        // Two-digit name; the third banner, for example, becomes "02", which OnInitializeItem
        // parses back to index 2.
        go.name = (i++).ToString("00");

        BannerItem bannerItem = go.GetComponent<BannerItem>();

        UISprite sprite = NGUITools.AddSprite(_DotOffset.gameObject, _DotAtlas, SPIRTE_NAME[0], 10);
        sprite.MakePixelPerfect();
        sprite.name = go.name;
        _sprites.Add(sprite);

        bannerItem.SetData(sEvent, new EventDelegate(this, "OnClickLeft"), new EventDelegate(this, "OnClickRight"));
      }
      _spDefalultBanner.gameObject.SetActive(false);
      _Offset.GetComponent<UIWrapContent>().enabled = true;

    } else {
      _spDefalultBanner.gameObject.SetActive(true);
    }


    // Fix BUG
    yield return null;
    // After waiting one frame, the first dot is highlighted when any banner exists.
    if (_sprites.Count > 0) {
      _sprites[0].spriteName = SPIRTE_NAME[1];
      _sprites[0].MakePixelPerfect();
    }

    _DotOffset.Reposition();
    // Hooked after the banners exist, so each later wrap update re-syncs the dots to the centered
    // banner.
    _Offset.GetComponent<UIWrapContent>().onInitializeItem = new UIWrapContent.OnInitializeItem(OnInitializeItem);

  }

  public void OnClickRight() {
    // Moves the panel 755 units left with spring strength 8; OnClickLeft is the mirror image.
    SpringPanel.Begin(_Offset.transform.parent.gameObject, new Vector3(_Offset.transform.parent.localPosition.x - 755.0f, _Offset.transform.parent.localPosition.y), 8.0f);
  }

  public void OnClickLeft() {
    SpringPanel.Begin(_Offset.transform.parent.gameObject, new Vector3(_Offset.transform.parent.localPosition.x + 755.0f, _Offset.transform.parent.localPosition.y), 8.0f);
  }

  public void OnInitializeItem(GameObject go, int wrapIndex, int realIndex) {
    // The centered banner's name gives the dot index; every dot is reset, then only that one is
    // highlighted.
    string name = _Offset.GetComponent<UICenterOnChild>().centeredObject.name;
    int index = int.Parse(name);

    foreach (UISprite sprite in _sprites) {
      sprite.spriteName = SPIRTE_NAME[0];
      sprite.MakePixelPerfect();
    } 

    _sprites[index].spriteName = SPIRTE_NAME[1];
    _sprites[index].MakePixelPerfect();

  }
}
