/*
 * Credits popup: Close or escape closes it. A language button toggles I2 Localization between
 * English and Korean, but Awake hides that button.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

public class PanelPopupCredit : UIPopupPanel
{
	[SerializeField]
	GameObject btnClose = null;

	[SerializeField]
	GameObject btnLocalChange = null;
	private static Dictionary<string, int> nm;

	#region Func
	/// <summary>
	/// Uses Unity's Awake directly rather than an OnAwake override.
	/// </summary>
	private void Awake()
	{
		btnLocalChange.SetActive(false);
		UIEventListener.Get(btnClose).onClick = OnClickBtn;
		UIEventListener.Get(btnLocalChange).onClick = OnClickBtn;
	}

	protected override void OnEventEscape()
	{
		if(btnClose.activeInHierarchy)
			OnClickBtn(btnClose);
	}
	#endregion

	#region Event
	void OnClickBtn(GameObject obj)
	{
		if (obj == btnClose)
		{
			MonoSingleton<SoundManager>.Instance.PlayBtnSE(obj);
			Out();
		}
		else if (obj == btnLocalChange)
		{
			// Any language other than English or Korean is left unchanged.
			switch (I2.Loc.LocalizationManager.CurrentLanguage)
			{
				case "English":
					I2.Loc.LocalizationManager.CurrentLanguage = "Korean";
					break;

				case "Korean":
					I2.Loc.LocalizationManager.CurrentLanguage = "English";
					break;
			}
		}
	}
	#endregion
}
