/*
 * Announces a level-up and its reward: on opening it reads the reward row linked to the player's
 * current level and shows one or two of its cash, chip and stamina amounts. On OK it opens an
 * unlock popup for each Rush or Timeattack mode whose unlock level lies above the level given to
 * SetData and at most the current level. It shows the rate prompt only when none opened, then
 * closes.
 */
using UnityEngine;
using System.Collections.Generic;
using NetworkCommon;

public class PanelPopupLevelup : UINetPopupPanel
{
    [SerializeField] private GameObject btnOk;
    [SerializeField] private UILabel labelLevel;

    [SerializeField] private GameObject objSingle;
    [SerializeField] private GameObject objDouble;

    [SerializeField] private UILabel labelSingleName;
    [SerializeField] private UISprite sprSingleIcon;
    [SerializeField] private UILabel labelSingleReward;

    [SerializeField] private UILabel[] labelDoubleName;
    [SerializeField] private UISprite[] sprDoubleIcon;
    [SerializeField] private UILabel[] labelDoubleReward;
    [SerializeField] private PanelPopupLevelupEvent eventContent;

    private List<TableHeader.Enum_ItemType> m_listType;
    private int m_pre_level;

    protected override void OnAwake()
    {
        base.OnAwake();

        UIEventListener.Get(btnOk).onClick = OnClickBtn;
    }

    protected override void OnIn(bool isFirstCall)
    {
        base.OnIn(isFirstCall);
        MonoSingleton<SoundManager>.Instance.PlayClip(AttachedSoundData.UI_LEVELUP);
        // The label starts one below the current level, e.g. Level 12 shows 11.
        labelLevel.text = (Singleton<UserManager>.Instance_noneCreate.LocalUser.playerData.Level - 1).ToString();

        // The reward comes from the UserLevel row of the level just reached.
        var data = TableManager.GetData<TableHeader.TableHeader_UserLevel>(TableManager.TableType.UserLevel, Singleton<UserManager>.Instance_noneCreate.LocalUser.playerData.Level);

        var levelupReward = TableManager.GetData<TableHeader.TableHeader_Reward>(TableManager.TableType.Reward, data.RewardID);


        SetRewardType(levelupReward);

        // With zero or three reward types neither branch runs, so both layouts keep their previous
        // active state.
        if (m_listType.Count == 1)
        {
            objSingle.SetActive(true);
            objDouble.SetActive(false);

            labelSingleName.text = string.Format("{0}", GetRewardName(m_listType[0]));
            sprSingleIcon.spriteName = CommonDefines.GetDefaultItemIconName(m_listType[0], TableHeader.Enum_EquipType.none);
            // {0:#,0} groups thousands, e.g. 2500 shows as 2,500.
            labelSingleReward.text = string.Format("{0:#,0}", GetRewardValue(levelupReward, m_listType[0]));

        }
        else if (m_listType.Count == 2)
        {
            objSingle.SetActive(false);
            objDouble.SetActive(true);

            labelDoubleName[0].text = string.Format("{0}", GetRewardName(m_listType[0]));
            labelDoubleName[1].text = string.Format("{0}", GetRewardName(m_listType[1]));
            sprDoubleIcon[0].spriteName = CommonDefines.GetDefaultItemIconName(m_listType[0], TableHeader.Enum_EquipType.none);
            sprDoubleIcon[1].spriteName = CommonDefines.GetDefaultItemIconName(m_listType[1], TableHeader.Enum_EquipType.none);
            labelDoubleReward[0].text = string.Format("{0:#,0}", GetRewardValue(levelupReward, m_listType[0]));
            labelDoubleReward[1].text = string.Format("{0:#,0}", GetRewardValue(levelupReward, m_listType[1]));
        }
    }

    /// <summary>
    /// Level before the level-up; it bounds the unlock search on OK and is 0 until set, so then
    /// every unlock at or below the current level qualifies.
    /// </summary>
    public void SetData( int pre_level )
    {
        m_pre_level = pre_level;
    }

