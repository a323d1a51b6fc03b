/*
 * Shows an unlock popup that plays its unlock sound on every open. SetData stores the game mode
 * that the Play button acts on. Close, or escape while Close is visible, asks GlobalData to show
 * the rating popup and then closes. Play for Rush or Timeattack clears the global game mode and
 * returns to the main menu phase; for other modes Play does nothing.
 */
using UnityEngine;



public class PanelPopupUnlock : UINetPopupPanel
{
    // ================================================================
    // EDIT
    // ================================================================
    [SerializeField]
    GameObject btnClose;
    [SerializeField]
    GameObject btnPlay;

    /// <summary>
    /// Holds the enum's default value until SetData is called.
    /// </summary>
    TableHeader.Enum_GameMode_Type m_gameMode;

	protected override void OnAwake()
    {
        base.OnAwake();

        UIEventListener.Get(btnClose).onClick = OnClickBtn;
        UIEventListener.Get(btnPlay).onClick = OnClickBtn;
    }

	protected override void OnIn( bool isFirstCall )
    {
        base.OnIn( isFirstCall );

        MonoSingleton<SoundManager>.Instance.PlaySE(
            AttachedSoundData.UI_UNLOCKGAME);
    }


	/// <summary>
	/// Sets the data.
	/// </summary>
	/// <param name="gameMode">Game mode.</param>
	public void SetData(TableHeader.Enum_GameMode_Type gameMode)
    {
        // Only stored; it is read when Play is pressed.
        m_gameMode = gameMode;
    }


    protected override void OnOut()
    {
        base.OnOut();

    }

	protected override void OnEventEscape()
    {
        if (btnClose.activeInHierarchy)
        {
            OnClickBtn(btnClose);
        }
    }

	void OnClickBtn(GameObject btn)
    {
        MonoSingleton<SoundManager>.Instance.PlayBtnSE();
        
        if(btn == btnClose)
        {
            // The rating popup is requested before this panel closes.
            Singleton<GlobalData>.Instance.ShowPopupRate();

            Out();
        }
        else if(btn == btnPlay)
        {
            // Both handled modes take the same action, and Play never calls Out, leaving closing
            // to the phase change.
            if(m_gameMode == TableHeader.Enum_GameMode_Type.Rush)
            {
                Singleton<GlobalData>.Instance.game_mode = CommonDefines.GameMode.None;
                VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.ChangePhase(CommonDefines.Phase.MainMenu);
            }
            else if(m_gameMode == TableHeader.Enum_GameMode_Type.Timeattack)
            {
                Singleton<GlobalData>.Instance.game_mode = CommonDefines.GameMode.None;
                VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.ChangePhase(CommonDefines.Phase.MainMenu);
            }

        
        }
    }
}
