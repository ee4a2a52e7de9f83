using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using SimpleJSON;

/// <summary>
/// Root of the main screen: the notice ticker, the event banner and the character pager, plus the
/// side menu's guest or signed-in entries. It also keeps DataStructs[SERVER_NOTICE] fresh for the
/// selected character, which the event-alarm panel reads.
/// </summary>
public class MainMenu : MonoBehaviour
{
    [SerializeField] private SeletedCharacterPage _CharacterPage;
    [SerializeField] private NoticeWindow _NoticeWindow;
    [SerializeField] private EventBanner _EventBanner;

    private Coroutine _EventAlramSchedule;

    CharacterManager _CharMgr { get { return CharacterManager.Instance; } }

    SideMenu _SideMenu
    {
        get
        {
            CWindow window = CWindow.Get(UIDS.SideMenu);
            return window != null ? window.transform.parent.GetComponent<SideMenu>() : null;
        }
    }

    /// <summary>
    /// First build, from the data fetched at start-up.
    /// </summary>
    public IEnumerator OnStart()
    {
        yield return StartCoroutine(_NoticeWindow.OnStart());
        yield return StartCoroutine(_EventBanner.OnStart());
        yield return StartCoroutine(Reflash());
    }

    /// <summary>
    /// Rebuilds the parts that depend on the account, after sign-in, sign-out or a lost session.
    /// Callers may run it on their own object, so the waiting is left to the end.
    /// </summary>
    public IEnumerator Reflash()
    {
        SideMenu menu = _SideMenu;
        if (menu != null)
        {
            if (Account.IsLogin()) menu.ShowMenuNotGestLogin();
            else menu.HideMenuForGestLogin();
            menu.InitSideMenu();
        }
        SeletedCharacterChangeUI();

        // The pager is built from the characters, and a guest has none.
        List<GameCharacter> characters = _CharMgr.Characters;
        bool hasCharacters = characters != null && characters.Count > 0;
        _CharacterPage.gameObject.SetActive(hasCharacters);
        if (hasCharacters)
            yield return StartCoroutine(_CharacterPage.OnStart());
    }

    /// <summary>
    /// The side menu's card shows the selected character, and its server notices are fetched again.
    /// </summary>
    public void SeletedCharacterChangeUI()
    {
        SideMenu menu = _SideMenu;
        if (menu != null)
            menu.InitCharacterInfomation();

        DataStructs.Remove(RequestTag.SERVER_NOTICE);
        if (_EventAlramSchedule != null)
            StopCoroutine(_EventAlramSchedule);
        _EventAlramSchedule = StartCoroutine(DoScheduleEventAlram());
    }

    public void OnClickEventAlram()
    {
        EventAlram.Show();
    }

    /// <summary>
    /// Asks the selected character's server notices now and then every DealyEventAlramTime seconds.
    /// </summary>
    IEnumerator DoScheduleEventAlram()
    {
        while (true)
        {
            GameCharacter character = Account.IsLogin() ? _CharMgr.SeletedCharacter : null;
            if (character != null)
            {
                long cid = character.CID;
                HTTPRequest request = new HTTPRequest(new Uri(Context.Instance.URL_SERVER_NOTICE), HTTPMethods.Post,
                    (req, res) => OnResponseEventAlram(cid, req, res));
                request.DisableCache = true;
                request.Tag = RequestTag.SERVER_NOTICE;
                request.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
                request.SetFields(_CharMgr.GetSelectedCharatectParams());
                request.Send();
                yield return StartCoroutine(request);
            }
            yield return new WaitForSeconds(Context.Instance.DealyEventAlramTime);
        }
    }

    /// <summary>
    /// A failed round is left to the next one; until then the panel says it is still fetching.
    /// </summary>
    void OnResponseEventAlram(long cid, HTTPRequest req, HTTPResponse res)
    {
        if (req.State != HTTPRequestStates.Finished || !res.IsSuccess)
            return;

        // A reply for a character no longer selected is dropped.
        GameCharacter character = _CharMgr.SeletedCharacter;
        JSONNode node = JSONNode.Parse(res.DataAsText);
        if (character != null && character.CID == cid && node["ErrorCode"].AsInt == HTTPHelper.ERR_CODE_OK)
            DataStructs.Add(new SEventAlrams(cid, node), RequestTag.SERVER_NOTICE);
    }
}
