// Replacement for the NGUI UI kit (draws nothing): scroll views and layout containers that keep order and position state.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public delegate void OnDragNotification();

    public OnDragNotification onDragStarted;
    public OnDragNotification onDragFinished;
    public OnDragNotification onMomentumMove;
    public OnDragNotification onStoppedMoving;

    UIPanel mPanel;
    Vector3 mStartPos;
    Vector2 mStartClip;
    bool mPressed;
    bool mDragStarted;
    bool mShouldMove;
    Vector3 mMomentum;

    public UIPanel panel
    {
        get
        {
            if (mPanel == null) mPanel = GetComponent<UIPanel>();
            if (mPanel == null) mPanel = gameObject.AddComponent<UIPanel>();
            return mPanel;
        }
    }

    void Awake()
    {
        mStartPos = transform.localPosition;
        mStartClip = panel.clipOffset;
    }

    /// <summary>Back to the position it started at.</summary>
    public void ResetPosition()
    {
        SpringPanel sp = GetComponent<SpringPanel>();
        if (sp != null) sp.enabled = false;
        transform.localPosition = mStartPos;
        panel.clipOffset = mStartClip;
    }

    /// <summary>A touch on an object inside goes down or up (as its UIDragScrollView passes it on); up after a drag notifies onDragFinished.</summary>
    public void Press(bool pressed)
    {
        mPressed = pressed;
        if (pressed)
        {
            mMomentum = Vector3.zero;
            mDragStarted = false;
            SpringPanel sp = GetComponent<SpringPanel>();
            if (sp != null) sp.enabled = false;
        }
        else if (mDragStarted && onDragFinished != null) onDragFinished();
    }

    /// <summary>The touch moves by delta and the view with it; the first move notifies onDragStarted.</summary>
    public void Drag(Vector2 delta)
    {
        if (!mDragStarted)
        {
            mDragStarted = true;
            mShouldMove = true;
            if (onDragStarted != null) onDragStarted();
        }
        mMomentum = mMomentum * 0.5f + (Vector3)delta;
        MoveRelative(delta);
    }

    void MoveRelative(Vector3 offset)
    {
        transform.localPosition += offset;
        panel.clipOffset = panel.clipOffset - (Vector2)offset;
    }

    /// <summary>Let go, the view glides on, notifying onMomentumMove each frame, then onStoppedMoving once it (and its spring) rests.</summary>
    void LateUpdate()
    {
        if (mPressed || !mShouldMove) return;
        if (mMomentum.magnitude > 1f)
        {
            Vector3 step = mMomentum * (1f - Mathf.Exp(-9f * Time.deltaTime));
            mMomentum -= step;
            MoveRelative(step);
            if (onMomentumMove != null) onMomentumMove();
            return;
        }
        mMomentum = Vector3.zero;
        SpringPanel sp = GetComponent<SpringPanel>();
        if (sp != null && sp.enabled) return;
        mShouldMove = false;
        if (onStoppedMoving != null) onStoppedMoving();
    }
}

public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView { get; set; }
}

public class UITable : MonoBehaviour
{
    public delegate void OnReposition();
    public enum Sorting { None, Alphabetic, Custom }

    public Sorting sorting = Sorting.None;
    public bool hideInactive = true;
    public OnReposition onReposition;
    public Comparison<Transform> onCustomSort;

    /// <summary>The (active) children in table order: onCustomSort when set, else by name when Alphabetic, else as they are.</summary>
    public List<Transform> GetChildList()
    {
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform t = transform.GetChild(i);
            if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
        }
        Comparison<Transform> cmp = onCustomSort;
        if (cmp == null && sorting == Sorting.Alphabetic) cmp = (a, b) => string.CompareOrdinal(a.name, b.name);
        return cmp == null ? list : list.OrderBy(t => t, Comparer<Transform>.Create(cmp)).ToList();
    }

    /// <summary>Puts the children in table order (their sibling order) and notifies onReposition.</summary>
    public void Reposition()
    {
        List<Transform> list = GetChildList();
        for (int i = 0; i < list.Count; i++) list[i].SetSiblingIndex(i);
        if (onReposition != null) onReposition();
    }

    void Start() { Reposition(); }
}

public class UICenterOnChild : MonoBehaviour
{
    public float springStrength = 8f;
    GameObject mCenteredObject;

    public GameObject centeredObject { get { return mCenteredObject; } }

    void Start() { Recenter(); }

    /// <summary>Picks the child nearest the panel's view centre and springs the scroll view to it.</summary>
    public void Recenter()
    {
        UIScrollView sv = GetComponentInParent<UIScrollView>();
        Vector3 offset = Track();
        if (sv != null && mCenteredObject != null && offset != Vector3.zero)
        {
            Vector3 p = sv.transform.localPosition;
            SpringPanel.Begin(sv.gameObject, new Vector3(p.x - offset.x, p.y - offset.y, p.z), springStrength);
        }
    }

    /// <summary>Sets centeredObject to the child nearest the view centre; returns its offset from it.</summary>
    internal Vector3 Track()
    {
        UIPanel panel = GetComponentInParent<UIPanel>();
        Vector2 centre = panel != null ? new Vector2(panel.baseClipRegion.x + panel.clipOffset.x, panel.baseClipRegion.y + panel.clipOffset.y) : Vector2.zero;
        float best = float.MaxValue;
        Vector3 offset = Vector3.zero;
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform c = transform.GetChild(i);
            if (!c.gameObject.activeSelf) continue;
            float x = 0f, y = 0f;
            for (Transform t = c; t != null && (panel == null || t != panel.transform); t = t.parent)
            {
                x += t.localPosition.x;
                y += t.localPosition.y;
            }
            float d = (x - centre.x) * (x - centre.x) + (y - centre.y) * (y - centre.y);
            if (d < best)
            {
                best = d;
                mCenteredObject = c.gameObject;
                offset = new Vector3(x - centre.x, y - centre.y, 0f);
            }
        }
        return offset;
    }
}

/// <summary>When its panel scrolls, re-initialises its children (onInitializeItem) for the new position.</summary>
public class UIWrapContent : MonoBehaviour
{
    public delegate void OnInitializeItem(GameObject go, int wrapIndex, int realIndex);

    public OnInitializeItem onInitializeItem;
    Vector2 mLastClip;

    void LateUpdate()
    {
        UIPanel panel = GetComponentInParent<UIPanel>();
        if (panel == null || (panel.clipOffset.x == mLastClip.x && panel.clipOffset.y == mLastClip.y)) return;
        mLastClip = panel.clipOffset;
        UICenterOnChild center = GetComponent<UICenterOnChild>();
        if (center != null) center.Track();
        if (onInitializeItem == null) return;
        for (int i = 0; i < transform.childCount; i++) onInitializeItem(transform.GetChild(i).gameObject, i, i);
    }
}
