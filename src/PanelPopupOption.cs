/*
 * Options popup that shows three on/off sound settings stored in LocalData, the Facebook login
 * state and the version label. It also opens other popups: more games, more info, tutorial and
 * credits. OnIn reads the saved settings into the toggle visuals each time the panel opens. A
 * click on a toggle goes from OnClickBtn to SwitchOptionData, which flips the stored value,
 * redraws the toggle and passes the new value to SoundManager. A server reply to an account attach
 * is shown as an error message only when it failed.
 */
using I2.Loc;
using Nettention.Proud;
using NetworkCommon;
using System;
using UnityEngine;

public class PanelPopupOption : UINetPopupPanel
{
	/// <summary>
	/// The numeric values double as indices into optionData, so the array order set in the
	/// inspector must follow this order.
	/// </summary>
	private enum OptionDataType
	{
		SoundVoiceEff,
		IngameBGM,
		LobbyBGM
	}

	[Serializable]
	private class OptionData
	{
		public GameObject btnObj;

		public GameObject objActivated;

		public GameObject objInactivated;

		public void Activate(bool enable)
		{
			this.objActivated.SetActive(enable);
			this.objInactivated.SetActive(!enable);
		}
	}

	[SerializeField]
	private GameObject btnClose;

	[SerializeField]
	private GameObject btnFacebookLogin;

	[SerializeField]
	private UILabel labelFacebookLogin;

	[SerializeField]
	private GameObject btnMoreGames;

	[SerializeField]
	private GameObject btnMoreInfo;

	[SerializeField]
	private GameObject btnPlayTuto;

	[SerializeField]
	private PanelPopupOption.OptionData[] optionData;

	[SerializeField]
	private GameObject btnLanguage;

	[SerializeField]
	private UILabel labelVersion;

	[SerializeField]
	private GameObject btnCredit;

	/// <summary>
	/// Every button and every toggle button goes to the same OnClickBtn handler.
	/// </summary>
	protected override void OnAwake()
	{
		base.OnAwake();
		UIEventListener.Get(this.btnClose).onClick = new UIEventListener.VoidDelegate(this.OnClickBtn);
		UIEventListener.Get(this.btnFacebookLogin).onClick = new UIEventListener.VoidDelegate(this.OnClickBtn);
		UIEventListener.Get(this.btnMoreGames).onClick = new UIEventListener.VoidDelegate(this.OnClickBtn);
		UIEventListener.Get(this.btnMoreInfo).onClick = new UIEventListener.VoidDelegate(this.OnClickBtn);
		UIEventListener.Get(this.btnLanguage).onClick = new UIEventListener.VoidDelegate(this.OnClickBtn);
		UIEventListener.Get(this.btnCredit).onClick = new UIEventListener.VoidDelegate(this.OnClickBtn);
		UIEventListener.Get(this.btnPlayTuto).onClick = new UIEventListener.VoidDelegate(this.OnClickBtn);
		for (int i = 0; i < this.optionData.Length; i++)
		{
			UIEventListener.Get(this.optionData[i].btnObj).onClick = new UIEventListener.VoidDelegate(this.OnClickBtn);
		}
	}

	protected override void OnIn(bool isFirstCall)
	{
		base.OnIn(isFirstCall);
		this.UpdateFacebookLoginState();
		// LoadBool defaults to true, so a setting that has never been saved shows as on.
		this.optionData[0].Activate(Singleton<LocalData>.Instance.LoadBool(LocalData.DataType.SoundVoiceEffects, true));
		this.optionData[1].Activate(Singleton<LocalData>.Instance.LoadBool(LocalData.DataType.InGameMusic, true));
		this.optionData[2].Activate(Singleton<LocalData>.Instance.LoadBool(LocalData.DataType.LobbyMusic, true));
		string fullVersion = Singleton<VersionManager>.Instance.GetFullVersion();
		this.labelVersion.text = string.Format("v{0}.{1}", fullVersion, UrlData.ActiveServerIndex);
	}

	protected override void OnOut()
	{
		base.OnOut();
	}

	/// <summary>
	/// Escape acts like the close button, but only while that button is visible in the hierarchy.
	/// </summary>
	protected override void OnEventEscape()
	{
		if (this.btnClose.activeInHierarchy)
		{
			this.OnClickBtn(this.btnClose);
		}
	}

