/*
 * Runs one match as a coroutine state machine. Load prepares the field, wind, play rule and
 * shooters, and PlayGame registers event handlers and enters PlayStart. Each SetState call then
 * schedules ChangeState to carry out one GameState step after an optional delay. Shot events
 * (OnShoot, ProcessFireEvent, OnMakeArrowEvent, OnHitScoreEvent, OnHitEnd) move a turn from
 * WaitForShot through Move and CSTargetFocus to ShootEnd, where the play rule picks what comes
 * next. Network packets arrive through the public setters. The stored match-end packet, the
 * round-timeout flag and the exit flag cut the flow short at several steps. Clear stops the clocks
 * and handlers before the next match.
 */
using Nettention.Proud;
using NetworkCommon;
using System;
using System.Collections;
using System.Collections.Generic;
using TableHeader;
using UnityEngine;

public class InGameManager : VolatileMonoSingleton<InGameManager>
{
    /// <summary>
    /// Seconds to wait before the network-busy popup appears. Any SetProcessingPopup(false) call
    /// before then cancels the pending Invoke, so a quick reply shows no popup.
    /// </summary>
    private const float NETBUSY_SHOWDELAY = 3f;
    /// <summary>
    /// Bit flags for m_nTimerState. Round is 1 and Turn is 2, so All (3) matches both bits in
    /// ClearTimer.
    /// </summary>
    public enum TimerType
    {
        Round = 1,
        Turn,
        All
    }

    /// <summary>
    /// The numeric order matters. SetState refuses to step backwards once PlayEnd or a later state
    /// is involved, and IsGamePlaying tests a numeric range, so inserting a value shifts both
    /// checks.
    /// </summary>
    public enum GameState
    {
        None,
        PlayStart,
        ResetPlayEnvs,
        RoundStart,
        ChangePlayer,
        NetSync,
        ActivatePlayers,
        WaitForShot,
        Move,
        CSTargetFocus,
        ShootEnd,
        PlayEnd,
        ExecPlayEnd,
        PlayEndResult,
        GameEnd
    }

    [SerializeField]
    private FieldManager fieldManger;
    [SerializeField]
    private ShooterManager scriptShooters;

    /// <summary>
    /// State whose ChangeState case last ran. m_target_state holds the state a pending ChangeState
    /// coroutine will switch to, or None once the switch has happened.
    /// </summary>
    private GameState m_curr_state = GameState.None;
    private GameState m_target_state = GameState.None;
    private IngameData m_activatedData;
    /// <summary>
    /// Game time recorded on entering NetSync. ProcessReadyToShot measures the change-player delay
    /// from this moment, not from when it is called.
    /// </summary>
    private float m_fTimeForSync;
    private Action<bool> m_eventGameEnd;
    /// <summary>
    /// Bit mask of the running clock coroutines, built from TimerType values. When both bits are
    /// cleared, the timeout warning is reset to None.
    /// </summary>
    private int m_nTimerState;
    /// <summary>
    /// Set when the round clock expires. It stays set until StartTimeCheck restarts the round clock
    /// or Clear runs. While set, NetSync, WaitForShot and ProcessActivateShooter skip straight
    /// toward ShootEnd.
    /// </summary>
    private bool m_isRoundTimeOut;
    private PlayRule m_activatedPlayRule;
    /// <summary>
    /// Pauses the round clock only. UpdateRoundTime drops time that passes while this is false, but
    /// UpdateTurnTime ignores it.
    /// </summary>
    private bool is_startGame;
    /// <summary>
    /// Supplied by SetMatchInfo and read by Load for the random seed in networked PvP. It must be
    /// set before Load in that mode.
    /// </summary>
    private Pack_MatchInfo m_matchInfoData;
    /// <summary>
    /// Non-null once a match result exists, either received through SetGameEnd or built locally in
    /// the PlayEnd step. Many steps treat its presence as "the match is over, finish the shot".
    /// </summary>
    private Pack_MatchEnd m_matchEndData;

    public FieldManager GetFieldManger
    {
        get { return fieldManger; }
    }

    /// <summary>
    /// Resets the per-match packets and the exit flag. Clear calls it.
    /// </summary>
    void ClearNetValues()
    {
        m_matchInfoData = null;
        m_matchEndData = null;
        m_penaltyData = null;
        IsPlayerExit = false;
    }

    #region Game Initialize
    public void Clear()
    {
        // Stops the state machine first, so a pending transition cannot run against data that the
        // following lines null out.
        StopCoroutine("ChangeState");
        ClearTimer((int)TimerType.All);
        SetProcessingPopup(false);

        if (MonoSingleton<Timer>.Instance_noneCreate != null)
        {
            MonoSingleton<Timer>.Instance.ClearAll();
        }
        if (Singleton<WindManager>.Instance_noneCreate != null)
        {
            Singleton<WindManager>.Instance_noneCreate.Clear();
        }
        if (VolatileMonoSingleton<InGameUI>.Instance_noneCreate != null)
        {
            VolatileMonoSingleton<InGameUI>.Instance_noneCreate.Clear();
        }
        if (VolatileMonoSingleton<CameraManager>.Instance_noneCreate != null)
        {
            VolatileMonoSingleton<CameraManager>.Instance_noneCreate.Off();
        }
        // Unregisters the same handlers that AddEvent registered in PlayGame.
        ClearEvent();
        m_curr_state = GameState.None;
        m_target_state = GameState.None;
        m_activatedData = null;
        if (m_activatedPlayRule != null)
        {
            m_activatedPlayRule.Clear();
            m_activatedPlayRule = null;
        }
        // Both serialized managers are cleared on every call. These two lines have no null guard,
        // unlike the singletons above, so both references must be assigned in the scene.
        scriptShooters.Clear();
        fieldManger.Clear();
        m_eventGameEnd = null;
        m_isRoundTimeOut = false;
        ClearNetValues();
        m_fTimeForSync = 0.0f;
        is_startGame = false;
        // Only the scratch list's contents are emptied. The list object itself is kept for reuse
        // by Load and the ChangePlayer step.
        m_listTempPostions.Clear();
    }

    /// <summary>
    /// Reusable buffer of shooter positions, filled in player order and then copied out with
    /// ToArray for the shooter manager.
    /// </summary>
    List<Vector3> m_listTempPostions = new List<Vector3>();

    /// <summary>
    /// Returns false without loading anything when there are no in-game players, or when the field
    /// fails to load. In the second case the sound manager's in-game flag, set just before, is
    /// switched back off. Outside networked PvP the seed stays 0, so field layout and wind start
    /// from the same seed every time.
    /// </summary>
    public bool Load(IngameData game_data, TableHeader_FieldData field_data)
    {
        List<Player> winner_list = Singleton<UserManager>.Instance.GetIngamePlayers();
        if (winner_list.Count == 0)
        {
            return false;
        }
        Singleton<UserManager>.Instance.UpdateMatchInfo(m_matchInfoData);
        MonoSingleton<SoundManager>.Instance.IsInGameState = true;
        int rand_seed = 0;
        if (IsNetPlay() && IsPvPMode())
        {
            rand_seed = m_matchInfoData.randomSeed;
        }

        // A negative return from the field means loading failed. The non-negative value is
        // compared with 10 below to choose the UI's last-entry flag.
        int index = fieldManger.Load(rand_seed, field_data);
        if (index < 0)
        {
            MonoSingleton<SoundManager>.Instance.IsInGameState = false;
            return false;
        }

        m_activatedData = game_data;
        // Only the listed rules switch the camera into zoom mode. Other rules leave the static
        // flag as it already was.
        switch (game_data.rule_type)
        {
            case CommonDefines.PlayRules.Saga:
            case CommonDefines.PlayRules.ShootingRace:
            case CommonDefines.PlayRules.MatchPoints:
            case CommonDefines.PlayRules.Bingo:
            case CommonDefines.PlayRules.Stage:
                CameraManager.IsZoomMode = true;
                break;
        }
        m_activatedPlayRule = PlayRule.GetPlayRule(game_data.rule_type);
        fieldManger.Init();

        float warning_time = CommonDefines.GetTimeoutWarningTime();
        bool is_lastentryenter = index <= 10;
        VolatileMonoSingleton<InGameUI>.Instance_noneCreate.Load(m_activatedData, warning_time, is_lastentryenter);

        Singleton<WindManager>.Instance.Init(rand_seed, 50);

        m_activatedPlayRule.SetGameEnv(m_activatedData, field_data, winner_list, rand_seed, 20);

        m_listTempPostions.Clear();
        // Positions are taken from the play rule after SetGameEnv, in the same order as
        // winner_list, so index i of the array belongs to player i.
        for (int i = 0, max = winner_list.Count; i < max; ++i)
        {
            m_listTempPostions.Add(m_activatedPlayRule.GetPlayerPos(winner_list[i]));
        }
        scriptShooters.Init
            (
            m_activatedPlayRule.IsApplyFollowingCamera()
            , m_activatedPlayRule.IsApplySlowingCamera()
            , winner_list
            , m_listTempPostions.ToArray()
            );
        return true;
    }
    #endregion

    /// <summary>
    /// Stores the callback that ExitInGame invokes. When a match-end packet arrived before play
    /// began, the game skips straight to showing the result instead of starting rounds.
    /// </summary>
    public void PlayGame(Action<bool> playEnd)
    {
        m_eventGameEnd = playEnd;
        VolatileMonoSingleton<InGameUI>.Instance_noneCreate.Play();
        AddEvent();
        if (m_matchEndData == null)
        {
            SetState(GameState.PlayStart);
        }
        else
        {
            SetState(GameState.PlayEndResult);
        }
    }

