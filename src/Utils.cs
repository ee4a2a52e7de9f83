using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

/// <summary>
/// UI, date and platform helpers shared by the screens.
/// </summary>
public static class Utils
{
    /// <summary>
    /// Local position a window slides to when it is shown.
    /// </summary>
    public static Vector3 VEC_SHOW_WINDOW = Vector3.zero;

    // Set from Screen.height at start and from the native keyboard while a chat input is open.
    public static float ScreenHeight;
    public static float KeyBoardHeight;

    static readonly CultureInfo KOREAN = new CultureInfo("ko-KR");

    #region Colors
    /// <summary>
    /// "RRGGBB" or "RRGGBBAA", with or without a leading '#', e.g. "FF1E00".
    /// </summary>
    public static Color HexToColor(this string hex)
    {
        hex = hex.TrimStart('#');
        byte a = hex.Length >= 8 ? Convert.ToByte(hex.Substring(6, 2), 16) : (byte)255;
        return new Color32(Convert.ToByte(hex.Substring(0, 2), 16), Convert.ToByte(hex.Substring(2, 2), 16), Convert.ToByte(hex.Substring(4, 2), 16), a);
    }

    /// <summary>
    /// Channels from 0 to 255, e.g. (255, 30, 0).
    /// </summary>
    public static Color GetVecterToColor(int r, int g, int b)
    {
        return new Color(r / 255f, g / 255f, b / 255f);
    }
    #endregion

    #region Chat markup
    // The game's chat markup (MML) is XML-like. An item link is <item name="..." .../> or
    // <item ...>name</item>; other tags carry no text and are dropped.
    static readonly Regex MML_ITEM = new Regex(@"<item\b([^>]*?)(?:/>|>(.*?)</item\s*>)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    static readonly Regex MML_NAME = new Regex("\\bname\\s*=\\s*\"([^\"]*)\"", RegexOptions.IgnoreCase);
    static readonly Regex MML_TAG = new Regex("<[^>]*>");
    const string ITEM_COLOR_TAG = "[FF8C00]";

    /// <summary>
    /// Turns game markup into NGUI text: each item becomes "[name]" in the item colour, followed by
    /// colorTag (or "[-]") to go back to the text colour. Each item's name and its whole tag are
    /// added to itemTooltips when a list is given.
    /// </summary>
    public static string CheckHeroesMMLTag(string text, List<KeyValuePair<string, string>> itemTooltips = null, string colorTag = null)
    {
        if (string.IsNullOrEmpty(text))
            return text;

        string end = string.IsNullOrEmpty(colorTag) ? "[-]" : colorTag;
        string ret = MML_ITEM.Replace(text, m =>
        {
            Match n = MML_NAME.Match(m.Groups[1].Value);
            string name = n.Success ? n.Groups[1].Value : MML_TAG.Replace(m.Groups[2].Value, string.Empty);
            if (itemTooltips != null)
                itemTooltips.Add(new KeyValuePair<string, string>(WebUtility.HtmlDecode(name), m.Value));
            return string.Format("{0}[{1}]{2}", ITEM_COLOR_TAG, name, end);
        });
        return WebUtility.HtmlDecode(MML_TAG.Replace(ret, string.Empty));
    }

    /// <summary>
    /// True when the text holds only emoji (shown with the emoticon font).
    /// </summary>
    public static bool IsEmoticon(string text)
    {
        if (string.IsNullOrEmpty(text) || text.Trim().Length == 0)
            return false;

        foreach (char c in text)
        {
            if (char.IsWhiteSpace(c) || char.IsSurrogate(c))
                continue;
            UnicodeCategory cat = char.GetUnicodeCategory(c);
            if (cat != UnicodeCategory.OtherSymbol && cat != UnicodeCategory.NonSpacingMark && cat != UnicodeCategory.Format)
                return false;
        }
        return true;
    }
    #endregion

    #region Dates
    /// <summary>
    /// "오후 3:05". The time is shown as given, without converting it to local time.
    /// </summary>
    public static string GetAmPm(DateTime date)
    {
        return date.ToString("tt h:mm", KOREAN);
    }

    public static string GetAmPmDate(DateTime date)
    {
        return date.ToString("yyyy.MM.dd tt h:mm", KOREAN);
    }

    public static string GetStrDayOfWeek(DateTime date)
    {
        return KOREAN.DateTimeFormat.GetDayName(date.DayOfWeek);
    }

    /// <summary>
    /// The close date arrives as DateTime ticks.
    /// </summary>
    public static string GetCloseDateFormat(long closeDate)
    {
        return new DateTime(closeDate).ToString("yyyy.MM.dd HH:mm");
    }
    #endregion

    #region Device
    /// <summary>
    /// Battery level from 0 to 100; 100 where the device can't tell.
    /// </summary>
    public static float GetBatteryLevel()
    {
#if !UNITY_EDITOR && UNITY_ANDROID
        try
        {
            AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
            return activity.CallStatic<float>("GetBatteryLevel");
        }
        catch { }
#elif UNITY_IPHONE && !UNITY_EDITOR
        return AndroidNativeManager._GetBatteryLevel();
#endif
        return 100f;
    }

    /// <summary>
    /// The platform's key in the S3 update metadata and in the User-Agent client code: "IOS" on
    /// iPhone, "AOS" elsewhere.
    /// </summary>
    public static string GetPlatformToString(RuntimePlatform platform)
    {
        return platform == RuntimePlatform.IPhonePlayer ? "IOS" : "AOS";
    }

    /// <summary>
    /// Store page for a forced update.
    /// </summary>
    public static string GetPlatformToApplicationSite(RuntimePlatform platform)
    {
        return platform == RuntimePlatform.IPhonePlayer ? Context.Instance.IOSStore : Context.Instance.AndroidStore;
    }

    /// <summary>
    /// The file under the app's writable folder. An absolute path is returned as it is.
    /// </summary>
    public static string PathForDocumentsFile(string filename)
    {
        return Path.Combine(Application.persistentDataPath, filename);
    }

    /// <summary>
    /// Where the downloaded asset bundles are kept (absolute).
    /// </summary>
    public static string GetAssetBundleDirectory()
    {
        return Path.Combine(Application.persistentDataPath, Context.ASSETBUNDLE_DIRECTORY_HEADER);
    }
    #endregion

    #region Game
    /// <summary>
    /// Level bar sprite number: one per 10 levels, from 1 (levels 1-10).
    /// </summary>
    public static int GetLevelToKey(int level)
    {
        return (Math.Max(level, 1) - 1) / 10 + 1;
    }

    /// <summary>
    /// Class ids start at 0 and sprite numbers at 1, e.g. class 0 is "00_menu_character_1".
    /// </summary>
    public static string GetCharacterClassToSpriteName(int cls)
    {
        return string.Format("{0}{1}", "00_menu_character_", cls + 1);
    }
    #endregion
}
