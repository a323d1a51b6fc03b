/// <summary>
/// Panel VSResult
/// </summary>

using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using Nettention.Proud;
using NetworkCommon;
using TableHeader;
using UnityEngine;

/// <summary>
/// Result popup for a versus match. SetData must run before the panel is shown, because OnIn reads
/// the result type, rematch flag and stage row that SetData stores. Coroutines then move the pot to
/// the winner and deduct the rental fee. The buttons leave, request a rematch or start a new
/// search, and the protocol handlers react to the rival leaving, a rival rematch request and new
/// match info.
/// </summary>
public class PanelVSResult : UINetPopupPanel
{
    #region constant
    /// <summary>
    /// Chip tower clips. OnPlayChipTower plays the rematch clip while the rematch result animation
    /// is running and the result clip otherwise.
    /// </summary>
    private const string ANINAME_RESULT_CHIPTOWER = "ChipAniOuttro";
    private const string ANINAME_REMATCH_CHIPTOWER = "ChipAniIntro";
    #endregion

    #region private - field
    [SerializeField] private Animation aniCtrl;
    [SerializeField] private Animation aniChipTower;
    [SerializeField] private GameObject btnRematch;
    [SerializeField] private GameObject btnSearch;
    [SerializeField] private GameObject btnBack;
    [SerializeField] private UIObjectProfileRecord scriptProfileMe;
    [SerializeField] private UIObjectProfileRecord scriptProfileOther;
    [SerializeField] private GameObject objMessageBoxMe;
    [SerializeField] private GameObject objMessageBoxOther;
    [SerializeField] private UILabel labelMessageMe;
    [SerializeField] private UILabel labelMessageOther;
    [SerializeField] private UILabel labelExp;
    [SerializeField] private UILabel labelMyChip;
    [SerializeField] private UILabel labelRivalChip;
    [SerializeField] private UILabel labelChip;
    [SerializeField] private UILabel labelChipBackground;
    [SerializeField] private UILabel labelRentalFee;
    [SerializeField] private UILabel labelRematchChip;
    [SerializeField] private GameObject objWinMyBonus;
    [SerializeField] private GameObject objLoseMyBonus;
    [SerializeField] private GameObject objWinRivalBonus;
    [SerializeField] private GameObject objLoseRivalBonus;
    [SerializeField] private GameObject objRentalFee;
    [SerializeField] private UILabel labelWinMyBonus;
    [SerializeField] private UILabel labelLoseMyBonus;
    [SerializeField] private UILabel labelWinRivalBonus;
    [SerializeField] private UILabel labelLoseRivalBonus;
    [SerializeField] private AssetImageLoader loaderIconEmblem;
    [SerializeField] private AssetImageLoader loaderIconBG;
    [SerializeField] private UIObjectEmoticonMenu scriptEmoticonMenu;

    [SerializeField]
    protected UIObjectEmoticon[] scriptEmoticon;

    /// <summary>
    /// Indexed as 0 win, 1 lose, 2 rematch and 3 draw. OnIn uses index 3 for any result type other
    /// than win or lose.
    /// </summary>
    string[] ANI_NAME = new string[] { "ResultVsWin", "ResultVsLose", "ResultVsRematch", "ResultVsDraw" };

    CommonDefines.ResultType m_resultType;
    System.Action<CommonDefines.PhasePlayEndType> m_eventResult;
    TableHeader_PvPStageInfo m_pvpData;
    /// <summary>
    /// True only when the server allowed a rematch and the player had not exited. Sending our own
    /// rematch request sets it back to false.
    /// </summary>
    bool m_isRematchable = false;
    /// <summary>
    /// Set when back is pressed while a rematch is still possible; OnPlayerLeave then closes the
    /// popup. OnIn resets it.
    /// </summary>
    bool m_reserveExit = false;
    /// <summary>
    /// Set from SetData and by OnPlayerLeave, and reset in OnOut.
    /// </summary>
    bool m_isPlayerExit = false;
    #endregion

    /* public */
    #region public - method
    protected override void OnAwake()
    {
        base.OnAwake();
        // All three buttons share OnClickBtn, which branches on the clicked object.
        UIEventListener.Get(btnRematch).onClick = OnClickBtn;
        UIEventListener.Get(btnSearch).onClick = OnClickBtn;
        UIEventListener.Get(btnBack).onClick = OnClickBtn;
    }

