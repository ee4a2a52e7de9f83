/*
 * User content screen that opens three boards in the gateway's web view, building the same
 * credential string as CommunityPlace but without recording analytics.
 */
using System.Text;
using UnityEngine;

public class UccPlace : MonoBehaviour {

  /// <summary>
  /// Called by name through CWindow's show notification; it takes no action.
  /// </summary>
  public void OnShowNotify(bool finisedAni) {
    if (finisedAni) {
    }
  }

  /// <summary>
  /// Adds the character ID only when one is selected; the URL is passed unchanged and the
  /// credentials travel separately.
  /// </summary>
  private void DoOpenWeb(string title, string url) {
    Account account = Account.Get;
    StringBuilder builder = new StringBuilder();
    builder.AppendFormat("access_token={0},{1},{2}", account.AccessToken, account.NPID, account.CyletixSN);

    GameCharacter character = CharacterManager.Instance.SeletedCharacter;
    if (character != null) {
      builder.AppendFormat(string.Format("&cid={0}", character.CIDSTR));
    }

    MSDK.MSDKGateWay.Instance.OpenWeb(title, url, builder.ToString());
    Debug.Log("URL : " + url);
  }

  public void OnClickScreenShot() {
    DoOpenWeb(Localization.Get("screen_shot"), Context.Instance.ScreenBoardWeb);
  }

  public void OnClickArt() {
    DoOpenWeb(Localization.Get("enthusiast_art"), Context.Instance.FanArtBoardWeb);
  }

  public void OnClickComic() {
    DoOpenWeb(Localization.Get("comic_strips"), Context.Instance.CartoonBoardWeb);
  }

}
