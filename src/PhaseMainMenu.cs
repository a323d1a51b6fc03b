/*
 * Main-menu phase with empty init, enter and leave hooks, so only BasePhase behaviour applies.
 */
using UnityEngine;

public class PhaseMainMenu : BasePhase
{
    protected override void OnInit()
    {
    }

    protected override void OnEnter(object arg)
    {
    }

    protected override void OnLeave(CommonDefines.Phase next_phase)
    {
    }
}
