/// <summary>
/// Empty MonoBehaviour with no members, adding no behaviour to its GameObject.
/// </summary>
public class DontGoThroughThings : UnityEngine.MonoBehaviour
{

}
