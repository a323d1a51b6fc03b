/*
 * Popup that tells the player a newer version exists. SetData picks one of two sets of localized
 * title, body and button texts by ranking type, and the close and download buttons share one click
 * handler.
 */
using I2.Loc;
using UnityEngine;

public class PanelPopupNewVersion : UINetPopupPanel
{
	[SerializeField]
	private UILabel labelTitle;

	[SerializeField]
	private UILabel labelText;

	[SerializeField]
	private UILabel labelButton;

	[SerializeField]
	private GameObject btnClose;

	[SerializeField]
	private GameObject btnDownload;

	/// <summary>
	/// Both buttons go to OnClickBtn, which tells them apart by comparing the clicked object.
	/// </summary>
	protected override void OnAwake()
	{
		base.OnAwake();
		UIEventListener.Get(this.btnClose).onClick = new UIEventListener.VoidDelegate(this.OnClickBtn);
		UIEventListener.Get(this.btnDownload).onClick = new UIEventListener.VoidDelegate(this.OnClickBtn);
	}

	protected override void OnIn(bool isFirstCall)
	{
		base.OnIn(isFirstCall);
	}

	/// <summary>
	/// Challenge uses the first set of terms. Every other ranking type falls to the set whose term
	/// names end in "2".
	/// </summary>
	public void SetData(TableHeader.Enum_RankingType type)
	{
		if (type == TableHeader.Enum_RankingType.Challenge)
		{
			this.labelTitle.text = LocalizationManager.GetTermTranslation("NewVersion_Title");
			this.labelText.text = LocalizationManager.GetTermTranslation("NewVersion_Info");
			this.labelButton.text = LocalizationManager.GetTermTranslation("NewVersion_BtnUpdate");
		}
		else
		{
			this.labelTitle.text = LocalizationManager.GetTermTranslation("NewVersion_Title2");
			this.labelText.text = LocalizationManager.GetTermTranslation("NewVersion_Info2");
			this.labelButton.text = LocalizationManager.GetTermTranslation("NewVersion_BtnUpdate2");
		}
	}

	protected override void OnOut()
	{
		base.OnOut();
	}

	private void OnClickBtn(GameObject btn)
	{
		// The button sound plays for both buttons, before the branch runs.
		MonoSingleton<SoundManager>.Instance.PlayBtnSE(null);
		if (btn == this.btnClose)
		{
			this.Out();
		}
		else if (btn == this.btnDownload)
		{
			// Download opens an external page in the browser and leaves the popup open.
			Application.OpenURL("http://www.game-updates.example/version.htm");
		}
	}
}
