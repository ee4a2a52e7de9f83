using UnityEngine;
using System;
using System.Runtime.InteropServices;

public class AndroidNativeManager : MonoBehaviour
{
    readonly static string PACKGE_NAME = "com.example.game.mobile.MobileNativeActivity";

    private static AndroidNativeManager _instance;
    public static AndroidNativeManager Instance
    {
        get
        {
            if (!_instance)
            {
                _instance = FindObjectOfType(typeof(AndroidNativeManager)) as AndroidNativeManager;

                if (!_instance)
                {
                    _instance = new GameObject() { name = "AndroidNativeManager" }.AddComponent(typeof(AndroidNativeManager)) as AndroidNativeManager;
                    DontDestroyOnLoad(_instance);
                }
            }
            return _instance;
        }
    }

    [DllImport("__Internal")]
    public static extern float _GetBatteryLevel();

    [DllImport("__Internal")]
    public static extern void _OpenFaceBook();

    [DllImport("__Internal")]
    public static extern void _OpenTwitter();

    [DllImport("__Internal")]
    public static extern bool _GetNetworkState();

    [DllImport("__Internal")]
    public static extern void UnityKeboard_SetActiveOptions(bool trick,bool shortHeight);

    [DllImport("__Internal")]
    public static extern void UnityKeyboard_SetDone(bool done);

    [DllImport("__Internal")]
    public static extern float UnityKeyboard_GetHeight();

    public bool GetNetWorkState()
    {
#if !UNITY_EDITOR && UNITY_ANDROID
        try
        {
            AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
            return activity.CallStatic<bool>("GetNetworkState");
        }
        catch { }
#elif UNITY_IPHONE && !UNITY_EDITOR
        return _GetNetworkState();
#endif
        return true;
    }

    public void OpenFaceBook()
    {
#if !UNITY_EDITOR && UNITY_ANDROID
        AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
        activity.CallStatic("OpenFaceBook");
#elif UNITY_IPHONE && !UNITY_EDITOR
        _OpenFaceBook();
#endif
    }

    public void OpenTwitter()
    {
#if !UNITY_EDITOR && UNITY_ANDROID
        AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
        activity.CallStatic("OpenTwitter");
#elif UNITY_IPHONE && !UNITY_EDITOR
        _OpenTwitter();
#endif
    }

    public void OpenYouTube()
    {

    }

    public void NetworkChckeing(string conn)
    {
        if (conn.CompareTo("true") == 0)
        {
            if (Debug.isDebugBuild)
            {
                Toast.Show(1.5f, "Network true");
            }
            CWindow window = CWindow.Get(UIDS.Guild);
            if (GuildChatManager.Instance.IsNull() && PrefsApplicationData.GetIsAutoGuildChat() || GuildChatManager.Instance.IsNull() && window != null)
            {
                GameCharacter character = CharacterManager.Instance.SeletedCharacter;
                GuildChatManager.Instance.InitSocket(character);
            }

            if (TalkChatManager.Instance.IsNullOrClose())
            {
                TalkChatManager.Instance.InitSocket();
            }
        }
        else
        {
            TalkChatManager.Instance.FullyCloseSocket();
            GuildChatManager.Instance.FullyCloseSocket();
            CWindow window = CWindow.Get(UIDS.Guild);
            if(window != null)
            {
                GuildChatManager.Instance.NetworkUnconnection();
            }
        }
    }

    public void SetActiveForTrick(bool trick,bool shortHeight)
    {
        UnityKeboard_SetActiveOptions(trick, shortHeight);
    }

    public void SetKeyboardDone(bool done)
    {
        UnityKeyboard_SetDone(done);
    }

    public float GetKeyboardHeight()
    {
        return UnityKeyboard_GetHeight();
    }

    public float GetBatteryLevel()
    {
#if UNITY_IPHONE
        return _GetBatteryLevel();
#endif
        return 0.0f;
    }
}
