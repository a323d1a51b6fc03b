/*
 * Shows a lock notice for a level with the local player's profile, SetData filling the level into
 * two localized texts. In network play it offers a button that sets the PvP match mode and moves
 * to the PvP select phase; otherwise a button that resets the whole application.
 */
using UnityEngine;
using NetworkCommon;
using MIMEDOR.Client.Lobby.UI;

public class PanelPopupSagaLock : UINetPopupPanel
{
	[SerializeField] GameObject btnClose;
	
	[SerializeField] GameObject btnPvpSet;
	[SerializeField] GameObject btnOffline;

	[SerializeField] UILabel labelLicense;
	[SerializeField] UILabel labelInfo;

	[SerializeField] UIObjectProfile scriptProfile;

	protected override void OnAwake()
	{
		base.OnAwake();

		UIEventListener.Get(btnClose).onClick		= OnClickBtn;
		UIEventListener.Get(btnPvpSet).onClick		= OnClickBtn;
		UIEventListener.Get(btnOffline).onClick		= OnClickBtn;
	}

	protected override void OnIn(bool isFirstCall)
	{
		base.OnIn(isFirstCall);

		scriptProfile.SetData(Singleton<UserManager>.Instance.LocalUser);

		// Phase에 따른 버튼.
		if(VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsNetPlay() == true)
		{
			btnPvpSet.SetActive(true);
			btnOffline.SetActive(false);
		}
		else
		{
			btnPvpSet.SetActive(false);
			btnOffline.SetActive(true);
		}
	}

	public void SetData(int level)
	{
		labelLicense.text	= string.Format(I2.Loc.LocalizationManager.GetTermTranslation("SagaLock_Level"), level);
		labelInfo.text		= string.Format(I2.Loc.LocalizationManager.GetTermTranslation("SagaLock_Info"), level);
	}

	protected override void OnOut()
	{
		base.OnOut();
	}

	protected override void OnEventEscape()
	{
		if(btnClose.activeInHierarchy == true)
			OnClickBtn(btnClose);
	}

	void OnClickBtn(GameObject btn)
	{
		// The click sound plays with no button argument on every press.
		MonoSingleton<SoundManager>.Instance.PlayBtnSE(null);

		if(btn == btnClose)
		{
			Out();
		}
		else if(btn == btnPvpSet)
		{
			Singleton<GlobalData>.Instance.game_mode = CommonDefines.GameMode.PvP_Match;
			VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.ChangePhase(CommonDefines.Phase.PvPSelect);
		}
		else if(btn == btnOffline)
		{
			// Offline, leaving the lock goes through a full application reset rather than a phase
			// change.
			BasePhase.ResetApplication();
		}
	}
}
