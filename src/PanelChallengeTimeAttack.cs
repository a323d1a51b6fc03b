/*
 * Shows the challenge time-attack map. On entry it turns the network frame's challenge preset into
 * a stage list, places the player's flag along a five-segment route by current stage, fills a
 * looping stage list, and starts a per-frame coroutine for the ranking countdown and stamina
 * timer. If the preset hasn't arrived, SetMapData requests rank properties and returns, and
 * OnRankProperties later clears and rebuilds. m_list_challengeData is the state shared by the map,
 * list and popups, so Clear runs before each rebuild to avoid appending twice. Rank record results
 * refresh the time record widget.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using NetworkCommon;
using TableHeader;
using MIMEDOR.Client.Lobby.UI;

public class PanelChallengeTimeAttack : UIPopupPanelAttach
{
    [SerializeField]
    UISprite[] sprMapIcon = null;

    [SerializeField]
    UISprite[] sprMapLine = null;

    [SerializeField]
    UILabel labelRankingResetTime = null;

    [SerializeField]
    Animation animMap = null;

    [SerializeField]
    GameObject myFlag = null;

    [SerializeField]
    Animation flagAnim = null;

    [SerializeField]
    UIObjectChallengeTimeAttackMap scriptTimeAttackMap = null;

    [SerializeField]
    UIObjectTimeRecord scriptTimeRecord = null;

    [SerializeField]
    GameObject btnRanking = null;

    [SerializeField]
    CustomUIWrapContent wrapContent;

    [SerializeField]
    GameObject objScrollView = null;

    List<Transform> m_list_stage = new List<Transform>();

    List<UIObjectChallengeTimeAttack> m_list_icon = new List<UIObjectChallengeTimeAttack>();

    /// <summary>
    /// End of the newest Challenge ranking period, set by SetMDate. If it stays the default
    /// DateTime, EndinTimer shows no countdown.
    /// </summary>
    DateTime m_date;
    /// <summary>
    /// Highest Challenge period number found, or 0 if there is none. It is passed to stage items
    /// and to the stage-info popup.
    /// </summary>
    int m_period;

    RankUserItem userItem;

    /// <summary>
    /// Index 1 is the intro clip played by ShowFlagAnimation, and index 0 is the clip FlagAniChange
    /// switches to after it ends.
    /// </summary>
    readonly string[] FLAG_ANI_NAME = { "ChallengePhoto", "TimeAttackIntroMyIcon" };

    List<TableHeader_ChallengeData> m_list_challengeData = new List<TableHeader_ChallengeData>();

    /// <summary>
    /// Filled once in OnAwake with the wrap content's child rows, each wired to OnClickItem.
    /// Recycled rows keep that listener.
    /// </summary>
    List<Transform> m_listTrans = new List<Transform>();

    /// <summary>
    /// Set by SetData. When true, SetMapData opens the stage-info popup after building the map, and
    /// ResetCallback clears it so a ranking reset doesn't reopen the popup.
    /// </summary>
    private bool m_bPopupNextStage = false;

    /// <summary>
    /// Listeners and item-bar setup are wired once per panel instance. Per-entry data is loaded in
    /// OnIn instead.
    /// </summary>
    protected override void OnAwake()
    {
        base.OnAwake();

        UIEventListener.Get(btnRanking).onClick = OnClickBtn;

        wrapContent.onInitializeItem = OnUpdateItem;

        Transform imageTr = wrapContent.transform;
        m_listTrans.Clear();
        for (int i = 0, cnt = imageTr.childCount; i < cnt; ++i)
        {
            Transform t = imageTr.GetChild(i);
            m_listTrans.Add(t);
            UIEventListener.Get(t.gameObject).onClick = OnClickItem;
        }

        var scriptProfile = GetAttachedScript<UIObjectProfile>("ItemBarMain");
        scriptProfile.SetVisualSet(UIObjectProfile.VisualSet.TicketSet);

        var scriptMenu = GetAttachedScript<UIObjectMenu>("ItemBarBottom");
        scriptMenu.SetActType(UIObjectMenu.ActType.All);

        // Writes the marker only when it is missing or empty, so later wakes leave it as is.
        if (string.IsNullOrEmpty(PlayerPrefs.GetString("unlock_timerace")))
        {
            PlayerPrefs.SetString("unlock_timerace", "true");
        }
    }

    /// <summary>
    /// The flag stays hidden until the map script calls ShowFlagAnimation. The countdown coroutine
    /// is started by name so that OnOut can stop it by the same name.
    /// </summary>
    protected override void OnIn(bool isFirstCall)
    {
        base.OnIn(isFirstCall);

        var scriptProfile = GetAttachedScript<UIObjectProfile>("ItemBarMain");
        scriptProfile.SetData(Singleton<UserManager>.Instance.LocalUser);

        var scriptMenu = GetAttachedScript<UIObjectMenu>("ItemBarBottom");
        scriptMenu.SetMenuClickEvent(m_callback);
        scriptMenu.SetGiftboxBadge();

        myFlag.SetActive(false);

        SetMapData();

        // If SetMapData returned early for lack of a preset, this resets the list to zero items
        // until the rank property result triggers a rebuild.
        wrapContent.ResetContents(m_list_challengeData.Count);
        StartCoroutine("EndinTimer");
    }

    /// <summary>
    /// The order matters. SetMDate sets m_period before anything reads it, and SetChallengeData
    /// fills the list before SetMapIcon, SetStageIcon and the stage-info popup use it.
    /// </summary>
    void SetMapData()
    {
        // Without a preset there is nothing to build. Rank properties are requested, and the
        // OnRankProperties handler calls back into this method once they arrive.
        if (Singleton<GameObjectNetworkFrame>.Instance.challenge_preset == null)
        {
            Singleton<GameObjectNetworkFrame>.Instance.RequestRankProperties();
            Singleton<RankingManager>.Instance.SetRankProperty(false);
            return;
        }

        scriptTimeAttackMap.SetFlagAnimation(ShowFlagAnimation);

        SetMDate();

        SetChallengeData();

        SetMapIcon();

        SetStageIcon();

        if (m_bPopupNextStage == true)
            PopupChallengeTimeAttackInfo();

        SetTimeAttackNoti();

        Singleton<RankingManager>.Instance.RequestRankRecord(Enum_RankingType.Challenge);
        scriptTimeRecord.SetData();
        scriptTimeRecord.SetBestRecoring();
    }

    /// <summary>
    /// Unlike OnIn, this refreshes only the profile, gift badge, notice and record. The map and
    /// stage list are not rebuilt.
    /// </summary>
    protected override void OnFocus()
    {
        base.OnFocus();

        var scriptProfile = GetAttachedScript<UIObjectProfile>("ItemBarMain");
        scriptProfile.SetData(Singleton<UserManager>.Instance.LocalUser);

        var scriptMenu = GetAttachedScript<UIObjectMenu>("ItemBarBottom");
        scriptMenu.SetGiftboxBadge();

        SetTimeAttackNoti();

        scriptTimeRecord.SetData();
        scriptTimeRecord.SetBestRecoring();
    }

    Func<UIObjectMenu.ActType, bool> m_callback = null;

    /// <summary>
    /// Both values take effect at the next OnIn: the callback goes to the bottom menu, and the flag
    /// decides whether SetMapData opens the stage-info popup.
    /// </summary>
    public void SetData(Func<UIObjectMenu.ActType, bool> action, bool bNextStage)
    {
        m_bPopupNextStage = bNextStage;
        m_callback = action;
    }

    /// <summary>
    /// Stops the countdown, lets the flag return to its default clip, and empties the shared lists
    /// so that the next OnIn rebuilds them from scratch.
    /// </summary>
    protected override void OnOut()
    {
        base.OnOut();

        StopCoroutine("EndinTimer");
        StartCoroutine("FlagAniChange");
        Clear();

        var script = GetAttachedScript<UIObjectProfile>("ItemBarMain");
        script.Clear();
    }

    /// <summary>
    /// Escape is handed to the bottom menu's back state.
    /// </summary>
    protected override void OnEventEscape()
    {
        var script = GetAttachedScript<UIObjectMenu>("ItemBarBottom");
        script.SetBackState();
    }

    void Clear()
    {
        m_list_stage.Clear();
        m_list_icon.Clear();
        m_list_challengeData.Clear();
    }

    void OnClickBtn(GameObject btn)
    {
        MonoSingleton<SoundManager>.Instance.PlayBtnSE();
        // The ranking popup opens only when the version flag allows it. Otherwise the new-version
        // popup is shown for the Challenge ranking type.
        if (btn == btnRanking)
        {
            if (Singleton<GlobalData>.Instance.IsAvailableRankInThisVersion == true)
            {
                var panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupRankingChallenge>("PanelPopupRankingChallenge");
                UIPopupPanelManager.PlayPopup(panel);
                panel.SetData(ResetCallback);
            }
            else
            {
                var panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupNewVersion>("PanelPopupNewVersion");
                panel.SetData(Enum_RankingType.Challenge);
                UIPopupPanelManager.PlayPopup(panel);
            }
        }
    }

    /// <summary>
    /// Passed to the ranking popup. It rebuilds the map from current data without reopening the
    /// stage-info popup.
    /// </summary>
    private void ResetCallback()
    {
        m_bPopupNextStage = false;
        Clear();
        SetMapData();
    }

    void SetChallengeData()
    {
        // Preset order becomes stage order, so list index i is stage i. Each preset entry is
        // parsed with int.Parse as a ChallengeData table key.
        for (int i = 0, cnt = Singleton<GameObjectNetworkFrame>.Instance.challenge_preset.Length; i < cnt; ++i)
        {
            var data = TableManager.GetData<TableHeader_ChallengeData>(TableManager.TableType.ChallengeData, int.Parse(Singleton<GameObjectNetworkFrame>.Instance.challenge_preset[i]));
            m_list_challengeData.Add(data);
        }
    }

    private void SetStageIcon()
    {
        wrapContent.ResetContents(m_list_challengeData.Count);
    }

    /// <summary>
    /// Maps the current stage onto five route segments between six icons, so sprMapIcon needs six
    /// entries and sprMapLine five. The first four segments each cover div = cnt / 5 stages, and
    /// the fifth takes the remainder. Example with cnt = 23 (div = 4) and stage 10: 10 &lt;= 12, so
    /// segment 2 fills to (10 - 8) / 4 = 0.5, segments 0 and 1 are full, and the flag sits halfway
    /// between icons 2 and 3.
    /// </summary>
    private void SetMapIcon()
    {
        int stage = 0;
        int cnt = m_list_challengeData.Count;
        int div = cnt / 5;

        // With no Challenge history, stage stays 0 and the flag goes to the first icon.
        var history = Singleton<UserManager>.Instance.LocalUser.SingleHistories.Find(r => r.Type == Enum_SinglePlayType.Challenge);
        if(history != null)
        {
            stage = history.GetChallengeCurrentStage(true);
        }

        // Every line is reset first, because each branch fills only the segments up to the flag.
        for (int i = 0, iMax = sprMapLine.Length; i < iMax; ++i)
            sprMapLine[i].fillAmount = 0.0f;

        // Stage 0 and stage 1 both put the flag on the start icon with no line filled.
        if (stage <= 1)
        {
            myFlag.transform.position = sprMapIcon[0].transform.position;
        }
        else if (stage <= div)
        {
            sprMapLine[0].fillAmount = (float)stage / (float)div;

            Vector3 pos = sprMapIcon[0].transform.position + (sprMapIcon[1].transform.position - sprMapIcon[0].transform.position) * (float)stage / (float)div;
            myFlag.transform.position = pos;
        }
        else if (stage <= div * 2)
        {
            sprMapLine[1].fillAmount = (float)(stage - div) / (float)div;
            sprMapLine[0].fillAmount = 1.0f;

            Vector3 pos = sprMapIcon[1].transform.position + (sprMapIcon[2].transform.position - sprMapIcon[1].transform.position) * (float)(stage - div) / (float)div;
            myFlag.transform.position = pos;
        }
        else if (stage <= div * 3)
        {
            sprMapLine[2].fillAmount = (float)(stage - (div * 2)) / (float)div;
            sprMapLine[1].fillAmount = 1.0f;
            sprMapLine[0].fillAmount = 1.0f;

            Vector3 pos = sprMapIcon[2].transform.position + (sprMapIcon[3].transform.position - sprMapIcon[2].transform.position) * (float)(stage - (div * 2)) / (float)div;
            myFlag.transform.position = pos;
        }
        else if (stage <= div * 4)
        {
            sprMapLine[3].fillAmount = (float)(stage - (div * 3)) / (float)div;
            sprMapLine[2].fillAmount = 1.0f;
            sprMapLine[1].fillAmount = 1.0f;
            sprMapLine[0].fillAmount = 1.0f;

            Vector3 pos = sprMapIcon[3].transform.position + (sprMapIcon[4].transform.position - sprMapIcon[3].transform.position) * (float)(stage - (div * 3)) / (float)div;
            myFlag.transform.position = pos;
        }
        else if (stage <= cnt)
        {
            sprMapLine[4].fillAmount = (float)(stage - (div * 4)) / (float)(cnt - (div * 4));
            sprMapLine[3].fillAmount = 1.0f;
            sprMapLine[2].fillAmount = 1.0f;
            sprMapLine[1].fillAmount = 1.0f;
            sprMapLine[0].fillAmount = 1.0f;

            Vector3 pos = sprMapIcon[4].transform.position + (sprMapIcon[5].transform.position - sprMapIcon[4].transform.position) * (float)(stage - (div * 4)) / (float)(cnt - (div * 4));
            myFlag.transform.position = pos;
        }

        AniUtility.ResetPlay(animMap);
    }

    string MakeResourcesPath(string panelName)
    {
        return "UI/" + panelName;
    }

    /// <summary>
    /// PlayerPrefs.GetInt returns 0 when the key is absent. The stored index is clamped to the last
    /// list entry, so a saved value beyond the current preset still opens an existing stage.
    /// </summary>
    void PopupChallengeTimeAttackInfo()
    {
        int stage = PlayerPrefs.GetInt("cur_time_attack");
        stage = Math.Min(stage, m_list_challengeData.Count - 1);

        var panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupChallengeTimeAttackInfo>("PanelPopupTimeAttackInfo");
        UIPopupPanelManager.PlayPopup(panel);
        panel.SetData(m_list_challengeData[stage], stage, m_period);
    }

    /// <summary>
    /// Picks the Challenge property with the highest periodNumber. For example, periods 3 and 5
    /// give m_period 5 and period 5's end date. A period of 0 or less never passes the check, so
    /// m_date keeps its previous value.
    /// </summary>
    void SetMDate()
    {
        List<RankProperty> listProperty = Singleton<RankingManager>.Instance.GetRankProperty();
        m_period = 0;
        for (int i = 0, cnt = listProperty.Count; i < cnt; ++i)
        {
            if (listProperty[i].rankType == Enum_RankingType.Challenge && listProperty[i].periodNumber > m_period)
            {
                var property = listProperty[i];
                m_period = property.periodNumber;
                m_date = new DateTime(property.endDateTicks);
            }
        }
    }

    public void ShowPopupFinish()
    {
        var panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupTimeAttackClear>("PanelPopupTimeAttackClear");
        UIPopupPanelManager.PlayPopup(panel);
    }
    #region Coroutine
    /// <summary>
    /// The do-while waits at least one frame before checking isPlaying, then waits until the
    /// current clip ends. Only then does it switch to the default clip and turn on auto-play.
    /// </summary>
    IEnumerator FlagAniChange()
    {
        do
        { 
            yield return null;
        } while (flagAnim.isPlaying);

        AniUtility.ResetPlay(flagAnim, FLAG_ANI_NAME[0]);
        flagAnim.playAutomatically = true;
    }

    /// <summary>
    /// Runs every frame while the panel is in. Once the remaining time is zero or less,
    /// SetRankProperty(false) is called on each frame until m_date is replaced by newer period
    /// data.
    /// </summary>
    IEnumerator EndinTimer()
    {
        while (true)
        {
            if (m_date != new DateTime())
            {
                // The remaining time is the period end minus GetServerTime, in ticks.
                var endinTime = new TimeSpan(m_date.Ticks - Singleton<GlobalData>.Instance.GetServerTime().Ticks);
                if(endinTime.TotalSeconds <= 0.0f)
                {
                    Singleton<RankingManager>.Instance.SetRankProperty(false);
                }

                labelRankingResetTime.text = Singleton<GlobalData>.Instance.GetEndinTime(endinTime);
            }

            // 스태미너 회복
            if (Singleton<UserManager>.Instance_noneCreate.LocalUser.playerData.NeedStaminaUpdate())
            {
                Singleton<GameObjectNetworkFrame>.Instance.RequestStamina();
            }
            // A default StaminaTime means no recovery is running, so the timer is hidden.
            if (Singleton<UserManager>.Instance_noneCreate.LocalUser.playerData.StaminaTime != new DateTime())
            {
                var recoverData = TableManager.GetData<TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "Stamina_Cycle_Time");
                var recoverTime = recoverData.Value1.StringToTimeSpan();

                // This is the cycle length minus the time elapsed since StaminaTime. For example,
                // a 10-minute cycle that began 3 minutes ago shows 7 minutes.
                var staminaTime = new TimeSpan(recoverTime.Ticks - (Singleton<GlobalData>.Instance.GetServerTime().Ticks - Singleton<UserManager>.Instance_noneCreate.LocalUser.playerData.StaminaTime.Ticks));
                var internaltime = TableManager.GetData<TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "Stamina_Max");
                // The timer shows only while stamina is below the Stamina_Max config value. At or
                // above that value it is hidden.
                if (Singleton<UserManager>.Instance_noneCreate.LocalUser.playerData.StaminaTime.Ticks > 0 && Singleton<UserManager>.Instance_noneCreate.LocalUser.playerData.Stamina < int.Parse(internaltime.Value1))
                {
                    var script = GetAttachedScript<UIObjectProfile>("ItemBarMain");
                    script.SetStaminaTimer(true, staminaTime);
                }
                else
                {
                    var script = GetAttachedScript<UIObjectProfile>("ItemBarMain");
                    script.SetStaminaTimer(false, new TimeSpan());
                }
            }
            else
            {
                var script = GetAttachedScript<UIObjectProfile>("ItemBarMain");
                script.SetStaminaTimer(false, new TimeSpan());
            }

            yield return null;
        }
    }
    #endregion

    #region Protocol
    /// <summary>
    /// Both OK and the period-changed code clear the lists and rebuild the map with the new ranking
    /// properties. Any other code leaves the panel as it is.
    /// </summary>
    [ProtocolMethod(GS2CProtocol.RankPropertiesResult, eMethodSequence.Third)]
    void OnRankProperties(Pack_RankProperty packet)
    {
        if (packet.errCode == ErrCode.OK || packet.errCode == ErrCode.RankProperty_period_Changed)
        {
            Clear();
            SetMapData();
        }
    }
    #endregion
    /// <summary>
    /// Called by the map script through SetFlagAnimation. It reveals the flag, plays the intro
    /// clip, and then FlagAniChange switches to the default clip once the intro ends.
    /// </summary>
    void ShowFlagAnimation()
    {
        myFlag.SetActive(true);

        AniUtility.ResetPlay(flagAnim, FLAG_ANI_NAME[1]);

        StartCoroutine("FlagAniChange");
    }

    /// <summary>
    /// Shows the notice at most once per ten days, based on the stored local tick count of the last
    /// showing. For example, a value from 11 days ago is below now minus 10 days, so the notice
    /// shows again. The timestamp is written before the popup opens, so the calls from both OnIn
    /// and OnFocus open it only once.
    /// </summary>
    void SetTimeAttackNoti()
    {
        if (string.IsNullOrEmpty(PlayerPrefs.GetString("TimeAttackNoti"))
         || long.Parse(PlayerPrefs.GetString("TimeAttackNoti")) < DateTime.Now.Ticks - TimeSpan.TicksPerDay * 10)
        {
            PlayerPrefs.SetString("TimeAttackNoti", DateTime.Now.Ticks.ToString());

            var panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupTimeAttackNoti>("PanelPopupTimeAttackNoti");
            UIPopupPanelManager.PlayPopup(panel);
        }
    }

    #region Protocol
    /// <summary>
    /// Stores the whole list for its ranking type. Only if the local user's ID appears as a
    /// SessionID is that entry set as the user's own and the record widget refreshed.
    /// </summary>
    [ProtocolMethod(GS2CProtocol.PeriodRankInfosResult, eMethodSequence.Second)]
    void OnRankRecords(Pack_RankRecord packet)
    {
        if (packet.code == ErrCode.OK)
        {
            Singleton<RankingManager>.Instance.SetRankData(packet.rankType, packet.list);
            long id = Singleton<UserManager>.Instance.LocalUser.ID;
            var user = packet.list.Find(r => r.SessionID == id);
            if(user != null)
            {
                Singleton<RankingManager>.Instance.SetMyItem(user);
                scriptTimeRecord.SetData();
                scriptTimeRecord.SetBestRecoring();
            }
        }
    }
    #endregion

    /// <summary>
    /// Folds the wrap content's unbounded realIndex onto the stage list so the list can loop. C# %
    /// keeps the sign, so a negative index is negated first. With cnt = 5 and realIndex = -7: 7 % 5
    /// = 2, then (5 - 2) % 5 = 3. The second modulo turns -5 into 0 rather than 5.
    /// </summary>
    void OnUpdateItem(GameObject go, int wrapIndex, int realIndex)
    {
        UIObjectChallengeTimeAttack obj = go.GetComponent<UIObjectChallengeTimeAttack>();
        if (obj == null)
        {
            return;
        }
        int actual = 0;
        int cnt = m_list_challengeData.Count;
        if (cnt == 0)
        {
            return;
        }
        if (realIndex < 0)
        {
            actual = -realIndex % cnt;
            actual = (cnt - actual) % cnt;
        }
        else
        {
            actual = realIndex % cnt;
        }

        obj.SetData(m_list_challengeData[actual], actual, m_period);
    }

    /// <summary>
    /// Clicks on rows without the stage component are ignored.
    /// </summary>
    void OnClickItem(GameObject go)
    {
        UIObjectChallengeTimeAttack obj = go.GetComponent<UIObjectChallengeTimeAttack>();

        if(obj == null)
        {
            return;
        }
        
        obj.ShowInfo();
    }

    /// <summary>
    /// When gift info arrives, only the gift badge is refreshed.
    /// </summary>
    [ProtocolMethod(GS2CProtocol.GiftInfos, eMethodSequence.Second)]
    void OnRewardGiftInfos(Pack_Gift packet)
    {
        var script = GetAttachedScript<UIObjectMenu>("ItemBarBottom");
        script.SetGiftboxBadge();
    }
}
