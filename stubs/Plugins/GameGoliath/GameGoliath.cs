// Stand-in for the GameGoliath analytics SDK: the component on the "Prefab/MCGoliathObject" prefab.
// Nothing is sent; each event is written to the log with the user it belongs to.
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

public class GameGoliath : MonoBehaviour
{
    public static GameGoliath Instance { get; private set; }
    public static string user_id;
    public static string sessionId;
    public static string facebookIdnr;
    public static string facebookBusinessIdnr;

    void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void PostEvent(string eventName, Dictionary<string, object> eventParams) =>
        Debug.Log(string.Format("GameGoliath: {0} {1} (user {2}, session {3}, facebook {4})",
            eventName, JsonSerializer.Serialize(eventParams), user_id, sessionId, facebookIdnr));
}
