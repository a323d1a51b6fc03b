/*
 * Routes game events from their senders to their listeners through one static multicast delegate
 * per event. Each event has a SetXxx method that registers or unregisters a handler through Set,
 * and an Execute method that calls every handler registered at that moment, in the order they were
 * added. The fields are static, so they survive scene loads. A listener that goes away must remove
 * its own handler, or later raises still call into it.
 */
using System;
using TableHeader;
using UnityEngine;

/// <summary>
/// The game's event bus. Each SetXxx adds a handler (add true) or removes it; a handler is held
/// once however often it is added. Raising an event with no handler does nothing.
/// </summary>
public static class EventManager
{
    /// <summary>
    /// Each field is null until its first handler is added, and null again once its last handler is
    /// removed, because Delegate.Remove of the only entry yields null.
    /// </summary>
    static Action m_eventPlayStart;
    static Action<bool, CommonDefines.MatchEndType, Player, Player> m_eventPlayEnd;
    static Action<PlayRule.RoundInfo> m_eventRoundStart;
    /// <summary>
    /// The parameters are the byte set index, the show-round-result flag, the winner and the
    /// ready-to-extend flag, in the order ExecuteEvent_RoundEnd passes them.
    /// </summary>
    static Action<byte, bool, Player, bool> m_eventRoundEnd;
    static Action m_eventRoundEndCSEnd;
    static Action<PlayRule.RoundInfo, Player> m_eventRoundScore;
    static Action<PlayRule.RoundInfo, Player, ScoreUpdateData> m_eventScore;
    /// <summary>
    /// The parameters are the shoot id and the shot data given to ExecuteEvent_Shoot.
    /// </summary>
    static Action<long, ShootData> m_eventShoot;
    /// <summary>
    /// The parameters are the id and the is_pull flag given to ExecuteEvent_Pull.
    /// </summary>
    static Action<long, bool> m_eventPull;
    static Action m_eventPullComplete;
    static Action<HitData> m_eventHit;
    static Action<ArrowObject> m_eventHitEnd;
    static Action<HitScoreData> m_eventHitScore;
    static Action<int> m_eventNextArrow;
    static Action<CommonDefines.TimeoutWarningLevel> m_eventTimeoutWarning;
    static Action m_eventUpdateDurability;
    static Action<bool> m_eventPause;
    static Action<float> m_eventForceTouch;
    static Action<Vector3> m_eventChangeWind;
    static Action<float> m_eventChangePlayTimeScale;
    static Action<TableHeader_RoundFactorGroup> m_eventChangeFactor;
    static Action<bool> m_eventLoadedObject;
    static Action<bool> m_eventEndSlowTime;
    /// <summary>
    /// Carries the id given to ExecuteEvent_EndMissPlay.
    /// </summary>
    static Action<long> m_eventEndMissPlay;

    /// <summary>
    /// Set removes the handler before combining it, so a handler added twice is still held only
    /// once. A re-added handler also moves to the end of the call order: adding A, then B, then A
    /// again leaves the order B, A. Removal matches on method and target. A lambda written out
    /// again with a new closure therefore does not match the one that was added, so keep the
    /// delegate you registered if you will remove it.
    /// </summary>
    static void Set<T>(ref T target, T handler, bool add) where T : Delegate
    {
        // If the handler is null or was never added, Remove returns target unchanged. Combine with
        // a null handler also leaves target unchanged, so passing null does nothing.
        target = (T)Delegate.Remove(target, handler);
        if (add)
        {
            target = (T)Delegate.Combine(target, handler);
        }
    }

    #region Match
    public static void SetPlayStartEvent(Action handler, bool add = true) { Set(ref m_eventPlayStart, handler, add); }
    /// <summary>
    /// The ?. reads the field only once. A handler that adds or removes handlers while it runs
    /// therefore changes only later raises, not this one. If a handler throws, the handlers after
    /// it are not called and the exception reaches the caller of the Execute method.
    /// </summary>
    public static void ExecuteEvent_PlayStart() { m_eventPlayStart?.Invoke(); }

    public static void SetPlayEndEvent(Action<bool, CommonDefines.MatchEndType, Player, Player> handler, bool add = true) { Set(ref m_eventPlayEnd, handler, add); }
    public static void ExecuteEvent_PlayEnd(bool show_result, CommonDefines.MatchEndType end_type, Player winner, Player loser) { m_eventPlayEnd?.Invoke(show_result, end_type, winner, loser); }

    public static void SetRoundStartEvent(Action<PlayRule.RoundInfo> handler, bool add = true) { Set(ref m_eventRoundStart, handler, add); }
    public static void ExecuteEvent_RoundStart(PlayRule.RoundInfo info) { m_eventRoundStart?.Invoke(info); }

    public static void SetRoundEndEvent(Action<byte, bool, Player, bool> handler, bool add = true) { Set(ref m_eventRoundEnd, handler, add); }
    public static void ExecuteEvent_RoundEnd(byte set_index, bool show_round_result, Player winner, bool ready_to_extend) { m_eventRoundEnd?.Invoke(set_index, show_round_result, winner, ready_to_extend); }

    /// <summary>
    /// Raised when the round-end effect has played out.
    /// </summary>
    public static void SetRoundEndCSEndEvent(Action handler, bool add = true) { Set(ref m_eventRoundEndCSEnd, handler, add); }
    public static void ExecuteEvent_RoundEndCSEnd() { m_eventRoundEndCSEnd?.Invoke(); }

