/*
 * Keeps the score grade handed over by the result panel and uses it to choose between success and
 * failure effects: mission clear or fail sound, medal take or lost sound, success or error
 * haptics, and the fail message. ShowMenu shows a level-up popup if the player's level has risen,
 * then asks the phase manager to play its BGM. These methods read m_scoreGrade, so SetGameResult
 * must be called before them.
 */
using UnityEngine;

public class PanelPopupSagaResultMedal : MonoBehaviour 
{
    /// <summary>
    /// Shown only when the grade is ETC, the failing grade.
    /// </summary>
    [SerializeField] private GameObject objFailMessage;

    private CommonDefines.ScoreGrade m_scoreGrade;

    public void SetGameResult(CommonDefines.ScoreGrade value)
    {
        m_scoreGrade = value;
    }

	private void PlaySoundClear()
    {
        if (m_scoreGrade == CommonDefines.ScoreGrade.ETC)
        {
            MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_MISSIONFAIL);
        }
        else
        {
            MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_MISSIONCLEAR);
        }
    }

    private void ShowMenu()
    {   
        ShowLevelup();

        VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.PlayBGM();
    }

    private void ShowLevelup()
    {
        Player player = Singleton<UserManager>.Instance.LocalUser.playerData;
        // Fires only when a previous level was recorded (above 0) and the current level is higher,
        // for example pre_level 4 with Level 5.
        if (Singleton<GlobalData>.Instance.pre_level > 0 && Singleton<GlobalData>.Instance.pre_level < player.Level)
        {
            // If unlock items are already listed, the unlock popup is shown; otherwise the list is
            // built first and the plain level-up popup is used. Both branches set pre_level to the
            // current level, so the same level-up is not shown twice.
            if (Singleton<GlobalData>.Instance.GetUnlockItemList().Count > 0)
            {
                PanelPopupLevelupUnlock panelPopupLevelup = Singleton<PopupUI>.Instance.GetPanel<PanelPopupLevelupUnlock>("PanelPopupLevelupUnlock");
                panelPopupLevelup.SetData(Singleton<GlobalData>.Instance.pre_level);
                Singleton<GlobalData>.Instance.pre_level = player.Level;
                UIPopupPanelManager.PlayPopup(panelPopupLevelup, true);
            }
            else
            {
                Singleton<GlobalData>.Instance.SetUnlockItemList();
                PanelPopupLevelup panelPopupLevelup = Singleton<PopupUI>.Instance.GetPanel<PanelPopupLevelup>("PanelPopupLevelup");
                panelPopupLevelup.SetData(Singleton<GlobalData>.Instance.pre_level);
                Singleton<GlobalData>.Instance.pre_level = player.Level;
                UIPopupPanelManager.PlayPopup(panelPopupLevelup, true);
            }
        }
    }

    private void ShowBrokenHeart()
    {
        // The fail message and error haptic play only on the failing grade.
        if (m_scoreGrade == CommonDefines.ScoreGrade.ETC)
        {
            objFailMessage.SetActive(true);
            Singleton<HapticManager>.Instance.Play(HapticManager.Type.Notification_error);
        }
    }

    private void ShowMedalTake()
    {
        // The medal-take sound and success haptic play on every non-failing grade.
        if (m_scoreGrade != CommonDefines.ScoreGrade.ETC)
        {
            MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_MEDAL_TAKE);
            Singleton<HapticManager>.Instance.Play(HapticManager.Type.Notification_success);
        }
    }

    private void ShowMedalLost()
    {
        if (m_scoreGrade == CommonDefines.ScoreGrade.ETC)
        {
            MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_MEDAL_LOST);
        }
    }
}