    /// <summary>
    /// A max_time of 0 disables that clock. Restarting a clock first stops the running copy, so
    /// each call resets the countdown to max_time, and ChangePlayer therefore restarts the round
    /// clock on every team change.
    /// </summary>
    void StartTimeCheck(int max_time, bool round_time)
    {
        if (max_time == 0)
        {
            return;
        }

        if (!round_time)
        {
            m_nTimerState |= (int)TimerType.Turn;
            StopCoroutine("UpdateTurnTime");
            StartCoroutine("UpdateTurnTime", max_time);
        }
        else
        {
            m_isRoundTimeOut = false;
            m_nTimerState |= (int)TimerType.Round;
            StopCoroutine("UpdateRoundTime");
            StartCoroutine("UpdateRoundTime", max_time);
        }
    }

    /// <summary>
    /// Counts down using wall-clock DateTime rather than Unity's scaled time. Each frame it passes
    /// the remaining seconds and the remaining fraction to the UI, for example 15 of 60 seconds
    /// gives 0.25, and passes the elapsed seconds to the field. In networked PvP, reaching zero
    /// only zeroes the display; elsewhere it calls SetTimeOut for the round.
    /// </summary>
    IEnumerator UpdateRoundTime(int max_time)
    {
        float _time = max_time;
        float _time_value = 1.0f / (float)_time;
        System.DateTime _prev = System.DateTime.Now;
        while (true)
        {
            yield return null;
            // The round clock only runs down while SetGameTimer(true) is set. Time spent while it
            // is false is dropped, because _prev is moved forward on every frame while it is false.
            if (is_startGame)
            {
                float _delta = (float)(System.DateTime.Now - _prev).TotalSeconds;
                _time -= _delta;
                _prev = System.DateTime.Now;
                if (_time <= 0)
                {
                    VolatileMonoSingleton<InGameUI>.Instance_noneCreate.UpdateTimer(0, 0);
                    if (IsNetPlay() && IsPvPMode())
                    {
                    }
                    else
                    {
                        SetTimeOut(true, 0, 0);
                    }
                    yield break;
                }
                VolatileMonoSingleton<InGameUI>.Instance_noneCreate.UpdateTimer(_time, _time * _time_value);
                // Elapsed seconds since the clock started, excluding paused time. For example,
                // max_time 60 with 45 left passes 15.
                fieldManger.CheckTimeFactor(max_time - _time);
            }
            else
            {
                _prev = System.DateTime.Now;
            }
        }
    }

    /// <summary>
    /// Same countdown as the round clock but never paused by is_startGame. Outside networked PvP,
    /// expiry builds a synthetic timed-out hit packet for the turn player and routes it through
    /// SetFireEvent, so a timeout follows the same bookkeeping path as a real shot result.
    /// </summary>
    IEnumerator UpdateTurnTime(int max_time)
    {
        float _time = max_time;
        float _time_value = 1.0f / (float)_time;
        System.DateTime _prev = System.DateTime.Now;
        while (true)
        {
            yield return null;
            TimeSpan time_span = System.DateTime.Now - _prev;
            float _delta = (float)time_span.TotalSeconds;
            _time -= _delta;
            _prev = System.DateTime.Now;
            if (_time <= 0)
            {
                VolatileMonoSingleton<InGameUI>.Instance_noneCreate.UpdateTimer(0, 0, true);
                if (IsNetPlay() && IsPvPMode())
                {
                }
                else
                {
                    HitSync hit_data = new HitSync();
                    // The maximum distance marks "no center distance", matching the default used
                    // by the hit builders below.
                    hit_data.distanceFromCenter = ushort.MaxValue;
                    hit_data.timeOut = true;
                    SetFireEvent
                        (
                        new Pack_HitSync()
                        {
                            hit = hit_data,
                            hitSessionID = m_activatedPlayRule.GetTurnPlayer().SessionID,
                            turnIndex = (sbyte)m_activatedPlayRule.CalcNextTeamIndex(),
                            setCount = m_activatedPlayRule.CalcNextSetIndex(true),
                            arrowCount = m_activatedPlayRule.CalcNextShotCount()
                        }
                        );
                }
                yield break;
            }
            VolatileMonoSingleton<InGameUI>.Instance_noneCreate.UpdateTimer(_time, _time * _time_value, true);
        }
    }

    /// <summary>
    /// Takes a TimerType mask, so passing All stops both coroutines. Because StopCoroutine is
    /// called by name, a clock that is not running is simply left alone.
    /// </summary>
    void ClearTimer(int value)
    {
        if ((value & (int)TimerType.Turn) > 0)
        {
            StopCoroutine("UpdateTurnTime");
            m_nTimerState &= ~((int)TimerType.Turn);
        }

        if ((value & (int)TimerType.Round) > 0)
        {
            StopCoroutine("UpdateRoundTime");
            m_nTimerState &= ~((int)TimerType.Round);
        }
        if (m_nTimerState == 0)
        {
            EventManager.ExecuteEvent_TimeoutWarning(CommonDefines.TimeoutWarningLevel.None);
        }
    }

    /// <summary>
    /// Timeout penalty received through SetPenaltyEvent. It is consumed by the next score record
    /// that calls ExtractPenaltyData.
    /// </summary>
    Pack_TimeOutPenalty m_penaltyData;
    /// <summary>
    /// Uses the stored penalty at most once. target_player is overwritten with the lookup result
    /// even when that is null. target_score changes only when the player is found. The penalty is
    /// dropped either way.
    /// </summary>
    void ExtractPenaltyData(ref Player target_player, ref byte target_score)
    {
        if (m_penaltyData == null)
        {
            return;
        }
        target_player = Singleton<UserManager>.Instance.GetPlayerData(m_penaltyData.meriteSessionID);
        if (target_player != null)
        {
            target_score = m_penaltyData.point;
        }
        m_penaltyData = null;
    }

    public void SetGameTimer(bool enabled)
    {
        is_startGame = enabled;
    }

    /// <summary>
    /// Round timeouts end the current shot if the machine is waiting for a shot or syncing; other
    /// states notice m_isRoundTimeOut later. Turn timeouts record a zero-point shot for shooter_id,
    /// plus any pending penalty, then raise the timeout score event through OnEventTimeOut.
    /// </summary>
    void SetTimeOut(bool round_time, long shooter_id, byte extra_score)
    {
        if (round_time)
        {
            scriptShooters.ClearShootEvent();
            m_isRoundTimeOut = true;
            // Only these two states are forced to ShootEnd here. Later states already lead to
            // ShootEnd, and earlier ones check the flag when they reach NetSync or WaitForShot.
            if (m_curr_state == GameState.WaitForShot
                || m_curr_state == GameState.NetSync)
            {
                SetState(GameState.ShootEnd);
            }
        }
        else
        {
            Player shooter_player = Singleton<UserManager>.Instance.GetPlayerData(shooter_id);
            if (shooter_player.FiredArrow == null)
            {   // fire하지 못하고 타임아웃 당했을 경우, shoot index는 있어야 한다.
                m_activatedPlayRule.NextArrow(shooter_player);
            }
            scriptShooters.ClearShootEvent(shooter_player);
            byte extra = extra_score;
            Player target_player = null;
            ExtractPenaltyData(ref target_player, ref extra);
            m_activatedPlayRule.AddRecord(shooter_player, 0, target_player, extra);
            // Both branches report the timeout. In following-camera rules, a timeout of the
            // current turn player also clears the on-screen warning first.
            if (m_activatedPlayRule.IsApplyFollowingCamera() && m_activatedPlayRule.GetTurnPlayer().SessionID == shooter_id)
            {
                EventManager.ExecuteEvent_TimeoutWarning(CommonDefines.TimeoutWarningLevel.None);
                OnEventTimeOut(shooter_player.SessionID);
            }
            else
            {
                OnEventTimeOut(shooter_player.SessionID);
            }
        }
    }

    /// <summary>
    /// Raises a zero-point TimeOut score event for id. If id is the turn player, it tries to finish
    /// any pending hit through ProcessDelayedShotEvent; when that did not schedule ShootEnd, it
    /// moves to CSTargetFocus, which waits for the shot to resolve.
    /// </summary>
    void OnEventTimeOut(long id)
    {
        ScoreUpdateData sudata = ScoreUpdateData.GetData
            (
            id
            , 0
            , CommonDefines.ScoreUpdateArgument.TimeOut
            , false
            , default(Vector3)
            , null
            , m_activatedPlayRule.IsExtended()
            );
        Player target_player = Singleton<UserManager>.Instance.GetPlayerData(id);
        EventManager.Execute_ScoreEvent(m_activatedPlayRule.GetRoundData(), target_player, sudata);
        if (m_activatedPlayRule.GetTurnPlayer().SessionID == id)
        {
            bool called = ProcessDelayedShotEvent(target_player);
            if (!called)
            {
                SetState(GameState.CSTargetFocus);
            }
        }
    }

    /// <summary>
    /// Schedules a transition and replaces any transition still pending, so only the latest request
    /// runs. Once the current or requested state is PlayEnd or later, requests for a state earlier
    /// than the current one are ignored. For example, RoundStart is refused while in ExecPlayEnd,
    /// while WaitForShot to PlayEnd is allowed.
    /// </summary>
    void SetState(GameState state, float delay = 0.0f, object arg = null)
    {
        if (m_curr_state >= GameState.PlayEnd
            || state >= GameState.PlayEnd)
        {
            if (state < m_curr_state)
            {
                return;
            }
        }
        m_target_state = state;
        StopCoroutine("ChangeState");
        // Even with zero delay, m_curr_state still holds the old state when SetState returns,
        // because the coroutine first yields on WaitForSeconds.
        StartCoroutine("ChangeState", new KeyValuePair<float, object>(delay, arg));
    }

    public GameState GetState()
    {
        return m_curr_state;
    }

