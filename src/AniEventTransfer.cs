/*
 * Forwards one animation event to several objects: AnimEvent sends the method named in
 * strEventFunction to each entry of goDest, in array order.
 */
using UnityEngine;

/// <summary>
/// アニメーションのイベントを決められたオブジェクトのメソッドを呼び出す
/// </summary>
public class AniEventTransfer : MonoBehaviour
{
    public GameObject[] goDest;
    public string strEventFunction;

    void AnimEvent()
    {
        for (int i = 0, max = goDest.Length; i < max; i++)
        {
            goDest[i].SendMessage(strEventFunction, SendMessageOptions.DontRequireReceiver);
        }
    }
};
