/*
 * LobbyManager turns a horizontally scrolling menu panel into pages of a fixed width, with a row
 * of page indicator buttons. OnStart builds the indicators, waits one frame, and springs to
 * defaultIndex. Momentum scrolling, prev and next, and GoMenu all move through MovePanel, which
 * keeps index and the highlighted indicator in step. The panel's start position is captured once
 * in InitPager, and every page offset is measured from it.
 */
using UnityEngine;
using System.Collections;

public class LobbyManager : MonoBehaviour {
    public Transform panelMenu;
    public GameObject pager;
    public GameObject buttonPrefab;

    protected Vector3 panelPos;
    protected int index;
    protected int menu;
    protected IPageChildren[] pageButtons;
    public int groupTotal = 1;
    public float width = 420f;
    public float strength = 8f;
    public int defaultIndex = 3; 
    protected int pageTotal = 10;
    protected float pbWidth = 20;
    protected int clickedMenu = -1;

    public virtual IEnumerator OnStart() {
        InitPager();
        yield return null;
        InitMenu();
    }

    public virtual void InitPager() {
        UIScrollView scrollView = panelMenu.GetComponent<UIScrollView>();
        scrollView.onMomentumMove += OnMomentumMove;
        scrollView.onStoppedMoving += OnStoppedMoving;
        panelPos = panelMenu.localPosition;
        pageButtons = new IPageChildren[pageTotal];
        for (int i = 0; i < pageTotal; i++) {
            GameObject go = NGUITools.AddChild(pager, buttonPrefab);
            go.name += i;
            Transform tr = go.transform;
            // Centres the indicators on the pager. With 10 pages and a width of 20, x runs from
            // -90 for i=0 to 90 for i=9.
            tr.localPosition = new Vector3((i - pageTotal / 2f + 0.5f) * pbWidth, 0, 0);
            IPageChildren pb = go.GetComponent<IPageChildren>();
            pb.SetTarget(gameObject);
            pageButtons[i] = pb;
        }
    }

    protected void SetPageButtons(int idx) {
        for (int i = 0; i < pageTotal; i++) {
            IPageChildren pb = pageButtons[i];
            if (i == idx) {
                pb.SetOn();
            } else {
                pb.SetOff();
            }
        }
    }

    protected void SetPage(IPageChildren pb) {
        int i = System.Array.IndexOf(pageButtons, pb);
        MovePanel(i);
    }

    protected void DoMovingScale(bool move) {
        for (int i = 0; i < pageTotal; i++) {
            IPageChildren pb = pageButtons[i];
            if (move) {
                pb.SetScale(new Vector3(0.9f, 0.9f));
            } else {
                pb.SetScale(Vector3.one);
            }
        }
    }

    /// <summary>
    /// Picks the page nearest the panel's current offset. The offset is clamped to 0 through
    /// (pageTotal-1)*width, which is 3780 with the defaults. An x of -650 gives 650/420 ≈ 1.55,
    /// which rounds to page 2. It moves only when the page changes.
    /// </summary>
    protected virtual void OnMomentumMove() {
        
        float offset = Mathf.Clamp(Mathf.Abs(panelMenu.localPosition.x), 0f, (pageTotal - 1) * width); 
        int idx = Mathf.RoundToInt(offset / width);
         
        if (index != idx) {
            MovePanel(idx);
        }
        index = idx;
    }

    /// <summary>
    /// The settled page is loaded only if GoMenu had chosen that same page.
    /// </summary>
    protected virtual void OnStoppedMoving() {
        Vector3 pos = panelPos - panelMenu.localPosition;
        int nIndex = Mathf.Abs(Mathf.RoundToInt(pos.x / width)); 

        if (clickedMenu == nIndex) {
            LoadMenu(nIndex);
        }
    }

    protected void SpringMovePanel(int idx, float delta) {
        // Page idx sits idx*width to the left of the start position, so page 2 is 840 units left
        // of it. The pager is recentred when the spring ends.
        Vector3 pos = panelPos - new Vector3(idx * width, 0, 0);
        SpringPanel.Begin(panelMenu.gameObject, pos, delta).onFinished = delegate {
            pager.GetComponent<UICenterOnChild>().Recenter();
        };
    }
    
    /// <summary>
    /// Uses a fixed spring strength of 50, while MovePanel uses the configurable strength, which
    /// defaults to 8.
    /// </summary>
    protected void NormalMovePanel(int idx) {
        SpringMovePanel(idx, 50f);
        index = idx;
        SetPageButtons(idx);
    }
    
    protected void MovePanel(int idx) {
        SpringMovePanel(idx, strength);
        index = idx;
        SetPageButtons(idx);
    }

    public void MovePrev() {
        int idx = Mathf.Clamp(index - 1, 0, pageTotal - 1);
        MovePanel(idx);
    }

    public void MoveNext() {
        int idx = Mathf.Clamp(index + 1, 0, pageTotal - 1);
        MovePanel(idx);
    }

    protected void InitMenu() {
        NormalMovePanel(defaultIndex);
    }

    protected void SetMenu(int val) {
        index = val;
    }

    protected void OnApplicationQuit() {
        SetMenu(index);
    }
    
    /// <summary>
    /// Menu numbers are grouped by integer division, so with groupTotal 3, menu 7 goes to page 2. A
    /// groupTotal of zero throws DivideByZeroException.
    /// </summary>
    protected void GoMenu(int no) {
        int idx = no / groupTotal;
        menu = no; 
        clickedMenu = idx;
        SetMenu(idx);
        MovePanel(idx);
    }

    protected void LoadMenu(int idx) {
    }

    private IEnumerator DelayAction(float dTime, System.Action callback) {
        yield return new WaitForSeconds(dTime);
        callback();
    }
}
