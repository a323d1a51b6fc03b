/*
 * Shows a stage number on its label; Activate only writes the number and ignores the transform,
 * and UpdateData and Clear do nothing.
 */
using UnityEngine;

public class UIObjectStageIcon : MonoBehaviour
{
	#region Member variables

	[SerializeField]
	private UISprite 	sprBG;
	[SerializeField]
	private UILabel		labelNumber;

	#endregion

	#region Unity client methods

	public void Activate( int stage_num, Transform trans )
	{
		this.labelNumber.text = stage_num.ToString();
	}

	void UpdateData()
	{
	}

	public void Clear()
	{

	}

	#endregion
}
