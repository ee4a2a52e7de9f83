/*
 * Shared base for every UI window: each instance registers itself in SceneManager under its UID
 * during Awake, which is what lets Get and CreateWindow find an existing window later. Fade and
 * move animations run on the window's parent or own transform and report visibility through
 * IsShowing and OnShowNotify/OnHideNotify messages, sent with false when an animation starts and,
 * for move animations, again with true when it ends. The static helpers build windows from prefabs
 * by UID and keep SceneDepthStack as the back-navigation stack, pushing only window types that can
 * be returned to.
 */
using UnityEngine;

/// <summary>
/// 각 UI와 Window의 공통된 사항을 추상화함.
/// </summary>
[ExecuteInEditMode]
[DisallowMultipleComponent]
public class CWindow : MonoBehaviour {
  /// <summary>
  /// Returns null when the SceneManager lookup yields nothing, for example before the window's
  /// Awake has registered it.
  /// </summary>
  public static CWindow Get(UIDS uid) {
    CWindows windows = SceneManager.Instance.GetWindowByUID(uid);
    if (windows != null) {
      return windows.Window;
    }

    return null;
  }

  public const float POP_UP_STRONG = 20.0f;
  public const float POP_DW_STRONG = 25.0f;

  /// <summary>
  /// Key under which Awake registers this window and by which Get, CreateWindow and the depth stack
  /// identify it.
  /// </summary>
  [SerializeField] private UIDS UID;
  [SerializeField] private UIPanel _panel;
  /// <summary>
  /// Optional targets; when set, the show and hide notifications call a method named OnShowNotify
  /// or OnHideNotify on their components with the finished flag.
  /// </summary>
  [SerializeField] private GameObject OnShowNotify;
  [SerializeField] private GameObject OnHideNotify;
  /// <summary>
  /// When true, Awake makes the panel fully transparent so the window can then be faded in with
  /// OnShowAnimateAlpha.
  /// </summary>
  [SerializeField] private bool IsStartVisible = true;
  [SerializeField] private float hideAlphaDuration = 0.5f;
  [SerializeField] private float showAlphaDuration = 0.5f;

  public bool IsShowing { get; set; }

  /// <summary>
  /// Return point for OnHideAnimateMove, captured when a move-in starts; before any move-in it is
  /// Vector3.one.
  /// </summary>
  private Vector3 _CurrentMoveForm = Vector3.one;

  void Awake() {
    // Overwrites any serialized panel with the UIPanel found on this object or its ancestors.
    _panel = gameObject.GetComponentInParent<UIPanel>();
    if (IsStartVisible) {
      _panel.alpha = 0.0f;
    }
    // Registration makes the window reachable through Get, and CreateWindow relies on it to find
    // and destroy an older instance with the same UID.
    SceneManager.Instance.Add(UID, this);
  }

  public UIDS GetUID() {
    return UID;
  }

  // 윈도우를 화면에서 Fade Out 시키는 Alpha 조정 메서드
  public void OnHideAnimateAlpha() {
    // The tween targets the parent object, the same root that HidedDestroy and CreateWindow
    // destroy. A fade-out only sends the start notification (false); nothing reports when the fade
    // ends.
    TweenAlpha.Begin(transform.parent.gameObject, hideAlphaDuration, 0.0f);
    HideNotify(false);
  }

  // 윈도우를 화면에서 Fade In 시키는 Alpha 조정 메서드
  public void OnShowAnimateAlpha(bool notifi = true) {
    TweenAlpha.Begin(transform.parent.gameObject, showAlphaDuration, 1.0f);
    // With notifi false, IsShowing is still set but no message goes to the OnShowNotify target.
    if(notifi) ShowNotify(false);
    else IsShowing = true;
  }

  void ShowNotify(bool finisedAnimation) {
    IsShowing = true;
    // SendMessage reaches each component on the target that has an OnShowNotify(bool) method, such
    // as CommunityPlace and UccPlace.
    if(OnShowNotify != null)
      OnShowNotify.SendMessage("OnShowNotify", finisedAnimation);
  }

