// Replacement for the NGUI UI kit (draws nothing): buttons, toggles, inputs, popup lists and bars that keep state and fire their events; UIEventListener's delegate types.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
    public static UIButton current;
    public List<EventDelegate> onClick = new List<EventDelegate>();

    /// <summary>Enabled and its collider (if any) on; a disabled button ignores taps.</summary>
    public bool isEnabled
    {
        get
        {
            if (!enabled) return false;
            Collider c = GetComponent<Collider>();
            return c == null || c.enabled;
        }
        set
        {
            Collider c = GetComponent<Collider>();
            if (c != null) c.enabled = value;
            else enabled = value;
        }
    }

    void OnClick()
    {
        if (current != null || !isEnabled) return;
        current = this;
        try { EventDelegate.Execute(onClick, this); }
        finally { current = null; }
    }
}

public class UIToggle : MonoBehaviour
{
    public static UIToggle current;
    static readonly List<UIToggle> list = new List<UIToggle>();

    /// <summary>Toggles sharing a non-zero group are exclusive.</summary>
    public int group;
    public bool startsActive;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    bool mIsActive = true;
    bool mStarted;

    /// <summary>Before Start only the starting state is kept; Start then applies it and notifies.</summary>
    public bool value
    {
        get { return mStarted ? mIsActive : startsActive; }
        set
        {
            // Unlike NGUI, this stub has no optionCanBeNone. A started toggle in a non-zero group
            // ignores being set false, and it can only be switched off when another toggle of its
            // group turns on.
            if (!mStarted) startsActive = value;
            else if (group == 0 || value) Set(value);
        }
    }

    public static UIToggle GetActiveToggle(int group)
    {
        foreach (UIToggle t in list)
            if (t != null && t.group == group && t.value) return t;
        return null;
    }

    void OnEnable() { if (!list.Contains(this)) list.Add(this); }
    void OnDisable() { list.Remove(this); }

    void Start()
    {
        if (mStarted) return;
        mIsActive = !startsActive;
        mStarted = true;
        Set(startsActive);
    }

    void OnClick() { if (enabled) value = !value; }

    /// <summary>
    /// Only the state changes here. NGUI would also fade the toggle's activeSprite and play its
    /// activeAnimation, which this stub leaves out.
    /// </summary>
    public void Set(bool state)
    {
        if (!mStarted)
        {
            mIsActive = state;
            startsActive = state;
            return;
        }
        if (mIsActive == state) return;
        if (group != 0 && state)
            foreach (UIToggle t in list.ToArray())
                if (t != this && t != null && t.group == group) t.Set(false);
        mIsActive = state;
        // Changes made from inside a handler don't notify again.
        if (current != null) return;
        current = this;
        try { EventDelegate.Execute(onChange, this); }
        finally { current = null; }
    }
}

public class UIInput : MonoBehaviour
{
    public enum KeyboardType { Default = 0, NumberPad = 4, EmailAddress = 7 }
    public enum Validation { None, Integer }

    public UILabel label;
    public KeyboardType keyboardType;
    /// <summary>
    /// Here validation is only stored. NGUI filters typed characters by it, while this stub's value
    /// takes any string as given.
    /// </summary>
    public Validation validation;
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] string mValue = "";
    [SerializeField] string mDefaultText = "";

    /// <summary>The label shows the value, or the default text while the value is empty.</summary>
    public string value
    {
        get { return mValue; }
        set
        {
            value = value ?? "";
            if (mValue == value) return;
            mValue = value;
            UpdateLabel();
            EventDelegate.Execute(onChange, this);
        }
    }

    public string defaultText { get { return mDefaultText; } set { mDefaultText = value ?? ""; UpdateLabel(); } }

    void Start() { UpdateLabel(); }

    void UpdateLabel() { if (label != null) label.text = mValue.Length > 0 ? mValue : mDefaultText; }

    /// <summary>Empties the input.</summary>
    public void ClearText() { value = ""; }
}

public class UIPopupList : MonoBehaviour
{
    public List<string> items = new List<string>();
    public List<object> itemData = new List<object>();
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] string mSelectedItem;

    /// <summary>The selected item's text; a change notifies onChange.</summary>
    public string value
    {
        get { return mSelectedItem; }
        set
        {
            if (mSelectedItem == value) return;
            mSelectedItem = value;
            if (value != null) EventDelegate.Execute(onChange, this);
        }
    }

    /// <summary>The data added with the selected item.</summary>
    public object data
    {
        get
        {
            int i = items.IndexOf(mSelectedItem);
            return i >= 0 && i < itemData.Count ? itemData[i] : null;
        }
    }

    public void AddItem(string text) { AddItem(text, null); }

    public void AddItem(string text, object data)
    {
        items.Add(text);
        itemData.Add(data);
    }

    public void Clear()
    {
        items.Clear();
        itemData.Clear();
    }

    void Start() { if (string.IsNullOrEmpty(mSelectedItem) && items.Count > 0) value = items[0]; }
}

public class UIProgressBar : MonoBehaviour
{
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] float mValue = 1f;

    /// <summary>0..1; a change notifies onChange.</summary>
    public float value
    {
        get { return mValue; }
        set
        {
            float v = value < 0f ? 0f : value > 1f ? 1f : value;
            if (mValue == v) return;
            mValue = v;
            EventDelegate.Execute(onChange, this);
        }
    }
}

public class UISlider : UIProgressBar { }

/// <summary>
/// Only the delegate types are kept. NGUI's UIEventListener also holds a handler field for each
/// event and a static Get that attaches the listener to an object.
/// </summary>
public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);
    public delegate void FloatDelegate(GameObject go, float delta);
}
