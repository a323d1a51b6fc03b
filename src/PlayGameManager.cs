using UnityEngine;

/// <summary>
/// Google Play Games services: sign-in and achievements. The service is not reached here: each
/// request is written to the log, and no sign-in takes place.
/// </summary>
public class PlayGameManager
{
    public enum eAchievementEvent
    {
        WinClassic,
        WinRush,
        FreeRoulettle,
        PremiumRoulettle,
    }

    private static PlayGameManager ms_instance;

    public static PlayGameManager Instance
    {
        get
        {
            if (ms_instance == null)
                ms_instance = new PlayGameManager();
            return ms_instance;
        }
    }

    public void LoginPlayGame()
    {
        Debug.Log("PlayGames: login");
    }

    public void AchievementIncrement(eAchievementEvent achievement)
    {
        Debug.Log("PlayGames: achievement " + achievement + " +1");
    }

    public void ShowAchievementUI()
    {
        Debug.Log("PlayGames: show achievements");
    }
};