    /// <summary>
    /// Applies the scheduled state and runs its step. Most steps end by calling SetState, so the
    /// whole match is a chain of these coroutines. arg.Key is the delay; arg.Value is the optional
    /// payload, currently only the attached flag for CSTargetFocus.
    /// </summary>
    IEnumerator ChangeState(KeyValuePair<float, object> arg)
    {
        yield return new WaitForSeconds(arg.Key);
        m_curr_state = m_target_state;
        m_target_state = GameState.None;
        switch (m_curr_state)
        {
            case GameState.PlayStart:
                {
                    MonoSingleton<Timer>.Instance.SetStartTime(0.0f);
                    EventManager.ExecuteEvent_PlayStart();
                    // The round clock base is reset before the play-start event, so listeners see
                    // game time from 0.
                    SetState(GameState.RoundStart);
                }
                break;
            // Entered after the continue item is used. It restores targets and re-runs the round
            // start without the PlayStart event.
            case GameState.ResetPlayEnvs:
                {
                    fieldManger.ResetAllTargetObjects();
                    SetState(GameState.RoundStart);
                }
                break;
            case GameState.RoundStart:
                {
                    ProcessRoundStart(false);
                }
                break;
            case GameState.ChangePlayer:
                {
                    // The round clock restarts here each time the turn passes to another team.
                    StartTimeCheck(m_activatedData.round_time, true);

                    m_activatedPlayRule.UpdateTurnIndex();
                    List<Player> _list = m_activatedPlayRule.GetPlayablePlayer();
                    m_listTempPostions.Clear();
                    for (int i = 0, _max = _list.Count; i < _max; ++i)
                    {
                        m_listTempPostions.Add(m_activatedPlayRule.GetPlayerPos(_list[i]));
                    }
                    scriptShooters.Activate(!m_activatedPlayRule.IsChangePlayerPos(), _list, m_listTempPostions.ToArray());
                    // Offline play passes -1 to the target-effect check instead of a team index.
                    int _activated_team_index = -1;
                    if (IsNetPlay())
                    {
                        _activated_team_index = _list[0].TeamIndex;
                    }

                    fieldManger.CheckTeamTargetEffect(_activated_team_index);

                    // If the opponent already holds a received shot result that was never
                    // animated, its score is applied at once and its arrow index advanced, so
                    // nothing is left pending across the turn change.
                    Player _other = Singleton<UserManager>.Instance.GetOtherPlayer(m_activatedPlayRule.GetTurnPlayer());
                    if (_other != null
                        && _other.IsGetShotResult())
                    {
                        int _score = _other.ExecuteShotScore(_other.GetActivatedShotKey());
                        ApplyScoreImmediately(_other, _score);
                        _other.ClearShotProcess();
                        m_activatedPlayRule.NextArrow(_other);
                    }
                    PlayRule.RoundInfo _roundinfo = m_activatedPlayRule.GetRoundData();
                    VolatileMonoSingleton<InGameUI>.Instance_noneCreate.Activate(_roundinfo, m_activatedPlayRule.GetTurnPlayer());
                    SetState(GameState.NetSync);
                }
                break;
            // In networked PvP, this step tells the server the client reached the sync point, then
            // waits. The popup appears only if no reply cancels it within NETBUSY_SHOWDELAY. In
            // every other mode it continues straight to ProcessReadyToShot. A finished match or a
            // round timeout skips the round-sync message.
            case GameState.NetSync:
                {
                    m_fTimeForSync = MonoSingleton<Timer>.Instance.GetGameTime();
                    if (IsNetPlay() && IsPvPMode())
                    {
                        if (m_matchEndData != null || m_isRoundTimeOut)
                        {
                            SetState(GameState.WaitForShot);
                        }
                        else
                        {
                            MonoSingleton<SessionManager>.Instance.SendMessage(C2GSProtocol.RoundSync, null);
                            Invoke("IvkProcessingPopup", NETBUSY_SHOWDELAY);
                        }
                    }
                    else
                    {
                        ProcessReadyToShot();
                    }
                }
                break;
            case GameState.ActivatePlayers:
                {
                    List<Player> playable_players = m_activatedPlayRule.GetPlayablePlayer();
                    for (int i = 0, max = playable_players.Count; i < max; ++i)
                    {
                        ProcessActivateShooter(playable_players[i]);
                    }
                }
                // Sits outside the case braces but still runs as part of the ActivatePlayers case.
                SetState(GameState.WaitForShot);
                break;
            case GameState.WaitForShot:
                {
                    VolatileMonoSingleton<InGameUI>.Instance_noneCreate.ReadyToShot();
                    // Wind is recalculated per shot only for Stage and Saga outside tutorials.
                    // Other modes keep the wind set by ProcessReadyToShot or a factor change.
                    if (m_activatedData.tuto_type == CommonDefines.TutorialType.None)
                    {
                        if (m_activatedData.rule_type == CommonDefines.PlayRules.Stage
                               || m_activatedData.rule_type == CommonDefines.PlayRules.Saga)
                        {
                            Singleton<WindManager>.Instance.CalcWind(VolatileMonoSingleton<FieldManager>.Instance_noneCreate.ActivatedFactor);
                        }
                    }
                    Player _turn_player = m_activatedPlayRule.GetTurnPlayer();
                    ProcessItemEffect(_turn_player);
                    bool _is_local_player = Singleton<UserManager>.Instance.IsLocalPlayer(_turn_player);
                    // A finished match or an expired round ends the turn without starting the turn
                    // clock.
                    if (m_matchEndData != null || m_isRoundTimeOut)
                    {
                        scriptShooters.ClearShootEvent(_turn_player);
                        SetState(GameState.ShootEnd);
                    }
                    else
                    {
                        StartTimeCheck(m_activatedData.turn_time, false);
                        if (_is_local_player)
                        {
                            MonoSingleton<Timer>.Instance.SetTargetsAniCtrl(false);
                        }
                        // An AI player whose result is already known is animated right away from
                        // that result.
                        if (IsAIPlay(_turn_player.SessionID)
                            && _turn_player.IsGetShotResult())
                        {
                            ProcessAIShot(scriptShooters.GetShooter(_turn_player), _turn_player, _turn_player.GetActivatedShotKey());
                        }

                        // Only the local player's client asks the server to start its timeout
                        // check.
                        if (IsNetPlay() && IsPvPMode() && _is_local_player)
                        {
                            MonoSingleton<SessionManager>.Instance.SendMessage(C2GSProtocol.StartCheckTimeOut, null);
                        }
                    }
                    if (_is_local_player)
                    {
                        EventManager.ExecuteEvent_UpdateDurability();
                    }
                }
                break;
            case GameState.Move:
                {
                    VolatileMonoSingleton<InGameUI>.Instance_noneCreate.ShotInputEnd();
                }
                break;
            // Moves on to ShootEnd when the match has ended, when the turn player has a received
            // result but no arrow in flight, or when its arrow has no score events left. Otherwise
            // it stays here, showing the busy popup after the delay, until ProcessDelayedShotEvent
            // or SetGameEnd moves it on.
            case GameState.CSTargetFocus:
                {
                    bool _next_state = (GetMatchEnd() != null);
                    if (!_next_state)
                    {
                        Player _turn_player = m_activatedPlayRule.GetTurnPlayer();
                        if (_turn_player != null)
                        {
                            if (_turn_player.FiredArrow == null)
                            {
                                _next_state = _turn_player.IsGetShotResult();
                            }
                            else
                            {
                                _next_state = !_turn_player.FiredArrow.CheckScoreEvents();
                            }
                        }
                    }

                    if (_next_state)
                    {
                        bool attached = false;
                        if (arg.Value != null)
                        {
                            // The payload is the attached flag from OnHitEnd. It selects the focus
                            // cut-scene delay, and a missing payload counts as not attached.
                            attached = (bool)arg.Value;
                        }
                        SetState(GameState.ShootEnd, m_activatedPlayRule.GetTargetFocusCSDelay(attached));
                    }
                    else
                    {
                        Invoke("IvkProcessingPopup", NETBUSY_SHOWDELAY);
                    }
                }
                break;
            // Resets the turn player's shot state, stops only the turn clock and reapplies passive
            // item effects. The play rule then decides the next step from the round-timeout and
            // match-end flags.
            case GameState.ShootEnd:
                {
                    SetProcessingPopup(false);
                    Player turn_player = m_activatedPlayRule.GetTurnPlayer();
                    turn_player.ClearShotProcess();
                    turn_player.ClearItemEffects(Player.ItemEffectClearType.DurationTurn);
                    Shooter scriptShooter = scriptShooters.GetShooter(turn_player);
                    if (scriptShooter != null)
                    {
                        scriptShooter.ClearShootEvent();
                    }
                    ClearTimer((int)TimerType.Turn);
                    ProcessItemEffect(turn_player);

                    switch (m_activatedPlayRule.ProcessShotEnd(turn_player, m_isRoundTimeOut, m_matchEndData != null))
                    {
                        case PlayRule.PlayStep.NextShot:
                            {
                                scriptShooters.ResetData(turn_player);
                                ProcessLocateShooter(turn_player);
                                ProcessActivateShooter(turn_player);
                                SetState(GameState.WaitForShot);
                            }
                            break;
                        case PlayRule.PlayStep.ChangeTeam:
                            {
                                SetState(GameState.ChangePlayer);
                            }
                            break;
                        case PlayRule.PlayStep.ChangeSet:
                            {
                                PlayRule.RoundInfo round = m_activatedPlayRule.GetRoundData();
                                if (!IsNetPlay() && m_isRoundTimeOut)
                                {
                                    // Offline, an expired round forces play on to the next set.
                                    // For example, set_count 2 sets next_set to 3.
                                    round.next_set = (byte)(round.set_count + 1);
                                }
                                ProcessRoundEnd(round.set_count);
                            }
                            break;
                    }
                }
                break;
            // Outside networked PvP the result is built locally: the winner if the rule names one,
            // otherwise a draw with the turn player's id. In networked PvP this step waits unless
            // the server's result already arrived; SetGameEnd handles the later arrival.
            case GameState.PlayEnd:
                {
                    if (!IsNetPlay() || !IsPvPMode())
                    {
                        m_matchEndData = new Pack_MatchEnd();
                        Player winner = m_activatedPlayRule.GetWinner(m_activatedPlayRule.GetTurnPlayer());
                        if (winner != null)
                        {
                            m_matchEndData.winnerSessionID = winner.SessionID;
                            m_matchEndData.endType = CommonDefines.MatchEndType.HasWinner;
                        }
                        else
                        {
                            m_matchEndData.winnerSessionID = m_activatedPlayRule.GetTurnPlayer().SessionID;
                            m_matchEndData.endType = CommonDefines.MatchEndType.Draw;
                        }
                        SetState(GameState.ExecPlayEnd);
                    }
                    else if (m_matchEndData != null) // received match end
                    {
                        SetState(GameState.ExecPlayEnd);
                    }
                }
                break;
            case GameState.ExecPlayEnd:
                {
                    ClearTimer((int)TimerType.All);
                    scriptShooters.ResetSound(Singleton<UserManager>.Instance.LocalUser.playerData);
                    // When the rule allows a last-chance item, a popup offers to continue, and
                    // OnCallbackContinueGame resumes or finishes.
                    if (m_activatedPlayRule.IsLastItem())
                    {
                        TableHeader_ChallengeSagaData _challengeData = TableManager.GetData<TableHeader_ChallengeSagaData>(TableManager.TableType.ChallengeSagaData, Singleton<GlobalData>.Instance.selected_stage_index);
                        PanelPopupLastItem _popup = Singleton<PopupUI>.Instance.GetPanel<PanelPopupLastItem>("PanelPopupLastItem");
                        UIPopupPanelManager.PlayPopup(_popup);
                        _popup.SetData(_challengeData.ConstraintType, OnCallbackContinueGame);
                    }
                    else
                    {
                        SetState(GameState.PlayEndResult);
                    }
                }
                break;
            case GameState.PlayEndResult:
                {
                    VolatileMonoSingleton<InGameUI>.Instance_noneCreate.PlayModeBGM(0);
                    // Relies on m_matchEndData having been set by the PlayEnd step or by
                    // SetGameEnd.
                    Player _winner = Singleton<UserManager>.Instance.GetPlayerData(m_matchEndData.winnerSessionID);
                    EventManager.ExecuteEvent_PlayEnd(
                        m_activatedPlayRule.IsShowResult(),
                        m_matchEndData.endType,
                        _winner,
                        Singleton<UserManager>.Instance.GetOtherPlayer(_winner));
                    var _state_delay = m_activatedPlayRule.GetPlayEndDelay(m_matchEndData.endType);
                    SetState(GameState.GameEnd, _state_delay);
                }
                break;
            case GameState.GameEnd:
                ExitInGame(false);
                break;
        }
    }

