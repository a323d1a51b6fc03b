/*
 * Shows an in-game recharge prompt for the equipped durable arrow and bow items, and runs the
 * resulting purchase or recovery request. Show checks the arrow first and falls back to the bow,
 * while an open prompt blocks it. Each prompt plays the first animation and starts a timer of that
 * animation's length; when it expires, the timer takes the "later" path. The two buttons go to
 * ShowResultLater or ShowResultOk, which set the result text, play the second animation and start
 * WaitForAnimation. WaitForAnimation clears the busy flag and, after an arrow result, can chain
 * into the bow prompt.
 */
using UnityEngine;
using System.Collections;
using I2.Loc;
using NetworkCommon;

public class UIObjectIngameNoti : MonoBehaviour
{
    [SerializeField] private GameObject btnRechargeLater;
    [SerializeField] private GameObject btnRechargeOk;

    [SerializeField] private UILabel labelRechargeOk;

    [SerializeField] private GameObject objRechargeNoti;
    [SerializeField] private UISprite sprRechargeNoti;

    [SerializeField] private GameObject objBowWarning;

    [SerializeField] private Animation aniCtrl;
    [SerializeField] private UILabel labelRecharge;
    [SerializeField] private UILabel labelNoti;
    [SerializeField] private UILabel labelName;
    [SerializeField] private UISprite sprIcon;
    [SerializeField] private UILabel labelPrice;

    /// <summary>
    /// Index 0 is the prompt animation, whose length times the automatic "later" in WaitForResult.
    /// Index 1 is the result animation, whose length times WaitForAnimation.
    /// </summary>
    private static string[] ANI_NAME = { "PopupRechargeNoti", "PopupRechargeLabel" };

    /// <summary>
    /// Set when a prompt starts and cleared by WaitForAnimation, by the bow branch that has no
    /// durability, or by ResetBowNoti. While it is true, Show returns at once.
    /// </summary>
    bool m_playing_noti = false;
    /// <summary>
    /// This flag and the next are cleared when the player declines that item type, by button or by
    /// timeout. That type is then not prompted again until ResetBowNoti sets them back.
    /// </summary>
    bool m_show_bow_noti = true;
    bool m_show_arrow_noti = true;
    /// <summary>
    /// Records which prompt is showing, so ShowResultLater and ShowResultOk pick the arrow or the
    /// bow branch.
    /// </summary>
    TableHeader.Enum_EquipType m_type;
    
    void Awake()
    {
        // Both buttons share one handler, which tells them apart by object reference.
        UIEventListener.Get(btnRechargeLater).onClick = OnClickBtn;
        UIEventListener.Get(btnRechargeOk).onClick = OnClickBtn;
    }

    void OnClickBtn(GameObject btn)
    {
        if (btn == btnRechargeLater)
        {
            MonoSingleton<SoundManager>.Instance.PlayBtnSE();
            // Restores alpha and re-enables the notice object before the result animation replays
            // on it.
            ResetNotification();
            ShowResultLater();
        }
        else if (btn == btnRechargeOk)
        {
            ResetNotification();
            ShowResultOk();
        }
    }

    /// <summary>
    /// Public reset that lets both prompts appear again and hides the notice and the bow warning.
    /// </summary>
    public void ResetBowNoti()
    {
        m_playing_noti = false;
        m_show_bow_noti = true;
        m_show_arrow_noti = true;
        objRechargeNoti.SetActive(false);
        objBowWarning.SetActive(false);
    }

    void ResetNotification()
    {
        if (sprRechargeNoti != null)
        {
            sprRechargeNoti.alpha = 1.0f;
        }

        if (labelRecharge != null)
        {
            labelRecharge.alpha= 1.0f;
        }

        if (labelNoti != null)
        {
            labelNoti.alpha= 1.0f;
        }

        if (objRechargeNoti != null)
        {
            // Turning the object off and then on sends it and its children through a
            // disable/enable cycle, so their OnDisable/OnEnable handlers run again.
            objRechargeNoti.SetActive(false);
            objRechargeNoti.SetActive(true);
        }
    }

