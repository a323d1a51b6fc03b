/*
 * MonoBehaviour whose public OnSubmit handler has an empty body.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatWindow : MonoBehaviour
{
    public void OnSubmit()
    {

    }
}
