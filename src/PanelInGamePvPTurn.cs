/*
 * Base for turn-based modes. It binds one turn widget to the local user and one to the rival, and
 * clears both on reset. At each turn change it activates the widget of whoever plays next through
 * the virtual ActivateTurnEff, which the bingo and set panels replace with shot-count versions.
 */
using UnityEngine;


//--------------------------------------------------------------------------
//  턴 방식 게임에 대한 연출 담당 클래스
//--------------------------------------------------------------------------
public class PanelInGamePvPTurn : PanelInGamePvP
{
    /// <summary>
    /// Either widget may be left unassigned; Init and Clear skip a null one.
    /// </summary>
    [SerializeField] protected UIObjectTurn scriptMine = null;
    [SerializeField] protected UIObjectTurn scriptOther = null;


    protected override void Init(int max_round)
    {
        base.Init(max_round);

        if (scriptMine != null)
        {
            scriptMine.SetData(Singleton<UserManager>.Instance.LocalUser);
        }

        if (scriptOther != null)
        {
            scriptOther.SetData(Singleton<UserManager>.Instance.RivalUser);
        }
    }

    protected override void Clear()
    {
        base.Clear();

        if (scriptMine != null)
        {
            scriptMine.Clear();
        }

        if (scriptOther != null)
        {
            scriptOther.Clear();
        }
    }

    protected override void ResetTeamData(PlayRule.RoundInfo roundInfo, Player next_player, int argument)
    {
        base.ResetTeamData(roundInfo, next_player, argument);

        // Called after the base reset on every turn change, so overriding ActivateTurnEff changes
        // this step for subclasses.
        ActivateTurnEff(roundInfo, next_player, argument);
    }

    public virtual void ActivateTurnEff(PlayRule.RoundInfo roundInfo, Player next_player, int argument)
    {
        if (Singleton<UserManager>.Instance.IsLocalPlayer(next_player) == true)
        {
            scriptMine.Activate(roundInfo, next_player, m_bRoundStarted);
        }
        else
        {
            scriptOther.Activate(roundInfo, next_player, m_bRoundStarted);
        }
    }

    protected void CheckCorrectArrowCount(ref int curr, ref int max)
    {
        // Caps only the upper bound: curr 4 with max 3 becomes 3. max is never changed, and low
        // values pass through.
        if (curr > max) curr = max;
    }
}