  void HideNotify(bool finisedAnimation) {
    IsShowing = false;
    if(OnHideNotify != null)
      OnHideNotify.SendMessage("OnHideNotify", finisedAnimation);
  }

  // 윈도우를 해당 위치로 이동하여 보여줌
  public void OnShowAnimateMove(bool spring = true, Vector3 to = new Vector3(), float strong = 10.0f) {
    // A zero vector is the parameter's default and means the standard show position, so this call
    // can never move the window to exactly the local origin.
    if (to == new Vector3())
      to = Utils.VEC_SHOW_WINDOW;

    _CurrentMoveForm = transform.localPosition;

    // strong is the spring strength on the spring path but the tween duration on the TweenPosition
    // path, so a value of 10 gives a very different motion in each.
    if (spring) {
      SpringPosition.Begin(gameObject, to, strong).onFinished += () => ShowNotify(true);
    } else {
      // The callback is looked up by method name, so OnfinishedTweenPosiotn must stay public and
      // keep its exact spelling.
      TweenPosition.Begin(gameObject, strong, to).SetOnFinished(new EventDelegate(this, "OnfinishedTweenPosiotn"));
    }

    // Runs right away, before either animation finishes, so listeners get false at the start and
    // true again when the motion ends.
    ShowNotify(false);
  }

  public void OnfinishedTweenPosiotn() {
    ShowNotify(true);
  }

  // 윈도우를 해당 위치에서 숨김
  public void OnHideAnimateMove(bool spring = true, float strong = 10.0f, bool destroy = false) {
    // Only the spring path checks destroy; once the spring settles it sends the finished
    // notification and then removes the whole window root.
    if (spring) {
      SpringPosition.Begin(gameObject, _CurrentMoveForm, strong).onFinished += () => {
        HideNotify(true);
        if (destroy) {
          HidedDestroy();
        }
      };
    } else {
      // Like the show tween, the finished callback is found by its method name.
      TweenPosition.Begin(gameObject, strong, _CurrentMoveForm).SetOnFinished(new EventDelegate(this, "OnHidefinishedTweenPosiotn"));
    }
    // Sent immediately, so IsShowing turns false as soon as the hide starts, not when it ends.
    HideNotify(false);
  }

  public void HidedDestroy() {
    // Destroys the parent object at once, taking this component and any sibling components with
    // it.
    NGUITools.DestroyImmediate(transform.parent.gameObject);
  }

  public void OnHidefinishedTweenPosiotn() {
    HideNotify(true);
  }

  // 자신이 Menu Stack에서 가장 위에있는지 여부
  public static CWindow GetCurrentWindowEqualByUID(UIDS uid) {
    // Returns the top window only when its UID matches; an empty stack or a different top window
    // gives null, so callers can use the result as an is-on-top test.
    SceneDepthStack dephStack = SceneDepthStack.Instance;
    CWindows stack = dephStack.PeekDepth();

    if (stack != null) {
      if (stack.UID == uid) {
        return stack.Window;
      }
    }

    return null;
  }

  // 가장 상위 메뉴만 남겨놓고, Clear 실행 후 도착지점의 윈도우를 PushWindow 한다
  // 이렇게하지 않으면, 가장 첫 Window로 돌아가지 않는다. 일종의 회피코드.
  public void ClearForPushCurrent(CWindows windows) {
    SceneDepthStack.Instance.Clear();
    SceneDepthStack.Instance.PushDepth(windows);
  }

