/*
 * Shows the end-of-stage result popup for a saga challenge stage. A caller passes the stage, score
 * grade, points and a result callback to SetData, which stores them, shows the matching medal icon
 * and runs PlayResult to fill the labels, play sounds and switch between the clear and fail
 * layouts. The ETC grade is treated as failure throughout. All three buttons go to OnClickBtn,
 * which reports a PhasePlayEndType through the stored callback: None for menu, RetryGame after
 * spending one locally saved stamina, and NextStage or None for next.
 */
using System;
using UnityEngine;
using TableHeader;

public class PanelPopupSagaResult : UIPopupPanel
{
    /// <summary>
    /// Receives the same grade, so its sounds, haptics and fail message follow this result.
    /// </summary>
    [SerializeField] private PanelPopupSagaResultMedal scriptMedals;
    [SerializeField] private GameObject objClear;
    [SerializeField] private GameObject objClear2;
    [SerializeField] private GameObject objClearBtn;
    [SerializeField] private GameObject objFail;
    [SerializeField] private GameObject objFail2;
    [SerializeField] private GameObject objFailBtn;
    [SerializeField] private GameObject objFailMessage;
    [SerializeField] private GameObject btnMenu;
    [SerializeField] private GameObject btnNext;
    [SerializeField] private GameObject btnRetry;
    [SerializeField] private UILabel labelClearPoint;
    [SerializeField] private UILabel labelFailPoint;
    [SerializeField] private GameObject objGold;
    [SerializeField] private GameObject objSilver;
    [SerializeField] private GameObject objBronze;
    [SerializeField] private GameObject objHeart;
    [SerializeField] private UILabel labelGoalBronze;
    [SerializeField] private UILabel labelGoalSilver;
    [SerializeField] private UILabel labelGoalGold;
    /// <summary>
    /// Set by SetData and invoked by OnClickBtn with the player's choice.
    /// </summary>
    private Action<CommonDefines.PhasePlayEndType> m_eventResult;

    private CommonDefines.ScoreGrade m_grade;
    private int m_gamepoint;
    private int m_stage_index;

    private void Awake()
    {
        // All three buttons share one handler, which tells them apart by comparing the clicked
        // GameObject.
        UIEventListener.Get(btnMenu).onClick = OnClickBtn;
        UIEventListener.Get(btnRetry).onClick = OnClickBtn;
        UIEventListener.Get(btnNext).onClick = OnClickBtn;
    }

    public void SetData(int stage, CommonDefines.ScoreGrade grade, int game_point, Action<CommonDefines.PhasePlayEndType> eventResult)
    {
        MonoSingleton<SoundManager>.Instance.StopBGM();

        m_stage_index = stage;
        m_grade = grade;
        m_gamepoint = game_point;
        m_eventResult = eventResult;

        scriptMedals.SetGameResult(grade);

        // All four icons are hidden first so a reused panel shows only one; a grade outside the
        // four listed values leaves every icon hidden.
        objGold.SetActive(false);
        objSilver.SetActive(false);
        objBronze.SetActive(false);
        objHeart.SetActive(false);
        if (m_grade == CommonDefines.ScoreGrade.Gold)
        {
            objGold.SetActive(true);
        }
        else if (m_grade == CommonDefines.ScoreGrade.Silver)
        {
            objSilver.SetActive(true);
        }
        else if (m_grade == CommonDefines.ScoreGrade.Bronze)
        {
            objBronze.SetActive(true);
        }
        else if (m_grade == CommonDefines.ScoreGrade.ETC)
        {
            objHeart.SetActive(true);
        }

        // Runs last so the fields set above are in place before the labels and layout read them.
        PlayResult();
    }

    private void PlayResult()
    {
        MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.UI_CHALLENGERESULT);

        labelClearPoint.text = m_gamepoint.ToString();
        labelFailPoint.text = m_gamepoint.ToString();

