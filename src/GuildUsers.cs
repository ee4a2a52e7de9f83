/*
 * Loads the guild roster for the selected character with a POST request, marks each guild user
 * online when their name matches an entry in the current chat member's app or game member lists,
 * and hands a list to SetListData: the online section, then the offline section, each led by a
 * title row that holds the section's count. SetCurrentMember must run before a response arrives,
 * because DoResponse reads _CurrentMember. The request runs as a coroutine. OnResponse sorts
 * results by request state, and only finished, successful responses reach DoResponse.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using SimpleJSON;

public class GuildUsers : DefaultList
{
    public GuildUsers()
    {
    }

    public ChatMember _CurrentMember
    {
        get;
        private set;
    }

    public void SetCurrentMember(ChatMember member)
    {
        // The first member assigned starts AsyncInit. Any later replacement starts Clear instead.
        if (_CurrentMember == null)
        {
            _CurrentMember = member;
            StartCoroutine(AsyncInit());
        }
        else
        {
            _CurrentMember = member;
            StartCoroutine(Clear());
        }
    }

    protected override void DoInit()
    {
        StartCoroutine(DoGetAPIData());
    }

    protected override IEnumerator DoGetAPIData(int page = 1, bool isReflash = false)
    {
        // Only page 1 sends a request; any other page yields nothing, so the whole roster comes
        // from one response.
        if (page == 1)
        {
            HTTPRequest request = new HTTPRequest(new Uri(Context.Instance.URL_GUILD_USER), HTTPMethods.Post, OnResponse);
            request.DisableCache = true;

            request.Tag = RequestTag.GUILD_USER;
            request.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
            request.SetFields(CharacterManager.Instance.GetSelectedCharatectParams());

            if (Debug.isDebugBuild)
            {
                Debug.Log("URL : " + request.Uri + "Request Field :" + request.Tag);
            }

            request.Send();
            // The coroutine waits on the request, but the result is handled in the OnResponse
            // callback, not here.
            yield return StartCoroutine(request);
        }
    }

    private void DoResponse(RequestTag tag, HTTPResponse res)
    {
        string valueText = res.DataAsText;
        JSONNode jsonNode = JSONNode.Parse(valueText);

        if (Debug.isDebugBuild)
        {
            Debug.Log("GuildUsers Response" + valueText);
        }

        // Common Params
        int errCode = jsonNode["ErrorCode"].AsInt;
        string message = jsonNode["ErrorMessage"].Value;

        // A non-OK error code skips the list update and shows a system error alert with the
        // server's message.
        if (errCode == HTTPHelper.ERR_CODE_OK) // 성공
        {
            switch (tag)
            {
                case RequestTag.GUILD_USER:
                    {
                        List<GuildUser> virtualDatas = new List<GuildUser>();

                        // Create virtual data
                        foreach (JSONNode u in jsonNode["GuildUsers"].AsArray)
                        {
                            GuildUser item = new GuildUser(u["GuildMemberRank"], u["strNameInGroup"]);
                            item.Type = GuildUser.Types.Item;

                            {
                                bool bResult = false;

                                // The game-member loop runs after the app-member loop, so a name
                                // found in both lists ends with Kind GAME. A user whose State is
                                // neither Online nor OffLine is left out of both sections below.
                                foreach (System.Object o in _CurrentMember.GetAppMembers())
                                {
                                    bResult = item.Name.CompareTo(o) == 0;
                                    if (bResult)
                                    {
                                        item.State = GuildUser.States.Online;
                                        item.Kind = ChatMember.Kind.APP;
                                    }
                                }

                                bResult = false;
                                foreach (System.Object o in _CurrentMember.GetGameMembers())
                                {
                                    bResult = item.Name.CompareTo(o) == 0;
                                    if (bResult)
                                    {
                                        item.State = GuildUser.States.Online;
                                        item.Kind = ChatMember.Kind.GAME;
                                    }
                                }
                            }

                            virtualDatas.Add(item);
                        }

                        List<GuildUser> onlineDatas;
                        List<GuildUser> offLineDatas;

                        // Online
                        {
                            onlineDatas = virtualDatas.FindAll(s => s.State == GuildUser.States.Online);

                            // The count is read before the title is inserted. For example, 3
                            // online users give a title whose second argument is "3", and a
                            // section of 4 rows.
                            GuildUser title = new GuildUser(string.Empty, onlineDatas.Count.ToString());
                            title.Type = GuildUser.Types.Title;
                            title.State = GuildUser.States.Online;

                            onlineDatas.Insert(0, title);
                        }

                        // OffLine
                        {
                            offLineDatas = virtualDatas.FindAll(s => s.State == GuildUser.States.OffLine);

                            GuildUser title = new GuildUser(string.Empty, offLineDatas.Count.ToString());
                            title.Type = GuildUser.Types.Title;
                            title.State = GuildUser.States.OffLine;

                            offLineDatas.Insert(0, title);
                        }

                        List<GuildUser> tempDatas = new List<GuildUser>();
                        tempDatas.AddRange(onlineDatas);
                        tempDatas.AddRange(offLineDatas);

                        // Title and user rows are copied in order into an object list for
                        // SetListData.
                        List<object> datas = new List<object>();
                        for (int i = 0, count = tempDatas.Count; i < count; ++i)
                        {
                            datas.Add(tempDatas[i]);
                        }

                        // An empty roster still builds two title rows, but SetListData is not
                        // called, so the list is not updated.
                        if (virtualDatas.Count > 0)
                        {
                            SetListData(datas);
                        }
                    }
                    break;
            }
        }
        else
        {
            CAlret.CreateAlretSystemError(message, null);
        }
    }

    private void OnResponse(HTTPRequest req, HTTPResponse res)
    {
        // A finished request without success and an Error state both show a generic system alert.
        // A timeout shows a network alert carrying the request URI. Any other state is ignored.
        switch (req.State)
        {
            case HTTPRequestStates.Finished:
                {
                    if (res.IsSuccess)
                    {
                        DoResponse((RequestTag)req.Tag, res);
                    }
                    else
                    {
                        CAlret.CreateAlretSystemError(String.Empty, null);
                    }
                }
                break;
            case HTTPRequestStates.Error:
                {
                    CAlret.CreateAlretSystemError(String.Empty, null);
                }
                break;

            case HTTPRequestStates.TimedOut:
                {
                    CAlret.CreateAlretNetowrkNotGood(req.Uri.ToString(), null);
                }
                break;
        }
    }
}