  public static CWindow CreateWindow(GameObject parent, UIDS uid) {
    SceneDepthStack dephStack = SceneDepthStack.Instance;
    bool isPush = true; // 해상 윈도우를 Stack에 넣어 이전 페이지로 돌아갈 수 있는지 여부.

    // Only one instance per UID is kept: a window already registered under this UID has its root
    // destroyed before the new prefab is added.
    CWindow window = CWindow.Get(uid);
    if (window != null) {
      NGUITools.DestroyImmediate(window.transform.parent.gameObject);
    }

    GameObject go = null;
    // Each case picks the prefab for its UID, and a few prefab names differ from the UID
    // (GuildUser uses GuildUsers, QuickDyeSearch uses QuickDyeColorSearch). Cases that set isPush
    // to false, such as Login, LetterReader or ItemInfo, are created but never pushed, so popping
    // the stack does not return to them.
    switch (uid) {
      case UIDS.Login:
        isPush = false;
        go = NGUITools.AddChild(parent, PrefabManager.Instance.GetPrefab(PrefabTypes.Login));
        break;
      case UIDS.StandByLetter:
        isPush = false;
        go = NGUITools.AddChild(parent, PrefabManager.Instance.GetPrefab(PrefabTypes.StandByLetter));
        break;
      case UIDS.NoticeNEvent:
        go = NGUITools.AddChild(parent, PrefabManager.Instance.GetPrefab(PrefabTypes.NoticeNEvent));
        break;
      case UIDS.FriendList:
        go = NGUITools.AddChild(parent, PrefabManager.Instance.GetPrefab(PrefabTypes.FriendList));
        break;
      case UIDS.Letter:
        go = NGUITools.AddChild(parent, PrefabManager.Instance.GetPrefab(PrefabTypes.Letter));
        break;
      case UIDS.Main:
        go = NGUITools.AddChild(parent, PrefabManager.Instance.GetPrefab(PrefabTypes.Main));
        break;
      case UIDS.LetterReader:
        isPush = false;
        go = NGUITools.AddChild(parent, PrefabManager.Instance.GetPrefab(PrefabTypes.LetterReader));
        break;
      case UIDS.SendGold:
        go = NGUITools.AddChild(parent, PrefabManager.Instance.GetPrefab(PrefabTypes.SendGold));
        break;
      case UIDS.InputGold:
        isPush = false;
        go = NGUITools.AddChild(parent, PrefabManager.Instance.GetPrefab(PrefabTypes.InputGold));
        break;
      case UIDS.MyInventory:
        go = NGUITools.AddChild(parent, PrefabManager.Instance.GetPrefab(PrefabTypes.MyInventory));
        break;
      case UIDS.ItemInfo:
        isPush = false;
        go = NGUITools.AddChild(parent, PrefabManager.Instance.GetPrefab(PrefabTypes.ItemInfo));
        break;
      case UIDS.SendGoldHistory:
        isPush = false;
        go = NGUITools.AddChild(parent, PrefabManager.Instance.GetPrefab(PrefabTypes.SendGoldHistory));
        break;
      case UIDS.Setting:
        go = NGUITools.AddChild(parent, PrefabManager.Instance.GetPrefab(PrefabTypes.Setting));
        break;
      case UIDS.TradePlace:
        go = NGUITools.AddChild(parent, PrefabManager.Instance.GetPrefab(PrefabTypes.TradePlace));
        break;
      case UIDS.UccPlace:
        go = NGUITools.AddChild(parent, PrefabManager.Instance.GetPrefab(PrefabTypes.UccPlace));
        break;
      case UIDS.CommunityPlace:
        go = NGUITools.AddChild(parent, PrefabManager.Instance.GetPrefab(PrefabTypes.CommunityPlace));
        break;
      case UIDS.TradePlaceBuy:
        go = NGUITools.AddChild(parent, PrefabManager.Instance.GetPrefab(PrefabTypes.TradePlaceBuy));
        break;
      case UIDS.NormalSearch:
        isPush = false;
        go = NGUITools.AddChild(parent, PrefabManager.Instance.GetPrefab(PrefabTypes.NormalSearch));
        break;
      case UIDS.TradeItemList:
        go = NGUITools.AddChild(parent, PrefabManager.Instance.GetPrefab(PrefabTypes.TradeItemList));
        break;
      case UIDS.MyTrade:
        go = NGUITools.AddChild(parent, PrefabManager.Instance.GetPrefab(PrefabTypes.MyTrade));
        break;
      case UIDS.SmartSearch:
        go = NGUITools.AddChild(parent, PrefabManager.Instance.GetPrefab(PrefabTypes.SmartSearch));
        break;
      case UIDS.SortType:
        isPush = false;
        go = NGUITools.AddChild(parent, PrefabManager.Instance.GetPrefab(PrefabTypes.SortType));
        break;
      case UIDS.SmartSearchResult:
        go = NGUITools.AddChild(parent, PrefabManager.Instance.GetPrefab(PrefabTypes.SmartSearchResult));
        break;
      case UIDS.TradeBoard:
        go = NGUITools.AddChild(parent, PrefabManager.Instance.GetPrefab(PrefabTypes.TradeBoard));
        break;
      case UIDS.Guild:
        go = NGUITools.AddChild(parent, PrefabManager.Instance.GetPrefab(PrefabTypes.Guild));
        break;
      case UIDS.AdvanceSearch:
        isPush = false;
        go = NGUITools.AddChild(parent, PrefabManager.Instance.GetPrefab(PrefabTypes.AdvanceSearch));
        break;
      case UIDS.GuildUser:
        isPush = false;
        go = NGUITools.AddChild(parent, PrefabManager.Instance.GetPrefab(PrefabTypes.GuildUsers));
        break;
      case UIDS.EventAlram:
        isPush = false;
        go = NGUITools.AddChild(parent, PrefabManager.Instance.GetPrefab(PrefabTypes.EventAlram));
        break;
      case UIDS.GuildPlace:
        go = NGUITools.AddChild(parent, PrefabManager.Instance.GetPrefab(PrefabTypes.GuildPlace));
        break;
      case UIDS.Talk:
        isPush = false;
        go = NGUITools.AddChild(parent, PrefabManager.Instance.GetPrefab(PrefabTypes.Talk));
        break;
      case UIDS.MegaPhone:
        go = NGUITools.AddChild(parent, PrefabManager.Instance.GetPrefab(PrefabTypes.MegaPhone));
        break;
      case UIDS.SearchHistory:
        go = NGUITools.AddChild(parent, PrefabManager.Instance.GetPrefab(PrefabTypes.SearchHistory));
        break;
      case UIDS.QuickDyeSearch:
        isPush = false;
        go = NGUITools.AddChild(parent, PrefabManager.Instance.GetPrefab(PrefabTypes.QuickDyeColorSearch));
        break;
    }

    // The component is searched from the new prefab root downward, and the methods above treat its
    // parent object as the window root.
    CWindow pCWindow = go.GetComponentInChildren<CWindow>();

    // The title is set for every created window, whether it is pushed or not.
    MainTitle.SetTitle(uid);

    if (isPush) {
      // The new entry pairs the UID with the fresh component, so later pops and peeks return this
      // instance.
      dephStack.PushDepth(new CWindows(uid, pCWindow));
    }

    return pCWindow;
  }

  public static void DestroyWindowByUID(UIDS uid) // 생성된 윈도우를 삭제
  {
    // Delegates to SceneManager's removal by UID; the depth stack is not touched here.
    SceneManager.Instance.RemoveByUID(uid);
  }

  public static void PushWindow(CWindows windws) // 윈도우 스택에 푸쉬를 한다.
  {
    SceneDepthStack.Instance.PushDepth(windws);
  }

  public static CWindows PopCurrentWindow() // 스택에서 한단계 추출
  {
    return SceneDepthStack.Instance.PopDepth();
  }

  public static CWindows PeekCurrentWindow() // 현재 스택에서 가장 상위 단계 추출
  {
    return SceneDepthStack.Instance.PeekDepth();
  }

  public static bool IsFirstWindow() {
    return SceneDepthStack.Instance.IsFirstStack();
  }

  void Start() {

  }
}
