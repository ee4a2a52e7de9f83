/*
 * Shows one short message at a time. The static Show destroys any toast still on screen, creates a
 * fresh one from a prefab under the UI container, and shows it for two seconds. DoShow positions
 * the body, fades it in and starts a coroutine that waits out the duration and then calls DoHide,
 * which destroys the object. _isShow keeps a toast from being shown or hidden twice.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AlramToast : MonoBehaviour
{
    static AlramToast _instance;

    UILabel _lbText;
    bool _isShow;
    float _fDuration;
    Transform _body;

    static AlramToast _CurrentToast;

    public void Awake()
    {
        _instance = this;

        _lbText = GetComponentInChildren<UILabel>();
        _body = transform.GetChild(0);
    }

    /// <summary>
    /// Only the toast kept in _CurrentToast is tracked, so a new call removes the previous toast at
    /// once rather than queueing behind it.
    /// </summary>
    public static void Show(string message)
    {
        if (_CurrentToast != null)
        {
            NGUITools.DestroyImmediate(_CurrentToast.gameObject);
        }

        _CurrentToast = NGUITools.AddChild(SceneManager.Instance._UIContainer, PrefabManager.Instance.GetPrefab(PrefabTypes.AlramToast)).GetComponent<AlramToast>();

        _CurrentToast.DoShow(2f, message);
    }

    void DoShow(float duration, string message)
    {
        if (!_isShow)
        {
            // The body height depends on whether the on-screen keyboard is active; with no
            // keyboard instance, the prefab's own position is kept.
            if (AndroidKeyboard.TouchScreenKeyboard.instance != null)
            {
                if (AndroidKeyboard.TouchScreenKeyboard.instance.active)
                {
                    _body.localPosition = new Vector3(0, 80, 0f);
                }
                else
                {
                    _body.localPosition = new Vector3(0, 488, 0f);
                }
            }

            _fDuration = duration;

            _lbText.text = message;

            TweenAlpha.Begin(gameObject, 0.3f, 1);

            _isShow = true;

            StartCoroutine(ShowToastDuration());
        }
    }

    IEnumerator ShowToastDuration()
    {
        yield return new WaitForSeconds(_fDuration);
        DoHide();
    }

    void DoHide()
    {
        if (_isShow)
        {
            TweenAlpha.Begin(gameObject, 0.3f, 0);
            _isShow = false;

            NGUITools.DestroyImmediate(gameObject);
        }
    }
}
