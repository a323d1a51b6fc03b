using UnityEngine;

/// <summary>
/// Component singleton: Instance finds the scene's T or creates a GameObject carrying one;
/// Instance_noneCreate never creates.
/// </summary>
public abstract class MonoSingleton<T> : MonoBehaviour
    where T : MonoBehaviour
{
    //--------------------------------------------------------------------
    static private T _instance = null;

    #region public static methods

    static public T Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>();
                if (_instance == null)
                {
                    // Awake of the new component registers it as the instance.
                    new GameObject(typeof(T).Name).AddComponent<T>();
                }
            }
            return _instance;
        }
    }

    static public T Instance_noneCreate
    {
        get
        {
            return _instance;
        }
    }
    #endregion // end of public static methods

    //--------------------------------------------------------------------
    virtual protected void OnAwake() { }
    virtual protected void OnDestroyed() { }

    #region override methods

    void Awake()
    {
        if (_instance == null)
        {
            _instance = this as T;
        }
        OnAwake();
    }

    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
        OnDestroyed();
    }

    #endregion // end of override methods

};
