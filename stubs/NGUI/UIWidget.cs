// Replacement for the NGUI UI kit (draws nothing): widgets and panels that only keep their state.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    public Pivot pivot = Pivot.Center;
    public int depth;

    public Color color { get { return mColor; } set { mColor = value; } }
    public override float alpha { get { return mColor.a; } set { mColor.a = value; } }
    public int width { get { return mWidth; } set { mWidth = value; } }
    public int height { get { return mHeight; } set { mHeight = value; } }

    public virtual void MakePixelPerfect() { }
    public virtual void MarkAsChanged() { }
}

public class UILabel : UIWidget
{
    [SerializeField] string mText = "";
    public Color effectColor = Color.white;
    public int fontSize = 20;
    public UIFont bitmapFont { get; set; }

    public string text { get { return mText; } set { mText = value ?? ""; } }

    /// <summary>Sizes the label to its text (an estimate: half the font size a character).</summary>
    public void AssumeNaturalSize()
    {
        string[] lines = mText.Split('\n');
        int longest = 0;
        foreach (string l in lines) if (l.Length > longest) longest = l.Length;
        width = longest * fontSize / 2;
        height = lines.Length * fontSize;
    }
}

public class UISprite : UIWidget
{
    public UIAtlas atlas { get; set; }
    public string spriteName;
}

public class UITexture : UIWidget
{
    public Texture mainTexture;
}

public class UIPanel : UIRect
{
    [SerializeField] float mAlpha = 1f;
    public int depth;
    public Vector4 baseClipRegion;
    public Vector2 clipOffset;

    public override float alpha { get { return mAlpha; } set { mAlpha = value; } }
}

/// <summary>Blank placeholder (missing art).</summary>
public class UIAtlas : MonoBehaviour { }

/// <summary>Blank placeholder (missing art).</summary>
public class UIFont : MonoBehaviour { }

/// <summary>Sets its label's text from Localization by key (the label's own text when no key is given).</summary>
public class UILocalize : MonoBehaviour
{
    public string key;

    void Start()
    {
        UILabel label = GetComponent<UILabel>();
        if (label == null) return;
        if (string.IsNullOrEmpty(key)) key = label.text;
        if (!string.IsNullOrEmpty(key)) label.text = Localization.Get(key);
    }
}

public static class NGUIDebug
{
    public static void Log(params object[] objs) { Debug.Log(string.Join(", ", objs)); }
}
