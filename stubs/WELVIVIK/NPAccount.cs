// Stand-in for the vendor sign-in and push SDK (WELVIVIK.NPAccount): local sign-in, answers on a later frame, no service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using SimpleJSON;
using UnityEngine;

namespace WELVIVIK
{
    /// <summary>
    /// Signs in any non-empty id and password. The signed-in id is remembered in a file under
    /// Application.persistentDataPath, so a later start resumes it (EnterToy). Every answer reaches
    /// its listener through Player.Post, on the next frame.
    /// </summary>
    public class NPAccount
    {
        /// <summary>The id or password is empty.</summary>
        public const int ErrorInvalidInput = 2;
        /// <summary>No sign-in (never signed in, or signed out): the auth crash kind, sign in again.</summary>
        public const int ErrorNotSignedIn = 5001;

        static NPAccount _instance;
        public static NPAccount Instance { get { return _instance ?? (_instance = new NPAccount()); } }

        INPRecvNotificationListener _pushListener;

        static string SessionFile { get { return Path.Combine(Application.persistentDataPath, "npaccount.txt"); } }

        /// <summary>The signed-in id, or null.</summary>
        static string SignedInId
        {
            get
            {
                string id = File.Exists(SessionFile) ? File.ReadAllText(SessionFile).Trim() : "";
                return id.Length > 0 ? id : null;
            }
        }

        public static void ToyDebugLog(string message)
        {
            Debug.Log("[Toy] " + message);
        }

        public void NXLogin(string id, string password, INPListener listener)
        {
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(password))
            {
                Answer(listener, NPRequestTypeTag.NPRequestTypeLoginWithNX, ErrorInvalidInput, "Enter your ID and password.", null);
                return;
            }
            SignIn(id, listener, NPRequestTypeTag.NPRequestTypeLoginWithNX);
        }

        /// <summary>The SDK's own login screen: signs in its guest account.</summary>
        public void Login(INPListener listener)
        {
            SignIn("guest", listener, NPRequestTypeTag.NPRequestTypeLogin);
        }

        /// <summary>The provider's login screen: signs in that provider's account.</summary>
        public void Login(NPLoginType type, INPListener listener)
        {
            SignIn(type.ToString(), listener, type == NPLoginType.NPLoginTypeNaverChannel
                ? NPRequestTypeTag.NPRequestTypeLoginWithNaverChannel : NPRequestTypeTag.NPRequestTypeLogin);
        }

        void SignIn(string id, INPListener listener, NPRequestTypeTag tag)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SessionFile));
            File.WriteAllText(SessionFile, id);
            Answer(listener, tag, 0, null, UserInfo(id));
        }

        /// <summary>Resumes a remembered sign-in; without one, answers ErrorNotSignedIn.</summary>
        public void EnterToy(INPListener listener)
        {
            AnswerSignedIn(listener, NPRequestTypeTag.NPRequestTypeEnterToy);
        }

        public void GetUserInfo(INPListener listener)
        {
            AnswerSignedIn(listener, NPRequestTypeTag.NPRequestTypeGetUserInfo);
        }

        void AnswerSignedIn(INPListener listener, NPRequestTypeTag tag)
        {
            string id = SignedInId;
            if (id == null)
                Answer(listener, tag, ErrorNotSignedIn, "Not signed in.", null);
            else
                Answer(listener, tag, 0, null, UserInfo(id));
        }

        public void Logout(INPListener listener)
        {
            if (File.Exists(SessionFile))
                File.Delete(SessionFile);
            Answer(listener, NPRequestTypeTag.NPRequestTypeLogout, 0, null, new JSONClass());
        }

        public bool isAuthCrashError(int errorCode)
        {
            return errorCode == ErrorNotSignedIn;
        }

        /// <summary>{"npToken","npsn","nkUserInfo":{"CyletixSN"}}, all made from the id.</summary>
        static JSONClass UserInfo(string id)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(id));
            JSONClass nk = new JSONClass();
            nk.Add("CyletixSN", (BitConverter.ToUInt32(hash, 4) % 1000000000u).ToString());
            JSONClass info = new JSONClass();
            info.Add("npToken", Convert.ToHexString(hash, 8, 16));
            info.Add("npsn", (BitConverter.ToUInt32(hash, 0) % 1000000000u).ToString());
            info.Add("nkUserInfo", nk);
            return info;
        }

        static void Answer(INPListener listener, NPRequestTypeTag tag, int errorCode, string errorText, JSONNode result)
        {
            JSONClass json = new JSONClass();
            json.Add("errorCode", new JSONData(errorCode));
            if (errorCode == 0)
                json.Add("result", result);
            else
                json.Add("errorText", errorText);
            NPResult npResult = new NPResult { errorCode = errorCode, errorText = errorText, requestTag = tag, resultJson = json };
            Player.Post(() => listener.OnResult(npResult));
        }

        public void setLocale(NPLocale locale) { }

        /// <summary>Keeps the listener; DeliverNotification hands it a push.</summary>
        public void pushInit(INPRecvNotificationListener listener, string senderID)
        {
            _pushListener = listener;
            ToyDebugLog("pushInit senderID:" + senderID);
        }

        /// <summary>A push arriving from the server: the JSON reaches the pushInit listener on the next frame.</summary>
        public static void DeliverNotification(string json)
        {
            INPRecvNotificationListener listener = Instance._pushListener;
            if (listener == null)
                return;
            JSONNode node = JSON.Parse(json);
            Player.Post(() => listener.OnRecvNotification(node));
        }

        /// <summary>Every permission is granted (0).</summary>
        public void RequestPermissions(List<string> permissions, int requestCode, string message, INPRuntimePermissionListener listener)
        {
            string[] names = permissions.ToArray();
            Player.Post(() => listener.OnRequestPermissionsResult(requestCode, names, new int[names.Length]));
        }

        public void ShowWeb(string title, string url)
        {
            ShowWeb(title, url, null);
        }

        public void ShowWeb(string title, string url, string post)
        {
            Debug.Log(string.Format("[Toy] web page \"{0}\": {1}{2}", title, url, post == null ? "" : " post " + post));
        }

        /// <summary>The push and SMS settings page; answers that push stays on.</summary>
        public void ShowPushNSms(INPListener listener)
        {
            Debug.Log("[Toy] push and SMS settings page");
            Answer(listener, NPRequestTypeTag.NPRequestTypeOnPush, 0, null, new JSONClass());
        }

        public void ResetBadgeCount(int count)
        {
            ToyDebugLog("badge count " + count);
        }

        public void dispatchLocalPush(NPNotificationData data)
        {
            Debug.Log(string.Format("[Toy] local push {0} at {1}: {2}", data.notificationId, data.time, data.message));
        }
    }
}
