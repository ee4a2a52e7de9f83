/*
 * Scene-wide singleton that sets frame rate and quality on start and finds the StaticUI object
 * used as the parent for alerts. It also keeps a registry of windows by UIDS. Instance returns the
 * existing component, or creates one on a new object kept across scene loads. Add creates the list
 * on first use, so the lookup and remove methods need at least one Add before them.
 */
using System.Collections.Generic;
using UnityEngine;

using MSDK;
using BestHTTP;

public class SceneManager : MonoBehaviour {

    private static SceneManager _instance;

    public GameObject _UIContainer;
    
    private List<CWindows> _windows; 


    public static SceneManager Instance
    {
        get
        {
            if (!_instance)
            {
                _instance = FindObjectOfType(typeof(SceneManager)) as SceneManager;

                if (!_instance)
                {
                    var obj = new GameObject { name = "SceneManager" };

                    _instance = obj.AddComponent(typeof(SceneManager)) as SceneManager;
                    DontDestroyOnLoad(_instance);
                }
            }
            return _instance;
        }
    }

    void Awake()
    {
        UnityEngine.CrashLog.CrashReporting.Init("YOUR_CRASH_REPORTING_APP_ID", CurrentApplicationVersion.version, string.Empty);
        _UIContainer = GameObject.Find("StaticUI");
        if (PrefsApplicationData.GetIsQualityLow())
        {
            Application.targetFrameRate = 30;
            // A vSyncCount of 0 lets targetFrameRate take effect. Low quality runs at 30 fps with
            // quality level 0; otherwise it runs at 45 fps with level 2.
            QualitySettings.vSyncCount = 0;
            QualitySettings.SetQualityLevel(0);
        }
        else
        {
            Application.targetFrameRate = 45;
            QualitySettings.vSyncCount = 0;
            QualitySettings.SetQualityLevel(2);
        }
        Utils.ScreenHeight = Screen.height;
    }

    /// <summary>
    /// 현재 씬의 윈도우ui를 저장합니다.
    /// </summary>
    public void Add(UIDS uid, CWindow win)
    {
        if (_windows == null)
        {
            _windows = new List<CWindows>();
        }
        // Add replaces the window of a UID already present, so each UID appears at most once.
        CWindows cw = GetWindowByUID(uid);
        if(cw == null)
        {
            _windows.Add(new CWindows(uid, win));
        }
        else
        {
            cw.Window = win;
        }
    }

    public CWindows GetAt(int index)
    {
        return _windows[index];
    }

    public CWindows GetWindowByUID(UIDS uid)
    {
        return _windows.Find(s=>s.UID == uid);
    }

    public void RemoveByUID(UIDS uid)
    {
        // An unknown UID gives null from the lookup, and nothing is removed.
        _windows.Remove(GetWindowByUID(uid));
    }

    void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            if (PrefsApplicationData.GetNotifiGroup() != -1)
            {
                PrefsApplicationData.ClearPushCount();
            }
        }
    }
}
