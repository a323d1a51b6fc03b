/*
 * Relays the parameterless AnimEvent animation event to goDest as a call to the method named in
 * strEventFunction.
 */
using UnityEngine;

public class AnimationEventTransfer : MonoBehaviour 
{
	public GameObject	goDest;
	
	public string 		strEventFunction;

	void AnimEvent()
	{
		goDest.SendMessage( strEventFunction, SendMessageOptions.DontRequireReceiver );
	}
};
