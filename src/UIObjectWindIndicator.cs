/*
 * Wind indicator: a non-zero wind shows the info panel, plays an intro clip chosen by animIndex,
 * rotates the arrow and prints the speed. A zero wind either plays whichever outro clips exist or
 * hides the object.
 */
using UnityEngine;

public class UIObjectWindIndicator : MonoBehaviour
{
	[SerializeField]
	UILabel	labelSpeed;
	
	[SerializeField]
	Transform transDir;
  
	[SerializeField]
	GameObject objWindInfo;

	[SerializeField]
	GameObject objWindItem;

	[SerializeField]
	Animation windAnim;

	[SerializeField]
	string[] strAnimIntros;

	public void UpdateWindData( Vector3 wind, int animIndex = 0)
	{
		if(wind == Vector3.zero)
		{
			if (VolatileMonoSingleton<InGameManager>.Instance_noneCreate.GetWindBreak())
			{
				// ウインドアイテムを解除しつつ判定が出ている時はアウトロを再生する
				if (null != windAnim.GetClip("Common_WindIndicator_Outro"))
				{
					windAnim.ResetPlay("Common_WindIndicator_Outro");
				}

				if (null != windAnim.GetClip("Common_WindIndicatorCenter_Outro"))
				{
					windAnim.ResetPlay("Common_WindIndicatorCenter_Outro");
				}
			}
			else
			{
				gameObject.SetActive(false);
			}

			return;
		}

		objWindInfo.SetActive(true);
		objWindItem.SetActive(false);

		gameObject.SetActive(true);

		windAnim.ResetPlay(strAnimIntros[animIndex]);

		// 方向
		Vector3 dir = wind.normalized;
		float w = Vector3.Dot(dir, Vector3.up);
		// 57.29578 converts radians to degrees, giving the angle from up in 0..180; the cross
		// product's sign picks its side, e.g. wind to the right gives -90 and a z rotation of
		// -270.
		w = 57.29578f * Mathf.Acos(w);
		if (Vector3.Cross(dir, Vector3.up).z >= 0f)
		{
			w = -w;
		}
		transDir.localRotation = Quaternion.Euler(new Vector3(0, 0, w - 180f));

		// Subtracts 0.05, rounds to two places and floors at 0.1, e.g. magnitude 3.27 shows 3.2.
		labelSpeed.text = string.Format("{0:F1}", System.Math.Max(System.Math.Round((double)(wind.magnitude - 0.05f), 2)/*小数第3位以下を切り捨て*/, 0.1f));
	}
}