    /// <summary>
    /// Using the item wipes the match result and the timeout, and resets m_curr_state to None
    /// directly. Without that reset, SetState's ordering guard would refuse ResetPlayEnvs because
    /// it is earlier than ExecPlayEnd. The item's value replaces, rather than adds to, the arrow
    /// count or round time.
    /// </summary>
    void OnCallbackContinueGame(bool useItem, TableHeader.Enum_ItemType type, int value)
    {
        if (useItem)
        {
            m_matchEndData = null;
            m_isRoundTimeOut = false;
            m_curr_state = GameState.None;
            switch (type)
            {
                case TableHeader.Enum_ItemType.SinglePlayArrowCountAdd:
                        m_activatedData.fire_per_turn = value;
                    break;
                case TableHeader.Enum_ItemType.SinglePlayTimeCountAdd:
                        m_activatedData.round_time = value;
                    break;
            }
            m_activatedPlayRule.UpdateEnvData(m_activatedData.fire_per_turn);
            VolatileMonoSingleton<InGameUI>.Instance_noneCreate.UpdateEnvs(m_activatedData.fire_per_turn);
            VolatileMonoSingleton<InGameUI>.Instance_noneCreate.ShowLastItem(type);
            SetState(GameState.ResetPlayEnvs);
        }
        else
        {
            SetState(GameState.PlayEndResult);
        }
    }

    public bool IsExtendedMode()
    {
        return m_activatedPlayRule.IsExtended();
    }

    /// <summary>
    /// Seeds the play rule's next-turn info so the first turn goes to team idx, with set and arrow
    /// counters at 0.
    /// </summary>
    public void SetStartTeamIndex(byte idx)
    {
        m_activatedPlayRule.SetNextInfo(
            new Pack_HitSync()
            {
                setCount = 0,
                turnIndex = (sbyte)idx,
                arrowCount = 0
            });
    }

    #region ProcessLocateShooter
    /// <summary>
    /// The turn player is given target setters only when the rule moves players between positions.
    /// </summary>
    void ProcessLocateShooter(Player player)
    {
        Vector3 pos = m_activatedPlayRule.GetPlayerPos(player);
        bool target_setters = (IsTurnPlayer(player.SessionID) && m_activatedPlayRule.IsChangePlayerPos());
        scriptShooters.SetShooterPos(player, pos, target_setters);
    }
    #endregion ProcessLocateShooter

    #region ProcessActivateShooter
    /// <summary>
    /// After play has ended or the round timed out, the shooter's pending input is cleared instead
    /// of being activated.
    /// </summary>
    void ProcessActivateShooter(Player player)
    {
        if (m_curr_state >= GameState.PlayEnd || m_isRoundTimeOut)
        {
            scriptShooters.ClearShootEvent(player);
            return;
        }
        CommonDefines.FireType _fire_type = m_activatedPlayRule.GetCurrFireType(player);

        scriptShooters.ActivateShooter(player, _fire_type);
    }
    #endregion ProcessActivateShooter

    /// <summary>
    /// Settles the stored results keyed to the last shot of set_index for every in-game player.
    /// Players whose execution yields 0 get no record or score event.
    /// </summary>
    void ApplyStackedSetScores(byte set_index)
    {
        ushort shot_key = m_activatedPlayRule.GetLastSetShotKey(set_index);

        List<Player> list_player = Singleton<UserManager>.Instance.GetIngamePlayers();
        for (int i = 0, max = list_player.Count; i < max; ++i)
        {
            int score = list_player[i].ExecuteShotScore(shot_key);
            if (score == 0)
            {
                continue;
            }

            ApplyScoreImmediately(list_player[i], score);
        }
    }

    #region ProcessDelayedShotEvent
    /// <summary>
    /// Only acts while CSTargetFocus is current and ShootEnd is not already pending. It finishes
    /// the shooter's fired arrow, if any. It schedules ShootEnd with the focus delay only when the
    /// shooter is the turn player, and returns whether it did so.
    /// </summary>
    bool ProcessDelayedShotEvent(Player shooter)
    {
        if (m_curr_state == GameState.CSTargetFocus && m_target_state != GameState.ShootEnd)
        {
            Player turn_player = m_activatedPlayRule.GetTurnPlayer();
            float _delay = 0.0f;
            ArrowObject fired = shooter.FiredArrow;
            if (fired != null)
            {
                _delay = m_activatedPlayRule.GetTargetFocusCSDelay(fired.IsAttached());
                ProcessHitEnd(fired);
            }

            if (turn_player == shooter)
            {
                SetState(GameState.ShootEnd, _delay);
                return true;
            }
        }
        return false;
    }
    #endregion ProcessDelayedShotEvent


    #region ProcessAIShot
    /// <summary>
    /// Replays a known AI result visually. The field picks an aim that lands on the last hit's
    /// target with its score. When no aim can be found, the score is applied directly with no arrow
    /// shown. A missing result for shot_key does nothing.
    /// </summary>
    void ProcessAIShot(Shooter shooter, Player shooter_player, ushort shot_key)
    {
        Player.ShotResultData data = shooter_player.GetShotData(shot_key);
        if (data == null)
        {
            return;
        }
        // The listHitInfos must hold at least one entry; the last one decides the target and
        // score.
        int last_index = data.listHitInfos.Count - 1;
        HitInfo hit_info = data.listHitInfos[last_index];
        int score = hit_info.point;
        AIShootData ai_shot_data = VolatileMonoSingleton<FieldManager>.Instance_noneCreate.CalcRandomPos
            (
            hit_info.targetId,
            shooter.FireStartPos,
            shooter.CurrArrowLength,
            score,
            shooter.GetBowShootDelay(),
            data.shootoffDistance,
			data.is_extend
            );

        if (ai_shot_data == null)
        {
            int score_min = shooter_player.ExecuteShotScore(shot_key);
            ApplyScoreImmediately(shooter_player, score_min);
        }
        else
        {
            ai_shot_data.shot_key = shot_key;
            shooter.SetAIShoot(ai_shot_data);
        }
    }
    #endregion ProcessAIShot

    #region Process RoundEnd
    /// <summary>
    /// Applies stacked set scores first, so the round-end event sees final totals. Only the branch
    /// without a round score raises the cut-scene-end event here, which leads OnRoundEndCSEnd to
    /// the next state.
    /// </summary>
    void ProcessRoundEnd(byte set_count)
    {
        ApplyStackedSetScores(set_count);

        if (m_activatedPlayRule.IsUpdateRoundScore(m_matchEndData))
        {
            Player _round_winner = m_activatedPlayRule.GetRoundWinner(set_count);
            EventManager.ExecuteEvent_RoundEnd(set_count, true, _round_winner, m_activatedPlayRule.IsExtend());
        }
        else
        {
            EventManager.ExecuteEvent_RoundEnd(set_count, false, null, m_activatedPlayRule.IsExtend());
            EventManager.ExecuteEvent_RoundEndCSEnd();
        }
    }
    #endregion Process RoundEnd

