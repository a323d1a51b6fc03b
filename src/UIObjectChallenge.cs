/*
 * Shows one stage button on a challenge map. SetDate takes a one-based stage number and a list of
 * medal counts per stage, where an entry above zero means cleared. It picks a medal, a clear or
 * lock icon (hard variants come from the table row's Ishardflag), then marks the current stage. A
 * click saves the stage in PlayerPrefs and opens either a level-lock popup or a stage-info popup
 * that carries the start action. SetLock blocks clicks, and an empty number label makes the button
 * ignore clicks.
 */
using UnityEngine;
using System.Collections.Generic;
public class UIObjectChallenge : MonoBehaviourObject
{
    [SerializeField]
    UISprite sprChallengeIcon;
    [SerializeField]
    UISprite sprMedalIcon;
    [SerializeField]
    UILabel labelChallengeNum;
    [SerializeField]
    GameObject objSelectEff;
    [SerializeField]
    GameObject btnChallenge;
    [SerializeField]
    UnityEngine.GameObject objMedalIcon;
    [SerializeField]
    UnityEngine.GameObject objPaticle;
    [SerializeField]
    UnityEngine.Animation animClear;
    [SerializeField]
    UnityEngine.GameObject objHardIcon;
    
    /// <summary>
    /// The one-based stage number, used both as the table key and, minus one, as the list index.
    /// </summary>
    int m_index;
    bool m_bButtonLock;
    /// <summary>
    /// Medal counts per stage at index stage-1; a null list is treated as no progress.
    /// </summary>
    List<int> m_list_data;
    System.Action m_actionStart;
    
    static string CLEAR = "BtnStageClear";
    static string CLEAR_HARD = "BtnStageClearHard";
    static string CURRENT = "BtnStageSelect";
    static string CURRENT_HARD = "BtnStageSelectHard";
    static string LOCK = "BtnStageLock";
    static string LOCK_HARD = "BtnStageLockHard";
    static string NONE = string.Empty;

    static string BRONZE = "IconMedalBronze";
    static string SILVER = "IconMedalSilver";
    static string GOLD = "IconMedalGold";

    void Awake()
    {
        UIEventListener.Get(btnChallenge).onClick = OnClickBtn;
    }
    /// <summary>
    /// The effects are hidden on disable, so they stay off when the button is enabled again until
    /// SetDate or OpenChallenge turns them on.
    /// </summary>
    void OnDisable()
    {
        objPaticle.SetActive(false);
        objSelectEff.SetActive(false);
    }
    public void SetDate(int stage, List<int> list_data)
    {
        m_index = stage;
        m_bButtonLock = false;
        m_list_data = list_data;
        this.objSelectEff.SetActive(false);
        this.objPaticle.SetActive(false);
        TableHeader.TableHeader_ChallengeSagaData temp = TableManager.GetData<TableHeader.TableHeader_ChallengeSagaData>(TableManager.TableType.ChallengeSagaData, m_index);
         // A count of 3 or more shows gold, 2 shows silver and 1 shows bronze, so a count of 5 is
         // gold.
         if (m_list_data != null && m_list_data[stage-1] > 0)
        {
            this.objMedalIcon.SetActive(true);
            this.labelChallengeNum.text = stage.ToString();
            if (m_list_data[stage - 1] >= 3)
            {
                sprMedalIcon.spriteName = GOLD;
            }
            else if (m_list_data[stage - 1] >= 2)
            {
                sprMedalIcon.spriteName = SILVER;
            }
            else if (m_list_data[stage - 1] >= 1)
            {
                sprMedalIcon.spriteName = BRONZE;
            }
           
            // An Ishardflag of 0 uses the normal sprites; any other value uses the hard variants.
            if (temp.Ishardflag == 0)
            {
                this.sprChallengeIcon.spriteName = CLEAR;
            }
            else
            {
                this.sprChallengeIcon.spriteName = CLEAR_HARD;
            }
        }
        else
        {
            this.objMedalIcon.SetActive(false);
            this.labelChallengeNum.text = string.Empty;
            this.sprMedalIcon.spriteName = NONE;
            if (temp.Ishardflag == 0)
            {
                this.sprChallengeIcon.spriteName = LOCK;
            }
            else
            {
                this.sprChallengeIcon.spriteName = LOCK_HARD;
            }
        }

        // The current stage overrides the clear or lock icon and always shows its number; with no
        // list, stage 1 is current.
        if ((m_list_data == null && stage == 1) || ((m_list_data != null && GetChallengeCurrentStage(stage))))
        {
            this.labelChallengeNum.text = stage.ToString();
            if (temp.Ishardflag == 0)
            {
                this.sprChallengeIcon.spriteName = CURRENT;
            }
            else
            {
                this.sprChallengeIcon.spriteName = CURRENT_HARD;
            }
            this.objSelectEff.SetActive(true);
        }

    }