    public void SetData(Pack_MatchEnd matchend_data, bool is_player_exit, Action<CommonDefines.PhasePlayEndType> eventResult)
    {
        MonoSingleton<SoundManager>.Instance.StopBGM();
        // The stage row comes from the currently selected pvp id, not from the match-end packet.
        m_pvpData = TableManager.GetData<TableHeader_PvPStageInfo>(TableManager.TableType.PvPStageInfo, Singleton<GlobalData>.Instance.selected_pvp_id);
        // Shows half the pool as the rematch stake, using integer division.
        labelRematchChip.text = string.Format("{0:#,0}", Singleton<GlobalData>.Instance.reward_chip / 2);
        m_eventResult = eventResult;
        m_isPlayerExit = is_player_exit;
        // A rematch is offered only if the server allows one and no player has exited.
        m_isRematchable = matchend_data.reMatch && !m_isPlayerExit;
        // Hides any message bubbles left from an earlier showing.
        objMessageBoxMe.SetActive(false);
        objMessageBoxOther.SetActive(false);

        if (m_pvpData != null)
        {
            var field_data = Singleton<TableManager>.Instance.GetFieldShapeData(m_pvpData.FieldDataID);
            if (field_data != null)
            {
                loaderIconEmblem.SetUIImage(ResourceManager.ObjType.BgIcon, field_data.EmblemIconName, 1, false, true);
                loaderIconBG.SetUIImage(ResourceManager.ObjType.BgIcon, field_data.BGIconName, 1, false, false);
            }
        }

        // All four bonus badges start hidden, and only those whose rate is above zero are shown
        // below.
        objWinMyBonus.SetActive(false);
        objWinRivalBonus.SetActive(false);
        objLoseMyBonus.SetActive(false);
        objLoseRivalBonus.SetActive(false);
        if (matchend_data.endType == CommonDefines.MatchEndType.HasWinner)
        {
            // The winner is found by session id, and item effects are recalculated before its
            // bonus rates are read.
            Player player = Singleton<UserManager>.Instance.GetPlayerData(matchend_data.winnerSessionID);
            player.CalcEquipGameItemEffects();
            labelExp.text = string.Format("+{0:#,0}", m_pvpData.WinnerExp);

            if (Singleton<UserManager>.Instance.IsLocalPlayer(player))
            {
                m_resultType = CommonDefines.ResultType.Win;

                // The bonus is a percentage of entry plus rent fee, truncated. A rate of 10 with
                // entry 100 and rent 20 gives (int)(10 × 120 / 100) = 12, shown as "+12".
                float winbonus = player.BonusPrizeRate;
                if (winbonus > 0f)
                {
                    objWinMyBonus.SetActive(true);
                    int value = (int)(winbonus * (m_pvpData.EntryFee + m_pvpData.RentFee) / 100f);
                    labelWinMyBonus.text = string.Format("+{0:#,0}", value);
                }

                // When the local player wins, the rival's cheer-up rate goes on the rival's lose
                // badge.
                float losebonus = Singleton<UserManager>.Instance.RivalUser.playerData.BonusCheerUpRate;
                if (losebonus > 0f)
                {
                    objLoseRivalBonus.SetActive(true);
                    int value = (int)(losebonus * (m_pvpData.EntryFee + m_pvpData.RentFee) / 100f);
                    labelLoseRivalBonus.text = string.Format("+{0:#,0}", value);
                }
            }
            else
            {
                m_resultType = CommonDefines.ResultType.Lose;
                // The player variable holds the winner here, so the local player's effects are
                // recalculated separately before reading its cheer-up rate.
                Singleton<UserManager>.Instance.LocalUser.playerData.CalcEquipGameItemEffects();

                float losebonus = Singleton<UserManager>.Instance.LocalUser.playerData.BonusCheerUpRate;
                if (losebonus > 0f)
                {
                    objLoseMyBonus.SetActive(true);
                    int value = (int)(losebonus * (m_pvpData.EntryFee + m_pvpData.RentFee) / 100f);
                    labelLoseMyBonus.text = string.Format("+{0:#,0}", value);
                }

                // The winner's prize rate is shown on the rival's win badge.
                float winbonus = player.BonusPrizeRate;
                if (winbonus > 0f)
                {
                    objWinRivalBonus.SetActive(true);
                    int value = (int)(winbonus * (m_pvpData.EntryFee + m_pvpData.RentFee) / 100f);
                    labelWinRivalBonus.text = string.Format("+{0:#,0}", value);
                }
            }
        }
        else //draw
        {
            // Any end type other than HasWinner is treated as a draw, with no bonus badges.
            m_resultType = CommonDefines.ResultType.Draw;
        }
    }

