/*
 * Defines the event arguments the relay hands to receivers. MSDKDefaultResult carries a lock flag
 * that MSDKResultContainer uses to tell results in use from free ones; LockInstance sets the flag
 * and returns the object cast to the requested type, and UnLock clears it. MSDKResult unpacks an
 * SDK JSON reply into an error code plus either the result node or the error text.
 */
using SimpleJSON;
using System;

namespace MSDK
{
    public abstract class MSDKDefaultResult : EventArgs
    {
        /// <summary>
        /// 추후 GW 쪽에서 다른 타입의 이벤트 결과를 아규멘트로 넘겨줄때
        /// </summary>
        public MSDKTypes MSDKType { get; protected set; }
        protected bool isLock { get; set; }

        public void UnLock()
        { 
            isLock = false;
        }

        public bool IsLock()
        { 
            return isLock;
        }

        public T LockInstance<T>() where T : MSDKDefaultResult
        { 
            isLock = true;
            // The flag is set even when the cast with as yields null because this is not a T.
            return this as T;
        }

        protected MSDKDefaultResult() { }

    }

    public class MSDKResult : MSDKDefaultResult
    {
        public SimpleJSON.JSONNode ResultJson { get; private set; }
        public int ErrorCode { get; private set; }
        public string ErrorMessge { get; private set; }
        public  string ResultJsonToString { get { return ResultJson.ToString(); } }

        public MSDKResult()
        { }

        public MSDKResult SetParams(SimpleJSON.JSONNode data)
        { 
            this.MSDKType = MSDKTypes.Toy;
            this.ErrorCode = data["errorCode"].AsInt;
            
            if(this.ErrorCode == 0)
                this.ResultJson = data["result"];
            else
                this.ErrorMessge = (string)data["errorText"];
            
            return this;
        }
    }
}
