using UnityEngine;

/// <summary>
/// Push registration (Google Cloud Messaging). No push service is reached here: the registration
/// is written to the log.
/// </summary>
public class GCMManager
{
    /// <summary>
    /// Registers the user with the whole-hour offset of the local time zone from UTC.
    /// </summary>
    public static void Setup(string user_id, int utc_offset_hours)
    {
        Debug.Log(string.Format("GCM: register user {0}, UTC{1:+0;-0}", user_id, utc_offset_hours));
    }
};