	/// <summary>
	/// When the player is logged in, the login button is hidden and the label shows the logged-in
	/// text. The state is read only when this method runs, which happens in OnIn.
	/// </summary>
	private void UpdateFacebookLoginState()
	{
		if (Facebook.Unity.FB.IsLoggedIn)
		{
			this.labelFacebookLogin.text = LocalizationManager.GetTermTranslation("Option_Account_Login");
			this.btnFacebookLogin.SetActive(false);
		}
		else
		{
			this.labelFacebookLogin.text = LocalizationManager.GetTermTranslation("Option_Account_Facebook");
			this.btnFacebookLogin.SetActive(true);
		}
	}

	/// <summary>
	/// The button type is mapped to its LocalData key. The stored value is read with a default of
	/// true and inverted, so a setting never saved (on) becomes off on the first click.
	/// </summary>
	private void SwitchOptionData(PanelPopupOption.OptionDataType type)
	{
		LocalData.DataType key = LocalData.DataType.None;
		switch (type)
		{
		case PanelPopupOption.OptionDataType.SoundVoiceEff:
			key = LocalData.DataType.SoundVoiceEffects;
			break;
		case PanelPopupOption.OptionDataType.IngameBGM:
			key = LocalData.DataType.InGameMusic;
			break;
		case PanelPopupOption.OptionDataType.LobbyBGM:
			key = LocalData.DataType.LobbyMusic;
			break;
		}
		bool flag = !Singleton<LocalData>.Instance.LoadBool(key, true);
		Singleton<LocalData>.Instance.SaveBool(key, flag);
		// The cast uses the enum value as the array index, so index 1 is the in-game music toggle.
		this.optionData[(int)type].Activate(flag);
		MonoSingleton<SoundManager>.Instance.SetOptionValue(key, flag);
	}

	private void OnClickBtn(GameObject obj)
	{
		if (obj == this.btnClose)
		{
			this.Out();
		}
		else if (obj == this.btnFacebookLogin)
		{
			Singleton<FacebookInterface>.Instance.Login(null);
		}
		else if (obj == this.btnMoreGames)
		{
			PanelPopupMoreGame panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupMoreGame>("PanelPopupMoreGame");
			UIPopupPanelManager.PlayPopup(panel);
		}
		else if (obj == this.btnMoreInfo)
		{
			// The static flag is set before the shared more-games panel is opened, so that panel
			// can tell this path from the more-games button.
			PanelPopupMoreGame._isMoreInfo = true;
			PanelPopupMoreGame panel2 = Singleton<PopupUI>.Instance.GetPanel<PanelPopupMoreGame>("PanelPopupMoreGame");
			UIPopupPanelManager.PlayPopup(panel2);
		}
		else if (obj != this.btnLanguage)
		{
			if (obj == this.btnPlayTuto)
			{
				PanelPopupTutorialSelect panel3 = Singleton<PopupUI>.Instance.GetPanel<PanelPopupTutorialSelect>("PanelPopupTutorial");
				UIPopupPanelManager.PlayPopup(panel3);
			}
			else if (obj == this.btnCredit)
			{
				PanelPopupCredit panel4 = Singleton<PopupUI>.Instance.GetPanel<PanelPopupCredit>("PanelPopupCredit");
				UIPopupPanelManager.PlayPopup(panel4);
			}
			else
			{
				// Anything that is not a named button is matched against the toggle buttons. The
				// position of the match becomes the OptionDataType.
				for (int i = 0; i < this.optionData.Length; i++)
				{
					if (obj == this.optionData[i].btnObj)
					{
						this.SwitchOptionData((PanelPopupOption.OptionDataType)i);
						break;
					}
				}
			}
		}
		// Runs after every branch, close included.
		MonoSingleton<SoundManager>.Instance.PlayBtnSE(obj);
	}

	/// <summary>
	/// Server reply to a Facebook account attach. Success shows nothing. Any other code opens a
	/// message box whose text is the error code's name.
	/// </summary>
	[ProtocolMethod((RmiID)1310, eMethodSequence.Second)]
	private void OnAccountAttachResult(Pack_AttachResult packet)
	{
		if (packet.code != ErrCode.Success)
		{
			PanelPopupMessage panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupMessage>("PanelPopupNetMsg");
			panel.SetData(CommonDefines.MessageType.OK, LocalizationManager.GetTermTranslation("MessageBox_FacebookLoginError"), string.Format(packet.code.ToString(), new object[0]), (Callback)null);
			UIPopupPanelManager.PlayTopPopup(panel, 20);
		}
	}
}
