/*
 * Displays one event banner with left and right buttons and reacts to taps on it. SetData stores
 * the event, wires the buttons and starts a coroutine that waits for the banner texture before
 * showing it. A tap first records an analytics event. It then either opens the event page in the
 * in-app web view with the account token, or asks in a two-button alert before opening the link
 * externally.
 */
using System;
using System.Collections;
using System.Text;
using MSDK;
using UnityEngine;

public class BannerItem : MonoBehaviour
{
    [SerializeField]
    private UITexture _banner;

    [SerializeField]
    private UIButton _lbLeft;

    [SerializeField]
    private UIButton _lbRight;

    public SEvent _CurrentEvet { get; private set; }

    public bool SetData(SEvent ev, EventDelegate left, EventDelegate right)
    {
        _CurrentEvet = ev;
        // Delegates are appended, not replaced, so calling SetData twice on one item leaves both
        // sets attached.
        _lbLeft.onClick.Add(left);
        _lbRight.onClick.Add(right);
        StartCoroutine(StartSetBannerTexture(ev));
        return true;
    }

    private IEnumerator StartSetBannerTexture(SEvent e)
    {
        // Polls every 0.3 seconds until the event has a banner texture. If that texture's PNG
        // encoding is 1000 bytes or less, StartTextureDownload runs and is awaited before the
        // texture is assigned.
        while (e.Banner == null)
        {
            yield return new WaitForSeconds(0.3f);
        }
        if (e.Banner != null && e.Banner.EncodeToPNG().Length <= 1000)
        {
            yield return StartCoroutine(e.StartTextureDownload());
        }
        _banner.mainTexture = e.Banner;
    }

    public void OnClickItem()
    {
        var analyticDic = new System.Collections.Generic.Dictionary<string, object>();
        analyticDic.Add("Index", _CurrentEvet.Index);
        analyticDic.Add("Title", _CurrentEvet.Link + _CurrentEvet.Index);
        AnalyticsBox.Put(AnalyticsBox.ON_BANNER, analyticDic);

        if (_CurrentEvet.IsMobile)
        {
            Account ac = Account.Get;
            var sb = new StringBuilder();
            sb.AppendFormat("access_token={0},{1},{2}", ac.AccessToken, ac.NPID, ac.CyletixSN);

            GameCharacter character = CharacterManager.Instance.SeletedCharacter;

            if (character != null)
            {
                sb.AppendFormat(string.Format("&cid={0}", character.CIDSTR));
            }

            // The trimmed Link2 is URL-escaped and appended to the mobile web page base.
            string url = string.Format("{0}{1}", Context.Instance.MobileWebPage, WWW.EscapeURL(_CurrentEvet.Link2.Trim()));

            MSDKGateWay.Instance.OpenWeb(_CurrentEvet.Title, url, sb.ToString());

            if (Debug.isDebugBuild)
            {
                Debug.Log(url);
            }
        }
        else
        {
            CAlret.CreateAlret(PrefabTypes.Alret_TwoButton).SetTitle(Localization.Get("event")).
                SetMessage(Localization.Get("event_open_external")).
                SetEventListener(OnAlretEvent).
                SetPostString(_CurrentEvet.Link).GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);
        }
    }

    public void OnAlretEvent(GameObject go, bool isPosi)
    {
        if (isPosi)
        {
            string url = go.GetComponent<CAlret>().PostString;
            Application.OpenURL(url);
        }
    }

}
