/*
 * Popup describing one challenge stage. SetData reads the stage's ChallengeSagaData row to fill
 * the mission texts, marks how many of the bronze, silver and gold missions are cleared, and picks
 * the normal or hard mode visuals and the stamina variant. Start spends one stamina from the
 * locally saved saga data, saves and sends that data, then runs the action from SetStartAction;
 * with no stamina it opens the stamina popup instead. SetData and SetStartAction must be called
 * before Start is pressed, and m_buttonBlock stops a second start until the panel is shown again.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;
using TableHeader;

public class PanelPopupStageInfo : UINetPopupPanel
{
    [Serializable]
    public class PageData
    {
        public GameObject objRoot;
        public GameObject btnChange;
    }

    [SerializeField]
    private GameObject btnStart;

    [SerializeField]
    private GameObject objStartWithStamina;

    [SerializeField]
    private GameObject objStartWithoutStamina;

    [SerializeField]
    private GameObject btnBack;

    [SerializeField]
    private UILabel labelStage;

    [SerializeField]
    private UILabel labelMission;

    [SerializeField]
    private UILabel labelBronzeMission;

    [SerializeField]
    private UILabel labelSilverMission;

    [SerializeField]
    private UILabel labelGoldMission;

    [SerializeField]
    private GameObject objNormalMode;

    [SerializeField]
    private GameObject objHardMode;

    [SerializeField]
    private GameObject objClearBronzeMission;

    [SerializeField]
    private GameObject objClearSilverMission;

    [SerializeField]
    private GameObject objClearGoldMission;

    /// <summary>
    /// 1-based stage number, used as the table key and, minus one, as the index into m_list_data;
    /// OnOut resets it to 0.
    /// </summary>
    private int m_stageIndex = 0;
    private Action m_actionStart;

    /// <summary>
    /// Set after a successful start so further Start or Back clicks do nothing; reset in OnIn.
    /// </summary>
    private bool m_buttonBlock = false;

    /// <summary>
    /// Per-stage clear level indexed by stage minus one, where the value is the number of cleared
    /// tiers: 1 means bronze, 2 bronze and silver, 3 all three.
    /// </summary>
    private List<int> m_list_data = new List<int>();

    protected override void OnAwake()
    {
        base.OnAwake();

        UIEventListener.Get(btnStart).onClick = OnClickBtns;
        UIEventListener.Get(btnBack).onClick = OnClickBtns;
    }

    protected override void OnIn(bool IsFirstCall)
    {
        base.OnIn(IsFirstCall);

        m_buttonBlock = false;
    }

    protected override void OnOut()
    {
        base.OnOut();

        m_stageIndex = 0;
    }

    protected override void OnEventEscape()
    {
        if (true == btnBack.activeInHierarchy)
        {
            OnClickBtns(btnBack);
        }
    }

    public void SetData(int stage, List<int> list_data)
    {
        m_stageIndex = stage;
        labelStage.text = m_stageIndex.ToString();

        // Stores a reference to the caller's list, so later changes the caller makes to it are
        // seen here.
        m_list_data = list_data;

        TableHeader_ChallengeSagaData tableData = TableManager.GetData<TableHeader_ChallengeSagaData>(TableManager.TableType.ChallengeSagaData, stage);

        // Each localized term is used as a format string whose {0} takes the row's value; the
        // bronze, silver and gold texts share Mission_Desc and differ only in the value passed.
        labelMission.text = string.Format(LocalizationManager.GetTermTranslation(tableData.Title_Sub_Desc), tableData.ConstraintValue);
        labelBronzeMission.text = string.Format(LocalizationManager.GetTermTranslation(tableData.Mission_Desc), tableData.ClearConditionValue1);
        labelSilverMission.text = string.Format(LocalizationManager.GetTermTranslation(tableData.Mission_Desc), tableData.ClearConditionValue2);
        labelGoldMission.text = string.Format(LocalizationManager.GetTermTranslation(tableData.Mission_Desc), tableData.ClearConditionValue3);

        // Tiers light up cumulatively. For example, 2 shows bronze and silver, and any value
        // outside 0–3 hides all three, the same as 0.
        if (0 == list_data[m_stageIndex - 1])
        {
            objClearBronzeMission.SetActive(false);
            objClearSilverMission.SetActive(false);
            objClearGoldMission.SetActive(false);
        }
        else if (3 == list_data[m_stageIndex - 1])
        {
            objClearGoldMission.SetActive(true);
            objClearSilverMission.SetActive(true);
            objClearBronzeMission.SetActive(true);
        }
        else if (2 == list_data[m_stageIndex - 1])
        {
            objClearGoldMission.SetActive(false);
            objClearSilverMission.SetActive(true);
            objClearBronzeMission.SetActive(true);
        }
        else if (1 == list_data[m_stageIndex - 1])
        {
            objClearGoldMission.SetActive(false);
            objClearSilverMission.SetActive(false);
            objClearBronzeMission.SetActive(true);
        }
        else
        {
            objClearGoldMission.SetActive(false);
            objClearSilverMission.SetActive(false);
            objClearBronzeMission.SetActive(false);
        }

        // Any nonzero IsChallengeABTest value selects the without-stamina visual.
        if (Singleton<GlobalData>.Instance.IsChallengeABTest == 0)
        {
            objStartWithStamina.SetActive(true);
            objStartWithoutStamina.SetActive(false);
        }
        else
        {
            objStartWithStamina.SetActive(false);
            objStartWithoutStamina.SetActive(true);
        }

        // Any nonzero Ishardflag selects the hard-mode visual.
        if (tableData.Ishardflag == 0)
        {
            objNormalMode.SetActive(true);
            objHardMode.SetActive(false);
        }
        else
        {
            objNormalMode.SetActive(false);
            objHardMode.SetActive(true);
        }
    }

    public void SetStartAction(Action action)
    {
        m_actionStart = action;
    }
    
    private void OnClickBtns(GameObject btn)
    {
        if ((btnStart == btn) && (false == m_buttonBlock))
        {
            // Stage, previous level and the pre_score reset are written to GlobalData before the
            // stamina check, so they are set even when the stamina popup opens instead.
            Singleton<GlobalData>.Instance.selected_stage_index = m_stageIndex;
            Singleton<GlobalData>.Instance.pre_level = Singleton<UserManager>.Instance.LocalUser.playerData.Level;
            Singleton<GlobalData>.Instance.pre_score = null;

            JSONSaga saga = Singleton<GlobalData>.Instance.GetSagaDataInLocal();
            // With no local saga data, the click does nothing beyond those writes.
            if (null != saga)
            {
                // Exactly zero stamina opens the stamina popup. The button stays unblocked, so
                // Start can be pressed again after a refill.
                if (0 == saga.stamina)
                {
                    MonoSingleton<SoundManager>.Instance.PlayClip(AttachedSoundData.UI_NOTIFICATION);

                    // 무료 스태미나 구매 확인 팝업 오픈
                    PanelPopupStamina panelStamina = Singleton<PopupUI>.Instance.GetPanel<PanelPopupStamina>("PanelPopupStamina");
                    UIPopupPanelManager.PlayPopup(panelStamina);
                }
                else
                {
                    MonoSingleton<SoundManager>.Instance.PlayBtnSE(null);
                    saga.stamina--;

                    // A recovery timer starts at the current UTC ticks only if none is running
                    // (0). A running timer keeps its original start.
                    if (0 == saga.recovertime)
                    {
                        saga.recovertime = DateTime.UtcNow.Ticks;
                    }

                    // The decremented saga is saved locally and sent to the server before the
                    // start action runs.
                    Singleton<GlobalData>.Instance.SaveSagaDataInLocal(saga);
                    MonoSingleton<WWWManager>.Instance.RequestUpdateSaga(Singleton<UserManager>.Instance.LocalUser.playerData.SessionID, saga);

                    m_actionStart();

                    if (true == VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsNetPlay())
                    {
                        Singleton<GameObjectNetworkFrame>.Instance.SendSagaStartVer2();
                    }

                    // Passes this stage's stored clear level from m_list_data to GlobalData.
                    Singleton<GlobalData>.Instance.SetSagaFirstClear(m_list_data[m_stageIndex - 1]);

                    m_buttonBlock = true;
                }
            }
        }
        else if (btnBack == btn && false == m_buttonBlock)
        {
            // Back is ignored once a start has gone through, through the m_buttonBlock check
            // above.
            MonoSingleton<SoundManager>.Instance.PlayBtnSE(btn);
            Out(true);
        }

    }
}