    public void SetStartAction(System.Action action)
    {
        m_actionStart = action;
    }

    void OnClickBtn(GameObject btn)
    {
        if (m_bButtonLock)
        {
            return;
        }
        if (btn == this.btnChallenge)
        {
            // The label is empty only for locked, non-current stages set by SetDate or SetClear,
            // so clicks on those do nothing.
            if (string.IsNullOrEmpty(labelChallengeNum.text))
            {
                return;
            }
            MonoSingleton<SoundManager>.Instance.PlayBtnSE();
            // The stage is saved before the level check, so a level-locked attempt still stores
            // it.
            PlayerPrefs.SetInt("cur_stage", m_index);
            TableHeader.TableHeader_ChallengeSagaData temp = TableManager.GetData<TableHeader.TableHeader_ChallengeSagaData>(TableManager.TableType.ChallengeSagaData, m_index);
            // The level is raised to at least 1, so a level of 0 is compared as 1 against
            // UnlockLevel.
            int character_level = System.Math.Max(Singleton<UserManager>.Instance.LocalUser.playerData.Level, 1);
            if (character_level < temp.UnlockLevel)
            {
                PanelPopupSagaLock panelObj = Singleton<PopupUI>.Instance.GetPanel<PanelPopupSagaLock>("PanelPopupSagaLock");
                panelObj.SetData(temp.UnlockLevel);
                UIPopupPanelManager.PlayPopup(panelObj);
            }
            else
            {
                PanelPopupStageInfo panelObj = Singleton<PopupUI>.Instance.GetPanel<PanelPopupStageInfo>("PanelPopupStageInfo");
                panelObj.SetData(m_index, m_list_data);
                panelObj.SetStartAction(m_actionStart);
                UIPopupPanelManager.PlayPopup(panelObj);

            }
        }
    }

    /// <summary>
    /// Always uses the normal lock sprite whatever the hard flag, and leaves the medal icon object
    /// as it is.
    /// </summary>
    public void SetClear()
    {
        this.labelChallengeNum.text = string.Empty;
        this.sprMedalIcon.spriteName = NONE;
        this.sprChallengeIcon.spriteName = LOCK;
        this.objSelectEff.SetActive(false);
    }

    public void PlayClearAnimation()
    {
        this.animClear.Play();
        MonoSingleton<SoundManager>.Instance.PlayClip(AttachedSoundData.UI_MAP_SELECT);
    }

    public float GetAnimationTime()
    {
        return this.animClear["ChallengeUnlock"].length;
    }

    /// <summary>
    /// Shows the stage as newly opened with particles. The clear sprite set in the medal branch is
    /// then replaced by the current-stage sprite.
    /// </summary>
    void OpenChallenge()
    {
        this.objSelectEff.SetActive(false);
        this.objPaticle.SetActive(true);
        if (m_list_data[m_index - 1] > 0)
        {
            this.labelChallengeNum.text = m_index.ToString();
            if (m_list_data[m_index - 1] >= 3)
            {
                this.sprMedalIcon.spriteName = GOLD;
            }
            else if (m_list_data[m_index - 1] >= 2)
            {
                this.sprMedalIcon.spriteName = SILVER;
            }
            else if (m_list_data[m_index - 1] >= 1)
            {
                this.sprMedalIcon.spriteName = BRONZE;
            }
            this.sprChallengeIcon.spriteName = CLEAR;
        }

        TableHeader.TableHeader_ChallengeSagaData temp = TableManager.GetData<TableHeader.TableHeader_ChallengeSagaData>(TableManager.TableType.ChallengeSagaData, m_index);
        this.labelChallengeNum.text = m_index.ToString();
        if (temp.Ishardflag == 0)
        {
            this.sprChallengeIcon.spriteName = CURRENT;
        }
        else
        {
            this.sprChallengeIcon.spriteName = CURRENT_HARD;
        }
        this.objSelectEff.SetActive(true);
    }

    public void SetLock(bool enabled)
    {
        m_bButtonLock = enabled;
    }

    /// <summary>
    /// Counts every stage with a count above zero, wherever it sits in the list, plus one; the list
    /// 3,1,0,0 gives 3, so stage 3 is current.
    /// </summary>
    bool GetChallengeCurrentStage(int stage)
    {
        int cur = 1;
        for (int i = 0; i < m_list_data.Count; i++)
        {
            if (m_list_data[i] > 0)
            {
                cur++;
            }
        }
        if (cur == stage)
        {
            return true;
        }
        return false;
    }
}
