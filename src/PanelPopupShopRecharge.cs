/*
 * Confirmation popup that shows a chip cost and a durability value. On OK it either proceeds, or
 * sends the player to a chip shop when the cost exceeds their chips. SetData must run before the
 * buttons are used so m_chip and the labels are set. The outcome reaches callback as true for
 * proceed or false for cancel.
 */
using UnityEngine;
using System;
using I2.Loc;
using TableHeader;

public class PanelPopupShopRecharge : UIPopupPanel
{
    [SerializeField]
    private UILabel labelChip;

    [SerializeField]
    private UILabel labelDurability;

    [SerializeField]
    private GameObject btnOk;

    [SerializeField]
    private GameObject btnCancel;

    /// <summary>
    /// Receives true when OK passes the chip check and false on cancel; it is not called when OK
    /// opens a shop instead.
    /// </summary>
    public Callback callback { private get; set; }

    private int m_chip;

    /// <summary>
    /// When set, a chip shortfall opens the in-game chip shop with this action instead of the main
    /// shop panel; OnOut resets it to null.
    /// </summary>
    private Action m_callbackIngameShop;

    private void Awake()
    {
        UIEventListener.Get(btnOk).onClick = OnClickBtn;
        UIEventListener.Get(btnCancel).onClick = OnClickBtn;
    }

    private void OnEnable()
    {

    }

    public void SetData(int chip, int durability, int max_durability, Action callbackIngameShop)
    {
        m_chip = chip;
        m_callbackIngameShop = callbackIngameShop;

        // Formats with digit grouping; for example, 12500 shows as 12,500 in a culture that groups
        // with commas.
        labelChip.text = string.Format("{0:#,0}", chip);
        labelDurability.text = string.Format("{0}/{1}", durability, max_durability);
    }

    protected override void OnEventEscape()
    {
        // Escape acts as Cancel only while the cancel button is visible.
        if (true == btnCancel.activeInHierarchy)
        {
            OnClickBtn(btnCancel);
        }
    }

    protected override void OnOut()
    {
        base.OnOut();

        m_callbackIngameShop = null;
    }

    private void OnClickBtn(GameObject obj)
    {
        if (obj == btnOk)
        {
            // Compared against the displayed chip value; an equal amount counts as enough.
            if (m_chip > Singleton<UserManager>.Instance.LocalUser.playerData.GetDisplayChipValue())
            {
                if (null == m_callbackIngameShop)
                {
                    PanelPopupShop panelRecharge = Singleton<PopupUI>.Instance.GetPanel<PanelPopupShop>("PanelShopBack");
                    panelRecharge.Show(Enum_ShopCategoryType.Chip, true);
                }
                else
                {
                    // 인게임 상점
                    PanelPopupShopChipIngame panelRecharge = Singleton<PopupUI>.Instance.GetPanel<PanelPopupShopChipIngame>("PanelShopChipIngame");
                    panelRecharge.SetData(m_callbackIngameShop);
                    UIPopupPanelManager.PlayPopup(panelRecharge);
                }
            }
            else
            {
                // The popup is closed before the callback runs, in both the OK and the Cancel
                // branch.
                Out();

                if (null != callback)
                {
                    callback(true);
                }
            }
        }
        else if (obj == btnCancel)
        {
            MonoSingleton<SoundManager>.Instance.PlayBtnSE(obj);
            Out();

            if (null != callback)
            {
                callback(false);
            }
        }
    }
}
