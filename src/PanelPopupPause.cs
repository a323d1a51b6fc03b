/*
 * In-game pause popup. While open, it sets bit 0 of InGameUI.PopupState and raises the pause
 * event, and OnOut clears both. Its exit message depends on the game mode. Exit takes a different
 * path for offline play, PvP, Saga and Stage. Resume and Escape just close the popup.
 */
using I2.Loc;
using Nettention.Proud;
using UnityEngine;

public class PanelPopupPause : UIPopupPanel
{
	[SerializeField]
	private GameObject btnAimDebug;

	[SerializeField]
	private GameObject btnResume;

	[SerializeField]
	private GameObject btnExit;

	[SerializeField]
	private GameObject objPopupDefault;

	[SerializeField]
	private UILabel labelExitMessage;

	/// <summary>
	/// The debug button is wired up and then hidden, so it stays inactive unless other code turns
	/// it on.
	/// </summary>
	private void Awake()
	{
		UIEventListener.Get(this.btnResume).onClick = new UIEventListener.VoidDelegate(this.OnClickBtn);
		UIEventListener.Get(this.btnExit).onClick = new UIEventListener.VoidDelegate(this.OnClickBtn);
		UIEventListener.Get(this.btnAimDebug).onClick = new UIEventListener.VoidDelegate(this.OnClickBtn);
		if (this.btnAimDebug != null)
		{
			this.btnAimDebug.SetActive(false);
		}
	}

	protected override void OnIn(bool isFirstCall)
	{
		base.OnIn(isFirstCall);
		// Sets bit 0 only. OnOut clears the same bit with the mask -2, which has every bit set
		// except the lowest, so other bits are left alone.
		InGameUI.PopupState |= 1;
		// PvP is checked first, so a PvP match gets the PvP message whatever game_mode holds.
		// Modes outside Saga, Offline and Stage get an empty label.
		if (VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsPvPMode())
		{
			this.labelExitMessage.text = LocalizationManager.GetTermTranslation("IngamePauseMsg1");
		}
		else if (Singleton<GlobalData>.Instance.game_mode == CommonDefines.GameMode.Saga || Singleton<GlobalData>.Instance.game_mode == CommonDefines.GameMode.Offline)
		{
			this.labelExitMessage.text = LocalizationManager.GetTermTranslation("IngamePauseMsg2");
		}
		else if (Singleton<GlobalData>.Instance.game_mode == CommonDefines.GameMode.Stage)
		{
			this.labelExitMessage.text = LocalizationManager.GetTermTranslation("IngamePauseMsg4");
		}
		else
		{
			this.labelExitMessage.text = string.Empty;
		}
		base.StartCoroutine(AnimationPlayIgnoreTimeScale.Play(this._animation, this._animation.clip.name, true, null));
		EventManager.ExecuteEvent_Pause(true);
	}

	protected override void OnOut()
	{
		base.OnOut();
		InGameUI.PopupState &= -2;
		EventManager.ExecuteEvent_Pause(false);
	}

	protected override void OnEventEscape()
	{
		if (this.btnResume.activeInHierarchy)
		{
			this.OnClickBtn(this.btnResume);
		}
	}

	private void OnClickBtn(GameObject obj)
	{
		MonoSingleton<SoundManager>.Instance.PlayBtnSE(obj);
		// Exit branches. Without net play, the popup leaves to the Saga phase at once. With net
		// play, and only if the player has not already exited, the branch depends on the mode. If
		// the player has already exited, it just closes and exits.
		if (obj == this.btnExit)
		{
			if (!VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsNetPlay())
			{
				this.SetExit();
				VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.ChangePhase(CommonDefines.Phase.Saga, null);
			}
			else if (!VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsPlayerExit)
			{
				if (VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsPvPMode())
				{
					// PvP only sends the message and neither closes the popup nor exits here.
					MonoSingleton<NetworkCommon.SessionManager>.Instance.SendMessage((RmiID)2003, null);
				}
				else if (Singleton<GlobalData>.Instance.game_mode == CommonDefines.GameMode.Saga)
				{
					// Saga closes and exits, switches phase, sends both saga-end messages with no
					// reward, and reports the end with no grade and the current saga score.
					this.SetExit();
					VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.ChangePhase(CommonDefines.Phase.Saga, null);
					Singleton<GameObjectNetworkFrame>.Instance.SendSagaEnd();
					Singleton<GameObjectNetworkFrame>.Instance.SendSagaEndVer2(TableHeader.Enum_SingleRewardType.None);
					MonoSingleton<MCGoliathManager>.Instance.EventSagaEnd(CommonDefines.ScoreGrade.None, Singleton<GlobalData>.Instance.saga_score, true, false);
				}
				else if (Singleton<GlobalData>.Instance.game_mode == CommonDefines.GameMode.Stage)
				{
					// Stage sends the single-play end message first, then closes and exits.
					Singleton<GameObjectNetworkFrame>.Instance.SendSingleEnd(false);
					this.SetExit();
				}
			}
			else
			{
				this.SetExit();
			}
		}
		else if (obj == this.btnResume)
		{
			this.Out();
		}
		else if (obj == this.btnAimDebug)
		{
			PanelEditor panel = Singleton<PopupUI>.Instance.GetPanel<PanelEditor>("PanelEditor");
			UIPopupPanelManager.PlayPopup(panel);
		}
	}

	/// <summary>
	/// Closes the popup, so OnOut lifts the pause, then asks InGameManager to leave the game.
	/// </summary>
	private void SetExit()
	{
		this.Out();
		VolatileMonoSingleton<InGameManager>.Instance_noneCreate.ExitInGame(true);
	}
}