    public void Show()
    {
        if (m_playing_noti)
        {
            return;
        }
        
        // ResetNotification re-enables the notice, so it is hidden again here and the animation
        // stopped. The chosen Show*Noti then starts from a clean state.
        ResetNotification();
        objRechargeNoti.SetActive(false);
        aniCtrl.Stop();

        // If arrow prompts are disabled or the arrow is not durable, control falls through to the
        // bow check.
        if (m_show_arrow_noti && Singleton<UserManager>.Instance.LocalUser.playerData.GetDurableEquipItem(TableHeader.Enum_EquipType.Arrow) == true)
        {
            ShowArrowNoti();
        }
        else if (Singleton<UserManager>.Instance.LocalUser.playerData.GetDurableEquipItem(TableHeader.Enum_EquipType.Bow) == true)
        {
            ShowBowNoti();
        }
    }

    /// <summary>
    /// Fills the prompt from the arrow's recovery shop entry, preferring cash when both prices are
    /// positive. For example, Cash 0 and Chip 1500 gives the chip icon and "1,500". If neither
    /// price is positive, the icon and price labels keep their previous values.
    /// </summary>
    void ShowArrowNoti()
    {
        if (!m_show_arrow_noti)
        {
            return;
        }
            
        Singleton<HapticManager>.Instance.Play(HapticManager.Type.Notification_warning);
        m_type = TableHeader.Enum_EquipType.Arrow;
        m_playing_noti = true;
        objRechargeNoti.SetActive(true);

        TableHeader.TableHeader_ItemBase item_data = Singleton<UserManager>.Instance.LocalUser.playerData.GetEquipGameItem(TableHeader.Enum_EquipType.Arrow).TableInfo;
        TableHeader.TableHeader_Store store_data = Singleton<TableHeader.TableDataManager>.Instance.GetShopDataForRecover(item_data.ID);

        labelRecharge.text = LocalizationManager.GetTermTranslation("Ingame_RechargeMsg2");
        labelName.text = LocalizationManager.GetTermTranslation(item_data.ItemDisplayName);

        if (store_data.Cash > 0)
        {
            sprIcon.spriteName = CommonDefines.GetDefaultItemIconName(TableHeader.Enum_ItemType.Cash, TableHeader.Enum_EquipType.none);
            labelPrice.text = string.Format("{0:#,0}", store_data.Cash);
        }
        else if (store_data.Chip > 0)
        {
            sprIcon.spriteName = CommonDefines.GetDefaultItemIconName(TableHeader.Enum_ItemType.Chip, TableHeader.Enum_EquipType.none);
            labelPrice.text = string.Format("{0:#,0}", store_data.Chip);
        }
        
        labelRechargeOk.text = LocalizationManager.GetTermTranslation("Ingame_RechargeButton2");

        AniUtility.ResetPlay(aniCtrl, ANI_NAME[0]);
        // If neither button is pressed before the prompt animation ends, WaitForResult calls
        // ShowResultLater, so a timeout counts as declining.
        StartCoroutine(WaitForResult(aniCtrl[ANI_NAME[0]].length));
    }

