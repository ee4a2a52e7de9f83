using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Scroll grid under DefaultList: one row from the item template per data item, stacked
/// _ItemHeight apart, each filled through BaseListItem.OnSetItemData(index, data). Rows are kept
/// and refilled when new data comes.
/// </summary>
public class UIInfiniteGrid : MonoBehaviour {
  [SerializeField] private GameObject _itemTemplate;
  [SerializeField] private float _ItemHeight = 100f;
  private List<BaseListItem> _Items = new List<BaseListItem>();
  private UIScrollView _Scroll;
  private Vector3 _StartPosition;
  private Vector2 _StartClip;

  void Awake() {
    _Scroll = GetComponentInParent<UIScrollView>();
    _StartPosition = _Scroll.transform.localPosition;
    _StartClip = _Scroll.panel.clipOffset;
    _Scroll.onDragStarted += OnDragList;
    _Scroll.onStoppedMoving += OnStoppedList;
  }

  /// <summary>
  /// The first visible row, from how far the scroll view has moved up since the start.
  /// </summary>
  public int index {
    get { return checkFirstIndex(); }
    set { setIndex(value); }
  }

  public int checkFirstIndex() {
    int i = Mathf.FloorToInt((_Scroll.transform.localPosition.y - _StartPosition.y) / _ItemHeight);
    return Mathf.Clamp(i, 0, Mathf.Max(_Items.Count - 1, 0));
  }

  /// <summary>
  /// Scrolls so that row i is the first visible one.
  /// </summary>
  public void setIndex(int i) {
    float y = Mathf.Clamp(i, 0, Mathf.Max(_Items.Count - 1, 0)) * _ItemHeight;
    _Scroll.transform.localPosition = new Vector3(_StartPosition.x, _StartPosition.y + y, _StartPosition.z);
    _Scroll.panel.clipOffset = new Vector2(_StartClip.x, _StartClip.y - y);
  }

  /// <summary>
  /// Shows all, reusing the rows already made; the first page starts at the top.
  /// </summary>
  public void setData(List<object> all, bool isFirstPage) {
    while (_Items.Count > all.Count) {
      NGUITools.Destroy(_Items[_Items.Count - 1].gameObject);
      _Items.RemoveAt(_Items.Count - 1);
    }
    while (_Items.Count < all.Count) {
      GameObject go = NGUITools.AddChild(gameObject, _itemTemplate);
      go.name = _Items.Count.ToString("0000");
      go.transform.localPosition = new Vector3(0f, -_Items.Count * _ItemHeight);
      go.SetActive(true);
      BaseListItem item = go.GetComponent<BaseListItem>();
      item.SetItemStateChagedListener(OnItemStateChanged);
      _Items.Add(item);
    }
    for (int i = 0; i < all.Count; i++) {
      _Items[i].OnSetItemData(i, all[i]);
    }
    if (isFirstPage) setIndex(0);
  }

  public void itemClear() {
    foreach (BaseListItem item in _Items) {
      NGUITools.Destroy(item.gameObject);
    }
    _Items.Clear();
    setIndex(0);
  }

  /// <summary>
  /// A row that opened itself closes the others.
  /// </summary>
  void OnItemStateChanged(GameObject go) {
    foreach (BaseListItem item in _Items) {
      if (item.gameObject != go) item.OnDrageList();
    }
  }

  void OnDragList() {
    foreach (BaseListItem item in _Items) item.OnDrageList();
  }

  void OnStoppedList() {
    foreach (BaseListItem item in _Items) item.OnStopedList();
  }
}
