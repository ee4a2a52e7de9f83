// Stand-in for the vendor sign-in and push SDK (WELVIVIK): its result, listener and option types.
using SimpleJSON;

namespace WELVIVIK
{
    public interface INPListenerType { }

    public interface INPListener
    {
        void OnResult(NPResult npResult);
    }

    public interface INPRecvNotificationListener
    {
        void OnRecvNotification(JSONNode recvNotification);
    }

    public interface INPRuntimePermissionListener
    {
        void OnRequestPermissionsResult(int requestCode, string[] permissions, int[] grantResults);
    }

    public enum NPRequestTypeTag
    {
        NPRequestTypeEnterToy,
        NPRequestTypeLogin,
        NPRequestTypeLoginWithNX,
        NPRequestTypeLoginWithNaverChannel,
        NPRequestTypeLogout,
        NPRequestTypeUnregisterSVC,
        NPRequestTypeGetUserInfo,
        NPRequestTypeOnPush,
        NPRequestTypeOffPush,
    }

    public enum NPLoginType
    {
        NPLoginTypeNXCom = 1,
        NPLoginTypeNaverChannel = 2,
    }

    public enum NPLocale
    {
        KO_KR,
    }

    /// <summary>One answer of the SDK: resultJson is {"errorCode":n,"result":{...}} or {"errorCode":n,"errorText":"..."}.</summary>
    public class NPResult
    {
        public int errorCode;
        public string errorText;
        public NPRequestTypeTag requestTag;
        public JSONNode resultJson;
    }

    public class NPNotificationTime
    {
        public int year, month, day, hour, minute, second;

        public NPNotificationTime(int year, int month, int day, int hour, int minute, int second)
        {
            this.year = year; this.month = month; this.day = day;
            this.hour = hour; this.minute = minute; this.second = second;
        }

        public override string ToString()
        {
            return string.Format("{0:D4}-{1:D2}-{2:D2} {3:D2}:{4:D2}:{5:D2}", year, month, day, hour, minute, second);
        }
    }

    public class NPNotificationData
    {
        public int notificationId;
        public string message;
        public string title;
        public NPNotificationTime time;
        public int badgeNumber;

        public NPNotificationData(int notificationId, string message, string title, NPNotificationTime time, int badgeNumber)
        {
            this.notificationId = notificationId;
            this.message = message;
            this.title = title;
            this.time = time;
            this.badgeNumber = badgeNumber;
        }
    }
}
