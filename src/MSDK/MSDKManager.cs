/*
 * Implements the gateway on top of the NPAccount SDK singleton. initialize attaches an
 * MSDKRelayCaster to the shared gateway's GameObject and caches NPAccount.Instance, and it must
 * run first, since every other method uses _account. Each asynchronous call stores the caller's
 * receiver in the relay, then passes the relay to NPAccount as the listener. The SDK's answer
 * therefore comes back through the relay's OnResult and reaches that receiver. Setting a receiver
 * replaces the earlier one of its kind, so overlapping requests of one kind report only to the
 * last receiver set.
 */
using System;
using System.Collections.Generic;
using WELVIVIK;
using Heroes;

namespace MSDK
{
    public class MSDKManager : MSDKGateWay
    {
        private NPAccount _account;

        public override void initialize()
        {
            // The relay goes on the GameObject of the static _instance, not necessarily this
            // one's, and each further call to initialize adds another relay.
            _relay = MSDKGateWay._instance.gameObject.AddComponent<MSDKRelayCaster>();
            _account = NPAccount.Instance;
        }

        public override void Login(AccountType type, EventHandler<MSDKResult> receiver)
        {
            _relay.SetLoginCallback(receiver);

            // Any AccountType other than these three leaves the receiver stored but starts no
            // login, so that receiver is not called.
            switch(type)
            {
                // None starts the SDK login without naming a login type.
                case AccountType.None:
                    _account.Login(_relay);
                    break;
                case AccountType.Cyletix:
                    _account.Login(NPLoginType.NPLoginTypeNXCom, _relay);
                    break;
                case AccountType.NaverChanneling:
                    _account.Login(NPLoginType.NPLoginTypeNaverChannel, _relay);
                    break;
            }
        }

        public override void SendLocalPush(string message)
        {
            System.DateTime rightNow = System.DateTime.Now;
            // The notification time is the current local time to the second, so the push is timed
            // for the moment of the call.
            NPNotificationTime npNotificationTime = new NPNotificationTime(rightNow.Year, rightNow.Month, rightNow.Day, rightNow.Hour, rightNow.Minute, rightNow.Second);
            NPNotificationData npNotificationData = new NPNotificationData(1000, message, string.Empty, npNotificationTime, 101);
            _account.dispatchLocalPush(npNotificationData);
        }

        //토이 진입
        public override void EnterToy(EventHandler<MSDKResult> receiver)
        {
            _relay.SetEnterToyCallback(receiver);
            _account.EnterToy(_relay);
        }
        //넥슨 직접 로그인
        public override void LoginCyletixInternal(string id, string password, EventHandler<MSDKResult> receiver)
        {
            // Shares the login receiver slot with Login, so whichever of the two was called last
            // receives the login result.
            _relay.SetLoginCallback(receiver);
            _account.NXLogin(id, password, _relay);
        }

        //로그 아웃
        public override void Logout(EventHandler<MSDKResult> receiver)
        {
            // The relay sends both logout and unregister-service results to this receiver.
            _relay.SetLogoutCallback(receiver);
            _account.Logout(_relay);
        }

        //유저 정보 조회
        public override void GetUserInfo(EventHandler<MSDKResult> receiver)
        {
            _relay.SetUserInfoCallback(receiver);
            _account.GetUserInfo(_relay);
        }

        //넥슨 계정 체크 관련 메소드 
        public override bool IsAuthCrashError(int error)
        { 
            // Answered synchronously by NPAccount; no relay or receiver is involved.
            return _account.isAuthCrashError(error);
        }

        //푸쉬 등록
        public override void InitPushNotification(INPRecvNotificationListener listener, string senderID)
        {
            _account.pushInit(listener, senderID);
        }

        //공지사항 또는 웹페이지 띄우기
        public override void OpenWeb(string title, string web, string post = null)
        {
            // Null and empty post both take the two-argument ShowWeb.
            if (!string.IsNullOrEmpty(post))
            {
                _account.ShowWeb(title, web, post);
            }
            else
            {
                _account.ShowWeb(title, web);
            }
        }

        //푸쉬 설정
        public override void PushSetting(EventHandler<MSDKResult> recevier)
        {
            // The relay sends both push-on and push-off results to this receiver.
            _relay.SetPushSetting(recevier);
            _account.ShowPushNSms(_relay);
        }

        //로캘 세팅
        public override void SetLocale(NPLocale locale)
        {
            _account.setLocale(locale);
        }

        //뱃지 카운트 리셋
        public override void ResetBadgeCount()
        {
            // Passes 0 as the badge count.
            _account.ResetBadgeCount(0);
        }

        public override void RequestPermissions(List<string> permissions, int requestCode, string message, EventHandler listener)
        {
            // The relay reacts only to request code 12, so any other request code never reaches the
            // listener.
            _relay.SetOnRuntimePermission(listener);
            _account.RequestPermissions(permissions, requestCode, message, _relay);
        }
    }
}
