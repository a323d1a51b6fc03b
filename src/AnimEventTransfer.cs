/*
 * Forwards an animation event to goDest, using the event's string parameter as the name of the
 * method to call there.
 */
using UnityEngine;

/// <summary>
/// アニメーションのイベントを決められたオブジェクトのメソッドを呼び出す
/// </summary>
public class AnimEventTransfer : MonoBehaviour 
{
	public GameObject	goDest;

	void OnAnimEvent( string func_name )
	{
		goDest.SendMessage( func_name, SendMessageOptions.DontRequireReceiver );
	}
};