    #region ProcessItemEffect
    /// <summary>
    /// With itemTableId -1, it reapplies the player's passive effects from stored rates. Otherwise
    /// it looks up the item's effect and applies just WindBreak or BringTargetClose, counting the
    /// use. Unknown ids or effects do nothing beyond the zoom update.
    /// </summary>
    void ProcessItemEffect(Player turn_player, int itemTableId = -1)
    {
        if (Singleton<UserManager>.Instance.IsLocalPlayer(turn_player))
        {
            VolatileMonoSingleton<CameraManager>.Instance_noneCreate.ZoomFov = turn_player.ZoomValue;

        }
        if (itemTableId == -1)
        {
            Singleton<WindManager>.Instance.UpdateWindItemEffect(turn_player.WindPowerRate);
            BringTargetCloseItemEffect(turn_player);
        }
        else
        {
            TableHeader_ItemBase item = Singleton<TableManager>.Instance.GetItemDetailData<TableHeader_ItemBase>(itemTableId);
            if (item != null)
            {
                TableHeader_ItemEffect _effect = TableManager.GetData<TableHeader_ItemEffect>(TableManager.TableType.ItemEffect, item.EffectID);
                if (_effect != null)
                {
                    switch (_effect.EffectType)
                    {
                        case Enum_EffectType.WindBreak:
                            Singleton<WindManager>.Instance.UpdateWindItemEffect(turn_player.WindPowerRate);
                            MCGoliathManager.Instance.AddNulifyWindCount();
                            break;
                        case Enum_EffectType.BringTargetClose:
                            BringTargetCloseItemEffect(turn_player, true);
                            MCGoliathManager.Instance.AddBringTargetCloserCount();
                            break;
                    }
                }
            }

        }
    }

    /// <summary>
    /// A rate of 0 always restores the team's target position. A nonzero rate moves the target only
    /// when active is true, so the passive call from ProcessItemEffect keeps a target that was
    /// already moved.
    /// </summary>
    void BringTargetCloseItemEffect(Player turn_player, bool active = false)
    {
        float _distance = turn_player.TargetCloseDistanceRate;
        if (_distance == 0.0f)
        {
            fieldManger.ResetTargetPosition(turn_player.TeamIndex);
        }
        else if (active)
        {
            fieldManger.BringTargetClose(turn_player.TeamIndex, _distance);
        }
    }
    #endregion ProcessItemEffect

    #region BattleResult
    /// <summary>
    /// Stage, Saga and Offline return the rule's score state, and Tutorial returns 0. Other modes
    /// read the match-end packet: 0 when the local player won, 1 when the winner is someone else, 2
    /// when the winner id matches no player.
    /// </summary>
    public int GetGameResult()
    {
        int result = 0;
        switch (Singleton<GlobalData>.Instance.game_mode)
        {
            case CommonDefines.GameMode.Stage:
                result = (int)(m_activatedPlayRule.GetResultScoreState());
                break;
            case CommonDefines.GameMode.Saga:
                result = (int)(m_activatedPlayRule.GetResultScoreState());
                break;
			case CommonDefines.GameMode.Offline:
				result = (int)(m_activatedPlayRule.GetResultScoreState());
				break;
            case CommonDefines.GameMode.Tutorial:
                break;
            default:
                {
                    Player winner = Singleton<UserManager>.Instance.GetPlayerData(m_matchEndData.winnerSessionID);
                    if (winner == null)
                    {
                        result = 2;
                    }
                    else if (Singleton<UserManager>.Instance.IsLocalPlayer(winner))
                    {
                        result = 0;
                    }
                    else
                    {
                        result = 1;
                    }
                }
                break;
        }
        return result;
    }

    /// <summary>
    /// Reads the turn player's total at the time of the call.
    /// </summary>
    public int GetGamePoint()
    {
		Player _player = m_activatedPlayRule.GetTurnPlayer();
		return _player.GetTotalScore();
    }
    #endregion BattleResult

    #region ExitInGame
    /// <summary>
    /// force_end defaults to true. The GameEnd step passes false, so the callback can tell a normal
    /// finish from an early exit.
    /// </summary>
    public void ExitInGame(bool force_end = true)
    {
        StopCoroutine("ChangeState");
        MonoSingleton<SoundManager>.Instance.IsInGameState = false;
        VolatileMonoSingleton<InGameUI>.Instance_noneCreate.PlayModeBGM(0);
        fieldManger.ClearEnvSounds();
        Singleton<UserManager>.Instance.LocalUser.playerData.ClearDisplayChip();

        Utility.SafeInvoke(m_eventGameEnd, force_end);
    }
    #endregion ExitInGame

    /// <summary>
    /// Converts each shot result to a network hit entry for the team. Results the field cannot
    /// convert are skipped, so to_data can end up shorter than from_data.
    /// </summary>
    void GetHitInfoList(int team_index, List<HitInfo> to_data, List<ShootResult> from_data)
    {
        if (from_data.Count == 0)
        {
            return;
        }
        for (int i = 0, max = from_data.Count; i < max; ++i)
        {
            HitInfo info = fieldManger.GetNetHitInfo(team_index, from_data[i]);
            if (info == null)
            {
                continue;
            }
            to_data.Add(info);
        }
    }

    Pack_SingleHitRequest GetSingleHitRequestFromShootData(int team_index, ShootData data)
    {
        Pack_SingleHitRequest pack = new Pack_SingleHitRequest();
        if (data.listResults.Count > 0)
        {
            GetHitInfoList(team_index, pack._hitList, data.listResults);
        }
        else
        {
            // A shot with no results is sent as a single entry with target 0 and 0 points.
            pack._hitList.Add(new HitInfo() { targetId = 0, point = 0 });
        }
        return pack;
    }

    /// <summary>
    /// In extended mode, the center distance comes from the last result's attach point when that
    /// hit scored. Otherwise it stays at ushort.MaxValue.
    /// </summary>
    Pack_HitRequest GetHitRequestFromShootData(int team_index, ShootData data)
    {
        ushort distance_from_center = ushort.MaxValue;
        if (IsExtendedMode() && data.listResults.Count > 0)
        {
            ShootResult last_result = data.listResults[data.listResults.Count - 1];
            TargetObject target_object = fieldManger.FindObject(last_result.id);
            if (target_object != null && target_object.GetScore(last_result.hitScoreIndex) > 0)
            {
                Vector3 last_attach_pos = target_object.GetAttachPos(last_result.hitLocalPos, true);
                distance_from_center = VolatileMonoSingleton<FieldManager>.Instance_noneCreate.GetLengthToTargetCenter(team_index, last_attach_pos, target_object);
            }
        }

        Pack_HitRequest pack = new Pack_HitRequest { hit = new HitSync { distanceFromCenter = distance_from_center, timeOut = false } };
        GetHitInfoList(team_index, pack.hit.shotedList, data.listResults);
        return pack;
    }

    /// <summary>
    /// Same distance rule as GetHitRequestFromShootData, plus the next turn, set and arrow
    /// counters. This lets the offline path and the single-player net path feed ProcessFireEvent
    /// just like a server packet.
    /// </summary>
    Pack_HitSync GetHitSyncFromShootData(long id, int team_index, ShootData data)
    {
        ushort distance_from_center = ushort.MaxValue;
        if (IsExtendedMode() && data.listResults.Count > 0)
        {
            ShootResult last_result = data.listResults[data.listResults.Count - 1];
            TargetObject target_object = fieldManger.FindObject(last_result.id);
            if (target_object != null && target_object.GetScore(last_result.hitScoreIndex) > 0)
            {
                Vector3 last_attach_pos = target_object.GetAttachPos(last_result.hitLocalPos, true);
                distance_from_center = VolatileMonoSingleton<FieldManager>.Instance_noneCreate.GetLengthToTargetCenter(team_index, last_attach_pos, target_object);
            }
        }

        Pack_HitSync pack = new Pack_HitSync { hit = new HitSync { timeOut = false, distanceFromCenter = distance_from_center }, hitSessionID = id };
        pack.turnIndex = (sbyte)m_activatedPlayRule.CalcNextTeamIndex();
        pack.setCount = m_activatedPlayRule.CalcNextSetIndex(false);
        pack.arrowCount = m_activatedPlayRule.CalcNextShotCount();
        GetHitInfoList(team_index, pack.hit.shotedList, data.listResults);
        return pack;
    }

    /// <summary>
    /// In PvP after a match result exists, every hit's point in the list is set to 0, so late shots
    /// cannot change the score. The list is changed in place.
    /// </summary>
    void CheckScoreAfterMatchEnd(List<HitInfo> data)
    {
        if (!IsPvPMode())
        {
            return;
        }
        if (GetMatchEnd() == null)
        {
            return;
        }
        if (data == null)
        {
            return;
        }
        for (int i = 0, max = data.Count; i < max; ++i)
        {
            data[i].point = 0;
        }
    }

    /// <summary>
    /// Called before animating a shot when earlier shot keys of this player are still stored. The
    /// arrow in flight is scored and freed. The highest earlier key is then scored if it is above
    /// that arrow's key, and all earlier keys are cleared. For example, keys [1,2,3] with arrow key
    /// 2 score 2 and 3, then clear 1, 2 and 3.
    /// </summary>
    void CheckNeedSkipArrow(Player shoot_player, ushort curr_shot_key)
    {
        List<ushort> prev_keys = shoot_player.GetPrevShotKey(curr_shot_key);
        if (prev_keys.Count == 0)
        {
            return;
        }
        prev_keys.Sort();
        ushort processed_shot_key = 0;
        if (shoot_player.FiredArrow != null)
        {
            processed_shot_key = shoot_player.FiredArrow.ShotKey;
            int score = shoot_player.ExecuteShotScore(processed_shot_key);
            ApplyScoreImmediately(shoot_player, score);
            VolatileMonoSingleton<ArrowManager>.Instance_noneCreate.Free(shoot_player.FiredArrow);
            shoot_player.FiredArrow = null;
        }
        scriptShooters.ClearShootEvent(shoot_player);

        ushort last_key = prev_keys[prev_keys.Count - 1];
        if (processed_shot_key < last_key)
        {
            int score = shoot_player.ExecuteShotScore(last_key);
            ApplyScoreImmediately(shoot_player, score);
        }
        for (int i = 0, max = prev_keys.Count; i < max; ++i)
        {
            shoot_player.ClearShotData(prev_keys[i]);
        }
    }

