/*
 * Base for paged, infinitely scrolling lists with pull-to-refresh. A subclass implements DoInit
 * and DoGetAPIData, and SetListData takes each page of items, appends them to _container, feeds
 * the grid and computes the item index at which the next page is requested. Momentum scrolling
 * past that index starts one fetch per page. Dragging the list down past its first-page position
 * moves and spins the refresh indicator, then after one second clears everything and reloads page
 * 1. Init or AsyncInit must run first, because they hook the scroll events and record the
 * indicator's resting position.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// 무한 스크롤 리스트 추상화 클래스
/// </summary>
public abstract class DefaultList : MonoBehaviour {
  [SerializeField] private UIInfiniteGrid _List;
  /// <summary>
  /// Grid index at which the next page is fetched; zero or less means nothing has loaded yet and
  /// paging stays off.
  /// </summary>
  protected int _nNextUpdateIndex;
  protected UIScrollView _Scroll;
  protected float _nStartScrollY;
  protected Vector3 _StartScrollPosion;
  [SerializeField] private GameObject goReflash;
  private Vector3 _ReflashStartPostion;
  private bool _IsDrag;
  private bool _isRefresh;

  protected abstract void DoInit();
  protected abstract IEnumerator DoGetAPIData(int page = 1, bool isReflash = false);
  [SerializeField] protected int _LimitLineIndex = 10;
  [SerializeField] protected int _LimitListCount = 20;
  protected int _nCurrentPage = 1;

  /// <summary>
  /// Pages already requested through scrolling, so repeated momentum events do not fetch the same
  /// page twice.
  /// </summary>
  protected ArrayList _didResponsePageIndex = new ArrayList();
  [SerializeField] protected float fScrollDownMoment = -150.0f;
  public bool isReflash = true;

  /// <summary>
  /// Distance below the first-page scroll position that a drag must pass before the refresh
  /// indicator reacts.
  /// </summary>
  public int SCROLL_REVISION = 30;

  public void Init() {
    _ReflashStartPostion = goReflash.transform.localPosition;
    DoSetScroll();
    DoInit();
  }

  protected List<object> _container = new List<object>();

  public IEnumerator AsyncInit(GameObject reflash = null) {
    if(reflash != null)
      goReflash = reflash;

    _ReflashStartPostion = goReflash.transform.localPosition;
    DoSetScroll();

    _nNextUpdateIndex = 0;
    _nCurrentPage = 1;
    // Resets paging so the next fetch starts at page 1 with an empty list.
    _didResponsePageIndex.Clear();
    _container.Clear();
    _List.index = 0;
    yield return StartCoroutine(DoGetAPIData());
  }

  void DoSetScroll() {

    _Scroll = gameObject.GetComponent<UIScrollView>();
    // Removed first, so a second init does not subscribe the handlers twice.
    _Scroll.onMomentumMove -= OnListMomentumMove;
    _Scroll.onDragStarted -= OnDragStart;
    _Scroll.onDragFinished -= OnDragStop;
    _Scroll.onMomentumMove += OnListMomentumMove;
    _Scroll.onDragStarted += OnDragStart;
    _Scroll.onDragFinished += OnDragStop;
  }

  public void Init(GameObject reflash) {
    goReflash = reflash;
    _ReflashStartPostion = goReflash.transform.localPosition;
    DoSetScroll();
    DoInit();
  }



  protected IEnumerator Clear(bool isReflash = false) {
    _nNextUpdateIndex = 0;
    _nCurrentPage = 1;
    _didResponsePageIndex.Clear();
    // Unlike AsyncInit, this also empties the grid's items before reloading.
    _List.itemClear();
    _container.Clear();

    if(isReflash) {
      yield return StartCoroutine(DoGetAPIData(1, isReflash));
    } else {
      yield return StartCoroutine(DoGetAPIData());
    }
    // The refresh counts as finished only after the reload coroutine completes, so a drag in the
    // meantime cannot start a second one.
    _isRefresh = false;

    InitReflash();
  }
    
  void InitReflash() {
    goReflash.transform.localPosition = _ReflashStartPostion;
    goReflash.GetComponentInChildren<TweenRotation>().enabled = false;
  }
   
  void OnDragStart() {
    _IsDrag = true;
  }

  void OnDragStop() {
    _IsDrag = false;

    // A drag released before a refresh triggers snaps the indicator back; during a refresh it
    // stays in place until Clear resets it.
    if(!_isRefresh) InitReflash();
  }

  public void Update() {
    if (_IsDrag == true && isReflash == true) {
      Vector3 pos = _Scroll.transform.localPosition;
      if(pos.y < _StartScrollPosion.y - SCROLL_REVISION && _isRefresh == false) { // 맨 위에서 더 아래로 드래그 했을 시
        // Each frame the indicator moves down by 8% of the drag distance; a pull of 50 units past
        // the start moves it 4 units. Once it drops below the threshold it spins, _isRefresh
        // blocks repeats, and the reload begins after one second.
        float distance = Vector3.Distance(pos, _StartScrollPosion);
        if(goReflash.transform.localPosition.y > _StartScrollPosion.y - SCROLL_REVISION) {
          goReflash.transform.localPosition = new Vector3(0, goReflash.transform.localPosition.y - distance * 0.08f);
        } else {
          goReflash.GetComponentInChildren<TweenRotation>().PlayForward();
          _isRefresh = true;
          StartCoroutine(DelayRefalsh());
        }

      }
    }
  }

  private void OnListMomentumMove() {
    if(_nNextUpdateIndex <= 0) {
      return;
    }

    // With the defaults of 20 and 10, page 1 sets the threshold to 10, so page 2 is fetched once
    // the first visible index reaches 10; after page 2 the threshold is 30.
    int index = _List.checkFirstIndex();
    if(index >= _nNextUpdateIndex) {
      if(!_didResponsePageIndex.Contains(_nCurrentPage)) {
        _didResponsePageIndex.Add(_nCurrentPage);
        StartCoroutine(DoGetAPIData(_nCurrentPage));
      }  
    }
  }

  IEnumerator DelayRefalsh() {
    yield return new WaitForSeconds(1.0f);
    StartCoroutine(Clear(true));
  }

  protected void SetListData(List<object> datas) {
    bool isFirstPage = _nCurrentPage == 1;

    // Page 1 replaces the contents and later pages append, and the grid is told which of the two
    // cases applies.
    if(isFirstPage) _container.Clear();
    _container.AddRange(datas);

    _List.setData(_container, isFirstPage);

    int limit = _LimitListCount * _nCurrentPage;
    _nNextUpdateIndex = limit - _LimitLineIndex;

    _nCurrentPage++;

    // The scroll position after the first page becomes the reference point for pull-to-refresh.
    if(isFirstPage) _StartScrollPosion = _Scroll.transform.localPosition;
  }


  public void ResetData() {
    // Feeds the current items back in and restores the index, so the list redraws in place.
    int i = _List.index;
    _List.setData(_container, false);
    _List.setIndex(i);
  }

  public void GotoIndex(int index) {
    _List.setIndex(index);
  }

  public void ChangeData() {

  }
}