    protected override void OnOut()
    {
        base.OnOut();
    }

    protected override void OnEventEscape()
    {
        if (btnOk.activeInHierarchy)
        {
            OnClickBtn(btnOk);
        }
    }

    private void OnClickBtn(GameObject btn)
    {
        MonoSingleton<SoundManager>.Instance.PlayBtnSE();

        if (btn == btnOk)
        {
            bool isUnlock = false;

            var listUnlockLvl = Singleton<TableHeader.TableDataManager>.Instance.GetEnumerable<int, TableHeader.TableHeader_ModeUnlockLevel>();
            if (listUnlockLvl != null)
            {
                var enumerator = listUnlockLvl.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var data = enumerator.Current.Value;
                    // Half-open range: pre_level 4 and current level 6 match rows with LV 5 and 6,
                    // and each matching row opens its own popup.
                    if (data.LV > m_pre_level && data.LV <= Singleton<UserManager>.Instance.LocalUser.playerData.Level)
                    {
                        // Rows for other game modes neither open a popup nor suppress the rate
                        // prompt.
                        if (data.GameMode == TableHeader.Enum_GameMode_Type.Rush)
                        {
                            PanelPopupUnlock popup = Singleton<PopupUI>.Instance.GetPanel<PanelPopupUnlock>("PanelPopupUnlockRush");
                            popup.SetData(data.GameMode);
                            UIPopupPanelManager.PlayPopup(popup);

                            isUnlock = true;
                        }
                        else if (data.GameMode == TableHeader.Enum_GameMode_Type.Timeattack)
                        {
                            PanelPopupUnlock popup = Singleton<PopupUI>.Instance.GetPanel<PanelPopupUnlock>("PanelPopupUnlockTimeRace");
                            popup.SetData(data.GameMode);
                            UIPopupPanelManager.PlayPopup(popup);

                            isUnlock = true;
                        }
                    }
                }
            }

            if (!isUnlock)
            {
                Singleton<GlobalData>.Instance.ShowPopupRate();
            }

            Out();
        }
    }

    /// <summary>
    /// The order Cash, Chip, Stamina fixes which reward fills slot 0 and slot 1 of the double
    /// layout; a reward with only chip and stamina puts chip first.
    /// </summary>
    private void SetRewardType(TableHeader.TableHeader_Reward t_reward)
    {
        m_listType = new List<TableHeader.Enum_ItemType>();
        if (t_reward.Cash > 0)
        {
            m_listType.Add(TableHeader.Enum_ItemType.Cash);
        }
        if (t_reward.Chip > 0)
        {
            m_listType.Add(TableHeader.Enum_ItemType.Chip);
        }
        if (t_reward.Stamina > 0)
        {
            m_listType.Add(TableHeader.Enum_ItemType.Stamina);
        }
    }

    /// <summary>
    /// Returns a fixed English text for the three reward types and an empty string for any other.
    /// </summary>
    private string GetRewardName(TableHeader.Enum_ItemType type)
    {
        string name = string.Empty;
        if (type == TableHeader.Enum_ItemType.Cash)
        {
            name = "Cash";
        }
        else if (type == TableHeader.Enum_ItemType.Chip)
        {
            name = "Chip";
        }
        else if (type == TableHeader.Enum_ItemType.Stamina)
        {
            name = "Stamina";
        }
        return name;
    }

    /// <summary>
    /// Mirrors GetRewardName, returning 0 for any other type.
    /// </summary>
    private int GetRewardValue(TableHeader.TableHeader_Reward t_reward, TableHeader.Enum_ItemType type)
    {
        int value = 0;
        if (type == TableHeader.Enum_ItemType.Cash)
        {
            value = t_reward.Cash;
        }
        else if (type == TableHeader.Enum_ItemType.Chip)
        {
            value = t_reward.Chip;
        }
        else if (type == TableHeader.Enum_ItemType.Stamina)
        {
            value = t_reward.Stamina;
        }
        return value;
    }
}