    /// <summary>
    /// Records the score and raises the score event with no display data.
    /// </summary>
    void ApplyScoreImmediately(Player target_player, int score)
    {
        m_activatedPlayRule.AddRecord(target_player, score);
        EventManager.Execute_ScoreEvent(m_activatedPlayRule.GetRoundData(), target_player);
    }

    #region CheckGameConditions
    /// <summary>
    /// Only Tutorial, Saga and Stage count as non-PvP.
    /// </summary>
    public bool IsPvPMode()
    {
        bool _result = true;
        switch (Singleton<GlobalData>.Instance.game_mode)
        {
            case CommonDefines.GameMode.Tutorial:
            case CommonDefines.GameMode.Saga:
            case CommonDefines.GameMode.Stage:
                _result = false;
                break;
        }
        return _result;
    }
    /// <summary>
    /// Only Tutorial counts as not networked. Every other mode, Offline included, returns true.
    /// </summary>
    public bool IsNetPlay()
    {
        bool _result = true;
        switch (Singleton<GlobalData>.Instance.game_mode)
        {
            case CommonDefines.GameMode.Tutorial:
                _result = false;
                break;
            default:
                break;
        }
        return _result;
    }

    /// <summary>
    /// The argument is ignored.
    /// </summary>
    public bool IsOfflineMode(int temp = 0)
    {
        return !IsNetPlay();
    }

    /// <summary>
    /// Players at AI level 0 and unknown ids both count as non-AI.
    /// </summary>
    public bool IsAIPlay(long id)
    {
        Player player = Singleton<UserManager>.Instance.GetPlayerData(id);
        if (player == null) return false;
        return (player.AILevel > 0);
    }

    public bool IsTurnPlayer(long id)
    {
        if (m_activatedPlayRule == null || m_activatedPlayRule.GetTurnPlayer() == null)
        {
            return false;
        }
        return m_activatedPlayRule.GetTurnPlayer().SessionID == id;
    }

    public bool IsFirstTurn()
    {
        return (0 == m_activatedPlayRule.GetTurnPlayer().TeamIndex);
    }

    public float GetEnvWindRate()
    {
        if (m_activatedPlayRule == null || m_activatedPlayRule.GetTurnPlayer() == null)
        {
            return 1.0f;
        }
        return m_activatedPlayRule.GetTurnPlayer().WindPowerRate;
    }

    public bool GetWindBreak()
    {
        if (m_activatedPlayRule == null || m_activatedPlayRule.GetTurnPlayer() == null)
        {
            return false;
        }
        return m_activatedPlayRule.GetTurnPlayer().WindBreak;
    }

    /// <summary>
    /// True from RoundStart through ExecPlayEnd. PlayStart, ResetPlayEnvs, PlayEndResult and
    /// GameEnd count as not playing.
    /// </summary>
    public bool IsGamePlaying()
    {
        int _state = (int)m_curr_state;
        return (_state >= (int)GameState.RoundStart && _state < (int)GameState.PlayEndResult);
    }
    #endregion CheckGameConditions

    /// <summary>
    /// After new equipment reaches the shooter and its item rates are recalculated, the effects are
    /// reapplied at once only if that player holds the turn.
    /// </summary>
    public void UpdateEquipment(bool is_local_player)
    {
        Player _player = (is_local_player) ? Singleton<UserManager>.Instance.LocalUser.playerData : Singleton<UserManager>.Instance.RivalUser.playerData;
        if (_player == null)
        {
            return;
        }
        scriptShooters.UpdateEquipment(_player);
        _player.CalcEquipGameItemEffects();

        Player _turn_player = m_activatedPlayRule.GetTurnPlayer();
        if (_turn_player != null)
        {
            if (_turn_player == _player)
            {
                ProcessItemEffect(_turn_player);
            }
        }
    }

    public bool IsPlayerExit
    {
        get;
        private set;
    }

    /// <summary>
    /// Ignored before Load has chosen a play rule. Once set, ProcessFireEvent ends every incoming
    /// shot at ShootEnd.
    /// </summary>
    public void SetPlayerOut()
    {
        if (m_activatedPlayRule == null)
        {
            return;
        }
        IsPlayerExit = true;
    }

    /// <summary>
    /// Target of the delayed Invoke calls in NetSync and CSTargetFocus.
    /// </summary>
    void IvkProcessingPopup()
    {
        SetProcessingPopup(true);
    }

    /// <summary>
    /// Hiding also cancels any scheduled show, so a reply that arrives within NETBUSY_SHOWDELAY
    /// leaves no popup behind.
    /// </summary>
    void SetProcessingPopup(bool enable)
    {
        if (Singleton<PopupUI>.Instance_noneCreate == null)
        {
            return;
        }
        if (enable)
        {
            Singleton<PopupUI>.Instance.NetworkOffline();
        }
        else
        {
            CancelInvoke("IvkProcessingPopup");
            Singleton<PopupUI>.Instance.NetworkOnline();
        }
    }

    void AddEvent()
    {
        EventManager.SetPullEvent(OnPull);
        EventManager.SetShootEvent(OnShoot);
        EventManager.SetHitEvent(OnArrowHit);
        EventManager.SetHitEndEvent(OnHitEnd);
        EventManager.SetHitScoreEvent(OnHitScoreEvent);

        EventManager.SetRoundEndEvent(OnRoundEnd);
        EventManager.SetRoundEndCSEndEvent(OnRoundEndCSEnd);
        EventManager.SetFactorChangeEvent(OnChangeFactor);
    }

    void ClearEvent()
    {
        EventManager.SetPullEvent(OnPull, false);
        EventManager.SetShootEvent(OnShoot, false);
        EventManager.SetHitEvent(OnArrowHit, false);
        EventManager.SetHitEndEvent(OnHitEnd, false);
        EventManager.SetHitScoreEvent(OnHitScoreEvent, false);
        EventManager.SetRoundEndEvent(OnRoundEnd, false);
        EventManager.SetRoundEndCSEndEvent(OnRoundEndCSEnd, false);
        EventManager.SetFactorChangeEvent(OnChangeFactor, false);
    }


    /// <summary>
    /// With no round winner, the first-turn user is passed as the winner with the flag set to true;
    /// otherwise the flag is false.
    /// </summary>
    void OnRoundEnd(byte set_index, bool show_round_result, Player winner, bool ready_to_extend)
    {
        if (winner == null)
        {
            winner = Singleton<UserManager>.Instance.GetFirstTurnUser().playerData;
            m_activatedPlayRule.UpdateRoundScores(winner, Singleton<UserManager>.Instance.GetOtherPlayer(winner), true);
        }
        else
        {
            m_activatedPlayRule.UpdateRoundScores(winner, Singleton<UserManager>.Instance.GetOtherPlayer(winner), false);
        }
    }

    /// <summary>
    /// Starts the next round unless the rule reports the game over, with the received match result
    /// taken into account.
    /// </summary>
    void OnRoundEndCSEnd()
    {
        GameState state = GameState.RoundStart;
        if (!m_activatedPlayRule.IsGameEnd(m_matchEndData != null))
        {
        }
        else
        {
            state = GameState.PlayEnd;
        }
        SetState(state);
    }

    #region ProcessPull / OnPull
    /// <summary>
    /// Applies a relayed pull for remote players only. The local player's pull already ran through
    /// OnPull.
    /// </summary>
    public void ProcessPull(long id, bool is_pull)
    {
        if (!Singleton<UserManager>.Instance.IsLocalPlayer(id))
        {
            scriptShooters.PullBow(id, is_pull);
        }
    }

    /// <summary>
    /// Disabled entirely by the global pull-bow setting. In networked modes, each local pull is
    /// also relayed to the peer, which applies it through ProcessPull.
    /// </summary>
    void OnPull(long id, bool is_pull)
    {
        if (!Singleton<GlobalData>.Instance.action_pullbow)
        {
            return;
        }
        scriptShooters.PullBow(id, is_pull);

        if (IsNetPlay())
        {
            MonoSingleton<SessionManager>.Instance.SendRelayMessage(CommonDefines.RelayProtocol.OnPull, new object[] { id, is_pull });
        }
    }
    #endregion ProcessPull / OnPull

