/*
 * Account sign-in controls built on the gateway. Start initializes the shared gateway, so the
 * handlers below must run after it. The first login handler and the logout handler set the
 * account's logged-in flag when the result code is 0. OnGetUserInfo reads the token and serial
 * numbers from the user-info result and posts them as one comma-joined access_token field to the
 * base server URL.
 */
using UnityEngine;
using System;
using MSDK;
using BestHTTP;
using SimpleJSON;

public class SCertification : MonoBehaviour {
  MSDKGateWay _gateWay;

  // Use this for initialization
  void Start() {
    _gateWay = MSDKGateWay.Instance;
    _gateWay.initialize();
  }

  public void OnCyletixLogin() {
    _gateWay.Login(Heroes.AccountType.Cyletix, (object sender, MSDKResult result) => {
      // Error code 0 means success; any other code only logs the message.
      if (result.ErrorCode == 0) {
        Account.SetIsLogin(true);
      }
      else {
        Debug.LogWarning("Login Fail" + result.ErrorMessge);
      }
    }
    );

  }

  public void OnCyletixLoginInternal() {

  }

  public void OnNaverChannelingLogin() {
    _gateWay.Login(Heroes.AccountType.NaverChanneling, (object sender, MSDKResult result) => {
      // Both branches are empty, so this login leaves the logged-in flag unchanged.
      if (result.ErrorCode == 0) {
      }
      else {

      }
    }
    );


  }

  public void OnLogout() {
    _gateWay.Logout((object sender, MSDKResult result) => {
      if (result.ErrorCode == 0) {
        Account.SetIsLogin(false);
      }
      else if (_gateWay.IsAuthCrashError(result.ErrorCode)) {

      }
    }
     );
  }

  public void OnGetUserInfo() {
    _gateWay.GetUserInfo((object sender, MSDKResult result) => {

      if (result.ErrorCode == 0) {
        // The last serial is read from the nested nkUserInfo object, not from the top level of the
        // result.
        string token = (string)result.ResultJson["npToken"];
        string npsn = (string)result.ResultJson["npsn"];
        JSONNode userInfo = result.ResultJson["nkUserInfo"];
        string cyletixSN = (string)userInfo["CyletixSN"];

        Debug.Log("@@@4444" + npsn);

        // The response is only logged, when the request finished.
        BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new Uri(Context.Instance.URL_BASE), HTTPMethods.Post, (req, res) => {
          if (req.State == BestHTTP.HTTPRequestStates.Finished) {
            Debug.Log(res.DataAsText);
          }
        });
        // The credentials are comma-joined in the same order as in the web board calls: token,
        // then npsn, then the nested serial.
        request.AddField("access_token", string.Format("{0},{1},{2}", token, npsn, cyletixSN));
        request.Send();
      }
      else if (_gateWay.IsAuthCrashError(result.ErrorCode)) {

      }

    }
    );
  }
}
