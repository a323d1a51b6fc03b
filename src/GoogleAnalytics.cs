using UnityEngine;

/// <summary>
/// Sends the game's analytics events. No analytics service is reached here: each event is written
/// to the log as it would be sent.
/// </summary>
public static class GoogleAnalytics
{
    /// <summary>
    /// Category, action and optional label, in that order.
    /// </summary>
    public static void SendEvent(params string[] values)
    {
        Debug.Log("GoogleAnalytics: event " + string.Join(" / ", values));
    }

    public static void SendEvent(string category, string action, string label, long value)
    {
        Debug.Log(string.Format("GoogleAnalytics: event {0} / {1} / {2} = {3}", category, action, label, value));
    }

    public static void SendEventPurchase(string productId, int amount)
    {
        Debug.Log(string.Format("GoogleAnalytics: purchase {0} x{1}", productId, amount));
    }
};
