/*
 * Shows one mission line. Activate sets the text and hides the cleared mark, SetClear toggles that
 * mark, and Clear resets both.
 */
using UnityEngine;

public class UIObjectMission : MonoBehaviour
{
	[SerializeField]
	private UILabel labelText;

	[SerializeField]
	private GameObject objCleared;

	public void Activate(string mission_noti)
	{
		labelText.text = mission_noti;
		objCleared.SetActive(value: false);
	}

	public void SetClear(bool clear)
	{
		objCleared.SetActive(clear);
	}

	public void Clear()
	{
		objCleared.SetActive(value: false);
		labelText.text = string.Empty;
	}
}