    /// <summary>
    /// A score applied without shot data, such as set points or a score from the server alone.
    /// </summary>
    public static void SetRoundScoreEvent(Action<PlayRule.RoundInfo, Player> handler, bool add = true) { Set(ref m_eventRoundScore, handler, add); }
    /// <summary>
    /// This two-argument overload raises the event set through SetRoundScoreEvent. The
    /// three-argument overload below raises the event set through SetScoreEvent, so the argument
    /// count picks which event fires.
    /// </summary>
    public static void Execute_ScoreEvent(PlayRule.RoundInfo info, Player player) { m_eventRoundScore?.Invoke(info, player); }

    public static void SetScoreEvent(Action<PlayRule.RoundInfo, Player, ScoreUpdateData> handler, bool add = true) { Set(ref m_eventScore, handler, add); }
    public static void Execute_ScoreEvent(PlayRule.RoundInfo info, Player player, ScoreUpdateData data) { m_eventScore?.Invoke(info, player, data); }

    public static void SetNextArrowEvent(Action<int> handler, bool add = true) { Set(ref m_eventNextArrow, handler, add); }
    public static void ExecuteEvent_NextArrow(int fire_count) { m_eventNextArrow?.Invoke(fire_count); }

    public static void SetTimeoutWarning(Action<CommonDefines.TimeoutWarningLevel> handler, bool add = true) { Set(ref m_eventTimeoutWarning, handler, add); }
    public static void ExecuteEvent_TimeoutWarning(CommonDefines.TimeoutWarningLevel level) { m_eventTimeoutWarning?.Invoke(level); }

    public static void SetPauseEvent(Action<bool> handler, bool add = true) { Set(ref m_eventPause, handler, add); }
    public static void ExecuteEvent_Pause(bool is_pause) { m_eventPause?.Invoke(is_pause); }
    #endregion

    #region Shooting
    public static void SetShootEvent(Action<long, ShootData> handler, bool add = true) { Set(ref m_eventShoot, handler, add); }
    public static void ExecuteEvent_Shoot(long shoot_id, ShootData data) { m_eventShoot?.Invoke(shoot_id, data); }

    public static void SetPullEvent(Action<long, bool> handler, bool add = true) { Set(ref m_eventPull, handler, add); }
    public static void ExecuteEvent_Pull(long id, bool is_pull) { m_eventPull?.Invoke(id, is_pull); }

    public static void SetPullCompleteEvent(Action handler, bool add = true) { Set(ref m_eventPullComplete, handler, add); }
    public static void ExecuteEvent_PullComplete() { m_eventPullComplete?.Invoke(); }

    public static void SetForceTouch(Action<float> handler, bool add = true) { Set(ref m_eventForceTouch, handler, add); }
    public static void ExecuteEvent_ForceTouch(float rate) { m_eventForceTouch?.Invoke(rate); }

    public static void SetHitEvent(Action<HitData> handler, bool add = true) { Set(ref m_eventHit, handler, add); }
    public static void Execute_HitEvent(HitData data) { m_eventHit?.Invoke(data); }

    public static void SetHitEndEvent(Action<ArrowObject> handler, bool add = true) { Set(ref m_eventHitEnd, handler, add); }
    public static void Execute_HitEndEvent(ArrowObject arrow) { m_eventHitEnd?.Invoke(arrow); }

    public static void SetHitScoreEvent(Action<HitScoreData> handler, bool add = true) { Set(ref m_eventHitScore, handler, add); }
    public static void Execute_HitScoreEvent(HitScoreData data) { m_eventHitScore?.Invoke(data); }

    public static void SetUpdateDurability(Action handler, bool add = true) { Set(ref m_eventUpdateDurability, handler, add); }
    public static void ExecuteEvent_UpdateDurability() { m_eventUpdateDurability?.Invoke(); }

    public static void SetLoadedObject(Action<bool> handler, bool add = true) { Set(ref m_eventLoadedObject, handler, add); }
    public static void ExecuteEvent_LoadedObject(bool is_loaded) { m_eventLoadedObject?.Invoke(is_loaded); }
    #endregion

    #region Field and time
    public static void SetChangeWind(Action<Vector3> handler, bool add = true) { Set(ref m_eventChangeWind, handler, add); }
    public static void ExecuteEvent_ChangeWind(Vector3 wind_power) { m_eventChangeWind?.Invoke(wind_power); }

    public static void SetFactorChangeEvent(Action<TableHeader_RoundFactorGroup> handler, bool add = true) { Set(ref m_eventChangeFactor, handler, add); }
    public static void ExeucteEvent_ChangeFactor(TableHeader_RoundFactorGroup factor) { m_eventChangeFactor?.Invoke(factor); }

    public static void SetChangePlayTimeScale(Action<float> handler, bool add = true) { Set(ref m_eventChangePlayTimeScale, handler, add); }
    public static void ExecuteEvent_ChagnePlayTimeScale(float scale) { m_eventChangePlayTimeScale?.Invoke(scale); }

    public static void SetEndSlowTimeEvent(Action<bool> handler, bool add = true) { Set(ref m_eventEndSlowTime, handler, add); }
    public static void ExecuteEvent_EndSlowTime(bool is_enough_far) { m_eventEndSlowTime?.Invoke(is_enough_far); }

    public static void SetEndMissPlayEvent(Action<long> handler, bool add = true) { Set(ref m_eventEndMissPlay, handler, add); }
    public static void ExecuteEvent_EndMissPlay(long id) { m_eventEndMissPlay?.Invoke(id); }
    #endregion
}
