/*
 * Starts the field manager's intro fade-out.
 */
using UnityEngine;

public class IntroCamera : MonoBehaviour 
{
	void Awake() {}

	public void ShowMainCamera()
	{
		FieldManager field_manager = VolatileMonoSingleton<FieldManager>.Instance_noneCreate;
		field_manager.ShowIntroFadeOut();
	}
}
