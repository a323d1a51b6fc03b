/*
 * Holds one flag-animation callback and runs it on request; SetFlagAnimation must be called before
 * ShowFlagAnimation.
 */
using UnityEngine;

public class UIObjectChallengeTimeAttackMap : MonoBehaviour
{

	#region Member Variables
	System.Action flag_action;
	#endregion

	#region Mono
	void Awake()
	{
	}
	#endregion

	public void SetFlagAnimation (System.Action action)
	{
		flag_action = action;
	}

	public void ShowFlagAnimation()
	{
		flag_action();
	}
}