    /// <summary>
    /// Has three paths: auto-recover acts without asking, a durable bow shows a chip-priced prompt,
    /// and a bow with DefaultDurability 0 shows nothing.
    /// </summary>
    void ShowBowNoti()
    {
        if (!m_show_bow_noti)
        {
            return;
        }

        Singleton<HapticManager>.Instance.Play(HapticManager.Type.Notification_warning);
        m_type = TableHeader.Enum_EquipType.Bow;
        m_playing_noti = true;
        objRechargeNoti.SetActive(true);

        objBowWarning.SetActive(true);
        if (Singleton<UserManager>.Instance.LocalUser.playerData.GetEquipGameItem(TableHeader.Enum_EquipType.Bow).IsAutoRecover)
        {
            // If the recovery cost is more than the displayed chip balance, the notice text is set
            // and auto-recover is switched off through the request's false argument. Otherwise
            // recovery is requested at once and the warning hidden.
            if (StaticUtil.GetRecoverValue(Singleton<UserManager>.Instance.LocalUser.playerData.GetEquipGameItem(TableHeader.Enum_EquipType.Bow)) > Singleton<UserManager>.Instance.LocalUser.playerData.GetDisplayChipValue())
            {
                labelNoti.text = LocalizationManager.GetTermTranslation("Ingame_RechargeMsg9");
                Singleton<MatchNetworkFrame>.Instance.RequestItemAutoRecoverUpdate(Singleton<UserManager>.Instance.LocalUser.playerData.GetEquipGameItem(TableHeader.Enum_EquipType.Bow).TableID, false);
            }
            else
            {
                objBowWarning.SetActive(false);
                Singleton<GameObjectNetworkFrame>.Instance.RequestRecoverItem(Singleton<UserManager>.Instance.LocalUser.playerData.GetEquipGameItem(TableHeader.Enum_EquipType.Bow).TableID);
                labelNoti.text = LocalizationManager.GetTermTranslation("Ingame_RechargeMsg7");
            }

            AniUtility.ResetPlay(aniCtrl, ANI_NAME[1]);
            // WaitForAnimation is started with no chaining, so this path ends the prompt once the
            // result animation finishes.
            StartCoroutine(WaitForAnimation(aniCtrl[ANI_NAME[1]].length));
        }
        else
        {
            TableHeader.TableHeader_ItemBase item_data = Singleton<UserManager>.Instance.LocalUser.playerData.GetEquipGameItem(TableHeader.Enum_EquipType.Bow).TableInfo;

            if (item_data.DefaultDurability > 0)
            {
                labelRecharge.text = LocalizationManager.GetTermTranslation("Ingame_RechargeMsg4");
                labelName.text = LocalizationManager.GetTermTranslation(item_data.ItemDisplayName);
                
                sprIcon.spriteName = CommonDefines.GetDefaultItemIconName(TableHeader.Enum_ItemType.Chip, TableHeader.Enum_EquipType.none);
                // The bow price is always shown in chips, computed by StaticUtil.GetRecoverValue
                // rather than taken from the shop table.
                labelPrice.text = string.Format("{0:#,0}", StaticUtil.GetRecoverValue(Singleton<UserManager>.Instance.LocalUser.playerData.GetEquipGameItem(TableHeader.Enum_EquipType.Bow)));

                labelRechargeOk.text = LocalizationManager.GetTermTranslation("Ingame_RechargeButton1");

                AniUtility.ResetPlay(aniCtrl, ANI_NAME[0]);
                StartCoroutine(WaitForResult(aniCtrl[ANI_NAME[0]].length));
            }
            else
            {
                // A bow with no default durability undoes the setup and clears the busy flag, so
                // the next Show can run.
                objBowWarning.SetActive(false);
                ResetNotification();
                objRechargeNoti.SetActive(false);
                m_playing_noti = false;
                aniCtrl.Stop();
            }
        }
    }

    void ShowResultLater()
    {
        bool show_next = false;

        if (m_type == TableHeader.Enum_EquipType.Arrow)
        {
            m_show_arrow_noti = false;
            labelNoti.text = LocalizationManager.GetTermTranslation("Ingame_RechargeMsg1");
            // Only an arrow result can chain: the bow prompt follows if the bow is currently
            // durable. Declining the bow never chains.
            show_next = Singleton<UserManager>.Instance.LocalUser.playerData.GetDurableEquipItem(TableHeader.Enum_EquipType.Bow);
        }
        else
        {
            m_show_bow_noti = false;
            labelNoti.text = LocalizationManager.GetTermTranslation("Ingame_RechargeMsg6");
        }
        
        AniUtility.ResetPlay(aniCtrl, ANI_NAME[1]);
        // Cancels the pending WaitForResult timer, or any earlier WaitForAnimation, before
        // starting the new one. Without this, a button press would be followed by a second
        // automatic ShowResultLater.
        StopAllCoroutines();
        StartCoroutine(WaitForAnimation(aniCtrl[ANI_NAME[1]].length, show_next));
    }

