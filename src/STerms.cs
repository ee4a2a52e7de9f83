using UnityEngine;
using System;
using BestHTTP;

public class STerms : MonoBehaviour {
  [SerializeField] private UILabel _lbTerms;

  public void Awake() {
    // Fades the terms window in as soon as the object wakes, before the terms text arrives.
    gameObject.GetComponentInChildren<CWindow>().OnShowAnimateAlpha();
  }

  public void Start() {
    DoGetTerms();
  }

  private void DoGetTerms() {
  }

  /// <summary>
  /// Only the Finished state puts text on the label. On error or timeout the label keeps its
  /// previous text.
  /// </summary>
  private void OnResponse(HTTPRequest req, HTTPResponse res) {
    switch (req.State) {
      // The request finished without any problem.
      case HTTPRequestStates.Finished:
        String message = res.DataAsText;

        Debug.Log(message);

        _lbTerms.text = message;

        break;

      // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
      case HTTPRequestStates.Error:
        break;

      // The request did not finish in the given time.
      case HTTPRequestStates.TimedOut:
        break;
    }
  }

  private void OnAgreement() {
    PrefsApplicationData.SetIsTerms(true);
  }

  /// <summary>
  /// Declining the terms records the choice and then quits the app.
  /// </summary>
  private void OnCancel() {
    PrefsApplicationData.SetIsTerms(false);
    Application.Quit();
  }
}
