using UnityEngine;

/// <summary>
/// MonoBehaviour base with short names for its own GameObject and active state.
/// </summary>
public class MonoBehaviourObject : MonoBehaviour
{
    public GameObject _gameObject
    {
        get
        {
            return gameObject;
        }
    }

    public bool _activeSelf
    {
        get
        {
            return gameObject.activeSelf;
        }
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }
};
