/*
 * Shows the outcome of a challenge stage on a five-segment progress map: a fail layout, a
 * stage-clear layout with Next, or an all-clear layout with Finish and the final record. SetData
 * stores the stage, grade, callback, period and first-clear flag, restarts the start animation and
 * places the flag on the map. The layout is only chosen when the server's SingleEndResult packet
 * arrives; the handler reads m_period and m_is_first_clear, so SetData is expected to run first.
 * The handler fetches the user's ranking item, decides m_show_finish and calls PlayResult.
 * PlayResult schedules BGM and starts the per-frame RecordTimer, both of which OnOut stops.
 * Buttons report a PhasePlayEndType through the stored callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using NetworkCommon;

using TableHeader;

/// <summary>
/// Time Race Result Panel.
/// </summary>
public class PanelPopupTimeRaceResult : UINetPopupPanel
{
    // ================================================================
    // EDIT
    // ================================================================
    [SerializeField]
    GameObject objClear;
    [SerializeField]
    GameObject objClear2;
    [SerializeField]
    GameObject objFail;
    [SerializeField]
    GameObject objFail2;



    [SerializeField]
    GameObject btnMenu;

    [SerializeField]
    GameObject btnNext;
    [SerializeField]
    GameObject btnRetry;
    [SerializeField]
    GameObject btnFinish;

    [SerializeField]
    GameObject objNotClear;
    [SerializeField]
    GameObject objAllClear;

    [SerializeField]
    UISprite[] sprMapIcon;
    [SerializeField]
    UISprite[] sprMapLine;

    [SerializeField]
    UILabel labelMyStatus;

    [SerializeField]
    UILabel labelMyRecord;


    [SerializeField]
    GameObject myFlag;

  

    [SerializeField]
    Animation animStart;

    // ================================================================
    // MEMBER
    // ================================================================
    System.Action<CommonDefines.PhasePlayEndType> m_eventResult = null;

    /// <summary>
    /// Grade F selects the fail layout in PlayResult; every other grade counts as a clear.
    /// </summary>
    CommonDefines.ScoreGrade m_grade;

    /// <summary>
    /// Saved to PlayerPrefs on Next and compared with the challenge table row count to choose
    /// between None and NextStage.
    /// </summary>
    int m_stage_index = 0;
    /// <summary>
    /// Set when the server reports that the ranking period changed; from then on every button
    /// reports None and closes.
    /// </summary>
    bool m_change_period = false;
    bool m_is_first_clear = false;
    /// <summary>
    /// True selects the all-clear layout; only the packet handler sets it, and only after
    /// confirming userItem is non-null.
    /// </summary>
    bool m_show_finish = false;

    /// <summary>
    /// Written by PlayResult and read by onAnimEventClearText to pick the sound and haptic
    /// feedback.
    /// </summary>
    bool m_isWin = false;

    // 타임 어택 Period 번호
    int m_period = 0;

    // 내 유저 아이템. 결과 화면에서 최초 클리어시 끝처리된 유저데이터 참조해서 기록 표시.
    RankUserItem userItem;

    protected override void OnAwake()
    {
        base.OnAwake();

        // All four buttons share one handler, which tells them apart by reference.
        UIEventListener.Get(btnMenu).onClick = OnClickBtn;
        UIEventListener.Get(btnRetry).onClick = OnClickBtn; 
        UIEventListener.Get(btnNext).onClick = OnClickBtn; 
        UIEventListener.Get(btnFinish).onClick = OnClickBtn; 
    }

    protected override void OnOut()
    {
        base.OnOut();

        // The Invoke and coroutine are started by string name, so these names must match
        // InvokePlayBGM and RecordTimer exactly; StopCoroutine with a string only stops coroutines
        // that were started with a string.
        CancelInvoke("InvokePlayBGM");
        StopCoroutine("RecordTimer");
    }

    public void SetData(int stage, CommonDefines.ScoreGrade grade, int game_point, System.Action<CommonDefines.PhasePlayEndType> eventResult, int period, bool is_first_clear)
    {
        // Silences the current music; InvokePlayBGM restarts it through PhaseManager 0.8 s after
        // the result appears.
        MonoSingleton<SoundManager>.Instance.StopBGM();

        AniUtility.ResetPlay(animStart);
        

        m_stage_index = stage;
        m_grade = grade;
        m_eventResult = eventResult;

        // Reset here so a reused panel does not carry over the period-changed or finish state of
        // the previous result.
        m_change_period = false;
        m_show_finish = false;

        m_period = period;

        m_is_first_clear = is_first_clear;

        // 맵 표시
        SetMapIcon();
    }

    /// <summary>
    /// 스테이지형 맵 표시 처리
    /// </summary>
    void SetMapIcon()
    {
        // UI에는 현재 스테이지를 표시해야하니 1씩 접근.
        // 하지만 계산은 차례대로 되어야 함.

        // 처음 시작은 작전 개시부터 표시가 있으니 시작 1 더 들어감, 맨 뒤에는 최종에 들어감.

        int now_stage = 2;
        // Example: 23 presets give 23 / 5 = 4 stages per segment in integer division. The first
        // four segments then cover stages 1–4, 5–8, 9–12 and 13–16, and the last covers 17–23.
        int stage_count = Singleton<GameObjectNetworkFrame>.Instance.challenge_preset.Length;
        int stage_count_per_step = stage_count / 5;




        // 마지막 완료 구간 stage
        SingleHistory info = Singleton<UserManager>.Instance.LocalUser.SingleHistories.Find(r => r.Type == TableHeader.Enum_SinglePlayType.Challenge);

        if (info != null)
        {
            now_stage = info.GetChallengeCurrentStage(true) + 1;
        }

        for(int i = 0; i < sprMapLine.Length; ++i)
        {
            // All lines are cleared first so fills from an earlier display do not remain; only the
            // branch below refills them.
            sprMapLine[i].fillAmount = 0.0f;
        }

        // Stage 1 or lower leaves every line empty and puts the flag on the first icon.
        if (now_stage <= 1)
        {
            myFlag.transform.localPosition = sprMapIcon[0].transform.localPosition;
            
        }
        else if (now_stage <= stage_count_per_step)
        {
            // With 4 stages per segment and now_stage 3, the line fills to 0.75 and the flag sits
            // three quarters of the way from icon 0 to icon 1.
            sprMapLine[0].fillAmount = (float)now_stage * 1.0f / (float)stage_count_per_step;

            // The int operands are converted to float for the Vector3 operators, so the
            // interpolation is not truncated.
            Vector3 pos = sprMapIcon[0].transform.localPosition + (sprMapIcon[1].transform.localPosition - sprMapIcon[0].transform.localPosition) * now_stage / stage_count_per_step;
            myFlag.transform.localPosition = pos;
            
        }
        else if (now_stage <= stage_count_per_step * 2)
        {
            // With 4 stages per segment and now_stage 6, segment 1 fills to (6 - 4) / 4 = 0.5 and
            // segment 0 is full.
            sprMapLine[1].fillAmount = (float)(now_stage - stage_count_per_step) * 1.0f / (float)stage_count_per_step;
            sprMapLine[0].fillAmount = 1.0f;

            Vector3 pos = sprMapIcon[1].transform.localPosition + (sprMapIcon[2].transform.localPosition - sprMapIcon[1].transform.localPosition) * (now_stage - stage_count_per_step) / stage_count_per_step;
            myFlag.transform.localPosition = pos;
            
        }
        else if (now_stage <= stage_count_per_step * 3)
        {
            sprMapLine[2].fillAmount = (float)(now_stage - stage_count_per_step * 2) * 1.0f / (float)stage_count_per_step;
            sprMapLine[1].fillAmount = 1.0f;
            sprMapLine[0].fillAmount = 1.0f;

            Vector3 pos = sprMapIcon[2].transform.localPosition + (sprMapIcon[3].transform.localPosition - sprMapIcon[2].transform.localPosition) * (now_stage - stage_count_per_step * 2) / stage_count_per_step;
            myFlag.transform.localPosition = pos;
            
        }
        else if (now_stage <= stage_count_per_step * 4)
        {
            sprMapLine[3].fillAmount = (float)(now_stage - stage_count_per_step * 3) * 1.0f / (float)stage_count_per_step;
            sprMapLine[2].fillAmount = 1.0f;
            sprMapLine[1].fillAmount = 1.0f;
            sprMapLine[0].fillAmount = 1.0f;

            Vector3 pos = sprMapIcon[3].transform.localPosition + (sprMapIcon[4].transform.localPosition - sprMapIcon[3].transform.localPosition) * (now_stage - stage_count_per_step * 3) / stage_count_per_step;
            myFlag.transform.localPosition = pos;
            
        }
        else if (now_stage <= stage_count)
        {
            // The last segment's length is stage_count minus four full segments, which absorbs the
            // remainder; with 23 stages it is 7 long, so now_stage 20 fills it to 4 / 7. A
            // now_stage above stage_count matches no branch, leaving all lines empty and the flag
            // where it was.
            sprMapLine[4].fillAmount = (float)(now_stage - stage_count_per_step * 4) * 1.0f / (float)(stage_count - stage_count_per_step * 4);
            sprMapLine[3].fillAmount = 1.0f;
            sprMapLine[2].fillAmount = 1.0f;
            sprMapLine[1].fillAmount = 1.0f;
            sprMapLine[0].fillAmount = 1.0f;

            Vector3 pos = sprMapIcon[4].transform.localPosition + (sprMapIcon[5].transform.localPosition - sprMapIcon[4].transform.localPosition) * (now_stage - stage_count_per_step * 4) / (stage_count - stage_count_per_step * 4);
            myFlag.transform.localPosition = pos;
           
        }
    }

    /// <summary>
    /// result 텍스트 표시 이벤트
    /// </summary>
    void onAnimEventClearText()
    {
        // A win plays the win sound and a success haptic; any other result only plays the error
        // haptic.
        if (m_isWin)
        {
            MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_CLASSIC_RESULT_WIN);

            Singleton<HapticManager>.Instance.Play(HapticManager.Type.Notification_success);
        }
        else
        {
            Singleton<HapticManager>.Instance.Play(HapticManager.Type.Notification_error);
        }
    }

    /// <summary>
    /// m_isWin starts true and only the grade F branch clears it. The branches pick exactly one of
    /// three layouts: fail, cleared but not finished, or all clear.
    /// </summary>
    void PlayResult()
    {
        // 승패는 스코어 등급에 따라서 결정.
        m_isWin = true;

        if (m_grade == CommonDefines.ScoreGrade.F)
        {
            objNotClear.SetActive(true);
            objAllClear.SetActive(false);

            btnMenu.SetActive(true);

            MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_CHALLENGEFAIL);
            MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_FINALLOSE);

            m_isWin = false;

            objClear.SetActive(false);
            objClear2.SetActive(false);

            btnNext.SetActive(false);
            btnFinish.SetActive(false);

            objFail.SetActive(true);
            objFail2.SetActive(true);
            btnRetry.SetActive(true);
        }
        else if (!m_show_finish)
        {
            // Cleared without finishing: Next and Menu are offered, Finish and Retry are hidden.
            objNotClear.SetActive(true);
            objAllClear.SetActive(false);

            btnMenu.SetActive(true);

            MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_GOLDMEDALCROWD);
            MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_FINALWIN);



            objClear.SetActive(true);
            objClear2.SetActive(true);

            btnNext.SetActive(true);
            btnFinish.SetActive(false);

            objFail.SetActive(false);
            objFail2.SetActive(false);
            btnRetry.SetActive(false);
        }
        else
        {
            // The all-clear layout hides Menu, so Finish is the only way out.
            objNotClear.SetActive(false);
            objAllClear.SetActive(true);

            btnMenu.SetActive(false);

            objClear.SetActive(true);
            objClear2.SetActive(true);

            btnNext.SetActive(false);
            btnFinish.SetActive(true);

            objFail.SetActive(false);
            objFail2.SetActive(false);
            btnRetry.SetActive(false);


            MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_GOLDMEDALCROWD);
            MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_FINALWIN);

            // 기록.
        
            System.TimeSpan playTime = new System.TimeSpan(userItem.GetCallengeClearTicks());

            // userItem cannot be null here, because m_show_finish is only set true after a
            // non-null check; this label shows the stored clear ticks once, while RecordTimer
            // keeps refreshing labelMyStatus.
            labelMyRecord.text = Singleton<GlobalData>.Instance.GetChallengeRecordTime(playTime);
            
        }


        // OnOut cancels this if the popup closes within 0.8 s.
        Invoke("InvokePlayBGM", 0.8f);
        // Runs every frame until OnOut stops it by name.
        StartCoroutine("RecordTimer");
    }

    void InvokePlayBGM()
    {
        VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.PlayBGM();
    }
    
    /// <summary>
    /// Cash takes priority over Chip, then Stamina, and 0 is returned when none is positive.
    /// </summary>
    int GetRewardValue(TableHeader.TableHeader_Reward _reward)
    {
        if (_reward.Cash > 0) return _reward.Cash;
        if (_reward.Chip > 0) return _reward.Chip;
        if (_reward.Stamina > 0) return _reward.Stamina;
        return 0;
    }

    /// <summary>
    /// Only Cash and Chip have icons here; a Stamina-only reward falls back to the Cash icon.
    /// </summary>
    string GetRewardIconType(TableHeader.TableHeader_Reward _reward)
    {
        if (_reward.Cash > 0) return CommonDefines.GetDefaultItemIconName(Enum_ItemType.Cash);
        if (_reward.Chip > 0) return CommonDefines.GetDefaultItemIconName(Enum_ItemType.Chip);
        return CommonDefines.GetDefaultItemIconName(Enum_ItemType.Cash);
    }

    void OnClickBtn(GameObject btn)
    {
        MonoSingleton<SoundManager>.Instance.PlayBtnSE();

        // A period change overrides whichever button was pressed: every button reports None and
        // closes.
        if (m_change_period)
        {
            Utility.SafeInvoke<CommonDefines.PhasePlayEndType>(m_eventResult, CommonDefines.PhasePlayEndType.None);

            Out();
        }
        else if (btn == btnMenu)
        {
            Utility.SafeInvoke<CommonDefines.PhasePlayEndType>(m_eventResult, CommonDefines.PhasePlayEndType.None);

            Out();
        }
        else if (btn == btnRetry)
        {
            // Retry reports RetryGame without calling Out, leaving the panel open for the callback
            // to handle.
            Utility.SafeInvoke<CommonDefines.PhasePlayEndType>(m_eventResult, CommonDefines.PhasePlayEndType.RetryGame);
        }
        else if (btn == btnNext)
        {
            // The stage index is saved under the "cur_time_attack" key before the end check.
            PlayerPrefs.SetInt("cur_time_attack", m_stage_index);

            // 챌린지 종료 처리
            var dicChallenge = Singleton<TableHeader.TableDataManager>.Instance.GetEnumerable<int, TableHeader.TableHeader_ChallengeData>();
            if( dicChallenge != null )
            {
                var dicIter = dicChallenge.GetEnumerator();
                // Counts challenge table rows by enumeration; with 20 rows, stage 20 reports None
                // (last stage) and stage 7 reports NextStage.
                var count = 0;
                while( dicIter.MoveNext() == true )
                {
                    ++count;
                }

                if (m_stage_index == count)
                {
                    Utility.SafeInvoke<CommonDefines.PhasePlayEndType>(m_eventResult, CommonDefines.PhasePlayEndType.None);
                }
                else
                {
                    Utility.SafeInvoke<CommonDefines.PhasePlayEndType>(m_eventResult, CommonDefines.PhasePlayEndType.NextStage);
                }
            }
            else
            {
                // Without a challenge table there is no next stage to offer, so None is reported.
                Utility.SafeInvoke<CommonDefines.PhasePlayEndType>(m_eventResult, CommonDefines.PhasePlayEndType.None);
            }



            Out();
        }
        else if (btn == btnFinish)
        {
            Utility.SafeInvoke<CommonDefines.PhasePlayEndType>(m_eventResult, CommonDefines.PhasePlayEndType.Finish);
            
            Out();
        }
    }


    IEnumerator RecordTimer()
    {
        while (true)
        {
            // Shows time elapsed since the user's start ticks, measured against server time; a
            // difference of 3,000,000,000 ticks displays as five minutes.
            if (userItem != null && userItem.GetStartTimeTicks() > 0)
            {
                System.TimeSpan playTime = new System.TimeSpan(Singleton<GlobalData>.Instance.GetServerTime().Ticks - userItem.GetStartTimeTicks());

                labelMyStatus.text = Singleton<GlobalData>.Instance.GetChallengeRecordTime(playTime);
            }
            else
            {
                // Shown when there is no ranking item or no start time, using the
                // "TImeAttack_RecordNone" localization term.
                labelMyStatus.text = I2.Loc.LocalizationManager.GetTermTranslation("TImeAttack_RecordNone");
            }
            yield return null;
        }
    }

    // ================================================================
    // Proud Net Message
    // ================================================================
	[NetworkCommon.ProtocolMethod(NetworkCommon.GS2CProtocol.SingleEndResult, NetworkCommon.eMethodSequence.Third)]
    private void OnSingleEndResult(NetworkCommon.Pack_SingleResult packet)
    {
        // On success, an item with end ticks shows the finish layout only for a first clear;
        // otherwise m_show_finish keeps the false set by SetData. An item without end ticks forces
        // the normal layout. A state-mismatch error shows no result at all.
        if (packet.errCode == NetworkCommon.ErrCode.None)
        {
            userItem = Singleton<RankingManager>.Instance.GetMyItem(TableHeader.Enum_RankingType.Challenge, m_period);

            if (userItem != null && userItem.GetEndTimeTicks() > 0)
            {
                if (m_is_first_clear)
                {
                    m_show_finish = true;
                }

                PlayResult();
            }
            else
            {
                m_show_finish = false;

                PlayResult();
            }
        }
        else if (packet.errCode == NetworkCommon.ErrCode.SingleStage_End_StateMismatch)
        {

        }
        else if (packet.errCode == NetworkCommon.ErrCode.RankProperty_period_Changed)
        {
            // After a period change the finish layout depends only on the item having end ticks,
            // not on m_is_first_clear. GlobalData is flagged so it can show its challenge-reset
            // popup.
            m_change_period = true;

            Singleton<GlobalData>.Instance.show_popup_challenge_reset = true;
            
            userItem = Singleton<RankingManager>.Instance.GetMyItem(TableHeader.Enum_RankingType.Challenge, m_period);

            if (userItem != null && userItem.GetEndTimeTicks() > 0)
            {
                m_show_finish = true;

                PlayResult();
            }
            else
            {
                m_show_finish = false;

                PlayResult();
            }

        }
    }
}