    void ShowResultOk()
    {
        bool show_next = false;

        if (m_type == TableHeader.Enum_EquipType.Arrow)
        {
            TableHeader.TableHeader_Store shopData = Singleton<TableHeader.TableDataManager>.Instance.GetShopDataForRecover(Singleton<UserManager>.Instance.LocalUser.playerData.GetEquipGameItem(TableHeader.Enum_EquipType.Arrow).TableID);

            // Cash is checked before chips; a request is sent only when both positive prices are
            // covered. For example, Chip 500 with a balance of 300 stops at the second branch and
            // sends nothing.
            if (shopData.Cash > 0 && shopData.Cash > Singleton<UserManager>.Instance.LocalUser.playerData.Cash)
            {
                labelNoti.text = LocalizationManager.GetTermTranslation("Ingame_RechargeMsg10");
            }
            else if (shopData.Chip > 0 && shopData.Chip > Singleton<UserManager>.Instance.LocalUser.playerData.GetDisplayChipValue())
            {
                labelNoti.text = LocalizationManager.GetTermTranslation("Ingame_RechargeMsg9");
            }
            else
            {
                labelNoti.text = LocalizationManager.GetTermTranslation("Ingame_RechargeMsg8");
                Singleton<GameObjectNetworkFrame>.Instance.RequestPurchaseItem(shopData.ID, string.Empty, 0);
                show_next = Singleton<UserManager>.Instance.LocalUser.playerData.GetDurableEquipItem(TableHeader.Enum_EquipType.Bow);
            }

            AniUtility.ResetPlay(aniCtrl, ANI_NAME[1]);
        }
        else
        {
            // The bow is charged the computed recovery value in chips. On success a sound plays,
            // the warning is hidden and recovery is requested.
            if (StaticUtil.GetRecoverValue(Singleton<UserManager>.Instance.LocalUser.playerData.GetEquipGameItem(TableHeader.Enum_EquipType.Bow)) > Singleton<UserManager>.Instance.LocalUser.playerData.GetDisplayChipValue())
            {
                labelNoti.text = LocalizationManager.GetTermTranslation("Ingame_RechargeMsg9");
            }
            else
            {
                MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_BUYTIMEARROW);
                labelNoti.text = LocalizationManager.GetTermTranslation("Ingame_RechargeMsg5");
                objBowWarning.SetActive(false);
                Singleton<GameObjectNetworkFrame>.Instance.RequestRecoverItem(Singleton<UserManager>.Instance.LocalUser.playerData.GetEquipGameItem(TableHeader.Enum_EquipType.Bow).TableID);
            }

            AniUtility.ResetPlay(aniCtrl, ANI_NAME[1]);
        }

        StopAllCoroutines();
        StartCoroutine(WaitForAnimation(aniCtrl[ANI_NAME[1]].length, show_next));
    }

    private bool ValidPurchaseItem(int item_id)
    {
        TableHeader.TableHeader_Store shopData = Singleton<TableHeader.TableDataManager>.Instance.GetShopDataForRecover(item_id);
        TableHeader.TableHeader_ItemBase item_data = TableManager.GetData<TableHeader.TableHeader_ItemBase>(TableManager.TableType.ItemBase, item_id);

        GameItem game_item = Singleton<UserManager>.Instance.LocalUser.Items.Find(r => r.TableID == item_id);
        if (game_item != null && game_item.DurablePoint + shopData.Amount > item_data.MaxAmount)
        {
            PanelPopupMessage panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupMessage>("PanelPopupMessage");
            panel.SetData(CommonDefines.MessageType.OK, string.Format(LocalizationManager.GetTermTranslation("Noti_ItemMaxOut"), item_data.MaxAmount));

            UIPopupPanelManager.PlayPopup(panel);
            return false;
        }

        return true;
    }

    IEnumerator WaitForResult(float time)
    {
        yield return new WaitForSeconds(time);
        ShowResultLater();
    }

    /// <summary>
    /// Clears the busy flag only after the result animation. With next_show, it resets the notice
    /// and calls ShowBowNoti directly, bypassing Show's busy check and leaving only the
    /// m_show_bow_noti check inside ShowBowNoti.
    /// </summary>
    IEnumerator WaitForAnimation(float time, bool next_show = false)
    {
        yield return new WaitForSeconds(time);
        m_playing_noti = false;

        if (next_show)
        {
            ResetNotification();
            objRechargeNoti.SetActive(false);
            aniCtrl.Stop();
            
            ShowBowNoti();
        }
    }
}
