/*
 * Drives the rush mode's presentation, where both players share one round score board with a
 * running timer instead of taking turns. Init places the team 0 player on the left. Each score
 * updates the board for the player who scored, but only the local player's scores make a sound. At
 * round end the panel restarts the end effect and clears UI effects; after the length of the
 * effect clip, IvkEndEff raises the round-end cutscene event. Clear hides both effects and cancels
 * that pending call so it cannot fire after a reset.
 */
using UnityEngine;

//--------------------------------------------------------------------------
//  러쉬게임모드 연출 담당
//--------------------------------------------------------------------------
public class PanelInGamePvPRush : PanelInGamePvP
{
    [SerializeField] private UIObjectRushRoundScoreBoard scriptBoard = null;
    [SerializeField] private UIObjectRushGameResult scriptResult = null;
    [SerializeField] private GameObject objStartEff = null;
    [SerializeField] private GameObject objRoundEndEff = null;


    //////////////////////////////////////////////////////////////////////////
    // 패널 시스템 함수

    protected override void OnAwake()
    {
        base.OnAwake();
    }

    protected override void OnOut()
    {
        base.OnOut();
    }

    protected override void Init(int max_round)
    {
        base.Init(max_round);

        Player left_player, right_player;
        // Sides follow the team index, not who is local: the team 0 player is always drawn on the
        // left.
        if (Singleton<UserManager>.Instance.LocalUser.playerData.TeamIndex == 0)
        {
            left_player = Singleton<UserManager>.Instance.LocalUser.playerData;
            right_player = Singleton<UserManager>.Instance.RivalUser.playerData;
        }
        else
        {
            left_player = Singleton<UserManager>.Instance.RivalUser.playerData;
            right_player = Singleton<UserManager>.Instance.LocalUser.playerData;
        }

        scriptBoard.SetData(left_player, right_player);
        scriptResult.Clear();
    }

    protected override void Clear()
    {
        base.Clear();

        objStartEff.SetActive(false);
        objRoundEndEff.SetActive(false);

        scriptBoard.Clear();
        scriptResult.Clear();
        // The string must match IvkEndEff's name, as must the Invoke call in ShowRoundEndEff.
        CancelInvoke("IvkEndEff");
    }

    protected override void OnRoundStart(PlayRule.RoundInfo info)
    {
        base.OnRoundStart(info);

        scriptBoard.UpdateRound(info.set_count);
    }

    protected override void OnUpdateScore(PlayRule.RoundInfo info, Player player, ScoreUpdateData data)
    {
        base.OnUpdateScore(info, player, data);

        if (Singleton<UserManager>.Instance.IsLocalPlayer(player) == true)
        {
            // A random value from 0 to 9999 is passed to the base sound selection, because Unity's
            // integer Range excludes its max.
            PlayScoreSound(data, Random.Range(0, 10000));
        }

        scriptBoard.UpdateScore(info.set_count, player, data);
    }
    
    public override void UpdateTime(float time, float rate, bool is_turn)
    {
        base.UpdateTime(time, rate, is_turn);

        scriptBoard.UpdateTimer(time, rate);
    }

    protected override void OnTimeoutWarning(CommonDefines.TimeoutWarningLevel level)
    {
        base.OnTimeoutWarning(level);

        if (level == CommonDefines.TimeoutWarningLevel.CANCEL)
        {
            // A cancelled warning empties the board timer.
            scriptBoard.UpdateTimer(0f, 0f);
        }
    }

    protected override void Shoot(bool is_mine)
    {
        base.Shoot(is_mine);
    }

    protected override void ResetTeamData(PlayRule.RoundInfo roundInfo, Player next_player, int argument)
    {
        base.ResetTeamData(roundInfo, next_player, argument);

        scriptIngameItem.UpdateData(next_player);

        // Turning the start effect off and then on re-enables it even if it is still showing, so
        // it starts over at every turn.
        objStartEff.SetActive(false);
        objStartEff.SetActive(true);
    }

    public override void SetArrowCount()
    {
        base.SetArrowCount();

        scriptIngameItem.SetArrowCount();
    }

    protected override void ShowPlayResult(CommonDefines.MatchEndType end_type, Player winner, Player loser)
    {
        VolatileMonoSingleton<FieldManager>.Instance_noneCreate.ClearEnvSounds(); // 환경음 정리

        scriptResult.Play(end_type, winner, loser);
    }

    protected override void ShowRoundEndEff(int type, byte set_index, bool ready_to_extend)
    {
        objRoundEndEff.SetActive(false);
        // Same off/on restart as the start effect, so a repeated round end replays from the
        // beginning.
        objRoundEndEff.SetActive(true);

        MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_FINISH);

        UIEffectManager.Instance.Clear();

        var ani = objRoundEndEff.GetComponent<Animation>();
        // The round-end event waits exactly one pass of the effect's animation clip, so the object
        // needs an Animation component with a clip.
        Invoke("IvkEndEff", ani.clip.length);
    }

    private void IvkEndEff()
    {
        EventManager.ExecuteEvent_RoundEndCSEnd();
    }

    private void OnAniEventReady()
    {
        // Each of these three handlers only plays its matching voice clip.
        MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.VO_READY);
    }

    private void OnAniEventGo()
    {
        MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.VO_GO);
    }

    private void OnAniEventFinish()
    {
        MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.VO_FINISH);
    }
}
