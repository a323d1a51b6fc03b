/*
 * Shows a rate-the-game prompt and records its use in PlayerPrefs: each opening bumps two counters
 * and stores the build version, and the buttons record whether the player chose to rate or to
 * wait.
 */
using UnityEngine;
using System;

public class PanelPopupRate : UIPopupPanel
{
	[SerializeField] private GameObject btnRate;
	[SerializeField] private GameObject btnLater;
	[SerializeField] private GameObject btnClose;

	void Awake()
	{
		UIEventListener.Get(btnRate).onClick = OnClickBtn;
		UIEventListener.Get(btnLater).onClick = OnClickBtn;
		UIEventListener.Get(btnClose).onClick = OnClickBtn;
	}

	protected override void OnIn(bool isFirstCall)
	{
		base.OnIn(isFirstCall);

		// 누적 수
		int iRateOpenCnt = PlayerPrefs.GetInt("RateOpenCnt") + 1;
		// GetInt yields 0 for a missing key, so the first opening stores 1.
		PlayerPrefs.SetInt("RateOpenCnt", iRateOpenCnt);
		int iRateVerCnt = PlayerPrefs.GetInt("RateVerCnt") + 1;
		PlayerPrefs.SetInt("RateVerCnt", iRateVerCnt);
		// 버전
		PlayerPrefs.SetString("RateVer", VersionValues.BuildVersion);
	}

	protected override void OnEventEscape()
	{
		if (btnClose.activeInHierarchy) {
			OnClickBtn(btnClose);
		}
	}

	void OnClickBtn(GameObject btn)
	{
		MonoSingleton<SoundManager>.Instance.PlayBtnSE(null);

		// Rate stores RateClose as "true"; Later and Close both store today's UTC day of year (1
		// to 366) in RateLater. Each of these branches then closes the panel.
		if (btn == btnRate) {
			Application.OpenURL("http://www.rategame.example/version.htm");
			PlayerPrefs.SetString("RateClose", "true");
			Out();

		} else if (btn == btnLater || btn == btnClose) {
			// 늦게
			PlayerPrefs.SetInt("RateLater", System.DateTime.UtcNow.DayOfYear);
			Out();
		}

	}
}
