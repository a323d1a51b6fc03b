/*
 * Shows the PvP stage-select panel on entry and sends it out on leave, if a panel was fetched.
 */
using UnityEngine;

public class PhasePvPSelect : BasePhase {
    private UIPopupPanel m_backPanel;

    public PhasePvPSelect() { }

    protected override void OnInit() {
        m_backPanel = null;
    }

    protected override void OnEnter(object arg){
        m_backPanel = Singleton<PopupUI>.Instance.GetPanel("PanelPVPStageSelect");
		UIPopupPanelManager.Play(m_backPanel);
    }

	protected override void OnLeave(CommonDefines.Phase next_phase) {
        if(m_backPanel != null) {
            m_backPanel.Out();
        }
    }
}