    protected override void OnIn(bool isFirstCall)
    {
        base.OnIn(isFirstCall);
        // Sets which of the rematch and search buttons is visible before anything plays; without a
        // rematch, the search message is shown.
        UpdateRematchState();

        // The emoticon menu is wired to OnClickEmoticonMenu, and both emoticon slots are cleared
        // of the last match.
        scriptEmoticonMenu.Init(OnClickEmoticonMenu, 1);
        for (int i = 0; i < scriptEmoticon.Length; ++i)
        {
            scriptEmoticon[i].Clear();
        }

        MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_CLASSIC_RESULT);
        VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.PlayBGM();

        // Picks the win, lose or draw clip from the result stored by SetData.
        switch (m_resultType)
        {
            case CommonDefines.ResultType.Lose:
                AniUtility.ResetPlay(aniCtrl, ANI_NAME[1]);
                break;
            case CommonDefines.ResultType.Win:
                AniUtility.ResetPlay(aniCtrl, ANI_NAME[0]);
                break;
            default:
                AniUtility.ResetPlay(aniCtrl, ANI_NAME[3]);
                break;
        }
        

        // Puts the chip tower on the result clip without playing it; the OnPlayChipTower animation
        // event plays it later.
        AniUtility.Reset(aniChipTower, ANINAME_RESULT_CHIPTOWER);

        m_reserveExit = false;
        // Both pot labels start at the full pool and both player labels at zero; the coroutines
        // below then animate them.
        labelChip.text = string.Format("{0:#,0}", Singleton<GlobalData>.Instance.reward_chip);
        labelChipBackground.text = string.Format("{0:#,0}", Singleton<GlobalData>.Instance.reward_chip);
        labelMyChip.text = string.Format("{0:#,0}", 0);
        labelRivalChip.text = string.Format("{0:#,0}", 0);

