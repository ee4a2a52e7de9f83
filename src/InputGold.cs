/*
 * Collects a gold amount in a popup. Preset buttons add fixed sums to a running total that must
 * stay below the character's gold, and Clear resets the total. Confirm hands the total to the
 * listener given to SetSeletedCharacter, then closes. Show and hide notifications switch
 * MainTitle's back-key capture on and off, which Update needs before the back key can close the
 * popup. Closing springs the close button away and hides the window 0.2 s later.
 */
using UnityEngine;
using System.Collections;

public class InputGold : MonoBehaviour
{

    public const long GOLD_3000 = 30000000;
    public const long GOLD_1000 = 10000000;
    public const long GOLD_500 = 5000000;
    public const long GOLD_100 = 1000000;
    public const long GOLD_50 = 500000;
    public const long GOLD_10 = 100000;

    [SerializeField]
    UILabel _lbDisplayGold = null;

    [SerializeField]
    UILabel _lbWarning = null;

    [SerializeField]
    UISprite _spOveray = null;

    [SerializeField]
    UIButton _btnClose = null;

    long _nHaveGold = 0;
    long _nTotGold = 0;


    [SerializeField]
    private CWindow _Window = null;

    void Start() {

    }

    void Update()
    {
        // The back key closes the popup only while the capture set in OnShowNotify is on, the
        // window is showing and no alert or loading toast is up.
        if (MainTitle.IsStealGobackEvent() && _Window.IsShowing && !CAlret.Current && !LoadingToast.IsShowing && UnityEngine.Input.GetKeyUp(MainTitle.BACK_KEY))
        {
            OnClickClose();
        }
    }

    public void OnClickClose()
    {
        SpringPosition.Begin(_btnClose.gameObject, new Vector3(0, 350, 0), 25f);
        StartCoroutine(DelayTime());
    }
    IEnumerator DelayTime()
    {
        yield return new WaitForSeconds(0.2f);

        CWindow.Get(UIDS.InputGold).OnHideAnimateMove(true, 10f, false);
    }

    public void OnDestroy()
    {
        MainTitle.SetStealGobackEvent(false);
    }


    public void OnShowNotify(bool animationFinised)
    {
        _spOveray.alpha = 0.1f;
        MainTitle.SetStealGobackEvent(true);
        if (animationFinised)
        {
            TweenAlpha.Begin(_spOveray.gameObject, 0.4f, 0.3f);

            SpringPosition.Begin(_btnClose.gameObject, new Vector3(0, 550, 0), 20f);
        }
    }

    public void OnHideNotify(bool animationFinised)
    {
        MainTitle.SetStealGobackEvent(false);
        if (animationFinised)
        {
            _spOveray.alpha = 0;
        }
    }

    UIEventListener.FloatDelegate _OnRecevierListener = null;

    /// <summary>
    /// Resets the running total and its label to the amount already entered, so repeated opens
    /// continue from it.
    /// </summary>
    public void SetSeletedCharacter(GameCharacter character, long enteredGold, UIEventListener.FloatDelegate listener)
    {
        _nHaveGold = character.Gold;
        _nTotGold = enteredGold;
        _lbDisplayGold.text = _nTotGold.ToString("n0");
        _OnRecevierListener = listener;
    }

    public void OnClickAddGold(string calledName)
    {
        long nAdd = 0;

        // Longer tokens are tested first because "1000" also contains "100" and "10", and "500"
        // contains "50". For example, "btn1000" adds GOLD_1000, not GOLD_100. A name matching none
        // of them leaves nAdd at 0.
        if (calledName.Contains("3000"))
        {
            nAdd = GOLD_3000;
        }
        else if (calledName.Contains("1000"))
        {
            nAdd = GOLD_1000;

        }
        else if (calledName.Contains("500"))
        {
            nAdd = GOLD_500;
        }
        else if (calledName.Contains("100"))
        {
            nAdd = GOLD_100;
        }
        else if (calledName.Contains("50"))
        {
            nAdd = GOLD_50;
        }
        else if (calledName.Contains("10"))
        {
            nAdd = GOLD_10;
        }

        // The new total must stay strictly below the gold held. With 1,200,000 held and 100,000
        // entered, adding GOLD_100 gives 1,100,000 and is accepted. A second press would give
        // 2,100,000, so it only flashes the warning.
        if (_nHaveGold <= _nTotGold + nAdd)
        {
            TweenAlpha.Begin(_lbWarning.gameObject, 0.3f, 1);
            StartCoroutine(Delay());
            return;
        }



        _nTotGold = _nTotGold + nAdd;
        _lbDisplayGold.text = _nTotGold.ToString("n0");
    }

    /// <summary>
    /// Fades the warning back out one second after OnClickAddGold fades it in.
    /// </summary>
    public IEnumerator Delay()
    {
        yield return new WaitForSeconds(1f);
        TweenAlpha.Begin(_lbWarning.gameObject, 0.2f, 0);
    }

    public void OnClickClear()
    {
        _nTotGold = 0;
        _lbDisplayGold.text = _nTotGold.ToString("n0");
    }

    public void OnClickConfirm()
    {
        if (_OnRecevierListener != null)
        {
            // The long total goes through NGUI's float delegate, so it arrives implicitly
            // converted to float.
            _OnRecevierListener(gameObject, _nTotGold);
        }

        OnClickClose();
    }
}
