/*
 * Static helpers that forward custom events to Unity Analytics and set its user id.
 */
using System.Collections.Generic;

using UnityEngine.Analytics;
using BestHTTP;

public class AnalyticsBox
{
	public static readonly string ON_BANNER = "ONCLICK_BANNER";

    public static void ClickAnalytics(string tag)
    {
        // Sends the event name alone, with no parameters.
        Analytics.CustomEvent(tag, null);
    }

    public static void NormalAnalytics(RequestTag tag, int errorcode)
    {
        // The RequestTag's enum name becomes the event name and the error code is sent as
        // "Result". For example, tag X with code 0 sends event "X" with Result=0.
        string eventName = tag.ToString();
        Dictionary<string, object> dic = new Dictionary<string, object>();
        dic.Add("Result", errorcode);

        Analytics.CustomEvent(eventName, dic);
    }

	public static void Put(string tag, Dictionary<string, object> dic)
	{
		Analytics.CustomEvent(tag, dic);
	}

    public static void EnterAnalytics()
    {
        Account account = Account.Get;
        if (account != null)
        {
            // If there is an account its CyletixSN is the user id, otherwise "Guest" is used.
            Analytics.SetUserId(account.CyletixSN);
        }
        else
        {
            Analytics.SetUserId("Guest");
        }
    }

}
