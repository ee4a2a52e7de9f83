/*
 * Shows a text-input alert under the scene's UI container and hands the entered text to the
 * alert's listener. CreateInputAlret builds it from a prefab and records it as CAlret.Current.
 * SetInputType and SetTargetWispers are chained on the result to set the keyboard and to fill a
 * list of name choices. OnClickPositive puts the text in PostString, calls EventListener with true
 * and destroys the alert.
 */
using System.Collections.Generic;
using UnityEngine;

public class AlretInput : CAlret
{
    [SerializeField]
    private UIInput _ipt;

    [SerializeField]
    private GameObject _tagrtWispers;


    public static AlretInput CreateInputAlret()
    {
        // Pan mode makes the Android soft keyboard shift the view instead of resizing it while
        // this alert is open.
        AndroidKeyboard.AdditionalOptions.softInputMode = AndroidKeyboard.InputAdjustType.SOFT_INPUT_ADJUST_PAN;
        
        GameObject go = PrefabManager.Instance.GetPrefab(PrefabTypes.Alret_Input);
        Current = NGUITools.AddChild(SceneManager.Instance._UIContainer, go).GetComponent<AlretInput>();
        ((AlretInput)Current).SetIOSKeyboard();
        return (AlretInput)Current;
    }

    public void SetIOSKeyboard()
    {

    }

    public AlretInput SetInputType(UIInput.KeyboardType type, UIInput.Validation validation)
    {
        _ipt.keyboardType = type;
        _ipt.validation = validation;
        return this;
    }

    public AlretInput SetTargetWispers(List<string> targets, string defaultName)
    {
        _tagrtWispers.SetActive(true);
        _ipt.value = defaultName;
        
        GameObject prefabItem = PrefabManager.Instance.GetPrefab(PrefabTypes.TargetWisperItem);
        UITable parent = _tagrtWispers.transform.GetChild(0).GetComponent<UITable>();
        
        // Every item gets the same input reference, and the table is laid out once after all items
        // are added.
        foreach (var target in targets)
        {
            TargetWisperItem item = NGUITools.AddChild(parent.gameObject, prefabItem).GetComponent<TargetWisperItem>();
            item.IptWisper = _ipt;
            item.SetTargetWisperName(target);
        }
        parent.Reposition();

        return this;
    }

    public override void OnClickPositive()
    {
        if (EventListener != null)
        {
            // The value is read, not the label, which shows the placeholder while the input is empty.
            string changeName = _ipt.value;
            if (!string.IsNullOrEmpty(changeName) && changeName.Length > 0)
            {
                    PostString = changeName;
                    EventListener(this.gameObject, true);
            }
            else
            {
                Toast.Show(1.2f, Localization.Get("input_target"));
            }
        }
        // The alert is destroyed after either the listener call or the toast, and also when no
        // listener is set.
        NGUITools.DestroyImmediate(this.gameObject);
    }
}