        // The goal row is looked up by stage index, and all three goal labels use the same
        // translated description as a format string, each filled with a different condition value.
        // For example, "Score {0}" with values 1000, 2000 and 3000 gives three lines.
        var goaldata = Singleton<TableManager>.Instance.GetItemDetailData<TableHeader_ChallengeSagaData>(m_stage_index);
        labelGoalBronze.text = string.Format(I2.Loc.LocalizationManager.GetTermTranslation(goaldata.Mission_Desc), goaldata.ClearConditionValue1);
        labelGoalSilver.text = string.Format(I2.Loc.LocalizationManager.GetTermTranslation(goaldata.Mission_Desc), goaldata.ClearConditionValue2);
        labelGoalGold.text = string.Format(I2.Loc.LocalizationManager.GetTermTranslation(goaldata.Mission_Desc), goaldata.ClearConditionValue3);

        // ETC is the failing grade: it plays the fail sound, shows the fail layout and reads no
        // saga data.
        if (m_grade == CommonDefines.ScoreGrade.ETC)
        {
            MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_CHALLENGEFAIL);

            objClear.SetActive(false);
            objClear2.SetActive(false);
            objClearBtn.SetActive(false);

            objFail.SetActive(true);
            objFail2.SetActive(true);
            objFailBtn.SetActive(true);
        }
        else
        {
            // Reads the locally saved saga progress; sagadata is a comma-separated list with one
            // entry per stage, counted from stage 1.
            var saga = Singleton<GlobalData>.Instance.GetSagaDataInLocal();
            if (saga != null)
            {
                var split_saga_data = saga.sagadata.Split(',');

                // A zero entry for this stage marks a first clear. For example, with sagadata
                // "3,0,0", stage 2 reads "0" and 2 < 3 sets the flag; stage 3 also reads "0", but
                // 3 < 3 fails, so the last stage never sets it.
                if (int.Parse(split_saga_data[m_stage_index - 1]) == 0 && m_stage_index < split_saga_data.Length)
                {
                    // 첫클리어라면
                    Singleton<GlobalData>.Instance.challenge_move_event = true;
                }

                // The crowd sound matches the medal, and the clear layout is switched on only
                // inside this saga-found branch.
                if (m_grade == CommonDefines.ScoreGrade.Gold)
                {
                    MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_GOLDMEDALCROWD);
                }
                else if (m_grade == CommonDefines.ScoreGrade.Silver)
                {
                    MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_SILVERMEDALCROWD);
                }
                else if (m_grade == CommonDefines.ScoreGrade.Bronze)
                {
                    MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_BRONZEMEDALCROWD);
                }

                objClear.SetActive(true);
                objClear2.SetActive(true);
                objClearBtn.SetActive(true);

                objFail.SetActive(false);
                objFail2.SetActive(false);
                objFailBtn.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Returns the first positive amount, checked in the order Cash, Chip, Stamina; returns 0 when
    /// none is above zero.
    /// </summary>
    private int GetRewardValue(TableHeader_Reward _reward)
    {
        if (_reward.Cash > 0)
        {
            return _reward.Cash;
        }
        if (_reward.Chip > 0)
        {
            return _reward.Chip;
        }
        if (_reward.Stamina > 0)
        {
            return _reward.Stamina;
        }

        return 0;
    }

    /// <summary>
    /// Uses the same Cash-then-Chip priority as GetRewardValue; any other reward, including a
    /// Stamina-only one, gets the Cash icon.
    /// </summary>
    private string GetRewardIconType(TableHeader_Reward _reward)
    {
        if (_reward.Cash > 0)
        {
            return CommonDefines.GetDefaultItemIconName(Enum_ItemType.Cash, Enum_EquipType.none);
        }
        if (_reward.Chip > 0)
        {
            return CommonDefines.GetDefaultItemIconName(Enum_ItemType.Chip, Enum_EquipType.none);
        }

        return CommonDefines.GetDefaultItemIconName(Enum_ItemType.Cash, Enum_EquipType.none);
    }

    private void OnClickBtn(GameObject btn)
    {
        MonoSingleton<SoundManager>.Instance.PlayBtnSE();

        if (btn == btnMenu)
        {
            // Menu reports None and closes the panel at once.
            Utility.SafeInvoke<CommonDefines.PhasePlayEndType>(m_eventResult, CommonDefines.PhasePlayEndType.None);
            Out();
        }
        else if (btn == btnRetry)
        {
            var saga = Singleton<GlobalData>.Instance.GetSagaDataInLocal();
            if (saga != null)
            {
                // With no stamina left, only the stamina charge popup opens and no result is
                // reported, so the player stays on this panel.
                if (saga.stamina == 0)
                {
                    PanelPopupStamina panelPopupChargeHeart = Singleton<PopupUI>.Instance.GetPanel<PanelPopupStamina>("PanelPopupStamina");
                    UIPopupPanelManager.PlayPopup(panelPopupChargeHeart);
                }
                else
                {
                    // Spends one stamina. recovertime is set to the current UTC ticks only when it
                    // is 0, so a countdown that is already running keeps its start.
                    saga.stamina--;
                    if (saga.recovertime == 0)
                    {
                        saga.recovertime = System.DateTime.UtcNow.Ticks;
                    }

                    // Saves locally first, then sends the data to the server with the session ID,
                    // and only then reports the retry.
                    Singleton<GlobalData>.Instance.SaveSagaDataInLocal(saga);
                    MonoSingleton<WWWManager>.Instance.RequestUpdateSaga(Singleton<UserManager>.Instance.LocalUser.playerData.SessionID, saga);

                    var playEndcallback = m_eventResult;
                    Utility.SafeInvoke<CommonDefines.PhasePlayEndType>(playEndcallback, CommonDefines.PhasePlayEndType.RetryGame);
                }
            }
        }
        else if (btn == btnNext)
        {
            // Stores the index of the stage just played under "cur_stage".
            PlayerPrefs.SetInt("cur_stage", m_stage_index);

            var saga_data = Singleton<TableDataManager>.Instance.GetEnumerable<int, TableHeader_ChallengeSagaData>();
            if (saga_data != null)
            {
                // Counts the table rows by walking the enumerator, because only an enumerable is
                // returned.
                var it = saga_data.GetEnumerator();
                int cnt = 0;
                while (it.MoveNext())
                {
                    cnt++;
                }

                // A stage index equal to the row count means the last stage. With 30 rows, stage
                // 30 shows the "Challenge_Continued" message and reports None only after OK is
                // pressed, while stage 12 reports NextStage at once.
                if (m_stage_index == cnt)
                {
                    // 챌린지의 끝이라면, 메인으로 보내주자.
                    PanelPopupMessage popupMessage = Singleton<PopupUI>.Instance.GetPanel<PanelPopupMessage>("PanelPopupMessage");
                    popupMessage.SetData(CommonDefines.MessageType.OK, I2.Loc.LocalizationManager.GetTermTranslation("Challenge_Continued"),
                        () =>
                        {
                            Utility.SafeInvoke<CommonDefines.PhasePlayEndType>(m_eventResult, CommonDefines.PhasePlayEndType.None);
                        });
                    UIPopupPanelManager.PlayPopup(popupMessage);
                }
                else
                {
                    Utility.SafeInvoke<CommonDefines.PhasePlayEndType>(m_eventResult, CommonDefines.PhasePlayEndType.NextStage);
                }
            }
            else
            {
                // With no table data, falls back to None, the same as the menu button.
                Utility.SafeInvoke<CommonDefines.PhasePlayEndType>(m_eventResult, CommonDefines.PhasePlayEndType.None);
            }

            // Closes the panel on every Next path, including while the last-stage message is still
            // open.
            Out();
        }
    }
}
