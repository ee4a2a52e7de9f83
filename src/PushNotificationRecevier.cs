/*
 * Receives push notifications from the SDK as JSON and shows them as in-game toasts. The Instance
 * getter reuses a receiver found in the scene or creates one that survives scene loads.
 * OnRecvNotification reads the meta node's Type. Types 1 and 2 are chat: they restart the talk
 * chat connection if it is closed and show a formatted chat toast. Types 3, 4 and 5 show the raw
 * message, and any other type shows nothing.
 */
using UnityEngine;
using WELVIVIK;
using System;
using SimpleJSON;

public class PushNotificationRecevier : MonoBehaviour, WELVIVIK.INPListenerType, WELVIVIK.INPRecvNotificationListener
{
    protected static PushNotificationRecevier _instance;

    public static PushNotificationRecevier Instance
    {
        get
        {
            if (!_instance)
            {
                _instance = FindObjectOfType(typeof(PushNotificationRecevier)) as PushNotificationRecevier;
                if (!_instance)
                {
                    var host = new GameObject { name = typeof(PushNotificationRecevier).Name };
                    _instance = host.AddComponent(typeof(PushNotificationRecevier)) as PushNotificationRecevier;
                    DontDestroyOnLoad(_instance);
                }
            }
            return _instance;
        }
    }

    //푸쉬리시브 호출
    public void OnRecvNotification(JSONNode recvNotification)
    {
        if (recvNotification != null)
        {
            /*
	         *    1. 채팅 {"FromID":"사용자 SN","FromName":"닉네임", "ToID":"사용자 SN", "Type":"[회원탈퇴:7, 채팅 ]"}
	         *    2. 귓속말 {"FromID":"사용자 SN","FromName":"닉네임", "ToID":"사용자 SN", "Type":"[회원탈퇴:7, 귓속말:2]"}
	         *    3. 레이드 초대{"FromID":"사용자 SN","FromName":"닉네임", "RaidID":"레이드 ID", "Type":"[회원탈퇴:7, 레이드초대:3]"}
	         *    4. 길드가입 승인 {"FromID":"길드원 SN","FromName":"닉네임", "ToID":"사용자 SN", "Type":"[회원탈퇴:7, 가입승인:4]"} 
	         *    5. 길드 장관 임명 {"FromID":"사용자 SN","FromName":"닉네임", "ToID":"사용자 SN", "Type":"[회원탈퇴:7, 장관임명:5]"} 
	         */
            JSONNode data = recvNotification["meta"];
            string message = recvNotification["message"].Value;

            // A notification without a meta node shows no toast.
            if (data != null)
            {
                //Pushmessage type 1,2:채팅 ,3,4,5:알림
                int type = data["Type"].AsInt;
                if (type == 1 || type == 2)
                {
                    var talkChatManager = TalkChatManager.Instance;
                    if (talkChatManager.IsNullOrClose())
                    {
                        // The coroutine runs on this component, and the toast below is shown
                        // without waiting for the reconnection.
                        StartCoroutine(talkChatManager.ReConnection());
                    }

                    if (Debug.isDebugBuild)
                    {
                        Debug.Log("OnRecvNotification - >>" + data.ToString());
                    }

                    var fromName = data["FromName"].Value;
                    // If the message or the sender name is empty the chat toast is skipped, though
                    // the reconnection has already started.
                    if (!string.IsNullOrEmpty(message) && !string.IsNullOrEmpty(fromName))
                    {
                        message = Utils.CheckHeroesMMLTag(message, null, "[FFFFFF]");
                        // fromName fills argument 0 and the processed message argument 1 of the
                        // localized format.
                        AlramToast.Show(string.Format(Localization.Get("alram_talk_chat_message"), fromName, message));
                    }

                }
                else if (type == 3 || type == 4 || type == 5)
                {
                    AlramToast.Show(message);
                }
            }
        }

        // Runs for every notification, whether or not a toast was shown.
        if (Debug.isDebugBuild)
        {
            Debug.Log("##########OnRecvNotification ) " + (string)recvNotification);
        }
    }
}
