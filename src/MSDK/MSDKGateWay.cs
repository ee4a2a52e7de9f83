/*
 * Declares the abstract gateway that game code calls for login, logout, user info, push, web
 * pages, locale and permissions, and hands out one shared instance. The Instance getter reuses an
 * MSDKManager already in the scene, or else creates one on a new GameObject that survives scene
 * loads. Instance does not call initialize, so callers must call it before anything else, because
 * MSDKManager fills the protected _relay there. _relay carries SDK results back to each caller's
 * receiver.
 */
using WELVIVIK;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MSDK
{
    public abstract class MSDKGateWay : MonoBehaviour
    {
        /// <summary>
        /// Stays null until initialize runs; every receiver-based call in MSDKManager goes through
        /// it.
        /// </summary>
        protected MSDKRelayCaster _relay;
        
        public abstract void initialize();
        public abstract void EnterToy(EventHandler<MSDKResult> receiver);
        public abstract void Login(Heroes.AccountType type, EventHandler<MSDKResult> receiver);
        public abstract void Logout(EventHandler<MSDKResult> receiver);
        public abstract void GetUserInfo(EventHandler<MSDKResult> receiver);
        public abstract bool IsAuthCrashError(int error);
        public abstract void LoginCyletixInternal(string id, string password, EventHandler<MSDKResult> receiver);

        public abstract void InitPushNotification(INPRecvNotificationListener listener, string senderID);
        public abstract void OpenWeb(string title, string web, string post = null);
        public abstract void SendLocalPush(string message);
        public abstract void PushSetting(EventHandler<MSDKResult> recevier);
        public abstract void SetLocale(NPLocale locale);
        public abstract void ResetBadgeCount();
        public abstract void RequestPermissions(List<string> permissions, int requestCode, string message, EventHandler listener);

        protected static MSDKGateWay _instance;
        public static MSDKGateWay Instance
        {
            get
            {
                // Unity's bool test on objects treats a destroyed component as missing, so a
                // destroyed instance is looked up or rebuilt too.
                if (!_instance)
                {
                    _instance = FindObjectOfType(typeof(MSDKManager)) as MSDKManager;
                    if (!_instance)
                    {
                        var host = new GameObject { name = "MSDKBase" };
                        _instance = host.AddComponent(typeof(MSDKManager)) as MSDKManager;
                        // Passing the component keeps its whole GameObject across scene loads; an
                        // instance found in the scene is not given this.
                        DontDestroyOnLoad(_instance);
                    }
                }
                return _instance;
            }
        }
    }
}
