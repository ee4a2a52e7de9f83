// Replacement for the NGUI UI kit (draws nothing): tweens and springs that move their values over frame time and report the end.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    /// <summary>
    /// NGUI also has a Loop style. This stub offers only Once and PingPong.
    /// </summary>
    public enum Style { Once, PingPong }

    public Style style = Style.Once;
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    float mFactor;
    float mDirection = 1f;

    /// <summary>Applies the value at factor f (0 = from, 1 = to).</summary>
    protected abstract void OnUpdate(float f);

    void Update()
    {
        // Progress is linear in Time.deltaTime, with no delay or animation curve. So it follows
        // the time scale and stops while paused, whereas NGUI's tweens ignore the time scale by
        // default.
        mFactor += (duration > 0f ? Time.deltaTime / duration : 1f) * mDirection;
        if (style == Style.PingPong && (mFactor > 1f || mFactor < 0f))
        {
            mFactor = mFactor > 1f ? 2f - mFactor : -mFactor;
            mDirection = -mDirection;
        }
        if (style == Style.Once && (mFactor >= 1f || mFactor <= 0f))
        {
            mFactor = Mathf.Clamp01(mFactor);
            OnUpdate(mFactor);
            enabled = false;
            EventDelegate.Execute(onFinished, this);
            return;
        }
        OnUpdate(mFactor);
    }

    public void PlayForward()
    {
        mDirection = 1f;
        if (mFactor >= 1f) mFactor = 0f;
        enabled = true;
    }

    public void ResetToBeginning()
    {
        mFactor = mDirection < 0f ? 1f : 0f;
        OnUpdate(mFactor);
    }

    public void SetOnFinished(EventDelegate del) { EventDelegate.Set(onFinished, del); }
    public void RemoveOnFinished(EventDelegate del) { onFinished.Remove(del); }

    /// <summary>The tween of type T on go (added if missing), restarted from its current value.</summary>
    protected static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T t = go.GetComponent<T>();
        if (t == null) t = go.AddComponent<T>();
        t.duration = duration;
        t.mFactor = 0f;
        t.mDirection = 1f;
        t.style = Style.Once;
        t.enabled = true;
        return t;
    }
}

public class TweenAlpha : UITweener
{
    public float from = 1f, to = 1f;
    UIRect mRect;
    float mAlpha = 1f;

    public float value
    {
        get
        {
            if (mRect == null) mRect = GetComponent<UIRect>() ?? GetComponentInChildren<UIRect>();
            return mRect != null ? mRect.alpha : mAlpha;
        }
        set
        {
            if (mRect == null) mRect = GetComponent<UIRect>() ?? GetComponentInChildren<UIRect>();
            if (mRect != null) mRect.alpha = value;
            mAlpha = value;
        }
    }

    protected override void OnUpdate(float f) { value = Mathf.Lerp(from, to, f); }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha t = Begin<TweenAlpha>(go, duration);
        t.from = t.value;
        t.to = alpha;
        return t;
    }
}

public class TweenColor : UITweener
{
    public Color from = Color.white, to = Color.white;

    public Color value
    {
        get { UIWidget w = GetComponent<UIWidget>(); return w != null ? w.color : to; }
        set { UIWidget w = GetComponent<UIWidget>(); if (w != null) w.color = value; }
    }

    protected override void OnUpdate(float f) { value = Color.Lerp(from, to, f); }

    public static TweenColor Begin(GameObject go, float duration, Color color)
    {
        TweenColor t = Begin<TweenColor>(go, duration);
        t.from = t.value;
        t.to = color;
        return t;
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from, to;

    protected override void OnUpdate(float f) { transform.localPosition = Vector3.Lerp(from, to, f); }

    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
    {
        TweenPosition t = Begin<TweenPosition>(go, duration);
        t.from = go.transform.localPosition;
        t.to = pos;
        return t;
    }
}

public class TweenRotation : UITweener
{
    /// <summary>
    /// Here these are quaternions. NGUI's TweenRotation keeps from and to as Euler angles.
    /// </summary>
    public Quaternion from = Quaternion.identity, to = Quaternion.identity;

    protected override void OnUpdate(float f) { transform.localRotation = f >= 1f ? to : Quaternion.Slerp(from, to, f); }

    public static TweenRotation Begin(GameObject go, float duration, Quaternion rot)
    {
        TweenRotation t = Begin<TweenRotation>(go, duration);
        t.from = go.transform.localRotation;
        t.to = rot;
        return t;
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one, to = Vector3.one;

    protected override void OnUpdate(float f) { transform.localScale = Vector3.Lerp(from, to, f); }

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        TweenScale t = Begin<TweenScale>(go, duration);
        t.from = go.transform.localScale;
        t.to = scale;
        return t;
    }
}

/// <summary>Springs its object's local position to target; onFinished when it arrives.</summary>
public abstract class UISpring : MonoBehaviour
{
    public delegate void OnFinished();

    public Vector3 target = Vector3.zero;
    public float strength = 10f;
    public OnFinished onFinished;

    /// <summary>Moves the object from p to next.</summary>
    protected virtual void Move(Vector3 p, Vector3 next) { transform.localPosition = next; }

    void Update()
    {
        Vector3 p = transform.localPosition;
        Vector3 next = Vector3.Lerp(p, target, 1f - Mathf.Exp(-strength * Time.deltaTime));
        bool done = Vector3.Distance(next, target) < 0.05f;
        Move(p, done ? target : next);
        if (!done) return;
        enabled = false;
        if (onFinished != null) onFinished();
    }

    protected static T Begin<T>(GameObject go, Vector3 pos, float strength) where T : UISpring
    {
        T sp = go.GetComponent<T>();
        if (sp == null) sp = go.AddComponent<T>();
        sp.target = pos;
        sp.strength = strength;
        sp.onFinished = null;
        sp.enabled = true;
        return sp;
    }
}

public class SpringPosition : UISpring
{
    public static SpringPosition Begin(GameObject go, Vector3 pos, float strength) { return Begin<SpringPosition>(go, pos, strength); }
}

/// <summary>Springs a panel's local position to target, shifting its clip offset the other way.</summary>
public class SpringPanel : UISpring
{
    protected override void Move(Vector3 p, Vector3 next)
    {
        base.Move(p, next);
        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null) panel.clipOffset = panel.clipOffset - (Vector2)(next - p);
    }

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength) { return Begin<SpringPanel>(go, pos, strength); }
}