    #region ProcessFireEvent
    /// <summary>
    /// Applies a hit result packet from the server, the turn clock or a local builder. The
    /// next-turn info is stored first so counters advance even when the shot is dropped. A missing
    /// shooter or an exited player ends the shot. A key that UpdateShotKey rejects is ignored.
    /// Otherwise the result is stored, and it is either animated or relayed depending on mode and
    /// shooter.
    /// </summary>
    void ProcessFireEvent(Pack_HitSync data)
    {
        if (m_activatedPlayRule == null)
        {
            return;
        }

        m_activatedPlayRule.SetNextInfo(data);

        Player shoot_player = Singleton<UserManager>.Instance.GetPlayerData(data.hitSessionID);
        if (shoot_player == null || IsPlayerExit)
        {
            scriptShooters.ClearShootEvent(null);
            SetState(GameState.ShootEnd);
            return;
        }
        bool is_valid_shot = shoot_player.UpdateShotKey(data.arrowCount);
        if (!is_valid_shot)
        {
            return;
        }

        // The locally saved shoot data is taken and cleared, so each local shot is used by only
        // one packet.
        ShootData cached_shoot_data = shoot_player.SavedShootData;
        shoot_player.SavedShootData = null;

        CheckScoreAfterMatchEnd(data.hit != null ? data.hit.shotedList : null);
        bool is_local_player = Singleton<UserManager>.Instance.IsLocalPlayer(data.hitSessionID);
        if (data.hit.timeOut)
        {
            if (shoot_player.FiredArrow != null)
            {
                shoot_player.FiredArrow.ShotKey = data.arrowCount;
            }
            shoot_player.AddShotData(data.arrowCount, data.hit.shotedList, data.hit.distanceFromCenter, data.extendMatch);
            SetTimeOut(false, data.hitSessionID, 0);
        }
        else
        {
            if (is_local_player)
            {
                shoot_player.ReduceDurability();
            }
            if (IsNetPlay() && IsPvPMode())
            {
                VolatileMonoSingleton<InGameUI>.Instance_noneCreate.SetItemButtonClear();
                if (is_local_player)
                {
                    // With no local shoot data to animate, the points are applied directly and the
                    // shot ends without an arrow.
                    if (cached_shoot_data == null)
                    {
                        ApplyScoreImmediately(shoot_player, data.hit.SumPoints);
                        scriptShooters.ClearShootEvent(shoot_player);
                        SetState(GameState.ShootEnd);
                        return;
                    }
                    if (shoot_player.FiredArrow != null)
                    {
                        shoot_player.FiredArrow.ShotKey = data.arrowCount;
                    }
                    shoot_player.AddShotData(data.arrowCount, data.hit.shotedList, data.hit.distanceFromCenter, data.extendMatch);

                    VolatileMonoSingleton<InGameUI>.Instance_noneCreate.SetArrowCount();
                    cached_shoot_data.shotKey = data.arrowCount;
                    // The shot key from the packet is attached before relaying, so the peer
                    // animates the arrow under the same key.
                    MonoSingleton<SessionManager>.Instance.SendRelayMessage(CommonDefines.RelayProtocol.OnFire, new object[] { data.hitSessionID, cached_shoot_data });
                }
                else if (IsAIPlay(data.hitSessionID))
                {
                    if (data.hit.shotedList == null)
                    {
                        return;
                    }

                    HitInfo info = data.hit.shotedList[data.hit.shotedList.Count - 1];
                    int score = info.point;
                    // pvp는 서버력이 있기 때문에 걱정할거 없는데, 해커때문에 방어코드넣음.
                    if (data.extendMatch && data.hit.distanceFromCenter != ushort.MaxValue)
                    {
                        TableHeader_TargetData targetdata = TableManager.GetData<TableHeader_TargetData>(TableManager.TableType.TargetData, info.targetId);
                        if (targetdata != null)
                        {
                            int distance = data.hit.distanceFromCenter;
                            // The point is recomputed from the center distance. For example, a
                            // radius of 0.3 gives target_unit 30. A distance of 95 gives
                            // convert_value 3 and a score of 7, and a distance of 400 gives 0
                            // after the clamp.
                            float target_unit = targetdata.Radius * 1000.0f * 0.1f;
                            int convert_value = (int)(distance / target_unit);
                            int convert_score = Mathf.Max(10 - convert_value, 0);
                            if (score != convert_score)
                            {
                                info.point = (short)convert_score;
                            }
                        }
                    }
                    shoot_player.AddShotData(data.arrowCount, data.hit.shotedList, data.hit.distanceFromCenter, data.extendMatch);

                    // The result stays stored even if the rule rejects the arrow count or the AI
                    // shooter is inactive; only the animation is skipped.
                    if (!m_activatedPlayRule.IsValidShot(data.arrowCount))
                    {
                        return;
                    }

                    Shooter scriptShooter = scriptShooters.GetShooter(shoot_player);
                    if (!scriptShooter.IsActivated)
                    {   // ignore
                        return;
                    }
                    ProcessAIShot(scriptShooter, shoot_player, data.arrowCount);
                }
                else
                {
                    // For a remote human, only the result is stored here.
                    shoot_player.AddShotData(data.arrowCount, data.hit.shotedList, data.hit.distanceFromCenter, data.extendMatch);
                }
            }
            else
            {
                // Offline and non-PvP networked play animate from the saved shoot data, with this
                // packet's shot key attached.
                cached_shoot_data.shotKey = data.arrowCount;
                shoot_player.AddShotData(data.arrowCount, data.hit.shotedList, data.hit.distanceFromCenter, data.extendMatch);
                ProcessSetFire(data.hitSessionID, cached_shoot_data, false);
                VolatileMonoSingleton<InGameUI>.Instance_noneCreate.SetArrowCount();
            }
        }
    }

    public void SetFireEvent(Pack_HitSync data)
    {
        ProcessFireEvent(data);
    }
    #endregion ProcessFireEvent

    #region ProcessOnShoot
    /// <summary>
    /// Handles a shot that has left the bow. Local networked PvP sends a hit request and animates
    /// at once. Local non-PvP networked play sends a single-hit request and processes a locally
    /// built result. Networked AI only animates, and remote humans are ignored here. Offline play
    /// builds the result locally.
    /// </summary>
    void OnShoot(long shoot_id, ShootData data)
    {
        Player shoot_player = Singleton<UserManager>.Instance.GetPlayerData(shoot_id);
        if (IsNetPlay())
        {
            if (Singleton<UserManager>.Instance.IsLocalPlayer(shoot_id))
            {
                if (IsPvPMode())
                {
                    Pack_HitRequest pack = GetHitRequestFromShootData(shoot_player.TeamIndex, data);
                    CheckScoreAfterMatchEnd(pack.hit.shotedList);
                    MonoSingleton<SessionManager>.Instance.SendMessage(C2GSProtocol.HitRequest, pack);
                    // manually calling
                    ProcessSetFire(shoot_id, data, false);
                }
                else
                {
                    Pack_SingleHitRequest pack = GetSingleHitRequestFromShootData(shoot_player.TeamIndex, data);
                    MonoSingleton<SessionManager>.Instance.SendMessage(C2GSProtocol.HitSingleRequest, pack);
                    Pack_HitSync sync = GetHitSyncFromShootData(shoot_id, shoot_player.TeamIndex, data);
                    SetFireEvent(sync);
                }
            }
            else if (IsAIPlay(shoot_id))
            {   // pvp ai is also calculated server
                ProcessSetFire(shoot_id, data, false);
            }
        }
        else
        {
            Pack_HitSync sync = GetHitSyncFromShootData(shoot_id, shoot_player.TeamIndex, data);
            SetFireEvent(sync);
        }
    }

    /// <summary>
    /// Haptics play only for the local player's hits: score 10 or more is heavy, 9 is medium, 1 to
    /// 8 is light, and 0 or less is none.
    /// </summary>
    void OnArrowHit(HitData data)
    {
        fieldManger.SetHitProcess(data);

        if (data.arrow != null && data.target != null && Singleton<UserManager>.Instance.IsLocalPlayer(data.arrow.ShooterID))
        {
            int score_value = data.target.GetScore(data.scoreIndex);
            if (score_value >= 10)
            {
                Singleton<HapticManager>.Instance.Play(HapticManager.Type.Impact_heavy);
            }
            else if (score_value == 9)
            {
                Singleton<HapticManager>.Instance.Play(HapticManager.Type.Impact_medium);
            }
            else if (score_value > 0)
            {
                Singleton<HapticManager>.Instance.Play(HapticManager.Type.Impact_light);
            }
        }
    }

    /// <summary>
    /// Records every hit's points at once, but delays the on-screen score while the target lets the
    /// arrow keep moving. Those points collect in SummedScore and are shown together with the hit
    /// that stops the arrow. For example, 3 then 8 shows a single 11.
    /// </summary>
    void OnHitScoreEvent(HitScoreData data)
    {
        bool is_score_10 = false;
        CommonDefines.ScoreUpdateArgument args = CommonDefines.ScoreUpdateArgument.None;
        int point = 0;
        TargetObject target_object = null;
        bool is_delayed = false;
        if (data.info != null)
        {
            point = data.info.point;
            target_object = VolatileMonoSingleton<FieldManager>.Instance_noneCreate.FindObject(data.info.targetId);
            if (target_object != null)
            {
                target_object.GetScore(data.scoreIndex, ref is_score_10);
                if (is_score_10)
                {
                    args = CommonDefines.ScoreUpdateArgument.X10;
                }
                target_object.SetDamage(data.arrow, point);
                target_object.CheckDeath(data.shooter);
                is_delayed = !target_object.IsStopArrowMoving();
            }
        }
        Player penalty_player = null;
        byte penalty_score = 0;
        ExtractPenaltyData(ref penalty_player, ref penalty_score);
        // Any stored timeout penalty is attached to this record and consumed.
        m_activatedPlayRule.AddRecord(data.shooter, point, penalty_player, penalty_score);
        if (!is_delayed)
        {
            bool is_gain = data.shooter.IsGained(point);
            point += data.shooter.SummedScore;
            data.shooter.SummedScore = 0;
            ScoreUpdateData sudata = ScoreUpdateData.GetData(data.shooter.SessionID, point, args, is_gain, data.hitWorldPos, target_object, m_activatedPlayRule.IsExtended());
            float delayed_exec_time = 0.0f;
            if (data.isDelayed)
            {
                delayed_exec_time = m_activatedPlayRule.GetHitScoreStartDelay();
            }
            StartCoroutine(coDelayPlayScore(sudata, delayed_exec_time));
        }
        else
        {
            data.shooter.SummedScore += point;
        }
    }

    /// <summary>
    /// Looks the player up when the delay ends, not when the hit happens.
    /// </summary>
    IEnumerator coDelayPlayScore(ScoreUpdateData data, float delay)
    {
        yield return new WaitForSeconds(delay);
        PlayRule.RoundInfo _info = m_activatedPlayRule.GetRoundData();
        Player target_player = Singleton<UserManager>.Instance.GetPlayerData(data.shoot_id);
        EventManager.Execute_ScoreEvent(_info, target_player, data);
    }

    /// <summary>
    /// The turn player's arrow drives the state machine into CSTargetFocus with the attached flag.
    /// Any other shooter is reactivated on its own after the focus delay.
    /// </summary>
    void OnHitEnd(ArrowObject arrow)
    {
        Player shoot_player = Singleton<UserManager>.Instance.GetPlayerData(arrow.ShooterID);

        fieldManger.PlayMaterialSE(arrow.ShootEndMaterial);
        bool attach = arrow.IsAttached();
        ProcessHitEnd(arrow);
        if (m_activatedPlayRule.GetTurnPlayer() == shoot_player)
        {
            SetState(GameState.CSTargetFocus, 0f, attach);
        }
        else
        {
            float delay = m_activatedPlayRule.GetTargetFocusCSDelay(attach);
            StartCoroutine(DelayActivateShooter(delay, shoot_player));
        }
    }

