/*
 * Receives SDK callbacks and forwards them to the receivers MSDKManager registered. OnResult wraps
 * each reply's JSON in an MSDKResult taken from its container and chooses a receiver by request
 * tag; tags not listed in the switch are dropped. OnRequestPermissionsResult handles runtime
 * permission answers on its own path and calls its plain EventHandler only on denial. Each Set
 * method replaces the stored handler, so one receiver per kind is held at a time.
 */
using System;
using UnityEngine;
using WELVIVIK;

namespace MSDK
{
    public class MSDKRelayCaster : MonoBehaviour, WELVIVIK.INPListenerType, WELVIVIK.INPListener, WELVIVIK.INPRuntimePermissionListener
    {
        private MSDKResultContainer _container;

        /// <summary>
        /// _container is created here, so OnResult relies on Awake having run; AddComponent on an
        /// active object runs Awake at once.
        /// </summary>
        public void Awake()
        {
            _container = new MSDKResultContainer();
        }

        public void SetLoginCallback(EventHandler<MSDKResult> login)
        {
            // Assigning an event inside its declaring class replaces all handlers on it rather
            // than adding one.
            this.OnLogin = login;
        }

        public void SetLogoutCallback(EventHandler<MSDKResult> logout)
        {
            this.OnLogout = logout;
        }

        public void SetUserInfoCallback(EventHandler<MSDKResult> info)
        {
            this.OnGetUserInfo = info;
        }

        public void SetEnterToyCallback(EventHandler<MSDKResult> toy)
        {
            this.OnEnterToy = toy;
        }

        public void SetPushSetting(EventHandler<MSDKResult> setting)
        {
            this.OnPushSetting = setting;
        }

        public void SetOnRuntimePermission(EventHandler runtime)
        {
            this.OnRuntimePermission = runtime;
        }

        public event EventHandler<MSDKResult> OnLogin;
        public event EventHandler<MSDKResult> OnLogout;
        public event EventHandler<MSDKResult> OnGetUserInfo;
        public event EventHandler<MSDKResult> OnEnterToy;
        public event EventHandler<MSDKResult> OnPushSetting;
        public event EventHandler OnRuntimePermission;

        public void OnResult(NPResult npResult)
        {
            if (UnityEngine.Debug.isDebugBuild)
            {
                UnityEngine.Debug.LogFormat("MSDKRelayCaster OnResult errorCode : {0} / jsonStr : {1} / RequestTag {2}", npResult.errorCode, npResult.resultJson.ToString(), npResult.requestTag);
            }

            // Takes an unlocked result from the container and locks it, so later replies get a
            // different object unless a receiver calls UnLock.
            MSDKResult result = _container.Get.LockInstance<MSDKResult>();
            // Fills the error code and then either the result node or the error text from the
            // reply JSON.
            result.SetParams(npResult.resultJson);

            switch (npResult.requestTag)
            {
                // Direct, default and Naver channel logins all go to the single login receiver.
                case NPRequestTypeTag.NPRequestTypeLoginWithNX:
                case NPRequestTypeTag.NPRequestTypeLogin:
                case NPRequestTypeTag.NPRequestTypeLoginWithNaverChannel:
                    OnCast(OnLogin, result);
                    break;

                case NPRequestTypeTag.NPRequestTypeLogout:
                // Unregistering the service is reported as a logout.
                case NPRequestTypeTag.NPRequestTypeUnregisterSVC:
                    OnCast(OnLogout, result);
                    break;

                case NPRequestTypeTag.NPRequestTypeGetUserInfo:
                    OnCast(OnGetUserInfo, result);
                    break;

                case NPRequestTypeTag.NPRequestTypeEnterToy:
                    OnCast(OnEnterToy, result);
                    break;

                case NPRequestTypeTag.NPRequestTypeOnPush:
                case NPRequestTypeTag.NPRequestTypeOffPush:
                    OnCast(OnPushSetting, result);
                    break;
            }
        }

        private void OnCast(EventHandler<MSDKResult> handler, MSDKResult result)
        {
            // With no receiver the result is logged as an error and dropped, not queued for a
            // later receiver.
            if (handler == null || handler.GetInvocationList().Length <= 0)
            {
                Debug.LogError("MSDKRelayCaster OnCast Handler is Null or Length 0");
                return;
            }
            handler.Invoke(this, result);
        }

        /// <summary>
        /// The only request code OnRequestPermissionsResult acts on.
        /// </summary>
        private const int _PermissionsCode = 12;

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, int[] grantResults)
        {
            // 퍼미션확인 요청한 코드가 12이면
            switch (requestCode)
            {
                // Only the first grant result counts: {0} does nothing, {-1} or {} resets update
                // info and fires the listener, and {0, -1} counts as granted.
                case _PermissionsCode:
                    if (Debug.isDebugBuild)
                    {
                        Debug.Log("OnRequestPermissionsResult" + string.Join(",", grantResults));
                    }
                    // A non-zero result means not granted (Android's PERMISSION_GRANTED is 0); no
                    // result means the dialog was cancelled, a denial too. The listener fires only
                    // on denial, after update info is reset.
                    if (grantResults.Length == 0 || grantResults[0] != 0)
                    {
                        PrefsApplicationData.InitUpdateInfo();
                        OnRuntimePermission.Invoke(this, new EventArgs());
                    }
                    break;
            }
        }
    }
}
