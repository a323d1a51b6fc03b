/*
 * Keeps the most recently awakened component of type T in a static field and never creates one.
 * Awake stores it, OnDestroy clears it, and Instance_noneCreate returns it or null. OnDestroyed
 * runs only when the object is destroyed while the application is not quitting.
 */
using UnityEngine;

public abstract class VolatileMonoSingleton<T> : MonoBehaviour
    where T : MonoBehaviour
{
    //--------------------------------------------------------------------
    static private T _instance = null;
    //--------------------------------------------------------------------
    private bool        _is_quit = false;

    //--------------------------------------------------------------------
    protected VolatileMonoSingleton() { }

    #region public static methods

    static public T Instance_noneCreate
    {
        get
        {
            return _instance;
        }
    }
    #endregion // end of public static methods

    //--------------------------------------------------------------------
    virtual protected void OnAwaken() { }
    virtual protected void OnDestroyed() { }

    #region override methods

    void Awake()
    {
        // A later Awake of another T overwrites the stored reference.
        _instance = this as T;
        OnAwaken();
    }

    void OnApplicationQuit()
    {
        _is_quit = true;
    }

    void OnDestroy()
    {
        _instance = null;

        if (!_is_quit)
        {
            OnDestroyed();
        }
    }

    #endregion // end of override methods

};