        // PlayGetChip and PlayRentalFee run at the same time and both write labelChip. The fee one
        // starts at 0.5 seconds and lasts about 0.233 seconds, so it finishes before the pot drain
        // starts at 0.833 seconds.
        StartCoroutine("PlayGetChip");
        // With no rental fee, the fee row is hidden and its coroutine is not started.
        if (Singleton<GlobalData>.Instance.rent_fee == 0)
        {
            objRentalFee.SetActive(false);
        }
        else
        {
            labelRentalFee.text = string.Format("-{0:#,0}", 0);
            StartCoroutine("PlayRentalFee");
        }
        scriptProfileMe.SetData(Singleton<UserManager>.Instance.LocalUser);
        scriptProfileOther.SetData(Singleton<UserManager>.Instance.RivalUser);
    }

    /// <summary>
    /// Raises the shown fee from zero to rent_fee over about 0.233 seconds. The labels show twice
    /// the fee, once for each player, and lower the pot by the same amount: with a pool of 200 and
    /// rent 10, it ends at 180 and "-20".
    /// </summary>
    IEnumerator PlayRentalFee()
    {
        yield return new WaitForSeconds(0.5f);
        float playChip_timer = 0.233f;
        float rentalFee = 0f;
        while (true)
        {
            yield return null;
            if (rentalFee < Singleton<GlobalData>.Instance.rent_fee)
            {
                // Each frame adds the share of the fee that matches deltaTime / 0.233 of the
                // duration, and the Min below stops it at rent_fee.
                rentalFee += (Singleton<GlobalData>.Instance.rent_fee) * (Time.deltaTime / playChip_timer);
                rentalFee = Mathf.Min(rentalFee, Singleton<GlobalData>.Instance.rent_fee);
                labelChip.text = string.Format("{0:#,0}", Singleton<GlobalData>.Instance.reward_chip - rentalFee * 2);
                labelRentalFee.text = string.Format("-{0:#,0}", rentalFee * 2);
            }
            else
            {
                yield break;
            }
        }
    }

    /// <summary>
    /// Drains the pool minus the rent from its full value to zero over about 1.083 seconds and
    /// credits it to the winner's label.
    /// </summary>
    IEnumerator PlayGetChip()
    {
        yield return new WaitForSeconds(0.833f);
        float playChip_timer = 1.083f;
        float reward_chip = Singleton<GlobalData>.Instance.reward_chip - Singleton<GlobalData>.Instance.rent_fee;
        while (true)
        {
            yield return null;
            if (reward_chip > 0f)
            {
                reward_chip -= (Singleton<GlobalData>.Instance.reward_chip - Singleton<GlobalData>.Instance.rent_fee) * (Time.deltaTime / playChip_timer);
                reward_chip = Mathf.Max(reward_chip, 0f);

                labelChip.text = string.Format("{0:#,0}", reward_chip);
                // When the pot reaches zero, its label is blanked rather than showing "0".
                if (reward_chip == 0f) {
                    labelChip.text = string.Empty;
                }
                if (m_resultType == CommonDefines.ResultType.Lose)
                {
                    labelRivalChip.text = string.Format("{0:#,0}", Singleton<GlobalData>.Instance.reward_chip - Singleton<GlobalData>.Instance.rent_fee * 2 - reward_chip);
                }
                else if (m_resultType == CommonDefines.ResultType.Win)
                {
                    // On a win, the local label ends at pool − 2 × rent once the remainder reaches
                    // zero: 200 − 20 = 180.
                    labelMyChip.text = string.Format("{0:#,0}", Singleton<GlobalData>.Instance.reward_chip - Singleton<GlobalData>.Instance.rent_fee * 2 - reward_chip);
                }
                else
                {
                    // In a draw, both labels show half the pool minus one rent on every frame: 200
                    // and 10 give 90 each.
                    labelMyChip.text = string.Format("{0:#,0}", Singleton<GlobalData>.Instance.reward_chip / 2 - Singleton<GlobalData>.Instance.rent_fee);
                    labelRivalChip.text = string.Format("{0:#,0}", Singleton<GlobalData>.Instance.reward_chip / 2 - Singleton<GlobalData>.Instance.rent_fee);
                }
            }
            else
            {
                yield break;
            }
        }
    }

    /// <summary>
    /// Stops all three coroutines by name, which works because each one was started with the string
    /// overload.
    /// </summary>
    protected override void OnOut()
    {
        base.OnOut();

        m_isPlayerExit = false;
        scriptProfileMe.Clear();
        scriptProfileOther.Clear();
        loaderIconEmblem.Clear();
        loaderIconBG.Clear();
        scriptEmoticonMenu.Clear(true);

        for (int i = 0; i < scriptEmoticon.Length; ++i)
        {
            scriptEmoticon[i].Clear();
        }

        StopCoroutine("PlayRentalFee");
        StopCoroutine("PlayGetChip");
        StopCoroutine("PlayChip");

        AniUtility.Reset(aniCtrl);
    }

    /// <summary>
    /// Escape acts like a click on back, but only while that button is visible.
    /// </summary>
    protected override void OnEventEscape()
    {
        if (btnBack.activeInHierarchy)
        {
            OnClickBtn(btnBack);
        }
    }

    void OnClickBtn(GameObject obj)
    {
        MonoSingleton<SoundManager>.Instance.PlayBtnSE(obj);
        if (obj == btnBack)
        {
            // In a network game where a rematch is still possible, the close is deferred. The
            // panel sends message 2003 and marks the exit as reserved, and OnPlayerLeave closes
            // the popup when it sees that mark.
            if (VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsNetPlay())
            {
                if (!m_isPlayerExit && m_isRematchable)
                {
                    m_reserveExit = true;
                    MonoSingleton<NetworkCommon.SessionManager>.Instance.SendMessage((RmiID)2003, null);
                }
                else
                {
                    ClosePopup(CommonDefines.PhasePlayEndType.ToPvPSelectPhase);
                }
            }
            else
            {
                ClosePopup(CommonDefines.PhasePlayEndType.ToPvPSelectPhase);
            }
        }
        else if (obj == btnRematch)
        {
            // 재대전(→ 리매치)
            // 재대전이면 요금을 내는 것이니까 리매치 버튼을 눌렀을 때 검사해야 한다.
            if (Singleton<UserManager>.Instance.LocalUser.playerData.Chip < TableManager.GetRentFee(m_pvpData) + TableManager.GetEntyFee(m_pvpData))
            {
                // If the chips don't cover rent plus entry fee, the chip shop opens and nothing
                // else happens.
                OpenShopChip();
            }
            else if (VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsNetPlay())
            {
                // Ignored after our own request has been sent or when no rematch was allowed.
                if (!m_isRematchable) return;

                // Refreshes the button state first. If the rematch button has been hidden by now,
                // the click leaves to PvP selection instead.
                UpdateRematchState();
                if (btnRematch.activeSelf)
                {
                    // Sends the request, shows our own bubble and clears the flag so a second
                    // click does nothing.
                    MonoSingleton<NetworkCommon.SessionManager>.Instance.SendMessage((RmiID)2005, null);
                    SetRematchUI(true);
                    m_isRematchable = false;
                }
                else
                {
                    ClosePopup(CommonDefines.PhasePlayEndType.ToPvPSelectPhase);
                }

            }
            else
            {
                // Outside a network game, a rematch is a plain retry of the game.
                ClosePopup(CommonDefines.PhasePlayEndType.RetryGame);
            }
        }
        else if (obj == btnSearch)
        {
            // 다시 찾기(→ 매칭)
            // 매칭이면 요금을 내는 것이니까 다시 찾기 버튼을 눌렀을 때 검사해야 한다.
            if (Singleton<UserManager>.Instance.LocalUser.playerData.Chip < TableManager.GetRentFee(m_pvpData) + TableManager.GetEntyFee(m_pvpData))
            {
                // A new search costs rent plus entry fee as well, so the same balance check runs
                // before going to matching.
                OpenShopChip();
            }
            else
            {
                ClosePopup(CommonDefines.PhasePlayEndType.ToPvPMatchingPhase);

            }
        }
    }

    void OpenShopChip()
    {
        // Fetches the shop panel by its registered name and opens it on the chip category.
        PanelPopupShop panelShop = Singleton<PopupUI>.Instance.GetPanel<PanelPopupShop>("PanelShopBack");
        panelShop.Show(Enum_ShopCategoryType.Chip, true);
    }

    /// <summary>
    /// 리매치 요청 메시지 출력
    /// </summary>
    void SetRematchUI(bool is_mine)
    {
        // is_mine picks our own bubble or the rival's bubble; both show the same localized term.
        if (is_mine)
        {
            objMessageBoxMe.SetActive(true);
            labelMessageMe.text = LocalizationManager.GetTermTranslation("VSResult_MessageBox2");
        }
        else
        {
            objMessageBoxOther.SetActive(true);
            labelMessageOther.text = LocalizationManager.GetTermTranslation("VSResult_MessageBox2");
        }
    }

    void SetSearchUI()
    {
        // Shown on the rival's side whenever no rematch is possible.
        objMessageBoxOther.SetActive(true);
        labelMessageOther.text = LocalizationManager.GetTermTranslation("VSResult_MessageBox1");
    }

    void ClosePopup(CommonDefines.PhasePlayEndType type)
    {
        // Out runs before the callback, so OnOut cleanup finishes before the caller moves to the
        // next phase.
        Out();
        Utility.SafeInvoke(m_eventResult, type);
    }
    #endregion

    /* private */
    #region private - field
    void UpdateRematchState()
    {
        // Exactly one of the rematch and search buttons is visible at a time.
        bool is_able = (!m_isPlayerExit && m_isRematchable == true);
        btnRematch.SetActive(is_able);
        btnSearch.SetActive(!is_able);

        if (!is_able)
            SetSearchUI();
    }

    /// <summary>
    /// 재대전 에니메이션 length를 리턴한다.
    /// </summary>
    /// <returns></returns>
    public float GetRetryAniDelay()
    {
        // Length of the rematch clip (index 2), which callers can use to wait for it.
        return aniCtrl[ANI_NAME[2]].length;
    }

    public void PlayEmoticon(Int64 srl, Enum_Emoticon type)
    {
        // An emoticon type with no table row is ignored.
        TableHeader_EmoticonData data = Singleton<TableManager>.Instance.GetEmoticonData(type);
        if (data == null) return;
        CommonDefines.EmoticonStateType state = Singleton<UserManager>.Instance.GetEmotionState(srl);
        // The local user's id selects slot 0; any other id, such as the rival's, selects slot 1.
        if (Singleton<UserManager>.Instance.LocalUser.ID == srl)
            scriptEmoticon[0].Activate(state, data);
        else
            scriptEmoticon[1].Activate(state, data);
    }

    void OnClickEmoticonMenu(int type)
    {
        // Availability is read before local playback, and the local emoticon always plays. It is
        // sent to the rival only in a network game when sending is available.
        bool able = Singleton<UserManager>.Instance.IsAvailableSendEmoticon();
        PlayEmoticon(Singleton<UserManager>.Instance.LocalUser.ID, (Enum_Emoticon)type);
        if (VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsNetPlay() && able)
            Singleton<MatchNetworkFrame>.Instance.RequestPlayEmoticon(Singleton<UserManager>.Instance.LocalUser.ID, type);
    }

    /// <summary>
    /// Animation event hook that plays the win result sound.
    /// </summary>
    void OnPlayCrownSound()
    {
        MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_CLASSIC_RESULT_WIN);
    }

    /// <summary>
    /// Animation event that chooses the chip tower clip: rematch while the rematch result clip
    /// plays, result otherwise.
    /// </summary>
    void OnPlayChipTower()
    {
        if (aniCtrl.IsPlaying(ANI_NAME[2]))
        {
            AniUtility.ResetPlay(aniChipTower, ANINAME_REMATCH_CHIPTOWER);
        }
        else
        {
            AniUtility.ResetPlay(aniChipTower, ANINAME_RESULT_CHIPTOWER);
        }

    }

    /// <summary>
    /// Animation event hook that plays the coin sound.
    /// </summary>
    void OnPlaySound()
    {
        MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_COINGET);
    }

    /// <summary>
    /// Animation event hook that restarts the phase background music.
    /// </summary>
    void OnPlayBGM()
    {
        VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.PlayBGM();
    }

    /// <summary>
    /// Animation event that decides which popup follows the result. A win counts toward the rating
    /// popup, and a level rise opens a level-up popup; otherwise the rating popup runs.
    /// </summary>
    void OnShowLevelup()
    {
        bool bRateShow = false;

        if (m_resultType == CommonDefines.ResultType.Win)
        {
            bRateShow = true;

            //rate win정보 카운트 증가
            //날짜값이 달라지면 클리어.
            int cacheday = PlayerPrefs.GetInt("SaveRateDay");
            // The stored value is a UTC day of the year; when it differs from today, the daily win
            // count is reset to zero.
            int utcday = System.DateTime.UtcNow.DayOfYear;

            if (cacheday != utcday)
            {
                PlayerPrefs.SetInt("SaveRateDay", System.DateTime.UtcNow.DayOfYear);
                PlayerPrefs.SetInt("RateWinCnt", 0);
            }

            //데이터 테이블 평점팝업보여줄 조건레벨
            TableHeader_CommonConfig cc = TableManager.GetData<TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "RatePopUpLevel");

            //로컬플레이어 레벨이 테이블레벨보다 높으면 승리갯수 체크
            if (Singleton<UserManager>.Instance.LocalUser.playerData.Level >= int.Parse(cc.Value1))
            {
                // Only wins at or above the RatePopUpLevel config level are counted.
                int cacheShow = PlayerPrefs.GetInt("RateWinCnt") + 1;
                PlayerPrefs.SetInt("RateWinCnt", cacheShow);
            }
        }

        // The rating flag is true on every win, whatever the level.
        Singleton<GlobalData>.Instance.SetPopupRate(bRateShow);

        Player player = Singleton<UserManager>.Instance.LocalUser.playerData;
        // The level-up path needs a known previous level above zero and lower than the current
        // one. pre_level is passed to the popup before being updated, so the popup receives the
        // old level.
        if (Singleton<GlobalData>.Instance.pre_level > 0 && Singleton<GlobalData>.Instance.pre_level < player.Level)
        {
            // With pending unlock items, the unlock variant is shown; otherwise the unlock list is
            // set first and the plain level-up popup is shown.
            if (Singleton<GlobalData>.Instance.GetUnlockItemList().Count > 0)
            {
                PanelPopupLevelupUnlock panel_levelupunlock = Singleton<PopupUI>.Instance.GetPanel<PanelPopupLevelupUnlock>("PanelPopupLevelupUnlock");
                panel_levelupunlock.SetData(Singleton<GlobalData>.Instance.pre_level);
                Singleton<GlobalData>.Instance.pre_level = player.Level;

                UIPopupPanelManager.PlayPopup(panel_levelupunlock);
            }
            else
            {
                Singleton<GlobalData>.Instance.SetUnlockItemList();

                PanelPopupLevelup panel_levelup = Singleton<PopupUI>.Instance.GetPanel<PanelPopupLevelup>("PanelPopupLevelup");
                panel_levelup.SetData(Singleton<GlobalData>.Instance.pre_level);
                Singleton<GlobalData>.Instance.pre_level = player.Level;

                UIPopupPanelManager.PlayPopup(panel_levelup);
            }
        }
        else
        {
            // Without a level-up, the rating popup logic runs.
            Singleton<GlobalData>.Instance.ShowPopupRate();
        }
    }

    /// <summary>
    /// Rematch count-up, started by MatchInfo. After 0.833 seconds, each side shows half the pool,
    /// then the pot rises from zero while both labels show half the pot counted so far.
    /// </summary>
    IEnumerator PlayChip()
    {
        yield return new WaitForSeconds(0.833f);
        // Countdown for the loop; it decreases only on frames where the pot is still rising.
        float playChip_timer = 1.3f;
        labelMyChip.text = string.Format("{0:#,0}", Singleton<GlobalData>.Instance.reward_chip / 2);
        labelRivalChip.text = string.Format("{0:#,0}", Singleton<GlobalData>.Instance.reward_chip / 2);

        float reward_chip = 0f;
        int total_fee = Singleton<GlobalData>.Instance.reward_chip;
        while (true)
        {
            yield return null;

            if (reward_chip < total_fee)
            {
                playChip_timer -= Time.deltaTime;
                reward_chip += total_fee * Time.deltaTime;
                // The int cast drops fractions on each frame, so the pot grows in whole chips up
                // to the pool.
                reward_chip = (int)Mathf.Min(reward_chip, total_fee);

                labelChip.text = string.Format("{0:#,0}", (int)reward_chip);
                labelMyChip.text = string.Format("{0:#,0}", reward_chip / 2);
                labelRivalChip.text = string.Format("{0:#,0}", reward_chip / 2);
            }
            if (playChip_timer <= 0f)
            {
                yield break;
            }
        }
    }

    #endregion

    /* protocol */
    #region protocol - method
    [ProtocolMethod((RmiID)2005, eMethodSequence.Fourth)]
    void OnPlayerLeave(NetworkCommon.Pack_Int64 data)
    {
        // Marks the exit and refreshes the buttons so that only search stays available. If back
        // was pressed earlier, the popup closes now.
        m_isPlayerExit = true;
        UpdateRematchState();
        if (m_reserveExit)
        {
            ClosePopup(CommonDefines.PhasePlayEndType.ToPvPSelectPhase);
        }
    }

    [ProtocolMethod((RmiID)2012, eMethodSequence.Third)]
    void CompetitorRematchRequested()
    {
        // Shows the rival's rematch bubble.
        SetRematchUI(false);
    }

    [ProtocolMethod((RmiID)2003, eMethodSequence.Third)]
    void MatchInfo(Pack_MatchInfo packet)
    {
        // Starts the rematch sequence: the rematch result clip plays, the chip tower switches to
        // its rematch clip, the result coroutines stop and the count-up begins.
        AniUtility.ResetPlay(aniCtrl, ANI_NAME[2]);
        AniUtility.Reset(aniChipTower, ANINAME_REMATCH_CHIPTOWER);
        StopCoroutine("PlayRentalFee");
        StopCoroutine("PlayGetChip");
        StartCoroutine("PlayChip");
    }
    #endregion
}
