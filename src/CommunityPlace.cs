/*
 * Community screen that opens six boards in the web view of the gateway. Each click handler
 * records an analytics event, then passes a localized title and a board address from Context to
 * DoOpenWeb, which builds the credential string from the current account and the selected
 * character.
 */
using System.Text;
using UnityEngine;

public class CommunityPlace : MonoBehaviour {

  /// <summary>
  /// Called by name through CWindow's show notification; it takes no action whether or not the
  /// animation has finished.
  /// </summary>
  public void OnShowNotify(bool finisedAni) {
    if (finisedAni) {
    }
  }

  /// <summary>
  /// Opens a board in the SDK web view. Credentials go in as "access_token=token,NPID,CyletixSN",
  /// and "&amp;cid=..." is added only when a character is selected.
  /// </summary>
  private void DoOpenWeb(string title, string url) {
    Account account = Account.Get;
    StringBuilder builder = new StringBuilder();
    builder.AppendFormat("access_token={0},{1},{2}", account.AccessToken, account.NPID, account.CyletixSN);

    GameCharacter character = CharacterManager.Instance.SeletedCharacter;
    if (character != null) {
      builder.AppendFormat(string.Format("&cid={0}", character.CIDSTR));
    }

    // The board URL is passed unchanged, and the credentials travel separately as the third
    // argument.
    MSDK.MSDKGateWay.Instance.OpenWeb(title, url, builder.ToString());
    Debug.Log("URL : " + url);
  }

  public void OnClickSVBoard() {
    AnalyticsBox.ClickAnalytics("ON_SERVER_BOADRD_CLICK");
    DoOpenWeb(Localization.Get("server_board"), Context.Instance.ServerBoardWeb);
  }

  public void OnClickAttBoard() {
    AnalyticsBox.ClickAnalytics("ON_ATT_BOADRD_CLICK");
    DoOpenWeb(Localization.Get("attack_board"), Context.Instance.TipBoardWeb);
  }

  public void OnClickEvBoard() {
    AnalyticsBox.ClickAnalytics("ON_EVENT_BOADRD_CLICK");
    DoOpenWeb(Localization.Get("event_board"), Context.Instance.EventBoardWeb);
  }

  public void OnClickScreenShot() {
    AnalyticsBox.ClickAnalytics("ON_SCREEN_BOADRD_CLICK");
    DoOpenWeb(Localization.Get("screen_shot"), Context.Instance.ScreenBoardWeb);
  }

  public void OnClickArt() {
    AnalyticsBox.ClickAnalytics("ON_ART_BOADRD_CLICK");
    DoOpenWeb(Localization.Get("enthusiast_art"), Context.Instance.FanArtBoardWeb);
  }

  public void OnClickComic() {
    AnalyticsBox.ClickAnalytics("ON_COMIC_BOADRD_CLICK");
    DoOpenWeb(Localization.Get("comic_strips"), Context.Instance.CartoonBoardWeb);
  }

}
