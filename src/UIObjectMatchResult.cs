/*
 * Shows a score string and restarts the object by toggling it off and on, so enable-time behavior
 * runs again even when it is already visible, then plays the result sound.
 */
using UnityEngine;

public class UIObjectMatchResult : MonoBehaviour
{
	[SerializeField]
	private UILabel labelScore;

	[SerializeField]
	private AudioClip audioResult;

	public void Show(string data)
	{
		labelScore.text = data;
		base.gameObject.SetActive(value: false);
		base.gameObject.SetActive(value: true);
		MonoSingleton<SoundManager>.Instance.PlaySE(audioResult);
	}

	public void Clear()
	{
		base.gameObject.SetActive(value: false);
	}
}
