/*
 * In-game version of the cash shop that adds a close button, a close callback and its own profile
 * bar. The profile bar is refreshed when the panel comes in, when it regains focus and after a
 * purchase response. Closing runs the callback set with SetData, then sends the panel out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TableHeader;
using NetworkCommon;
using I2.Loc;
using MIMEDOR.Client.Lobby.UI;

public class PanelPopupShopCashIngame : PanelPopupShopCash
{
    [SerializeField] private GameObject btnClose;
    [SerializeField] private UIObjectProfile scriptProfile;
    private Action m_callback;

    protected override void OnAwake()
    {
        base.OnAwake();

        UIEventListener.Get(btnClose).onClick = OnClickBtn;
    }

    protected override void OnIn(bool IsFirstCall)
    {
        base.OnIn(IsFirstCall);

        scriptProfile.SetData(Singleton<UserManager>.Instance.LocalUser);
    }

    protected override void OnFocus()
    {
        base.OnFocus();

        scriptProfile.SetData(Singleton<UserManager>.Instance.LocalUser);
    }

    public void SetData(Action callback)
    {
        m_callback = callback;
    }

    protected override void OnEventEscape()
    {
        // Escape acts only while the close button is active in the hierarchy, and then behaves
        // like a click on it.
        if (btnClose.activeInHierarchy)
        {
            OnClickBtn(btnClose);
        }
    }

    private void OnClickBtn(GameObject btn)
    {
        MonoSingleton<SoundManager>.Instance.PlayBtnSE();

        if (btn == btnClose)
        {
            // The callback is optional; a null callback is skipped.
            if (m_callback != null)
            {
                m_callback();
            }

            Out();
        }
    }

    #region NetworkResponse
    [ProtocolMethod((Nettention.Proud.RmiID)1301, eMethodSequence.Third)]
    private void OnLocalPlayerData()
    {
        List<PanelPopupMailBox.RewardData> reward_list = new List<PanelPopupMailBox.RewardData>();

        var target_data = Singleton<GlobalData>.Instance.GetPurchaseStoreData();
        var _reward = PanelPopupMailBox.RewardData.GetEmpty(Enum_ItemType.Cash, target_data.Amount);
        reward_list.Add(_reward);

        Singleton<GlobalData>.Instance.PanelPopupPurchaseComplete(reward_list.ToArray());

        // Refreshed after the purchase popup so the bar reflects the updated local user.
        scriptProfile.SetData(Singleton<UserManager>.Instance.LocalUser);
    }
    #endregion
}