    /// <summary>
    /// Does nothing while the arrow still has score events. Otherwise it clears the shot's stored
    /// data, shows any withheld SummedScore, checks for dead targets and returns an unattached
    /// arrow to the pool.
    /// </summary>
    void ProcessHitEnd(ArrowObject arrow)
    {
        bool has_score = arrow.CheckScoreEvents();
        if (!has_score)
        {
            Player target_player = Singleton<UserManager>.Instance.GetPlayerData(arrow.ShooterID);
            if (target_player != null)
            {
                target_player.ClearShotData(arrow.ShotKey);

                if (target_player.SummedScore > 0)
                {
                    ScoreUpdateData sudata = ScoreUpdateData.GetData
                        (
                        target_player.SessionID
                        , target_player.SummedScore
                        , CommonDefines.ScoreUpdateArgument.None
                        , false
                        , Vector3.zero
                        , null
                        , m_activatedPlayRule.IsExtended()
                        );
                    PlayRule.RoundInfo _info = m_activatedPlayRule.GetRoundData();
                    EventManager.Execute_ScoreEvent(_info, target_player, sudata);
                    target_player.SummedScore = 0;
                }
            }

            fieldManger.CheckDeadObjects(target_player);

            if (!arrow.IsAttached())
            {
                VolatileMonoSingleton<ArrowManager>.Instance_noneCreate.Free(arrow);
            }
        }
    }

    /// <summary>
    /// The shooter is reset at once, but placed and reactivated only after the delay.
    /// ProcessActivateShooter then still checks for match end and round timeout.
    /// </summary>
    IEnumerator DelayActivateShooter(float delay, Player shooter_player)
    {
        shooter_player.ClearShotProcess();
        Shooter scriptShooter = scriptShooters.GetShooter(shooter_player);
        if (scriptShooter != null)
        {
            scriptShooter.ClearShootEvent();
        }
        yield return new WaitForSeconds(delay);
        ProcessLocateShooter(shooter_player);
        ProcessActivateShooter(shooter_player);
    }

    /// <summary>
    /// Callback from MakeArrow, passed to it in ProcessSetFire. The arrow index advances before the
    /// fire type is read. Only the turn player's shot stops the turn clock and moves to Move.
    /// </summary>
    void OnMakeArrowEvent(float target_time, ShootData data, Player shooter)
    {
        m_activatedPlayRule.NextArrow(shooter);
        CommonDefines.FireType _fire_type = m_activatedPlayRule.GetCurrFireType(shooter);
        if (m_activatedPlayRule.GetTurnPlayer() == shooter)
        {
            scriptShooters.ShootArrow(shooter, _fire_type, data, true);
            ClearTimer((int)TimerType.Turn);
            SetState(GameState.Move);
        }
        else
        {
            scriptShooters.ShootArrow(shooter, _fire_type, data, false);
        }
    }

    void OnChangeFactor(TableHeader_RoundFactorGroup factor)
    {
        Singleton<WindManager>.Instance.CalcWind(factor);
    }
    #endregion ProcessOnShoot

    #region NetRelay
    /// <summary>
    /// Outside networked PvP, the table id comes from the global selection. In networked PvP, it
    /// comes from the match-info packet, or 0 when none has arrived.
    /// </summary>
    public int GetPvPTableID()
    {
        if (!IsNetPlay() || !IsPvPMode())
        {
            return Singleton<GlobalData>.Instance.selected_pvp_id;
        }
        if (m_matchInfoData == null)
        {   // never happen
            return 0;
        }
        return m_matchInfoData.pvpTableID;
    }

    public bool IsUnearnedWin()
    {
        if (m_matchEndData == null)
        {
            return false;
        }
        return m_matchEndData.leftUser;
    }

    /// <summary>
    /// Kept until the next score record consumes it; a newer packet replaces an unused one.
    /// </summary>
    public void SetPenaltyEvent(Pack_TimeOutPenalty data)
    {
        m_penaltyData = data;
    }

    public void SetMatchInfo(Pack_MatchInfo info)
    {
        m_matchInfoData = info;
    }

    #region ProcessRoundStart_Net
    /// <summary>
    /// Public so a network handler can start a round directly. Passing true skips the round-start
    /// cut-scene delay. Set index and data are reset before the round-start event, and stacked
    /// scores for the new set are applied before the turn passes to ChangePlayer.
    /// </summary>
    public void ProcessRoundStart(bool skip_cs)
    {
        m_activatedPlayRule.UpdateSetIndex();
        m_activatedPlayRule.ResetData();
        if (m_activatedPlayRule.IsPlayRapidBGM())
        {
            VolatileMonoSingleton<InGameUI>.Instance_noneCreate.PlayModeBGM(1);
        }
        VolatileMonoSingleton<ArrowManager>.Instance_noneCreate.ClearArrows();
        EventManager.ExecuteEvent_RoundStart(m_activatedPlayRule.GetRoundData());
        MonoSingleton<Timer>.Instance.SetRoundTime();
        ApplyStackedSetScores(m_activatedPlayRule.GetRoundData().set_count);
        float delay = 0.0f;
        if (!skip_cs)
        {
            delay = m_activatedPlayRule.GetRoundStartDelay();
        }
        SetState(GameState.ChangePlayer, delay);
    }
    #endregion ProcessRoundStart_Net
    #region ProcessReadyToShot_Net
    /// <summary>
    /// Places every playable shooter, sets wind, then activates players once the change-player
    /// delay has passed since NetSync. For example, a sync at 10.0 with a 1.5 delay, called at
    /// 11.0, waits 0.5 seconds; called at 12.0, it waits 0.
    /// </summary>
    public void ProcessReadyToShot()
    {
        SetProcessingPopup(false);
        MonoSingleton<Timer>.Instance.SetTargetsAniCtrl(false);
        Singleton<WindManager>.Instance.CalcWind(fieldManger.ActivatedFactor);

        List<Player> list_players = m_activatedPlayRule.GetPlayablePlayer();

        for (int i = 0, max = list_players.Count; i < max; ++i)
        {
            ProcessLocateShooter(list_players[i]);
        }

        float shooter_start_time = m_activatedPlayRule.GetChangePlayerDelay();
        float current_gametime = MonoSingleton<Timer>.Instance.GetGameTime();
        float delta = m_fTimeForSync + shooter_start_time - current_gametime;
        delta = Mathf.Max(0, delta);
        SetState(GameState.ActivatePlayers, delta);
    }
    #endregion ProcessReadyToShot_Net
    #endregion NetRelay

    /// <summary>
    /// Entry point for relayed shots, marked as network shots.
    /// </summary>
    public void SetFire(long id, ShootData data)
    {
        ProcessSetFire(id, data, true);
    }

    /// <summary>
    /// A local or AI shot arriving from the network was already animated, so it only completes a
    /// pending hit. Local calls and remote shooters settle earlier shot keys, then create the
    /// arrow, whose callback is OnMakeArrowEvent.
    /// </summary>
    void ProcessSetFire(long id, ShootData data, bool net_shot)
    {
        Player shoot_player = Singleton<UserManager>.Instance.GetPlayerData(id);
        if
            (
            Singleton<UserManager>.Instance.IsLocalPlayer(shoot_player)
            || IsAIPlay(shoot_player.SessionID)
            )
        {
            if (!net_shot)
            {
                if (Singleton<UserManager>.Instance.IsLocalPlayer(shoot_player))
                {
                    MonoSingleton<Timer>.Instance.SetTargetsAniCtrl(true);
                }
                CheckNeedSkipArrow(shoot_player, data.shotKey);
                scriptShooters.MakeArrow(OnMakeArrowEvent, new KeyValuePair<Player, ShootData>(shoot_player, data));
            }
            else
            {
                ProcessDelayedShotEvent(shoot_player);
            }
        }
        else
        {
            CheckNeedSkipArrow(shoot_player, data.shotKey);
            scriptShooters.MakeArrow(OnMakeArrowEvent, new KeyValuePair<Player, ShootData>(shoot_player, data));
        }
    }

    /// <summary>
    /// Stores the result and moves whichever step is waiting toward the end. A WaitForShot that
    /// already holds the turn player's result keeps going. Other states see m_matchEndData when
    /// they next check it.
    /// </summary>
    public void SetGameEnd(Pack_MatchEnd end_data)
    {
        if (m_activatedPlayRule == null)
        {
            return;
        }
        SetProcessingPopup(false);
        m_matchEndData = end_data;
        switch (m_curr_state)
        {
            case GameState.PlayEnd:
                {
                    SetState(GameState.ExecPlayEnd);
                }
                break;
            case GameState.NetSync:
                {
                    SetState(GameState.WaitForShot);
                }
                break;
            case GameState.WaitForShot:
                {
                    if (!m_activatedPlayRule.GetTurnPlayer().IsGetShotResult())
                    {
                        scriptShooters.ClearShootEvent();
                        SetState(GameState.ShootEnd);
                    }
                }
                break;
            case GameState.CSTargetFocus:
                {
                    scriptShooters.ClearShootEvent();
                    SetState(GameState.ShootEnd);
                }
                break;
        }
    }

    public Pack_MatchEnd GetMatchEnd()
    {
        return m_matchEndData;
    }

    /// <summary>
    /// Applies the item's effect to the turn player. Nothing happens when no player holds the turn.
    /// </summary>
    public void UseGameItem(int itemTableId)
    {
        Player _turn_player = m_activatedPlayRule.GetTurnPlayer();
        if (_turn_player == null)
        {
            return;
        }
        ProcessItemEffect(_turn_player, itemTableId);
    }
}
