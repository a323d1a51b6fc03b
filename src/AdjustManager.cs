using UnityEngine;

/// <summary>
/// Attribution reports. Instance is the first one placed in a scene, kept across scene loads, and
/// null while there is none. No attribution service is reached here: each report is written to the
/// log.
/// </summary>
public class AdjustManager : MonoBehaviour
{
    public static AdjustManager Instance { get; private set; }

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(this);
        }
    }

    public void SessionFinished(int session_minutes, long chip, long cash, int stamina, int value)
    {
        Debug.Log(string.Format("Adjust: session finished {0} min, chip {1}, cash {2}, stamina {3}, {4}", session_minutes, chip, cash, stamina, value));
    }

    public void Revenue(float price, string product_id, int value, int level)
    {
        Debug.Log(string.Format("Adjust: revenue {0} for {1}, {2}, level {3}", price, product_id, value, level));
    }
};
