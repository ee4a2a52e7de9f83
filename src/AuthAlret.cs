/*
 * Shows an authentication-code alert under a given parent, set up for either an OTP or a second
 * password, and submits the typed value through the negative button. Creating it switches the
 * Android keyboard to pan mode. The submit path switches it back to resize only when submission
 * succeeds.
 */
using UnityEngine;

public class AuthAlret : CAlret
{
    [SerializeField]
    private UIInput _iptAuth;

    [SerializeField]
    private UILabel _lbTitleAuth;

    public static AuthAlret CreateAuthAlret(GameObject parent, PrefabTypes alrettype)
    {
		AndroidKeyboard.AdditionalOptions.softInputMode = AndroidKeyboard.InputAdjustType.SOFT_INPUT_ADJUST_PAN;
        GameObject go = PrefabManager.Instance.GetPrefab(alrettype);
        CAlret.Current = NGUITools.AddChild(parent, go).GetComponent<AuthAlret>();
        return (AuthAlret)CAlret.Current;
    }

    public AuthAlret SetAuthTitle(bool isOtp)
    {
        // OTP input takes digits only, through a number pad, while the second password accepts any
        // text.
        if (isOtp)
        {
            _lbTitleAuth.text = Localization.Get("otp");
            _iptAuth.keyboardType = UIInput.KeyboardType.NumberPad;
            _iptAuth.validation = UIInput.Validation.Integer;
        }
        else
        {
            _lbTitleAuth.text = Localization.Get("2nd_password");
            _iptAuth.keyboardType = UIInput.KeyboardType.EmailAddress;
            _iptAuth.validation = UIInput.Validation.None;
        }
        return this;
    }

    public override void OnClickNegative()
    {
        // Empty input leaves the alert open and shows a toast. Otherwise the listener receives
        // false as its flag, the alert is destroyed and the keyboard mode is restored.
        if (!string.IsNullOrEmpty(_iptAuth.value) && _iptAuth.value.Length > 0)
        {
            PostString = _iptAuth.value;
            if (EventListener != null)
            {
                EventListener(this.gameObject, false);
            }
            NGUITools.DestroyImmediate(this.gameObject);
			AndroidKeyboard.AdditionalOptions.softInputMode = AndroidKeyboard.InputAdjustType.SOFT_INPUT_ADJUST_RESIZE;
        }
        else
        {
            Toast.Show(1, Localization.Get("not_input_auth"));
        }

    }
}
